/*
 * Parses a small subset of SQL: INSERT INTO table (columns) VALUES (values), and SELECT
 * expressions FROM table with an optional WHERE chain. Analysis clears the instance state, reads
 * the first keyword and hands off to the INSERT or SELECT routine. Those routines walk the string
 * through the static readers, each of which takes a start index and returns the next position
 * through an out parameter, so the position is passed along from call to call. Results are kept in
 * instance fields exposed as properties. Structural INSERT/SELECT problems set HasError and
 * ErrorMsg, while unsupported statements and malformed tokens throw SqlGrammerException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace Json {
    /// <summary>
    /// One instance can be reused: each Analysis call clears the lists, the map, the WHERE chain
    /// and the flags before parsing. The readers are static and keep no state between calls.
    /// </summary>
    public class SqlAnalyzer {
        /// <summary>
        /// Thrown for unsupported statements, malformed tokens and WHERE syntax errors, so callers
        /// must catch it as well as check HasError.
        /// </summary>
        public class SqlGrammerException : Exception {
            public SqlGrammerException()
                : base() {
            }

            public SqlGrammerException( string message )
                : base( message ) {
            }
        }
        public class AggregateField {
            public string Name;

            public AggregateField( string name ) {
                Name = name;
            }
        }
        #region define variable
        /// <summary>
        /// Upper-cased first keyword of the statement, stored before the INSERT/SELECT check so the
        /// unsupported-statement message can include it.
        /// </summary>
        private string _actionName;
        private string _tableName;
        /// <summary>
        /// Raw text after the WHERE keyword, including its leading whitespace; null when the SELECT
        /// has no WHERE.
        /// </summary>
        private string _where;
        /// <summary>
        /// Head of the linked condition chain. It is recreated on every Analysis, so it is never
        /// null afterwards; without a WHERE it stays an empty node whose operator is None.
        /// </summary>
        private WhereInfo _whereInfo;
        /// <summary>
        /// Set with _errMsg for structural INSERT/SELECT errors; token-level problems throw
        /// instead.
        /// </summary>
        private bool _hasError;
        /// <summary>
        /// Passed by ref through readMutilExpValue while SELECT fields are read, so a single
        /// aggregate field makes the whole statement count as aggregate.
        /// </summary>
        private bool _isAggregateFunction = false; 
        private string _errMsg;
        /// <summary>
        /// Column name to value map built by loadKV for a well-formed INSERT.
        /// </summary>
        private Dictionary<string, string> _data;

        /// <summary>
        /// Matched case-sensitively against the text before the first '(' of an expression, so
        /// "COUNT(x)" is not recognised and "sumString" must be spelled exactly.
        /// </summary>
        public readonly static string[] AggregateFunctionNames = {
                         "count", "max", "min", "sum","sumString"};
        #endregion

        #region property
        public bool IsAggregateFunction {
            get {
                return _isAggregateFunction;
            }
        }
        /// <summary>
        /// Filled only by INSERT parsing, with column names in statement order.
        /// </summary>
        public List<string> FieldNames {
            get {
                return _fieldNames;
            }
        }
        /// <summary>
        /// For INSERT, the VALUES entries in order; for SELECT, the selected expressions, with "*"
        /// for a star.
        /// </summary>
        public List<string> FieldValues {
            get {
                return _fieldValues;
            }
        }
        public string ActionName {
            get { return _actionName; }
        }
        public string TableName {
            get { return _tableName; }
        }
        public string Where {
            get { return _where; }
        }
        /// <summary>
        /// Each node holds one comparison, and its IsAnd flag says how it joins the next node.
        /// </summary>
        public WhereInfo WhereObject {
            get { return _whereInfo; }
        }
        /// <summary>
        /// Only meaningful after Analysis; it reports structural errors, not exceptions.
        /// </summary>
        public bool HasError {
            get { return _hasError; }
        }
        public string ErrorMsg {
            get { return _errMsg; }
        }
        #endregion

        private List<string> _fieldNames = new List<string>();
        private List<string> _fieldValues = new List<string>();
        #region constructor
        public SqlAnalyzer() {
            _data = new Dictionary<string, string>();
        }
        /// <summary>
        /// Parses at once, so this constructor can throw SqlGrammerException.
        /// </summary>
        public SqlAnalyzer( string sql ) {
            _data = new Dictionary<string, string>();
            Analysis( sql );
        }        
        #endregion

        /// <summary>
        /// Resets every result field before parsing, so values from an earlier statement don't leak
        /// into this one. The keyword is upper-cased by readKeyword, so "select" and "SELECT" both
        /// work.
        /// </summary>
        public void Analysis( string sql ) {
            int index;
            _hasError = false;
            _isAggregateFunction = false;
            _where = null;
            _whereInfo = new WhereInfo();
            _fieldNames.Clear();
            _fieldValues.Clear();
            _data.Clear();
            // Leading whitespace is skipped; index ends on the character after the keyword, which
            // is not consumed.
            string firstWord = readKeyword( sql, 0, out index );
            _actionName = firstWord;
            if ( firstWord == "INSERT" ) {
                analysisInsert( sql, index );
            } else if ( firstWord == "SELECT" ) {
                analysisSelect( sql, index );
            } else {
                // Every other statement, including UPDATE and DELETE, ends here with an exception
                // rather than HasError.
                throw new SqlGrammerException( "不支持" + _actionName + "操作。" );
            }
        }

        /// <summary>
        /// Example: "INSERT INTO dbo.t (a, b) VALUES (1, 'x')" gives table "dbo.t", FieldNames [a,
        /// b], FieldValues ["1", "'x'"], and _data maps a to "1" and b to "'x'". String values keep
        /// their quotes.
        /// </summary>
        private void analysisInsert( string sql, int startIndex ) {
            string word;
            int index = startIndex;
            word = readKeyword( sql, index, out index );
            if ( word == "INTO" ) {
                char endChar;
                string fieldValue;
                // readDotObjectName consumes the character after the name and returns it in
                // endChar, so the column list must open with '(' directly after the table name.
                _tableName = readDotObjectName( sql, index, out index, out endChar );

                //读取字段名
                if ( endChar == '(' ) {
                    // Columns are read until the character after a name is not a comma; that
                    // character should be the closing ')'.
                    do {
                        string fieldName = readObjectName( sql, index, out index );
                        _fieldNames.Add( fieldName );
                        endChar = readSpecialChar( sql, index, out index );
                    } while ( endChar == ',' );
                    if ( endChar == ')' ) {
                        // Only VALUES leads on to value parsing; a SELECT here is accepted but
                        // reads nothing more.
                        word = readKeyword( sql, index, out index );
                        if ( word == "VALUES" ) {
                            endChar = readSpecialChar( sql, index, out index );
                            if ( endChar == '(' ) {
                                do {
                                    // Each value is a single token, so "VALUES (1+2)" reads "1",
                                    // then meets '+' rather than ',' or ')', and reports the '('
                                    // error.
                                    fieldValue = readExpValue( sql, index, out index );
                                    _fieldValues.Add( fieldValue );
                                    endChar = readSpecialChar( sql, index, out index );
                                } while ( endChar == ',' );
                                if ( endChar == ')' ) {
                                    // Runs only after the closing ')', and also checks that the
                                    // number of names equals the number of values.
                                    loadKV();
                                } else {
                                    _hasError = true;
                                    _errMsg = "insert 语句语法错误。'('不完整。";
                                }
                            }
                        } else if ( word == "SELECT" ) {

                        } else {
                            _hasError = true;
                            _errMsg = "insert 语句语法错误。无 values 关键字";
                        }
                    }
                } else {
                    _hasError = true;
                    _errMsg = "insert 语句语法错误。无字段列表";
                }
            } else {
                _hasError = true;
                _errMsg = "insert 语句语法错误。无 INTO 关键字";
            }
        }

        /// <summary>
        /// Example: "SELECT a, count(*) FROM t WHERE x = 1" gives FieldValues ["a", "count(*)"],
        /// table "t", Where " x = 1", and IsAggregateFunction true.
        /// </summary>
        private void analysisSelect( string sql, int startIndex ) {
            int index = startIndex;
            //读取要查询的字段名
            char endChar;
            string fieldValue;
            do {
                // readMutilExpValue puts its terminator back, so the readSpecialChar below sees
                // the comma, the star or the end.
                fieldValue = SqlAnalyzer.readMutilExpValue( sql, index, out index, ref _isAggregateFunction );
                // A bare "*" yields an empty expression because readMutilExpValue refuses to treat
                // a leading '*' as an operator; the star is then picked up here and stored as "*".
                if ( fieldValue != string.Empty ) _fieldValues.Add( fieldValue );
                endChar = readSpecialChar( sql, index, out index );
                if ( endChar == '*' ) {
                    _fieldValues.Add( "*" );
                    endChar = readSpecialChar( sql, index, out index );
                }
            } while ( endChar == ',' );

            //读取 from
            string word = readKeyword( sql, index, out index );
            // The keyword must follow the last field directly; anything else ends the SELECT with
            // HasError set.
            if ( word == "FROM" ) {

                //读取表名
                _tableName = readExpValue( sql, index, out index );
                // Only WHERE is acted on; any other keyword after the table name, or none at all,
                // leaves Where null and the WHERE chain empty.
                word = readKeyword( sql, index, out index );
                if ( word == "WHERE" ) {
                    //取出where条件
                    _where = sql.Substring( index );

                    // Starts right after the WHERE keyword, at the same position used for the raw
                    // Where text.
                    analysisWhere( sql, index );

                }
            } else {
                _hasError = true;
                _errMsg = "select 语句语法错误。无 from 关键字";
                return;
            }
        }

        /// <summary>
        /// Builds the chain from the head node. Example: "a &gt;= 5 AND name LIKE '%x%'" gives node
        /// 1 {a, BigOrEquare, 5, IsAnd true} linked to node 2 {name, Contain, '%x%'}. Parsing stops
        /// at the first word after a right value that is not AND or OR.
        /// </summary>
        private void analysisWhere( string sql, int startIndex ) {
            string word = null;
            int index = startIndex;
            char ch;
            WhereInfo now = _whereInfo;
            while ( true ) {
                // The left side may be an arithmetic expression; its terminator is put back so the
                // operator can be read next.
                now.LeftValue = readMutilExpValue( sql, index, out index );
                ch = readSpecialChar( sql, index, out index );
                // readSpecialChar consumes the operator symbol, so index is already past it here.
                if ( ch == '=' ) {
                    now.Operater = WhereOperater.Equare;
                    now.RightValue = readMutilExpValue( sql, index, out index );
                    word = readKeyword( sql, index, out index );

                } else if ( ch == '>' ) {
                    now.Operater = WhereOperater.BigThan;
                    // The second character of ">=", "<=" or "<>" is checked at the very next
                    // position, so the pair must be written without a space in between.
                    if ( index < sql.Length && sql[index] == '=' ) {
                        now.Operater = WhereOperater.BigOrEquare;
                        index++;
                    }
                    now.RightValue = readMutilExpValue( sql, index, out index );
                    word = readKeyword( sql, index, out index );
                } else if ( ch == '<' ) {
                    now.Operater = WhereOperater.SmallThan;
                    if ( index < sql.Length && sql[index] == '=' ) {
                        now.Operater = WhereOperater.SmallOrEquare;
                        index++;
                    } else if ( index < sql.Length && sql[index] == '>' ) {
                        now.Operater = WhereOperater.NotEquare;
                        index++;
                    }
                    now.RightValue = readMutilExpValue( sql, index, out index );
                    word = readKeyword( sql, index, out index );
                } else if ( ch == '\0' ) {
                    word = readKeyword( sql, index, out index );
                    if ( word == "LIKE" ) {
                        now.Operater = WhereOperater.Contain;
                        now.RightValue = readMutilExpValue( sql, index, out index );
                        word = readKeyword( sql, index, out index );
                    } else if ( word == "NOTLIKE" ) {
                        now.Operater = WhereOperater.NotContain;
                        now.RightValue = readMutilExpValue( sql, index, out index );
                        word = readKeyword( sql, index, out index );
                    } else {
                        throw new SqlGrammerException( word + "附近语法错误。" );
                    }
                } else {
                    // Any other symbol, such as '!' in "!=", ends up here with no message.
                    throw new SqlGrammerException();
                }

                // IsAnd stays false for OR, because false is the default for a new node. The flag
                // is set on the node before the connector, not on the new one.
                if ( word == "AND" || word == "OR" ) {
                    if ( word == "AND" ) now.IsAnd = true;
                    now.NextWhere = new WhereInfo();
                    now.NextWhere.PrevWhere = now;
                    now = now.NextWhere;
                } else {
                    break;
                }
            }
        }

        /// <summary>
        /// Assigning through the indexer means a duplicated column name keeps its last value
        /// instead of throwing.
        /// </summary>
        private void loadKV() {
            int nameLength = _fieldNames.Count;
            int valueLength = _fieldValues.Count;
            if ( nameLength == valueLength ) {
                for ( int i = 0; i < nameLength; i++ ) {
                    _data[_fieldNames[i]] = _fieldValues[i];
                }
            } else {
                _hasError = true;
                _errMsg = "insert 语句参数数目不对(" + nameLength + ":" + valueLength + ").";
            }
        }

        /// <summary>
        /// Builds a two-row table with columns F1..Fn, where n is the larger of the two list
        /// counts. Row 1 holds the field names and row 2 the field values. Example: names [a, b]
        /// and values [1] give columns F1, F2 and a second row with F2 unset.
        /// </summary>
        public DataTable CreateKVTable() {
            DataTable dt = new DataTable();
            dt.TableName = _tableName;
            int nameLength = _fieldNames.Count;
            int valueLength = _fieldValues.Count;
            int maxLength = nameLength;
            if ( maxLength < valueLength ) maxLength = valueLength;
            for ( int i = 0; i < maxLength; i++ ) {
                dt.Columns.Add( "F" + ( i + 1 ) );
            }
            // string[] passes as object[] through array covariance; the shorter list leaves its
            // later columns without a supplied value.
            dt.Rows.Add( _fieldNames.ToArray() );
            dt.Rows.Add( _fieldValues.ToArray() );
            return dt;
        }

        /// <summary>
        /// Reads one word: whitespace is skipped until the first letter, then letters and digits
        /// are collected until whitespace or a symbol. Example: "  INSERT INTO" from 0 returns
        /// "INSERT" with endIndex 8, on the space. The stopping character is not consumed, and a
        /// symbol or digit found first yields "" with the position unchanged.
        /// </summary>
        public static string readKeyword( string sql, int startIndex, out int endIndex ) {
            int isBegin = 0;
            StringBuilder sb = new StringBuilder();
            int index = startIndex;
            for ( ; index < sql.Length; index++ ) {
                char ch = sql[index];
                if ( ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t' ) {
                    if ( isBegin == 0 ) {
                        continue;
                    } else if ( isBegin == 1 ) {
                        break;
                    }
                } else {
                    if ( char.IsLetter( ch ) ) {
                        sb.Append( ch );
                        isBegin = 1;
                    } else if ( char.IsDigit( ch ) ) {
                        // A digit can continue a word but never start one, so number tokens are
                        // left for other readers.
                        if ( isBegin == 1 ) {
                            sb.Append( ch );
                        } else {
                            break;
                        }
                    } else {
                        //操作符、逗号、括号、结束
                        break;
                    }
                }
            }
            endIndex = index;
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Returns the next non-whitespace, non-letter character and steps past it, skipping //
        /// line comments on the way. If a letter or the end of input comes first, it returns '\0'
        /// and leaves endIndex on that letter (or at the length) without consuming it. Digits,
        /// quotes and '_' count as special characters here.
        /// </summary>
        public static char readSpecialChar( string sql, int startIndex, out int endIndex ) {
            char result = '\0';
            int index = startIndex;
            int isComment = 0;
            //InComment		2
            for ( ; index < sql.Length; index++ ) {
                char ch = sql[index];
                if ( isComment == 2 ) {
                    if ( ch == '\r' || ch == '\n' ) isComment = 0;
                    else continue;
                }
                if ( ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t' ) {
                    continue;
                } else {
                    // The first '/' of "//" moves to state 1 and the second to state 2, which
                    // skips up to the next line break.
                    if ( ch == '/' && ( isComment == 1 || index + 1 < sql.Length && sql[index + 1] == '/' ) ) {
                        if ( isComment == 0 ) isComment = 1;
                        else if ( isComment == 1 ) isComment = 2;
                    } else {
                        // Leaving the letter unconsumed lets callers detect a following keyword
                        // through a '\0' result.
                        if ( char.IsLetter( ch ) ) break;
                        result = ch;
                        break;
                    }
                }
            }
            endIndex = index;
            if ( result!='\0' ) endIndex++;
            return result;
        }
        /// <summary>
        /// Reads an unsigned decimal such as "12.5": leading whitespace is skipped, digits and one
        /// dot are collected, and it stops at whitespace or any other character without consuming
        /// it. A second dot throws.
        /// </summary>
        public static string readNumber( string sql, int startIndex, out int endIndex ) {
            StringBuilder sb = new StringBuilder();
            int index = startIndex;
            bool hasDot = false;
            int isBegin = 0;
            //	DIGIT		1
            for ( ; index < sql.Length; index++ ) {
                char ch = sql[index];
                if ( ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t' ) {
                    if ( isBegin == 0 ) {
                        continue;
                    } else if ( isBegin == 1 ) {
                        break;
                    }
                } else {
                    if ( char.IsNumber( ch ) ) {
                        sb.Append( ch );
                        isBegin = 1;
                    } else if ( ch == '.' ) {
                        isBegin = 1;
                        if ( hasDot ) throw new SqlGrammerException( sb.ToString() + " 数字错误" );
                        sb.Append( '.' );
                        hasDot = true;
                    } else {
                        break;
                    }
                }
            }
            endIndex = index;
            return sb.ToString();
        }

        /// <summary>
        /// Reads names joined by dots, e.g. "dbo.[My Table] (" gives "dbo.[My Table]" with c = '('.
        /// The character after the last part is consumed and returned through c.
        /// </summary>
        public static string readDotObjectName( string sql, int startIndex, out int endIndex, out char c ) {
            string result = "";
            string next;
            int index = startIndex;
            while ( true ) {
                next = readObjectName( sql, index, out index );
                c = readSpecialChar( sql, index, out index );
                result += next;
                if ( c == '.' ) {
                    result += c;
                } else {
                    break;
                }
            }
            endIndex = index;
            return result;
        }

        /// <summary>
        /// Reads an identifier or a bracketed name. A plain name starts with a letter, '_' or '@'
        /// and goes on with letters, digits or '_'. A bracketed name keeps its brackets and any
        /// spaces inside. A leading digit, a stray ']' or a nested '[' throws; any other leading
        /// character returns "".
        /// </summary>
        public static string readObjectName( string sql, int startIndex, out int endIndex ) {
            bool hasBracket = false;
            int isBegin = 0;
            StringBuilder sb = new StringBuilder();
            int index = startIndex;
            for ( ; index < sql.Length; index++ ) {
                char ch = sql[index];
                if ( ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t' ) {
                    if ( isBegin == 0 ) {
                        continue;
                    } else if ( isBegin == 1 ) {
                        // Inside brackets whitespace belongs to the name; outside, it ends a name
                        // that has already started.
                        if ( hasBracket ) sb.Append( ch );
                        else break;
                    }
                    continue;
                }

                // This check runs before the bracketed-content branch, so a second '[' throws even
                // inside a bracketed name.
                if ( ch == '[' ) {
                    if ( isBegin == 0 ) {
                        sb.Append( ch );
                        hasBracket = true;
                        isBegin = 1;
                    } else if ( isBegin == 1 ) {
                        throw new SqlAnalyzer.SqlGrammerException( "在'['括号中又找到'['" );
                    }
                } else if ( ch == ']' ) {
                    if ( hasBracket ) {
                        sb.Append( ch );
                        break;
                    } else {
                        throw new SqlAnalyzer.SqlGrammerException( "意外发现']'" );
                    }
                } else if ( hasBracket ) {
                    sb.Append( ch );
                } else {
                    if ( isBegin == 0 ) {
                        if ( char.IsLetter( ch ) || ch == '_' || ch == '@' ) {
                            sb.Append( ch );
                            isBegin = 1;
                        } else if ( char.IsDigit( ch ) ) {
                            throw new SqlAnalyzer.SqlGrammerException( "对象不能数字开头。" );
                        } else {
                            break;
                        }
                    } else {
                        if ( char.IsLetterOrDigit( ch ) || ch == '_' ) {
                            sb.Append( ch );
                            isBegin = 1;
                        } else {
                            break;
                        }
                    }
                }
            }
            endIndex = index;
            // Steps past the closing ']', which the loop appended but did not move beyond.
            if ( hasBracket ) endIndex ++;
            return sb.ToString();
        }

        /// <summary>
        /// Convenience overload for callers that do not track aggregates, such as the WHERE parser.
        /// </summary>
        public static string readMutilExpValue( string sql, int startIndex, out int endIndex ) {
            bool isAggregate = false;
            return readMutilExpValue( sql, startIndex, out endIndex, ref isAggregate );
        }

        /// <summary>
        /// Joins single values with + - * / into one string, e.g. "a+b*2". After the last value it
        /// moves endIndex back by one, so a consumed terminator like ',' or '=' is read again by
        /// the caller. The ref flag is only ever raised, never cleared.
        /// </summary>
        public static string readMutilExpValue( string sql, int startIndex, out int endIndex, ref bool isAggregate ) {
            StringBuilder sb = new StringBuilder();
            string ops = "+-*/";
            string wordTemp;
            char ch;
            bool isAggregateTemp = isAggregate;

            while ( true ) {
                wordTemp = readExpValue( sql, startIndex, out endIndex, out isAggregateTemp );
                sb.Append( wordTemp );

                if ( isAggregateTemp ) isAggregate = true;
                ch = readSpecialChar( sql, endIndex, out endIndex );

                // A '*' after an empty value is a SELECT star, not multiplication, so it ends the
                // expression.
                if ( ops.Contains( ch.ToString() ) && !( ch == '*' && wordTemp.Length == 0 ) ) {
                    sb.Append( ch );
                } else {
                    endIndex = endIndex - 1;
                    break;
                }

                startIndex = endIndex;
            }
            return sb.ToString();
        }

        public static string readExpValue( string sql, int startIndex, out int endIndex ) {
            bool isAggregate;
            return readExpValue( sql, startIndex, out endIndex, out isAggregate );
        }

        /// <summary>
        /// Reads one value: a quoted string with quotes kept and '' left doubled, a word or number
        /// made of letters, digits, '_', '.' and a leading '-', or a function call. Once a '(' is
        /// seen, everything up to its matching ')' is copied as-is, so "count(*)" is one value.
        /// Unbalanced parentheses throw.
        /// </summary>
        public static string readExpValue( string sql, int startIndex, out int endIndex, out bool isAggregate ) {
            //最外面的括号数目
            int bracketNum = 0;
            //开始使用单引号标识
            bool isSingleQuoted = false;
            //0.无  1.start 
            int isBegin = 0;
            StringBuilder sb = new StringBuilder();
            int index = startIndex;
            for ( ; index < sql.Length; index++ ) {
                char ch = sql[index];

                // Inside parentheses only nesting is tracked; whitespace, quotes and operators are
                // copied unchanged.
                if ( bracketNum > 0 ) {//如果括号已经开始计数则原字符输出之后再判断
                    sb.Append( ch );
                    if ( ch == '(' ) {
                        bracketNum++;
                    } else if ( ch == ')' ) {
                        bracketNum--;
                    }
                    continue;
                }

                if ( ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t' ) {
                    if ( isBegin == 0 ) {
                        continue;
                    } else if ( isBegin == 1 ) {
                        if ( isSingleQuoted ) {
                            sb.Append( ch );
                        } else {
                            break;
                        }
                    }
                } else if ( ch == '\'' ) {
                    if ( isBegin == 0 ) {
                        sb.Append( ch );
                        isSingleQuoted = true;
                        isBegin = 1;
                    } else if ( isBegin == 1 ) {
                        // A doubled quote stays inside the string; a single quote closes it and
                        // stops the scan on that quote.
                        if ( index + 1 < sql.Length && sql[index + 1] == '\'' ) {
                            sb.Append( "''" );
                            index++;
                        } else {
                            sb.Append( ch );
                            isBegin = 0;
                            break;
                        }
                    }
                } else if ( ch == '(' ) {//目前仅看作右边那个值。
                    // A '(' is handled even before the value has started, so "(a+b)" is read as
                    // one bracketed value.
                    sb.Append( ch );
                    bracketNum++;
                } else {
                    if ( isSingleQuoted ) {
                        sb.Append( ch );
                    } else {
                        if ( char.IsLetterOrDigit( ch ) || ch == '_' || ch == '.' || ch=='-') {
                            // '-' is only accepted as the first character, so "a-b" stops at '-'
                            // and readMutilExpValue takes it as an operator.
                            if ( isBegin == 1 && ch == '-' ) break;
                            sb.Append( ch );
                            isBegin = 1;
                        } else {
                            break;
                        }
                    }
                }
            }
            if ( bracketNum != 0 ) {
                throw new SqlGrammerException( "小括号不匹配。" );
            }
            endIndex = index;
            // Steps past the closing quote, which the loop appended but did not move beyond.
            if ( isSingleQuoted ) endIndex ++;
            string result = sb.ToString();
            // Aggregate detection runs on the finished text, so it only fires when a name is
            // immediately followed by '('.
            isAggregate = checkIsAggregate( result );
            return result;
        }

        /// <summary>
        /// A variant of readExpValue for JavaScript-style values: it also accepts double quotes,
        /// turns backslash escapes inside strings into their characters, and skips // comments
        /// before a value starts. Quotes are kept in the result, and parentheses are copied as-is
        /// until they balance.
        /// </summary>
        public static string readJsExpValue( string sql, int startIndex, out int endIndex ) {
            //最外面的括号数目
            int bracketNum = 0;
            //开始使用单引号标识
            bool isSingleQuoted = false;
            //开始使用双引号标识
            bool isDoubleQuoted = false;
            //0.无  1.start 
            int isBegin = 0;
            bool hasEscape = false;
            int isComment = 0;
            StringBuilder sb = new StringBuilder();
            int index = startIndex;
            for ( ; index < sql.Length; index++ ) {
                char ch = sql[index];

                if ( bracketNum > 0 ) {//如果括号已经开始计数则原字符输出之后再判断
                    sb.Append( ch );
                    if ( ch == '(' ) {
                        bracketNum++;
                    } else if ( ch == ')' ) {
                        bracketNum--;
                    }
                    continue;
                }
                if ( isComment == 2 ) {
                    if ( ch == '\r' || ch == '\n' ) isComment = 0;
                    else continue;
                }


                // The character after a backslash is decoded here; an unknown escape keeps both
                // the backslash and the character.
                if ( hasEscape ) {
                    if ( ch == 'a' ) sb.Append( '\a' );
                    else if ( ch == 't' ) sb.Append( '\t' );
                    else if ( ch == 'r' ) sb.Append( '\r' );
                    else if ( ch == 'f' ) sb.Append( '\f' );
                    else if ( ch == 'n' ) sb.Append( '\n' );
                    else if ( ch == '\'' ) sb.Append( '\'' );
                    else if ( ch == '/' ) sb.Append( '/' );
                    else if ( ch == '\"' ) sb.Append( '\"' );
                    else if ( ch == '\\' ) sb.Append( '\\' );
                    else if ( ch == 'u' ) {
                        // Takes exactly four characters after 'u'; Substring throws if fewer
                        // remain. index then skips them so the loop resumes after the code.
                        string uchar = "\\u" + sql.Substring( index + 1, 4 );
                        sb.Append( System.Text.RegularExpressions.Regex.Unescape( uchar ) );
                        index += 4;
                    } else {
                        sb.Append( '\\' ); sb.Append( ch );
                    }
                    hasEscape = false;
                    continue;
                }

                if ( ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t' ) {
                    if ( isBegin == 0 ) {
                        continue;
                    } else if ( isBegin == 1 ) {
                        if ( isSingleQuoted || isDoubleQuoted ) {
                            sb.Append( ch );
                        } else {
                            break;
                        }
                    }
                    continue;
                }

                if ( ch == '\'' ) {
                    if ( isBegin == 0 ) {
                        sb.Append( ch );
                        isSingleQuoted = true;
                        isBegin = 1;
                    } else if ( isBegin == 1 ) {
                        if ( isSingleQuoted ) {
                            sb.Append( ch );
                            isBegin = 0;
                            break;
                        }
                        if ( isDoubleQuoted ) {
                            sb.Append( ch );
                        }
                    }
                } else if ( ch == '\"' ) {
                    if ( isBegin == 0 ) {
                        sb.Append( ch );
                        isDoubleQuoted = true;
                        isBegin = 1;
                    } else if ( isBegin == 1 ) {
                        if ( isDoubleQuoted ) {
                            sb.Append( ch );
                            isBegin = 0;
                            break;
                        }
                        if ( isSingleQuoted ) {
                            sb.Append( ch );
                        }
                    }
                } else if ( ch == '\\' ) {
                    if ( isBegin == 1 ) {//当前正处于那些字符串中
                        if ( isSingleQuoted || isDoubleQuoted ) {
                            hasEscape = true;
                        }
                    }
                } else if ( ch == '/' ) {
                    if ( isBegin == 1 ) {
                        if ( isSingleQuoted || isDoubleQuoted ) {
                            sb.Append( ch );
                        }
                    } else {
                        // Same two-slash state machine as readSpecialChar; state 2 drops
                        // characters until a line break.
                        if ( isComment == 0 ) isComment = 1;
                        else if ( isComment == 1 ) isComment = 2;
                    }
                } else {
                    if ( isSingleQuoted || isDoubleQuoted ) {
                        sb.Append( ch );
                    } else {
                        if ( char.IsLetterOrDigit( ch ) || ch == '_' || ch == '.' || ch == '-' ) {
                            sb.Append( ch );
                            if ( isBegin == 1 && ch == '-' ) break;
                            isBegin = 1;
                        } else {
                            break;
                        }
                    }
                }
            }
            if ( bracketNum != 0 ) {
                throw new SqlGrammerException( "小括号不匹配。" );
            }
            endIndex = index;
            if ( isSingleQuoted || isDoubleQuoted ) endIndex++;
            string result = sb.ToString();
            return result;
        }

        /// <summary>
        /// True when the expression starts with a letter and the text before its first '(' exactly
        /// matches an entry in AggregateFunctionNames, e.g. "sum(x)". Empty or null input is false.
        /// </summary>
        private static bool checkIsAggregate( string exp ) {
            if ( string.IsNullOrEmpty( exp ) ) {
                return false;
            }
            if ( char.IsLetter( exp[0] ) && exp.Contains( "(" ) ) {
                int idx = exp.IndexOf( '(' );
                string func = exp.Substring( 0, idx );
                for ( int i = 0; i < AggregateFunctionNames.Length; i++ ) {
                    if ( AggregateFunctionNames[i] == func ) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Node of a doubly linked list of conditions. LeftValue and RightValue are raw expression
        /// text, and quoted strings keep their quotes.
        /// </summary>
        public class WhereInfo {
            public string LeftValue;
            public WhereOperater Operater;
            public string RightValue;
            public bool IsAnd;
            public WhereInfo PrevWhere;
            public WhereInfo NextWhere;
        }

        /// <summary>
        /// None is the default, left on the head node when there is no WHERE. Contain and
        /// NotContain come from LIKE and NOTLIKE.
        /// </summary>
        public enum WhereOperater {
            None,
            Equare,//等于
            NotEquare,//不等于
            Contain,//包含
            NotContain,//不包含
            BigThan,//大于
            SmallThan,//小于
            BigOrEquare,//大于等于
            SmallOrEquare//小于等于
        }
    }
}
