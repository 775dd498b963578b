/*
 * Tests the Json parser and JSONObject, plus SqlAnalyzer, whose SqlGrammerException the JSON
 * parser also throws on bad input. The checks cover nested arrays, escapes, numbers and bare
 * words, culture-independent numbers, and compact or indented output. They also cover indexer
 * errors and how SqlAnalyzer splits INSERT and SELECT statements, including a WHERE chain.
 */
using System.Collections.Generic;
using Json;
using Xunit;

namespace PriroTia.Tests
{
    public class JsonTests
    {
        [Fact]
        public void ParseReadsObjectsArraysEscapesNumbersAndBareWords()
        {
            JSONObject js = JSONParser.Parse("{\"a\":[1,[2,3],{'b':'x'}],\"s\":\"q\\\"\\n\\/\\u4e2d\",\"n\":-1.5,\"t\":true,\"z\":null,\"e\":[true],\"o\":{},\"f\":false}");
            // Arrays become JSONObjects keyed "0", "1" and so on, and Length counts their items.
            Assert.Equal(3, js["a"].Length);
            Assert.Equal(1.0, js["a"]["0"].BaseValue);
            Assert.Equal(3.0, js["a"]["1"]["1"].BaseValue);
            Assert.Equal("x", js["a"]["2"]["b"].BaseValue);
            Assert.Equal("q\"\n/中", js["s"].BaseValue);
            Assert.Equal(-1.5, js["n"].BaseValue);
            Assert.Equal(true, js["t"].BaseValue);
            Assert.Equal(false, js["f"].BaseValue);
            Assert.Null(js["z"].BaseValue);
            Assert.Equal(1, js["e"].Length);
            Assert.Equal(0, js["o"].Length);
            Assert.Equal(0, JSONParser.Parse("{}").Length);
            Assert.Contains("\"t\":true,", js.ToJson(false));
        }

        [Fact]
        public void NumbersReadAndWriteUnderACommaCulture()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma, yet 1.5 must parse and write with '.'.
            // The culture is restored in finally because the thread's setting would otherwise leak
            // into later tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                JSONObject js = JSONParser.Parse("{\"n\":1.5}");
                Assert.Equal(1.5, js["n"].BaseValue);
                Assert.Equal("{\"n\":1.5}", js.ToJson(false));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ParseWithoutClosingBracketThrows()
        {
            // A missing comma between members or items throws instead of being skipped.
            Assert.Throws<SqlAnalyzer.SqlGrammerException>(() => JSONParser.Parse("{\"a\":1 \"b\":2}"));
            Assert.Throws<SqlAnalyzer.SqlGrammerException>(() => JSONParser.Parse("[1,2 3]"));
        }

        [Fact]
        public void JsonObjectBuildsAndWritesJson()
        {
            JSONObject js = new JSONObject();
            js["s"] = new JSONObject("a\"b\\c\nd");
            JSONObject arr = new JSONObject();
            // Add stores each value under the next index key, which is why the array is written as
            // an object with keys "0" and "1".
            arr.Add(new JSONObject(1));
            arr.Add(new JSONObject(null));
            js["arr"] = arr;
            Assert.Equal(2, js.Length);
            Assert.Equal(new List<object> { 1, null }, arr.ToArray());
            Assert.Equal("{\"s\":\"a\\\"b\\\\c\\nd\",\"arr\":{\"0\":1,\"1\":null}}", js.ToJson(false));
            // Indented output uses CRLF and two spaces per level, and parsing it back restores the
            // original string.
            Assert.Equal("{\r\n  \"s\": \"a\\\"b\\\\c\\nd\",\r\n  \"arr\": {\r\n    \"0\": 1,\r\n    \"1\": null\r\n  }\r\n}", js.ToJson(true));
            Assert.Equal("a\"b\\c\nd", JSONParser.Parse(js.ToJson(true))["s"].BaseValue);
        }

        [Fact]
        public void JsonObjectIndexerRejectsUnknownKeysAndBaseValues()
        {
            // A missing key, or any key on a plain value, throws ArgumentException; a plain value
            // reports Length -1.
            Assert.Throws<System.ArgumentException>(() => new JSONObject()["none"]);
            Assert.Throws<System.ArgumentException>(() => new JSONObject(1)["x"]);
            Assert.Equal(-1, new JSONObject(1).Length);
        }

