/*
 * Provides static helpers that run SQL through OLE DB, render result sets as JSON-style text,
 * build paging queries, and walk parent/child id columns. Every execute method builds its own
 * connection from the shared connString via createConn, attaches parameters, and closes the
 * connection itself. The exception is ExcuteDataReader, which leaves closing to the reader.
 * GetSubIds and GetPTableList reuse one open connection across repeated queries. ResetPath only
 * affects connections created after it runs, and only its first call changes the string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace PriroTia
{
    //连接数据库服务器通用类
    public class DataAccess
    {
        /// <summary>
        /// Set by the first ResetPath call, so later calls leave the connection string alone.
        /// </summary>
        private static bool IsResetPath = false;

        //数据库连接字符串
        protected static string connString = "Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + Path.GetFullPath("cache.mdb");

        /// <summary>
        /// The default data source is cache.mdb, resolved against the process's current directory
        /// when the class is first used. realPath is inserted exactly as given, with no resolution.
        /// </summary>
        public static void ResetPath(string realPath)
        {
            if (!IsResetPath)
            {
                connString = "Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + realPath;
                IsResetPath = true;
            }
        }

        //创建一个连接
        public static IDbConnection createConn()
        {
            // Returns a new, unopened connection each time; the caller opens and closes it.
            return new OleDbConnection(connString);
        }
        public static IDataParameter CreateParameter(string name, object value)
        {
            return new OleDbParameter(name, value);
        }
        /// <summary>
        /// OleDbCommand binds parameters by position, so the array order must match the placeholder
        /// order in the SQL. An empty params call adds nothing.
        /// </summary>
        public static void addParameterToCommand(IDbCommand cmd, IDataParameter[] parameters)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                cmd.Parameters.Add(parameters[i]);
            }
        }

        // 返回影响行数
        public static int ExcuteRowCount(string sql, params IDataParameter[] paras)
        {
            IDbConnection conn = createConn();
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            conn.Open();

            addParameterToCommand(cmd, paras);

            int rowCount = cmd.ExecuteNonQuery();
            conn.Close();
            return rowCount;
        }
        // 返回只读、向前的结果集datareader
        public static IDataReader ExcuteDataReader(string sql, params IDataParameter[] paras)
        {
            IDbConnection conn = createConn();
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            conn.Open();

            addParameterToCommand(cmd, paras);

            // CloseConnection ties the connection's lifetime to the reader, so the caller must
            // close the reader; ReaderToJSON does this.
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
        // 返回只读、向前的结果集dataReader -> JSON字符串
        public static string ExcuteJSON(string sql, params IDataParameter[] paras)
        {
            return ReaderToJSON(ExcuteDataReader(sql, paras));
        }
        // 返回只读、向前的结果集dataReader -> JSON字符串
        public static string ReaderToJSON(IDataReader reader)
        {
            // Defaults to writing the fields header around the data array.
            return ReaderToJSON(reader, true);
        }
        // 返回只读、向前的结果集dataReader -> JSON字符串
        public static string ReaderToJSON(IDataReader reader, bool haveFieldsSchema)
        {
            // For columns ID and Name and one row (1, a"b), the output is { fields: ["ID",
            // "Name"], data: [{"ID": 1, "Name": "a\"b"}]} with CRLF breaks. The keys fields and
            // data are written unquoted, and without the header only the bracketed row array is
            // produced.
            StringBuilder json = new StringBuilder();
            int columns = reader.FieldCount;
            // The schema table has one row per result column in ordinal order, and its first
            // column holds the column name.
            DataTable fields = reader.GetSchemaTable();
            List<string> fieldNames = new List<string>();
            if (haveFieldsSchema)
            {
                #region
                json.Append("{ \r\n");
                json.Append(" fields: [");
                for (int i = 0; i < columns; i++)
                {
                    string field = fields.Rows[i][0].ToString();
                    // Names pass through the same escaping as values, so they come out quoted and
                    // can be reused directly as row keys.
                    field = dealSqlValue2String(field);
                    fieldNames.Add(field);
                    json.Append(field);
                    if (i < columns - 1)
                    {
                        json.Append(", ");
                    }
                }
                json.Append("], \r\n");
                json.Append(" data:");
                #endregion
            }
            else
            {
                // Names are still needed for the row keys even when no header is written.
                for (int i = 0; i < columns; i++)
                {
                    string field = fields.Rows[i][0].ToString();
                    field = dealSqlValue2String(field);
                    fieldNames.Add(field);
                }
            }

            json.Append(" [");
            // The separator is written before every row except the first, so an empty result
            // yields just [].
            bool first_row = true;
            while (reader.Read())
            {
                if (!first_row)
                {
                    json.Append(", \r\n");
                }
                first_row = false;
                json.Append("{");
                for (int i = 0; i < columns; i++)
                {
                    json.Append(fieldNames[i]);
                    json.Append(": ");
                    json.Append(dealSqlValue2String(reader.GetValue(i)));
                    if (i < columns - 1)
                    {
                        json.Append(", ");
                    }
                }
                json.Append("}");
            }
            json.Append("]");
            if (haveFieldsSchema)
            {
                json.Append("}");
            }
            // Closing the reader also closes the connection opened by ExcuteDataReader.
            reader.Close();
            return json.ToString();
        }
        /// <summary>
        /// DBNull and null become bare null, and int, long and decimal are written unquoted. Every
        /// other type, such as double 3.5, true or a DateTime, is quoted via ToString, giving "3.5"
        /// or "True".
        /// </summary>
        private static string dealSqlValue2String(object value)
        {
            if (value is DBNull || value == null)
            {
                return "null";
            }
            else
            {
                if (value is int || value is long || value is decimal)
                {
                    return value.ToString();
                }
                else
                {
                    string s = value.ToString();
                    // Backslashes are doubled first so the backslashes added by the later
                    // replacements are not doubled again.
                    s = s.Replace("\\", "\\\\");
                    s = s.Replace("\"", "\\\"");
                    s = s.Replace("\r", "\\r");
                    s = s.Replace("\n", "\\n");
                    return "\"" + s + "\"";
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no rows.
        /// </summary>
        public static object ExecuteScalar(string sql, params IDataParameter[] paras)
        {
            IDbConnection conn = createConn();
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            conn.Open();

            addParameterToCommand(cmd, paras);

            object val = cmd.ExecuteScalar();
            conn.Close();
            return val;
        }

        /// <summary>
        /// Has a side effect: runs a count query and stores it in pager.ItemCount. pager.Index is
        /// 1-based, and OrderType true means ascending on pkField. For later pages it finds the key
        /// boundary of all earlier rows and filters past it, so pkField must be unique and
        /// orderable.
        /// </summary>
        public static string CreatePagerSqlString(string tableName, string getFields, string where, string pkField, Pager pager)
        {
            if (string.IsNullOrEmpty(tableName)) tableName = "[table1]";
            if (string.IsNullOrEmpty(getFields)) getFields = "*";
            if (string.IsNullOrEmpty(where)) where = "1=1";
            if (string.IsNullOrEmpty(pkField)) pkField = "ID";

            string sql;
            //首先将查询的总记录数返回
            string countsql = "SELECT COUNT(*) FROM " + tableName + " WHERE " + where;
            object countobj = ExecuteScalar(countsql);
            // The unboxing cast needs the provider to return COUNT(*) as a 32-bit integer.
            pager.ItemCount = (int)countobj;

            //如果是第一页，就不用子查询，速度会快很多
            if (pager.Index == 1)
            {
                // An empty string after pkField leaves the default ascending order, while false
                // appends desc.
                sql = "SELECT TOP " + pager.Size + " " + getFields + " FROM " + tableName + " WHERE " + where + " order by " + pkField + " " + (pager.OrderType ? "" : "desc");
            }
            else
            {
                // Number of rows on all earlier pages, for example Size 10 and Index 3 give 20.
                int everpagesize = pager.Size * (pager.Index - 1);
                if (pager.OrderType)
                {
                    // For the ascending case with 20 earlier rows whose largest ID is 57, the next
                    // query selects TOP 10 where ID>57.
                    sql = "SELECT MAX(" + pkField + ") FROM (" + "SELECT TOP " + everpagesize + " " + pkField + "  FROM " + tableName + " WHERE " + where + " order by " + pkField + ") as _t";

                    object obj = ExecuteScalar(sql);
                    sql = "SELECT TOP " + pager.Size + " " + getFields + " FROM " + tableName + " WHERE " + pkField + ">" + obj + " and (" + where + ") order by " + pkField;
                }
                else
                {
                    // Mirrors the ascending case: the smallest key among the first rows in
                    // descending order becomes the upper bound.
                    sql = "SELECT MIN(" + pkField + ") FROM (" + "SELECT TOP " + everpagesize + " " + pkField + "  FROM " + tableName + " WHERE " + where + " order by " + pkField + " desc" + ") as _t";

                    object obj = ExecuteScalar(sql);
                    sql = "SELECT TOP " + pager.Size + " " + getFields + " FROM " + tableName + " WHERE " + pkField + "<" + obj + " and (" + where + ") order by " + pkField + " desc";
                }
            }
            return sql;
        }


        /// <summary>
        /// Walks the tree level by level: each query fetches the children whose parent is in the
        /// current level, and those ids form the next IN list. For 1 with children 2 and 3, and 4
        /// under 2, the lists are (1), (2,3), (4), then empty, returning "1,2,3,4". It stops when a
        /// level is empty or when any already-seen id appears again.
        /// </summary>
        public static string GetSubIds(int id, string tableName, string idField, string pidField)
        {
            List<int> idList = new List<int>(10);
            StringBuilder ids = new StringBuilder();
            ids.Append(id);
            string sql = "SELECT " + idField + "," + pidField + " FROM " + tableName + " WHERE " + pidField + " in ";

            IDbConnection conn = createConn();
            conn.Open();
            IDbCommand cmd = conn.CreateCommand();

            int pid = id;
            bool select2 = false;
            do
            {
                cmd.CommandText = sql + "(" + ids.ToString() + ")";
                IDataReader reader = cmd.ExecuteReader();
                // The level text has already been sent, so it is cleared to collect the next
                // level.
                ids.Length = 0;
                while (reader.Read())
                {
                    pid = reader.GetInt32(0);
                    if (!idList.Contains(pid))
                    {
                        idList.Add(pid);
                        ids.Append(pid);
                        ids.Append(",");
                    }
                    else
                    {
                        select2 = true;
                    }
                }
                reader.Close();
				if (ids.Length > 0) 
				{
					// Drops the trailing comma; an empty level stays empty and ends the loop.
					ids.Length -= 1;
				}
            } while (ids.Length > 0 && !select2);
            conn.Close();

            StringBuilder retStr = new StringBuilder();
            retStr.Append(id);
            retStr.Append(",");
            for (int i = 0; i < idList.Count; i++)
            {
                retStr.Append(idList[i]);
                retStr.Append(",");
            }
            // The string always holds at least id and one comma, so trimming one character is
            // always valid.
            retStr.Length -= 1;
            return retStr.ToString();
        }

        /// <summary>
        /// Follows parent links upward from id, one row per query, until the parent is not
        /// positive, the row is missing or an id repeats. It does not run the returned SQL text.
        /// For 4 with parent 2, 2 with parent 1 and 1 with parent 0, it returns an IN list of
        /// (0,1,2,4).
        /// </summary>
        public static string GetPTableList(int id, string tableName, string idField, string pidField, string selectFields)
        {
            List<int> idList = new List<int>(10);

            string sql1 = "SELECT " + idField + "," + pidField + " FROM " + tableName + " WHERE " + idField + "=";

            IDbConnection conn = createConn();
            conn.Open();
            IDbCommand cmd = conn.CreateCommand();

            int pid = id;
            int superID = 0;
            bool select2 = false;
            do
            {
                // Reset on each pass so that a missing row ends the loop.
                superID = 0;
                cmd.CommandText = (sql1 + pid);
                IDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    pid = reader.GetInt32(0);
                    superID = reader.GetInt32(1);
                    if (!idList.Contains(pid))
                    {
                        idList.Add(pid);
                    }
                    else
                    {
                        select2 = true;
                    }
                    pid = superID;
                }
                reader.Close();
            } while (superID > 0 && !select2);
            conn.Close();

            // Reversed so the ids are listed from the topmost ancestor down to id.
            idList.Reverse();

            StringBuilder retStr = new StringBuilder();
            // The leading 0 keeps the IN list valid when no row was found, giving in (0) after the
            // trim.
            retStr.Append("SELECT " + selectFields + " FROM " + tableName + " WHERE " + idField + " in (0,");
            for (int i = 0; i < idList.Count; i++)
            {
                retStr.Append(idList[i]);
                retStr.Append(",");
            }
            retStr.Length -= 1;
            retStr.Append(")");
            return retStr.ToString();
        }
    }
}
