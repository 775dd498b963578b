/*
 * Parses JSON-like text into a JSONObject tree by recursive descent over a string index.
 * SqlAnalyzer reads the next mark or value expression and gives back an updated position. Parse
 * starts load at index 0 on a fresh container, and load threads the index through every read and
 * returns it via endIndex so callers resume after nested values. Object members are stored through
 * the indexer and array elements through Add. dealBaseValue turns leaf text into a string, double,
 * bool or null, and malformed structure raises SqlAnalyzer.SqlGrammerException.
 */
using System;

namespace Json
{
    public class JSONParser
    {
        /// <summary>
        /// Fills data from the value starting at startIndex and returns the last mark read. If the
        /// first mark is neither '{' nor '[', data is left unchanged.
        /// </summary>
        private static char load(JSONObject data, String jsScript, int startIndex, out int endIndex)
        {
            char mark = SqlAnalyzer.readSpecialChar(jsScript, startIndex, out startIndex);
            if (mark == '{')
            {
                do
                {
                    String key = SqlAnalyzer.readJsExpValue(jsScript, startIndex, out startIndex);
                    mark = SqlAnalyzer.readSpecialChar(jsScript, startIndex, out startIndex);
                    if (mark == ':')
                    {
                        mark = SqlAnalyzer.readSpecialChar(jsScript, startIndex, out startIndex);
                        // Steps the index back one so a nested load reads the same '{' or '[' as
                        // its own opening mark, and readJsExpValue starts at that character.
                        if (mark != '\0') startIndex--;
                        JSONObject obj = null;
                        if (mark == '[' || mark == '{')
                        {
                            obj = new JSONObject();
                            load(obj, jsScript, startIndex, out startIndex);
                        }
                        else
                        {
                            String exp = SqlAnalyzer.readJsExpValue(jsScript, startIndex, out startIndex);
                            obj = new JSONObject(dealBaseValue(exp));
                        }

                        // Drops the first and last character when the key starts with a quote, so
                        // "name" becomes name.
                        if (key[0] == '"' || key[0] == '\'')
                        {
                            key = key.Substring(1, key.Length - 2);
                        }
                        // A repeated key overwrites the earlier value.
                        data[key] = obj;
                        mark = SqlAnalyzer.readSpecialChar(jsScript, startIndex, out startIndex);
                    }
                    else if (key.Length == 0 && mark == '}')
                    {
                        // An empty key followed by '}' is the empty object {}, so no members are
                        // added.
                        break;
                    }
                    else
                    {
                        throw new SqlAnalyzer.SqlGrammerException("");
                    }
                } while (mark == ',');
                // The loop ends on any mark other than ',', so a missing comma between members
                // lands here and throws.
                if (mark != '}')
                {
                    throw new SqlAnalyzer.SqlGrammerException("no '}' found.");
                }
            }
            else if (mark == '[')
            {
                do
                {
                    mark = SqlAnalyzer.readSpecialChar(jsScript, startIndex, out startIndex);
                    if (mark != '\0') startIndex--;
                    if (mark == '[' || mark == '{')
                    {
                        JSONObject obj = new JSONObject();
                        load(obj, jsScript, startIndex, out startIndex);
                        // Array elements become children keyed "0", "1" and so on, in order.
                        data.Add(obj);
                    }
                    else
                    {
                        String exp = SqlAnalyzer.readJsExpValue(jsScript, startIndex, out startIndex);
                        // An empty expression adds nothing, which lets "[]" parse as an empty
                        // array.
                        if (!String.IsNullOrEmpty(exp))
                        {
                            JSONObject obj = new JSONObject(dealBaseValue(exp));
                            data.Add(obj);
                        }
                    }

                    mark = SqlAnalyzer.readSpecialChar(jsScript, startIndex, out startIndex);
                } while (mark == ',');
                if (mark != ']')
                {
                    throw new SqlAnalyzer.SqlGrammerException("no ']' found.");
                }
            }
            // Hands back the position after the last mark read so the caller continues from there.
            endIndex = startIndex;
            return mark;
        }
        /// <summary>
        /// Classifies leaf text by its first character. Quoted text becomes a string, a digit or
        /// '-' plus a digit becomes a double, true or false becomes a bool, and anything else, such
        /// as null, becomes a null reference.
        /// </summary>
        private static Object dealBaseValue(String exp)
        {
            if (String.IsNullOrEmpty(exp))
            {
                // Empty text yields the string "null", not a null reference, so ToJson writes it
                // as a quoted string.
                return "null";
            }
            if (exp[0] == '"' || exp[0] == '\'')
            {
                // Only the outer quotes are removed; backslash sequences inside are kept as
                // written.
                exp = exp.Substring(1, exp.Length - 2);
                return exp;
            }
            else if (Char.IsDigit(exp[0])
                || (exp[0] == '-' && exp.Length > 1 && Char.IsDigit(exp[1])))
            {
                // Every number becomes a double, so "-12" parses to -12.0. Text that starts with a
                // digit but is not a valid number makes double.Parse throw FormatException.
                return double.Parse(exp, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (exp == "true" || exp == "false")
            {
                return exp == "true";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The result is always a container node; a top-level array becomes a container keyed by
        /// index.
        /// </summary>
        public static JSONObject Parse(String jsScript)
        {
            JSONObject data = new JSONObject();
            int sIndex = 0;
            load(data, jsScript, sIndex, out sIndex);
            return data;
        }
    }
}
