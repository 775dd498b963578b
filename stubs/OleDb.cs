// Stand-in for the Jet OLE DB provider (Provider=Microsoft.Jet.OleDb.4.0), which Mono lacks:
// the file named by Data Source= is opened as an SQLite database through Mono.Data.Sqlite, and
// Jet's SQL as DataAccess and BLL write it (positional ?, SELECT TOP n, InStr, LCase) runs there.
using System.Collections;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbConnection : IDbConnection
    {
        SqliteConnection conn;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(InStrFunction));
            SqliteFunction.RegisterFunction(typeof(LCaseFunction));
        }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
            Match m = Regex.Match(connectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase);
            //Jet 允许在读的同时写入：WAL 模式下读不阻塞写
            conn = new SqliteConnection("Data Source=" + m.Groups[1].Value + ";Journal Mode=WAL");
        }

        public string ConnectionString { get; set; }
        /// <summary>
        /// This is fixed at 0 and the connection string's timeout is ignored, unlike OleDb, where
        /// the default is 15 seconds.
        /// </summary>
        public int ConnectionTimeout { get { return 0; } }
        public string Database { get { return conn.Database; } }
        public ConnectionState State { get { return conn.State; } }
        public IDbTransaction BeginTransaction() { return conn.BeginTransaction(); }
        public IDbTransaction BeginTransaction(IsolationLevel il) { return conn.BeginTransaction(il); }
        public void ChangeDatabase(string databaseName) { conn.ChangeDatabase(databaseName); }
        public void Open() { conn.Open(); }
        public void Close() { conn.Close(); }
        public void Dispose() { conn.Dispose(); }

        public IDbCommand CreateCommand()
        {
            OleDbCommand cmd = new OleDbCommand(conn.CreateCommand());
            cmd.Connection = this;
            return cmd;
        }
    }

    internal class OleDbCommand : IDbCommand
    {
        SqliteCommand cmd;
        OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand(SqliteCommand cmd)
        {
            this.cmd = cmd;
        }

        public IDbConnection Connection { get; set; }
        /// <summary>
        /// Transaction, CommandTimeout and CommandType are stored but never handed to the SQLite
        /// command. OleDb would throw InvalidOperationException when a pending transaction is not
        /// set here, and this stub does not.
        /// </summary>
        public IDbTransaction Transaction { get; set; }
        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; }
        public UpdateRowSource UpdatedRowSource { get; set; }
        public IDataParameterCollection Parameters { get { return parameters; } }
        /// <summary>
        /// OleDb returns a new OleDbParameter here, but this stub throws, so parameters must be
        /// built with the constructor below.
        /// </summary>
        public IDbDataParameter CreateParameter() { throw new NotSupportedException(); }
        public void Prepare() { }
        public void Cancel() { cmd.Cancel(); }
        public void Dispose() { cmd.Dispose(); }
        public int ExecuteNonQuery() { return Prepared().ExecuteNonQuery(); }
        public IDataReader ExecuteReader() { return Prepared().ExecuteReader(); }
        public IDataReader ExecuteReader(CommandBehavior behavior) { return Prepared().ExecuteReader(behavior); }

        //Jet 的 Long 是 Int32
        public object ExecuteScalar()
        {
            object value = Prepared().ExecuteScalar();
            return value is long ? (object)(int)(long)value : value;
        }

        //参数按位置绑定到 ?，每次执行时取当前的 Value
        SqliteCommand Prepared()
        {
            cmd.CommandText = TopToLimit(CommandText);
            cmd.Parameters.Clear();
            foreach (IDataParameter p in parameters)
            {
                SqliteParameter sp = new SqliteParameter();
                sp.Value = p.Value;
                cmd.Parameters.Add(sp);
            }
            return cmd;
        }

        //SELECT TOP n ... 改为 SELECT ... LIMIT n，子查询也一样
        static string TopToLimit(string sql)
        {
            MatchCollection tops = Regex.Matches(sql, @"\bSELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            for (int i = tops.Count - 1; i >= 0; i--)
            {
                Match m = tops[i];
                int start = m.Index + m.Length;
                int end = start;
                int depth = 0;
                bool quoted = false;
                for (; end < sql.Length; end++)
                {
                    char c = sql[end];
                    if (c == '\'')
                        quoted = !quoted;
                    else if (!quoted && c == '(')
                        depth++;
                    else if (!quoted && c == ')' && depth-- == 0)
                        break;
                }
                sql = sql.Substring(0, m.Index) + "SELECT " + sql.Substring(start, end - start) + " LIMIT " + m.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }
    }

    internal class OleDbParameter : IDataParameter
    {
        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; }
        /// <summary>
        /// This is fixed at true and cannot be set, whereas OleDbParameter defaults to false and is
        /// settable.
        /// </summary>
        public bool IsNullable { get { return true; } }
        public string ParameterName { get; set; }
        public string SourceColumn { get; set; }
        public DataRowVersion SourceVersion { get; set; }
        public object Value { get; set; }
    }

    internal class OleDbParameterCollection : ArrayList, IDataParameterCollection
    {
        public object this[string parameterName]
        {
            // An unknown name gives index -1, so ArrayList throws ArgumentOutOfRangeException,
            // where OleDb throws IndexOutOfRangeException. Add accepts any object, unlike OleDb,
            // which requires an OleDbParameter.
            get { return this[IndexOf(parameterName)]; }
            set { this[IndexOf(parameterName)] = value; }
        }

        public bool Contains(string parameterName) { return IndexOf(parameterName) >= 0; }
        public void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }

        public int IndexOf(string parameterName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (((IDataParameter)this[i]).ParameterName == parameterName)
                    return i;
            }
            return -1;
        }
    }

    //InStr(start, text, sought, compare)：compare 为 0 时区分大小写，找不到时为 0
    [SqliteFunction(Name = "InStr", Arguments = 4, FuncType = FunctionType.Scalar)]
    internal class InStrFunction : SqliteFunction
    {
        /// <summary>
        /// Only four-argument calls are registered, so Jet's shorter InStr(text, sought) form finds
        /// no SQLite function.
        /// </summary>
        public override object Invoke(object[] args)
        {
            if (args[1] is DBNull || args[2] is DBNull)
                return DBNull.Value;
            string text = Convert.ToString(args[1]);
            int start = Convert.ToInt32(args[0]) - 1;
            if (start > text.Length)
                return 0;
            StringComparison sc = Convert.ToInt32(args[3]) == 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return text.IndexOf(Convert.ToString(args[2]), start, sc) + 1;
        }
    }

    [SqliteFunction(Name = "LCase", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class LCaseFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0] is DBNull ? args[0] : Convert.ToString(args[0]).ToLower();
        }
    }
}
