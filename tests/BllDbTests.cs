/*
 * Exercises BLL against the shared cache database, which the constructor empties before each test
 * through Fixture.Db. The tests cover settings round trips, case-blind search across cached
 * folders, and climbing parent links back to a root folder. Rows are inserted directly with
 * positional '?' parameters into the UserPath and PathAndFile tables built from cache.sql.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PriroTia.Tests
{
    public class BllDbTests
    {
        public BllDbTests()
        {
            Fixture.Db();
        }

        static object Config(string key)
        {
            return DataAccess.ExecuteScalar("select [value] from AppConfig where [key]=?", DataAccess.CreateParameter("@key", key));
        }

        /// <summary>
        /// The new row's id is read as max(id) right after the insert, which holds because the
        /// tests never run in parallel.
        /// </summary>
        static int AddPath(string url, string fullPath)
        {
            DataAccess.ExcuteRowCount("insert into UserPath(Url, FullPath) values (?, ?)", DataAccess.CreateParameter("@p1", url), DataAccess.CreateParameter("@p2", fullPath));
            return (int)DataAccess.ExecuteScalar("select max(id) from UserPath");
        }

        static void AddFile(int pathId, string fileName, string url)
        {
            DataAccess.ExcuteRowCount("insert into PathAndFile(PathId, FileName, Url, StrSize, StrModify) values (?, ?, ?, '1 KB', '2024-01-01')",
                DataAccess.CreateParameter("@p1", pathId), DataAccess.CreateParameter("@p2", fileName), DataAccess.CreateParameter("@p3", url));
        }

        [Fact]
        public void SettingsAreWrittenLoadedAndPersisted()
        {
            // Writing the same key twice must leave one AppConfig row, holding the later value
            // 321.
            BLL.WriteConfig("MaxItemCount", "123");
            BLL.WriteConfig("MaxItemCount", "321");
            Assert.Equal(1, DataAccess.ExecuteScalar("select count(*) from AppConfig where [key]='MaxItemCount'"));
            BLL.WriteConfig("MaxSearchCount", "7");
            // The font setting is family name, '#', then size; the test expects LoadConfig to read
            // 12.5 from the part after '#'.
            BLL.WriteConfig("SysFont", "DejaVu Sans#12.5");
            BLL.WriteConfig("LastRootPath", "/u/9");
            BLL.WriteConfig("Username", "bob");
            BLL.WriteConfig("Password", "pw");
            BLL.WriteConfig("IsRememberPass", "1");
            BLL.WriteConfig("prefer_isp", "dx");
            BLL.LoadConfig();
            Assert.Equal(321, BLL.MaxItemCount);
            Assert.Equal(7, BLL.MaxSearchCount);
            Assert.Equal(12.5f, BLL.SysFont.Size);
            Assert.Equal("/u/9", BLL.LastRootPath);
            Assert.Equal("bob", BLL.Username);
            Assert.Equal("pw", BLL.Password);
            Assert.True(BLL.IsRememberPass);
            // prefer_isp is a non-public static field, so it is read by reflection.
            Assert.Equal("dx", typeof(BLL).GetField("prefer_isp", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            // Resets the counts so that later tests don't see the values loaded above.
            BLL.MaxItemCount = 50000;
            BLL.MaxSearchCount = 20000;

            // Setting these properties is expected to write straight back to AppConfig, the font
            // as its family name followed by "#9".
            BLL.SysFont = new Font(FontFamily.GenericSansSerif, 9);
            Assert.Equal(FontFamily.GenericSansSerif.Name + "#9", Config("SysFont"));
            BLL.LastRootPath = "/u/3";
            Assert.Equal("/u/3", Config("LastRootPath"));
        }

        [Fact]
        public void SearchMatchesCaseBlindNewestFirstWithTheFolder()
        {
            int root = AddPath("/u/1", "~");
            int sub = AddPath("/u/1/2", "~/sub");
            AddFile(root, "Report.TXT", "/fs/1");
            AddFile(sub, "old report.doc", "/fs/2");
            AddFile(sub, "other.doc", "/fs/3");
            AddFile(root, "REPORT final.pdf", "/fs/4");
            // Three names contain "report", and with a cap of 2 only two return. The stored dates
            // are all equal, so the expected order follows insertion, latest first: "REPORT
            // final.pdf" leads and "Report.TXT" drops out.
            BLL.MaxSearchCount = 2;
            try
            {
                // The spaces and mixed case mean the keyword must be trimmed and matched
                // case-blind.
                List<NetFileInfo> hits = BLL.SearchFilesFromDb(" RePort ");
                Assert.Equal(new[] { "REPORT final.pdf", "old report.doc" }, hits.ConvertAll(h => h.FileName).ToArray());
                // A hit's FullPath joins its folder's Url and FullPath with "; ", ParentUrl is
                // that folder's Url, and FileExtName keeps the dot.
                Assert.Equal("/u/1/2; ~/sub", hits[1].FullPath);
                Assert.Equal("/u/1/2", hits[1].ParentUrl);
                Assert.Equal(".doc", hits[1].FileExtName);

                ListView listView = new ListView();
                List<NetFileInfo> netFiles;
                // A key starting with "搜索" is expected to list search results for the rest of the
                // key, with the folder text in column 4.
                BLL.LoadFileListCacheByDb("搜索report", "", true, listView, out netFiles);
                Assert.Equal(2, listView.Items.Count);
                Assert.Equal("REPORT final.pdf", listView.Items[0].Text);
                Assert.Equal("/u/1; ~", listView.Items[0].SubItems[4].Text);
            }
            finally
            {
                BLL.MaxSearchCount = 20000;
            }
        }

        [Fact]
        public void RootPathIsFoundThroughCachedParents()
        {
            // The root holds entry "a" linking to /u/1/5, and /u/1/5 holds "b" linking to /u/1/6,
            // which has no UserPath row of its own.
            int root = AddPath("/u/1", "~");
            int a = AddPath("/u/1/5", "~/a");
            AddFile(root, "a", "/u/1/5");
            AddFile(a, "b", "/u/1/6");
            // The lookup climbs from /u/1/6 through those entries, so full paths are built nearest
            // first: "~/a/b", "~/a", "~".
            List<PathData> pds = BLL.QueryRootPath("/u/1/6");
            Assert.Equal(new[] { "~/a/b", "~/a", "~" }, pds.ConvertAll(p => p.FullPath).ToArray());
            Assert.Equal(new[] { "/u/1/6", "/u/1/5", "/u/1" }, pds.ConvertAll(p => p.Url).ToArray());
            // The stack holds the same three levels with the starting folder on top, and
            // FindRootPath gives /u/1 both from a child and from the root itself.
            Stack<PathData> stack = BLL.GotoPathStack("/u/1/6");
            Assert.Equal(3, stack.Count);
            Assert.Equal("/u/1/6", stack.Peek().Url);
            Assert.Equal("/u/1", BLL.FindRootPath("/u/1/6"));
            Assert.Equal("/u/1", BLL.FindRootPath("/u/1"));
        }
    }
}