        [Fact]
        public void SqlAnalyzerReadsInsert()
        {
            // Bracketed and dotted table names and quoted values with doubled quotes are kept
            // verbatim, brackets and quotes included.
            SqlAnalyzer sa = new SqlAnalyzer("insert into dbo.[my table] ([a], b) values (1, 'x''y')");
            Assert.False(sa.HasError);
            Assert.Equal("INSERT", sa.ActionName);
            Assert.Equal("dbo.[my table]", sa.TableName);
            Assert.Equal(new List<string> { "[a]", "b" }, sa.FieldNames);
            Assert.Equal(new List<string> { "1", "'x''y'" }, sa.FieldValues);
            // The table is named after the statement's table; row 0 holds the field names and row
            // 1 the raw values, one column per field.
            System.Data.DataTable dt = sa.CreateKVTable();
            Assert.Equal("dbo.[my table]", dt.TableName);
            Assert.Equal("b", dt.Rows[0][1]);
            Assert.Equal("'x''y'", dt.Rows[1][1]);
        }

        [Fact]
        public void SqlAnalyzerInsertErrors()
        {
            // The same instance is reused through Analysis. Each bad statement sets HasError: a
            // missing INTO, a misspelt VALUES, two fields against one value (reported as "(2:1)"),
            // and a missing field list.
            SqlAnalyzer sa = new SqlAnalyzer("insert t (a) values (1)");
            Assert.True(sa.HasError);
            Assert.Contains("INTO", sa.ErrorMsg);
            sa.Analysis("insert into t (a) vals (1)");
            Assert.True(sa.HasError);
            Assert.Contains("values", sa.ErrorMsg);
            sa.Analysis("insert into t (a, b) values (1)");
            Assert.True(sa.HasError);
            Assert.Contains("(2:1)", sa.ErrorMsg);
            sa.Analysis("insert into t values (1)");
            Assert.True(sa.HasError);
        }

        [Fact]
        public void SqlAnalyzerReadsSelectAndWhereChain()
        {
            // count(...) sets IsAggregateFunction. The WHERE chain is a linked list in which IsAnd
            // tells whether the link to the next condition is AND, so y (followed by or) and the
            // last node m show False.
            SqlAnalyzer sa = new SqlAnalyzer("select count(id), a+b from users where x = 1 and y > 2 or z < 3 and n like '%k%' and m notlike 'j'");
            Assert.False(sa.HasError);
            Assert.True(sa.IsAggregateFunction);
            Assert.Equal(new List<string> { "count(id)", "a+b" }, sa.FieldValues);
            Assert.Equal("users", sa.TableName);
            Assert.StartsWith("x = 1", sa.Where.Trim());
            SqlAnalyzer.WhereInfo w = sa.WhereObject;
            var seen = new List<string>();
            for (; w != null; w = w.NextWhere)
                seen.Add(w.LeftValue + " " + w.Operater + " " + w.RightValue + " " + w.IsAnd);
            Assert.Equal(new List<string> {
                "x Equare 1 True", "y BigThan 2 False", "z SmallThan 3 True", "n Contain '%k%' True", "m NotContain 'j' False" }, seen);

            sa.Analysis("SELECT * FROM t");
            Assert.Equal(new List<string> { "*" }, sa.FieldValues);
            Assert.Equal("t", sa.TableName);
            Assert.False(sa.IsAggregateFunction);

            // >=, <= and <> are read as single operators, and '-' or '/' stays inside a field or
            // value, as "a-b" and "a-2" show.
            sa.Analysis("select a/b, a-b from t where x >= 1 and y <= a-2 and z <> 3 and k > 4");
            Assert.False(sa.HasError);
            Assert.Equal(new List<string> { "a/b", "a-b" }, sa.FieldValues);
            seen.Clear();
            for (w = sa.WhereObject; w != null; w = w.NextWhere)
                seen.Add(w.LeftValue + " " + w.Operater + " " + w.RightValue);
            Assert.Equal(new List<string> { "x BigOrEquare 1", "y SmallOrEquare a-2", "z NotEquare 3", "k BigThan 4" }, seen);
        }

        [Fact]
        public void SqlAnalyzerRejectsBadSql()
        {
            // Two words without a comma only set HasError, while a DELETE statement throws, and
            // readNumber throws on a second decimal point.
            Assert.True(new SqlAnalyzer("select a b").HasError);
            Assert.Throws<SqlAnalyzer.SqlGrammerException>(() => new SqlAnalyzer("delete from t"));
            int end;
            Assert.Throws<SqlAnalyzer.SqlGrammerException>(() => SqlAnalyzer.readNumber("1.2.3", 0, out end));
        }
    }
}
