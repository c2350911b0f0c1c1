// Replacement for SimpleJSON, the JSON reader SdkReceive uses: JSON.Parse builds a tree of JSONNode (a malformed text
// throws FormatException); node["key"] is the member, or a missing node whose Value is "" and which equals null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Engine.Sdk
{
    public class JSONNode
    {
        static readonly JSONNode ms_Missing = new JSONNode();
        internal Dictionary<string, JSONNode> m_Members;

        public string Value = "";

        public JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                return m_Members != null && m_Members.TryGetValue(key, out node) ? node : ms_Missing;
            }
        }

        static bool IsNull(JSONNode n) { return ReferenceEquals(n, null) || ReferenceEquals(n, ms_Missing); }
        public static bool operator ==(JSONNode a, JSONNode b) { return IsNull(a) ? IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(JSONNode a, JSONNode b) { return !(a == b); }
    }

    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            int i = 0;
            JSONNode node = Read(text, ref i);
            if (Skip(text, ref i) != '\0') throw Error(i);
            return node;
        }

        static Exception Error(int i) { return new FormatException("JSON Parse: unexpected text at " + i); }

        static char Skip(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            return i < s.Length ? s[i] : '\0';
        }

        static JSONNode Read(string s, ref int i)
        {
            JSONNode node = new JSONNode();
            char c = Skip(s, ref i);
            if (c == '"')
            {
                node.Value = ReadString(s, ref i);
            }
            else if (c == '{' || c == '[')
            {
                char end = c == '{' ? '}' : ']';
                if (c == '{') node.m_Members = new Dictionary<string, JSONNode>();
                i++;
                if (Skip(s, ref i) == end) { i++; return node; }
                while (true)
                {
                    // Each array element is parsed only to check its syntax and is then dropped,
                    // so an array node here has no members and an empty Value; SimpleJSON keeps
                    // every element in a JSONArray that can be read by index.
                    if (c == '[') Read(s, ref i);
                    else
                    {
                        if (Skip(s, ref i) != '"') throw Error(i);
                        string key = ReadString(s, ref i);
                        if (Skip(s, ref i) != ':') throw Error(i);
                        i++;
                        node.m_Members[key] = Read(s, ref i);
                    }
                    char next = Skip(s, ref i);
                    i++;
                    if (next == end) break;
                    if (next != ',') throw Error(i - 1);
                }
            }
            else
            {
                int start = i;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.')) i++;
                node.Value = s.Substring(start, i - start);
                double number;
                if (node.Value != "true" && node.Value != "false" && node.Value != "null"
                    && !double.TryParse(node.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) throw Error(start);
            }
            return node;
        }

        static string ReadString(string s, ref int i)
        {
            StringBuilder sb = new StringBuilder();
            for (i++; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '"') { i++; return sb.ToString(); }
                if (c == '\\' && ++i < s.Length)
                {
                    c = s[i];
                    if (c == 'u' && i + 4 < s.Length) { c = (char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber); i += 4; }
                    else if (c == 'n') c = '\n';
                    else if (c == 't') c = '\t';
                    else if (c == 'r') c = '\r';
                    else if (c == 'b') c = '\b';
                    else if (c == 'f') c = '\f';
                }
                sb.Append(c);
            }
            throw Error(i);
        }
    }
}
