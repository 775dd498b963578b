/*
 * Exercises the site-facing parts of BLL: paging a remote directory listing into a ListView and
 * the database, saving listing pages as files, the verify-code download flow and account sign-in.
 * Listings go through LoadFileListCacheByDb or LoadFileListCacheByFile, and LoadingEvent handlers
 * watch progress and can stop it. Several tests change static BLL state such as LoadingEvent,
 * MaxItemCount and the login cookies, and put it back in finally blocks or with Logout, because
 * later tests read the same statics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace PriroTia.Tests
{
    //对着 stubs/CtfileSite 站点替身的网络功能
    public class SiteTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Fixture.Site() runs before every test
        /// here.
        /// </summary>
        public SiteTests()
        {
            Fixture.Site();
        }

        /// <summary>
        /// Wraps LoadFileListCacheByDb with a fresh ListView so each call starts from an empty
        /// list.
        /// </summary>
        static ListView List(string url, string fullPath, bool useCache, out List<NetFileInfo> netFiles)
        {
            ListView listView = new ListView();
            BLL.LoadFileListCacheByDb(url, fullPath, useCache, listView, out netFiles);
            return listView;
        }

        [Fact]
        public void ListingFetchesEveryPageAndIsCached()
        {
            List<NetFileInfo> netFiles;
            ListView listView = List("/u/1", "~", false, out netFiles);
            Assert.Equal(122, listView.Items.Count);
            Assert.Equal("docs", listView.Items[0].Text);
            Assert.Equal(0, listView.Items[0].ImageIndex);
            Assert.Equal("f119.txt", listView.Items[121].Text);
            Assert.Equal(9, listView.Items[121].ImageIndex);
            Assert.Equal("119 B", listView.Items[121].SubItems[1].Text);
            // Each of the 122 listed entries is stored as one PathAndFile row, and the row id is
            // written back to the entry.
            Assert.Equal(122, DataAccess.ExecuteScalar("select count(*) from PathAndFile"));
            Assert.True(netFiles[121].Id > 0);

            string docsUrl = netFiles[0].LinkUrl;
            ListView docs = List(docsUrl, "~/docs", false, out netFiles);
            Assert.Equal(".pdf", ((NetFileInfo)docs.Items[0].Tag).FileExtName);
            // The result runs from the given directory up to the root, nearest first.
            Assert.Equal(new[] { "~/docs", "~" }, BLL.QueryRootPath(docsUrl).ConvertAll(p => p.FullPath).ToArray());

            bool fetched = false;
            // fetched becomes true on any progress report with init false, that is, any report
            // after the initial one; the handler returns the current fetched value to the loader.
            BLL.LoadingFileProgressInfo watch = (init, current, total, retry) => fetched |= !init;
            BLL.LoadingEvent += watch;
            try
            {
                listView = List("/u/1", "~", true, out netFiles);
            }
            finally
            {
                BLL.LoadingEvent -= watch;
            }
            Assert.False(fetched);
            Assert.Equal(122, listView.Items.Count);
            Assert.True(netFiles[0].IsCachedDir);
            Assert.False(netFiles[1].IsCachedDir);
        }

        [Fact]
        public void ListingStopsWhenCancelledOrTooLarge()
        {
            List<NetFileInfo> netFiles;
            // This handler returns true for the initial report and while current is 0, and false
            // after that, which cancels the listing.
            BLL.LoadingFileProgressInfo cancel = (init, current, total, retry) => init || current == 0;
            BLL.LoadingEvent += cancel;
            try
            {
                // A cancelled listing surfaces as IndexOutOfRangeException.
                Assert.Throws<IndexOutOfRangeException>(() => List("/u/1", "~", false, out netFiles));
            }
            finally
            {
                BLL.LoadingEvent -= cancel;
            }
            // 100 is below the 122 entries, so the limit is exceeded partway through the listing.
            BLL.MaxItemCount = 100;
            try
            {
                Assert.Throws<IndexOutOfRangeException>(() => List("/u/1", "~", false, out netFiles));
            }
            finally
            {
                // Restored in finally because MaxItemCount is static and later tests need the
                // larger limit.
                BLL.MaxItemCount = 50000;
            }
            // Neither aborted listing leaves rows behind.
            Assert.Equal(0, DataAccess.ExecuteScalar("select count(*) from PathAndFile"));
        }

        [Fact]
        public void ListingPagesAreSavedAndReadBackFromFiles()
        {
            string url = BLL.BaseServerUrl + "/u/1";
            ListView listView = new ListView();
            BLL.LoadFileListCacheByFile(url, false, listView);
            Assert.Equal(122, listView.Items.Count);
            string page2 = BLL.BuildCacheFileName(url, 2);
            // For path /u/1 and page 2, the slashes become underscores and _p2 is appended:
            // ./cache/_u_1_p2.txt.
            Assert.Equal("./cache/_u_1_p2.txt", page2);
            string text = File.ReadAllText(page2, Encoding.UTF8);
            // Entry 121 is on page 2, so editing that file and reloading with useCache true shows
            // the edited name, which means the page was read from disk.
            File.WriteAllText(page2, text.Replace("f119.txt", "changed.txt"), Encoding.UTF8);
            BLL.LoadFileListCacheByFile(url, true, listView);
            Assert.Equal("changed.txt", listView.Items[121].Text);
        }

        [Fact]
        public void SavedListingIsParsed()
        {
            // Loading /u/1/2 first writes its page 1 file, which the parser then reads.
            BLL.LoadFileListCacheByFile(BLL.BaseServerUrl + "/u/1/2", false, new ListView());
            BLL.Test_ParseFileInfo(BLL.BuildCacheFileName(BLL.BaseServerUrl + "/u/1/2", 1));
            File.WriteAllText("broken.txt", "{\"aaData\":[]}");
            // An empty aaData array makes the parser throw ArgumentException.
            Assert.Throws<ArgumentException>(() => BLL.Test_ParseFileInfo("broken.txt"));
        }

        [Fact]
        public void VerifyCodeGivesTheDownloadLinks()
        {
            string softInfo, fileId, errMsg, normal, thunder, userInfo;
            List<string> vip;
            // Logging out first means the download page is read without an account.
            BLL.Logout();
            string imageUrl = BLL.ParseVerifyImageUrl(BLL.BaseServerUrl + "/fs/3", true, out softInfo, out fileId, out errMsg, out normal, out thunder, out userInfo, out vip);
            Assert.StartsWith(BLL.BaseServerUrl + "/randcode.php?file_id=3&r=0.", imageUrl);
            Assert.Equal("3", fileId);
            Assert.Equal("f000.txt 0 B", softInfo);
            Assert.Equal("请输入验证码后下载。", errMsg);
            Assert.Equal("", normal);
            Assert.Equal("未登录帐号", userInfo);
            Assert.Empty(vip);
            Image image = BLL.DownloadImage(imageUrl);
            Assert.True(image.Width > 0);

            // A wrong code gives empty links; code 1234 returns both the plain and the thunder
            // link.
            BLL.ParseFileDlUrl(fileId, "9999", out normal, out thunder);
            Assert.Equal("", normal);
            Assert.Equal("", thunder);
            BLL.ParseFileDlUrl(fileId, "1234", out normal, out thunder);
            Assert.Equal(BLL.BaseServerUrl + "/downfile/3", normal);
            Assert.StartsWith("thunder://", thunder);
        }

        [Fact]
        public void SignInShowsTheAccountAndKeepsTheCookie()
        {
            BLL.Logout();
            Assert.NotNull(BLL.GetLoginVerifyCode());
            BLL.LoginAccount("alice", "wrong", "1234", true);
            string a, b, c, d;
            // A wrong password leaves no signed-in account, and GetLoginState returns an empty
            // name.
            Assert.Equal("", BLL.GetLoginState(out a, out b, out c, out d));

            BLL.LoginAccount("alice", "secret", "1234", false);
            // With remember false, the stored username is empty and IsRememberPass is 0.
            Assert.Equal("", DataAccess.ExecuteScalar("select [value] from AppConfig where [key]='Username'"));
            Assert.Equal("0", DataAccess.ExecuteScalar("select [value] from AppConfig where [key]='IsRememberPass'"));
            Assert.Equal("alice", BLL.GetLoginState(out a, out b, out c, out d));
            Assert.Equal(new[] { "0.00", "普通会员", "2 GB", "2099-12-31" }, new[] { a, b, c, d });

            BLL.LoginAccount("alice", "secret", "1234", true);
            Assert.Equal("secret", DataAccess.ExecuteScalar("select [value] from AppConfig where [key]='Password'"));
            Assert.True(BLL.IsRememberPass);
            string cookies = BLL.strLoginCookies;
            Assert.StartsWith("PHPSESSID=", cookies);

            // Swapping in an empty container and then reading the cookie file gives back the same
            // cookie string, so the login survives through that file.
            BLL.LoginCookies = new System.Net.CookieContainer();
            BLL.ReadCookieFormFile();
            Assert.Equal(cookies, BLL.strLoginCookies);
            Assert.Equal("alice", BLL.GetLoginState(out a, out b, out c, out d));
            string softInfo, fileId, errMsg, normal, thunder, userInfo;
            List<string> vip;
            BLL.ParseVerifyImageUrl(BLL.BaseServerUrl + "/fs/3", false, out softInfo, out fileId, out errMsg, out normal, out thunder, out userInfo, out vip);
            Assert.Equal("alice", userInfo);
            Assert.Equal(BLL.BaseServerUrl + "/downfile/3", normal);
            Assert.Equal(2, vip.Count);

            Assert.Equal("已清理登录信息。", BLL.Logout());
            // After Logout, reading the cookie file again no longer gives a signed-in account.
            BLL.ReadCookieFormFile();
            Assert.Equal("", BLL.GetLoginState(out a, out b, out c, out d));
        }
    }
}
