// Replacement for the SimpleJSON library: a JSON tree (JSONNode) and its parser (JSON.Parse).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// A JSON value: object, array, string or literal (number, true, false, null). Objects keep
    /// their key order and literals their source text, so ToString gives back equivalent JSON.
    /// </summary>
    public class JSONNode : IEnumerable<JSONNode>
    {
        /// <summary>Children of an object or array; null for a string or literal.</summary>
        internal List<JSONNode> children;
        /// <summary>Keys of an object, one per child; null for anything else.</summary>
        internal List<string> keys;
        /// <summary>The unescaped text of a string, or a literal as written.</summary>
        internal string text;
        internal bool isString;

        /// <summary>The member named key, or null when there is none.</summary>
        public JSONNode this[string key]
        {
            get
            {
                // A missing key, or a node that is not an object, gives plain null here, so a
                // chained AsInt or AsFloat throws NullReferenceException; SimpleJSON's object
                // indexer instead returns a placeholder node that compares equal to null yet reads
                // as 0, "" or false.
                int i = keys == null ? -1 : keys.IndexOf(key);
                return i < 0 ? null : children[i];
            }
        }

        /// <summary>The text of a string or literal; the JSON of an object or array.</summary>
        public string Value => children == null ? text : ToString();

        /// <summary>The value as a number (invariant culture); 0 when it is not one.</summary>
        public double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }

        public float AsFloat => (float)AsDouble;

        public int AsInt => (int)AsDouble;

        /// <summary>
        /// For an object or array this gives its JSON text, through Value; SimpleJSON's base Value
        /// returns "" for those nodes, so the same cast gives an empty string there.
        /// </summary>
        public static implicit operator string(JSONNode node) => ReferenceEquals(node, null) ? null : node.Value;

        public IEnumerator<JSONNode> GetEnumerator() => (children ?? new List<JSONNode>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Compact JSON text of this node.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        void Write(StringBuilder sb)
        {
            if (children == null)
            {
                if (isString)
                {
                    Quote(sb, text);
                }
                else
                {
                    sb.Append(text);
                }
                return;
            }
            sb.Append(keys == null ? '[' : '{');
            for (int i = 0; i < children.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                if (keys != null)
                {
                    Quote(sb, keys[i]);
                    sb.Append(':');
                }
                children[i].Write(sb);
            }
            sb.Append(keys == null ? ']' : '}');
        }

        static void Quote(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                if (c == '"' || c == '\\')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            sb.Append('"');
        }
    }

    /// <summary>Recursive-descent JSON parser; malformed text throws FormatException.</summary>
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            int i = 0;
            JSONNode node = Read(text, ref i);
            Skip(text, ref i);
            if (i < text.Length)
            {
                throw Fail(i);
            }
            return node;
        }

        static JSONNode Read(string s, ref int i)
        {
            Skip(s, ref i);
            if (i >= s.Length)
            {
                throw Fail(i);
            }
            var node = new JSONNode();
            char c = s[i];
            if (c == '"')
            {
                node.isString = true;
                node.text = ReadString(s, ref i);
            }
            else if (c == '{' || c == '[')
            {
                char end = c == '{' ? '}' : ']';
                node.children = new List<JSONNode>();
                node.keys = c == '{' ? new List<string>() : null;
                i++;
                Skip(s, ref i);
                if (i < s.Length && s[i] == end)
                {
                    i++;
                    return node;
                }
                while (true)
                {
                    if (node.keys != null)
                    {
                        Skip(s, ref i);
                        node.keys.Add(ReadString(s, ref i));
                        Expect(s, ref i, ':');
                    }
                    node.children.Add(Read(s, ref i));
                    Skip(s, ref i);
                    if (i >= s.Length || s[i] != ',')
                    {
                        break;
                    }
                    i++;
                }
                Expect(s, ref i, end);
            }
            else
            {
                int start = i;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.'))
                {
                    i++;
                }
                node.text = s.Substring(start, i - start);
                double d;
                if (node.text != "true" && node.text != "false" && node.text != "null"
                    && !double.TryParse(node.text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    throw Fail(start);
                }
            }
            return node;
        }

        static string ReadString(string s, ref int i)
        {
            if (i >= s.Length || s[i] != '"')
            {
                throw Fail(i);
            }
            var sb = new StringBuilder();
            for (i++; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '"')
                {
                    i++;
                    return sb.ToString();
                }
                if (c == '\\' && ++i < s.Length)
                {
                    c = s[i];
                    switch (c)
                    {
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'u':
                            if (i + 4 >= s.Length)
                            {
                                throw Fail(i);
                            }
                            c = (char)int.Parse(s.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier);
                            i += 4;
                            break;
                    }
                }
                sb.Append(c);
            }
            throw Fail(i);
        }

        static void Skip(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
            {
                i++;
            }
        }

        static void Expect(string s, ref int i, char c)
        {
            Skip(s, ref i);
            if (i >= s.Length || s[i] != c)
            {
                throw Fail(i);
            }
            i++;
        }

        static FormatException Fail(int at) => new FormatException("Malformed JSON at character " + at);
    }
}
