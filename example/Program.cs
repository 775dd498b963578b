/*
 * Walks through the library from the console. It builds the cache database from cache.sql when
 * cache.mdb is missing, loads settings and lists the cached folder named by the first argument. It
 * then searches the cache for the second argument. Finally it fetches the verify image for the
 * folder's first file and, once the user types the code, prints both download links.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using PriroTia;

namespace Example
{
    //用法：Example.exe 目录地址（如 /u/1） 搜索关键字
    class Program
    {
        static void Main(string[] args)
        {
            if (!File.Exists("cache.mdb"))
            {
                // The script is split on ';' so each statement runs alone; blank pieces, such as
                // the one after the last ';', are skipped.
                foreach (string sql in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache.sql")).Split(';'))
                {
                    if (sql.Trim().Length > 0)
                        DataAccess.ExcuteRowCount(sql);
                }
            }
            BLL.LoadConfig();
            Console.WriteLine("已注册：" + BLL.CheckRegFile());

            ListView listView = new ListView();
            List<NetFileInfo> netFiles;
            BLL.LoadFileListCacheByDb(args[0], "~", true, listView, out netFiles);
            foreach (ListViewItem item in listView.Items)
            {
                Console.WriteLine(item.Text + "\t" + item.SubItems[1].Text + "\t" + item.SubItems[2].Text + "\t" + item.SubItems[3].Text);
            }

            foreach (NetFileInfo nfi in BLL.SearchFilesFromDb(args[1]))
            {
                Console.WriteLine("搜索到：" + nfi.FileName + "\t" + nfi.FullPath);
            }

            // Only entries with IsFile count, so an empty or folder-only listing ends the run
            // here.
            NetFileInfo first = netFiles.Find(delegate(NetFileInfo nfi) { return nfi.IsFile; });
            if (first == null)
            {
                Console.WriteLine("该目录下没有文件。");
                return;
            }
            string softInfo, fileId, errMsg, normalDownloadUrl, thunderDl, userInfo;
            List<string> vipDownloadUrls;
            string imageUrl = BLL.ParseVerifyImageUrl(BLL.BaseServerUrl + first.LinkUrl, true, out softInfo, out fileId, out errMsg,
                out normalDownloadUrl, out thunderDl, out userInfo, out vipDownloadUrls);
            Console.WriteLine(softInfo + "：" + errMsg);
            BLL.DownloadImage(imageUrl).Save("vfcode.png", ImageFormat.Png);
            Console.Write("请输入 vfcode.png 中的验证码：");
            // The link values set by ParseVerifyImageUrl are overwritten by the ones returned for
            // the typed code.
            BLL.ParseFileDlUrl(fileId, Console.ReadLine(), out normalDownloadUrl, out thunderDl);
            Console.WriteLine("普通下载：" + normalDownloadUrl);
            Console.WriteLine("迅雷下载：" + thunderDl);
        }
    }
}
