using System;
using System.IO;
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

        static Fixture()
        {
            Dir = Path.Combine(Path.GetTempPath(), "prirotia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            string sqlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache.sql");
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
    }
}
