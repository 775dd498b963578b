/*
 * Tests DataAccess against the database file that Fixture set with ResetPath, covering positional
 * parameters, scalar results, readers, JSON output, paging SQL and parent/child tree queries. Each
 * test starts from emptied tables and the tests run one at a time, so counts and ids are
 * predictable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Json;
using Xunit;

namespace PriroTia.Tests
{
    public class DataAccessTests
    {
        public DataAccessTests()
        {
            Fixture.Db();
        }

        [Fact]
        public void ExecutesWithPositionalParametersInTheResetFile()
        {
            // Parameters bind by position: the names @p1 or @url need not match anything, since
            // the SQL uses bare '?' markers.
            Assert.Equal(1, DataAccess.ExcuteRowCount("insert into UserPath(Url, FullPath) values (?, ?)",
                DataAccess.CreateParameter("@p1", "/u/marker"), DataAccess.CreateParameter("@p2", "~")));
            Assert.Equal(1, DataAccess.ExecuteScalar("select count(*) from UserPath where Url=?", DataAccess.CreateParameter("@url", "/u/marker")));
            // An aggregate over an empty table gives DBNull, while a query that returns no row
            // gives null.
            Assert.Equal(DBNull.Value, DataAccess.ExecuteScalar("select max(id) from PathAndFile"));
            Assert.Null(DataAccess.ExecuteScalar("select id from UserPath where Url=?", DataAccess.CreateParameter("@url", "/u/none")));
            IDataReader reader = DataAccess.ExcuteDataReader("select Url, FullPath from [UserPath] where FullPath=?", DataAccess.CreateParameter("@p", "~"));
            Assert.True(reader.Read());
            Assert.Equal("/u/marker", reader["Url"] as string);
            Assert.False(reader.Read());
            reader.Close();
            // Data lands in the file given to ResetPath, and no cache.mdb appears in the working
            // directory.
            Assert.True(File.Exists(Fixture.DbPath));
            Assert.False(File.Exists(Path.Combine(Fixture.Dir, "cache.mdb")));
        }

        [Fact]
        public void ReaderToJsonWritesFieldsAndRows()
        {
            // The value mixes a backslash, quotes and a newline, so the JSON writer must escape
            // them and the parser must restore them. The second row leaves FullPath null, which
            // comes back as a null value.
            DataAccess.ExcuteRowCount("insert into UserPath(Url, FullPath) values ('/u/1', ?)", DataAccess.CreateParameter("@p", "~\\new\"a\"\n"));
            DataAccess.ExcuteRowCount("insert into UserPath(Url) values ('/u/2')");
            // The output holds "fields" with the column names and "data" keyed by row index
            // strings. ReaderToJSON with false is expected to give the rows keyed by index at the
            // top level.
            JSONObject js = JSONParser.Parse(DataAccess.ExcuteJSON("select Url, FullPath from UserPath order by id"));
            Assert.Equal(new List<object> { "Url", "FullPath" }, js["fields"].ToArray());
            Assert.Equal("~\\new\"a\"\n", js["data"]["0"]["FullPath"].BaseValue);
            Assert.Null(js["data"]["1"]["FullPath"].BaseValue);
            js = JSONParser.Parse(DataAccess.ReaderToJSON(DataAccess.ExcuteDataReader("select Url from UserPath order by id"), false));
            Assert.Equal("/u/2", js["1"]["Url"].BaseValue);
        }

        [Fact]
        public void CreatePagerSqlStringPagesBothWays()
        {
            for (int i = 1; i <= 10; i++)
                DataAccess.ExcuteRowCount("insert into UserPath(Url) values (?)", DataAccess.CreateParameter("@p", "/u/" + i));
            // Ten matching rows at three per page: ascending page 2 is /u/4 to /u/6, and
            // descending page 2 counts down from id 10, giving /u/7, /u/6 and /u/5.
            Pager pager = new Pager();
            pager.Size = 3;
            pager.Index = 1;
            Assert.Equal(new[] { "/u/1", "/u/2", "/u/3" }, Page(pager));
            // ItemCount becomes the total of 10 matches, not the 3 rows on the page.
            Assert.Equal(10, pager.ItemCount);
            pager.Index = 2;
            Assert.Equal(new[] { "/u/4", "/u/5", "/u/6" }, Page(pager));
            pager.OrderType = false;
            Assert.Equal(new[] { "/u/7", "/u/6", "/u/5" }, Page(pager));
            pager.Index = 1;
            Assert.Equal(new[] { "/u/10", "/u/9", "/u/8" }, Page(pager));
        }

        static string[] Page(Pager pager)
        {
            // As the expected orders show, the fourth argument, id, is the column the pages are
            // ordered by; the filter is passed as raw SQL text.
            string sql = DataAccess.CreatePagerSqlString("UserPath", "Url", "Url like '/u/%'", "id", pager);
            List<string> urls = new List<string>();
            IDataReader reader = DataAccess.ExcuteDataReader(sql);
            while (reader.Read())
                urls.Add(reader.GetString(0));
            reader.Close();
            return urls.ToArray();
        }

        [Fact]
        public void TreeQueriesFollowParentsAndChildren()
        {
            // Ids 1 and 5 sit under 0, ids 2 and 4 under 1, and 3 under 2, while 6 points at a
            // missing parent 9 and 7 sits under 6.
            DataAccess.ExcuteRowCount("create table if not exists Tree (id INTEGER, pid INTEGER, name TEXT)");
            DataAccess.ExcuteRowCount("delete from Tree");
            DataAccess.ExcuteRowCount("insert into Tree values (1, 0, 'a'), (2, 1, 'b'), (3, 2, 'c'), (4, 1, 'd'), (5, 0, 'e'), (6, 9, 'f'), (7, 6, 'g')");
            // The start id comes first, then descendants level by level: 1, its children 2 and 4,
            // then 3; a leaf yields only itself.
            Assert.Equal("1,2,4,3", DataAccess.GetSubIds(1, "Tree", "id", "pid"));
            Assert.Equal("3", DataAccess.GetSubIds(3, "Tree", "id", "pid"));
            // The walk goes up from 3 through 2 and 1 to 0, and the list keeps the 0 where it
            // stops.
            string sql = DataAccess.GetPTableList(3, "Tree", "id", "pid", "name");
            Assert.Equal("SELECT name FROM Tree WHERE id in (0,1,2,3)", sql);
            Assert.Equal("a", DataAccess.ExecuteScalar(sql + " order by id"));
            // Running on a task with a ten-second wait makes an endless walk up the orphan chain
            // 7, 6, missing 9 fail the test instead of hanging it. The expected list stops at 6
            // and adds 0.
            System.Threading.Tasks.Task<string> orphan = System.Threading.Tasks.Task.Run(() => DataAccess.GetPTableList(7, "Tree", "id", "pid", "name"));
            Assert.True(orphan.Wait(10000));
            Assert.Equal("SELECT name FROM Tree WHERE id in (0,6,7)", orphan.Result);
        }
    }
}
