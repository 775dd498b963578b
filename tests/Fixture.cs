using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PriroTia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriroTia.Tests
{
    //BLL 和 DataAccess 都是静态的：所有测试共用一个临时目录、一个 cache.mdb 和一个站点替身
    static class Fixture
    {
        public static string Dir;
        public static string DbPath;
        static CtfileSite.Site site;

        static Fixture()
        {
            Dir = Path.Combine(Path.GetTempPath(), "prirotia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            string sqlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache.sql");
            // With the working directory moved, relative files such as cache.mdb go to Dir, where
            // the DataAccess test checks that none was created.
            Environment.CurrentDirectory = Dir;
            DbPath = Path.Combine(Dir, "other.mdb");
            DataAccess.ResetPath(DbPath);
            foreach (string sql in File.ReadAllText(sqlFile).Split(';'))
            {
                if (sql.Trim().Length > 0)
                    DataAccess.ExcuteRowCount(sql);
            }
        }

        public static void Db()
        {
            DataAccess.ExcuteRowCount("delete from PathAndFile");
            DataAccess.ExcuteRowCount("delete from UserPath");
            DataAccess.ExcuteRowCount("delete from AppConfig");
        }

        //共享目录：根目录下 2 个子目录和 120 个文件，超过一页（100 条）
        public static void Site()
        {
            Db();
            // Tables are emptied on every call, but the share and server are built only once and
            // then reused.
            if (site != null)
                return;
            string share = Path.Combine(Dir, "share");
            Directory.CreateDirectory(Path.Combine(share, "docs"));
            Directory.CreateDirectory(Path.Combine(share, "music", "deep"));
            File.WriteAllText(Path.Combine(share, "docs", "Manual.PDF"), "pdf");
            File.WriteAllText(Path.Combine(share, "music", "deep", "song.mp3"), "mp3");
            for (int i = 0; i < 120; i++)
                File.WriteAllText(Path.Combine(share, "f" + i.ToString("000") + ".txt"), new string('x', i));
            // Binding to port 0 lets the OS pick a free port, which is released and then given to
            // the site.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            site = new CtfileSite.Site(port, share, "alice", "secret", "1234");
            site.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }
    }
}
