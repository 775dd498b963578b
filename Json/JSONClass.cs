/*
 * Represents a JSON tree in which each node is either a leaf holding one value or a container
 * whose children sit in a string-keyed dictionary. Arrays are containers keyed by insertion count:
 * "0", "1", and so on. The parser builds trees through the indexer and Add. ToJson walks a tree
 * recursively, writing leaves through dealValue and nested containers one indent level deeper.
 * Leaf nodes have no dictionary, so the indexer, Length and ToArray treat them differently from
 * containers.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Json
{
    public class JSONObject
    {
        /// <summary>
        /// Set only by the leaf constructor; it stays null on containers, and ToArray collects that
        /// null for nested children.
        /// </summary>
        private Object baseValue;
        /// <summary>
        /// Picks the node kind; ToJson and ToString branch on this flag rather than on map.
        /// </summary>
        private bool isBaseValue;
        private Dictionary<String, JSONObject> map;

        /// <summary>
        /// Creates a container with an empty dictionary, used for both JSON objects and arrays.
        /// </summary>
        public JSONObject()
        {
            this.map = new Dictionary<String, JSONObject>();
            this.isBaseValue = false;
        }

        public Dictionary<String, JSONObject> MapData
        {
            get
            {
                return map;
            }
        }
        /// <summary>
        /// Creates a leaf whose map stays null, so the indexer throws and Length returns -1 for it.
        /// </summary>
        public JSONObject(Object baseValue)
        {
            this.baseValue = baseValue;
            this.isBaseValue = true;
        }

        /// <summary>
        /// Returns the child count for containers and -1 for leaves, so an empty container (0) can
        /// be told apart from a leaf.
        /// </summary>
        public int Length
        {
            get
            {
                if (map != null)
                    return this.map.Count;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Reading a missing key throws instead of returning null, while setting a key replaces any
        /// existing child with that key.
        /// </summary>
        public JSONObject this[String key]
        {
            get
            {
                if (map == null)
                {
                    throw new ArgumentException("对象不支持该属性 " + key + " .");
                }
                else if (map.ContainsKey(key))
                {
                    return map[key];
                }
                throw new ArgumentException("找不到属性 " + key + " .");
            }
            set
            {
                if (map != null)
                {
                    map[key] = value;
                }
                else
                {
                    throw new ArgumentException("对象不支持该属性 " + key + " .");
                }
            }
        }

        public Object BaseValue
        {
            get { return this.baseValue; }
        }

        public override string ToString()
        {
            if (isBaseValue)
            {
                return baseValue.ToString();
            }
            return base.ToString();
        }


        /// <summary>
        /// Keys the new child by the current count, so three Adds give "0", "1" and "2";
        /// Dictionary.Add throws if that key is already present.
        /// </summary>
        public void Add(JSONObject value)
        {
            this.map.Add(this.map.Count.ToString(), value);
        }

        /// <summary>
        /// Flattens one level: it returns each child's leaf value in dictionary order, with null
        /// for children that are containers.
        /// </summary>
        public List<Object> ToArray()
        {
            List<Object> objs = new List<Object>();
            if (map != null)
            {
                foreach (var o in map)
                {
                    objs.Add(o.Value.baseValue);
                }
            }
            return objs;
        }

        /// <summary>
        /// Starts at indent level 1, so top-level members get one indent and the closing brace gets
        /// none.
        /// </summary>
        public String ToJson(bool isPretty)
        {

            StringBuilder sb = new StringBuilder();
            ToJson(this, sb, isPretty, 1);
            return sb.ToString();
        }

        public void ToJson(StringBuilder sb, bool isPretty)
        {

            ToJson(this, sb, isPretty, 1);
        }

        /// <summary>
        /// Each indent level is two spaces.
        /// </summary>
        private static void appendTab(StringBuilder sb, int tabNum)
        {
            for (int i = 0; i < tabNum; i++)
            {
                sb.Append("  ");
            }
        }

        /// <summary>
        /// Turns a leaf value into JSON text: null, an invariant-culture number, true or false, or
        /// an escaped quoted string.
        /// </summary>
        private static String dealValue(Object value)
        {
            String svalue = "";
            if (value == null)
            {
                svalue = "null";
            }
            else if (value is int || value is double)
            {
                // Invariant culture keeps the decimal point a dot, so 2.5 is written as "2.5"; a
                // parsed 3 is stored as double 3.0 and prints as "3".
                svalue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (value is bool)
            {
                svalue = (bool)value ? "true" : "false";
            }
            else
            {
                // Every other type, including long or float, is written as a quoted string built
                // from its ToString.
                svalue = value.ToString();
                // Backslashes are doubled first so the backslashes added by the later replacements
                // are not doubled again.
                svalue = svalue.Replace("\\", "\\\\");
                svalue = svalue.Replace("\a", "\\a");
                svalue = svalue.Replace("\r", "\\r");
                svalue = svalue.Replace("\n", "\\n");
                svalue = svalue.Replace("\"", "\\\"");
                svalue = svalue.Replace("\t", "\\t");
                svalue = svalue.Replace("\f", "\\f");
                svalue = "\"" + svalue + "\"";
            }
            return svalue;
        }

        /// <summary>
        /// Writes jsObj's dictionary as a brace-delimited object, so arrays built with Add come out
        /// as objects with quoted index keys. In pretty mode each member goes on its own line,
        /// indented tabNum levels.
        /// </summary>
        public static void ToJson(JSONObject jsObj, StringBuilder sb,
            bool isPretty, int tabNum)
        {
            sb.Append("{");
            if (isPretty)
            {
                sb.Append("\r\n");
                appendTab(sb, tabNum);
            }

            int idx = 0;
            foreach (KeyValuePair<String, JSONObject> pair in jsObj.map)
            {
                // A comma goes before every member except the first, so there is no trailing
                // comma.
                if (idx > 0)
                {
                    sb.Append(",");
                    if (isPretty)
                    {
                        sb.Append("\r\n");
                        appendTab(sb, tabNum);
                    }
                }

                sb.Append("\"");
                sb.Append(pair.Key);
                sb.Append("\":");

                if (isPretty)
                    sb.Append(" ");

                if (pair.Value.isBaseValue)
                {
                    sb.Append(dealValue(pair.Value.baseValue));
                }
                else
                {
                    // A nested container is written one level deeper, and its closing brace lands
                    // at this level's indent.
                    ToJson(pair.Value, sb, isPretty, tabNum + 1);
                }
                idx++;
            }
            if (isPretty)
            {
                sb.Append("\r\n");
                // The closing brace sits one level less than the members, for example level 0 for
                // the top object.
                appendTab(sb, tabNum - 1);
            }
            sb.Append("}");
        }
    }
}
