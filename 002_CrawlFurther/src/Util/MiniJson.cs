/*
 * Recursive-descent JSON reader plus a fixed-format writer. Parse hands the string and a shared
 * index to Value, which looks at the first non-whitespace character and dispatches to Obj, Arr,
 * Str, a literal or a number scan. Each helper advances the index past what it consumed, so the
 * callers carry on from there. Write walks a value tree, choosing scalar, object or array output
 * by runtime type. Break supplies the indentation and Quote the string escaping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CrawlFurther.Util
{
    // A small, dependency-free JSON parser and serializer. Parsed values are basic C# types: Dictionary<string,
    // object> for objects, List<object> for arrays, string, double, bool, and null. The written format is fixed
    // so successive dumps reveal real change.
    public static class MiniJson
    {
        public static object Parse(string s)
        {
            // Only the first value is read; any text after it is not examined.
            int i = 0;
            return Value(s, ref i);
        }

        public static string Write(object value, bool indent = true)
        {
            var sb = new StringBuilder();
            Write(sb, value, indent, 0);
            return sb.ToString();
        }

        static void Ws(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        static bool At(string s, int i, string word)
        {
            // If fewer than word.Length characters remain, the comparison is unequal, so a
            // truncated "tru" is not taken as true.
            return string.CompareOrdinal(s, i, word, 0, word.Length) == 0;
        }

        static object Value(string s, ref int i)
        {
            Ws(s, ref i);
            if (i >= s.Length) throw new FormatException("unexpected end of JSON");
            char c = s[i];
            if (c == '{') return Obj(s, ref i);
            if (c == '[') return Arr(s, ref i);
            if (c == '"') return Str(s, ref i);
            // The literals are tested before the number scan; anything else that begins with t, f
            // or n fails as an unexpected character.
            if (At(s, i, "true"))  { i += 4; return true; }
            if (At(s, i, "false")) { i += 5; return false; }
            if (At(s, i, "null"))  { i += 4; return null; }
            // Consumes the longest run of number characters; for "-1.5e3," it takes "-1.5e3" and
            // stops at the comma. A run that is not a valid number, such as "1-2", passes the scan
            // but makes double.Parse throw.
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            if (i == start) throw new FormatException("unexpected '" + c + "' at " + i);
            // Every number comes back as a double, so an integer 3 parses as 3.0.
            return double.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture);
        }

        static Dictionary<string, object> Obj(string s, ref int i)
        {
            var d = new Dictionary<string, object>();
            i++;                        // {
            Ws(s, ref i);
            if (s[i] == '}') { i++; return d; }
            while (true)
            {
                Ws(s, ref i);
                string key = Str(s, ref i);
                Ws(s, ref i);           // :
                // After the whitespace, steps one character to get past the colon.
                i++;
                // Indexer assignment means a duplicate key keeps its last value.
                d[key] = Value(s, ref i);
                Ws(s, ref i);
                // Any character other than a comma ends the object; the next step moves past the
                // closing brace.
                if (s[i] != ',') break;
                i++;
            }
            i++;                        // }
            return d;
        }

        static List<object> Arr(string s, ref int i)
        {
            var list = new List<object>();
            i++;
            Ws(s, ref i);
            // An empty array returns immediately without calling Value.
            if (s[i] == ']') { i++; return list; }
            while (true)
            {
                list.Add(Value(s, ref i));
                Ws(s, ref i);
                if (s[i] != ',') break;
                i++;
            }
            i++;
            return list;
        }

        static string Str(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++;                        // opening quote
            // An escaped quote never ends the loop, because the else branch below appends it as a
            // literal.
            while (s[i] != '"')
            {
                if (s[i] == '\\')
                {
                    i++;
                    char e = s[i];
                    if (e == 'n') sb.Append('\n');
                    else if (e == 't') sb.Append('\t');
                    else if (e == 'r') sb.Append('\r');
                    else if (e == 'b') sb.Append('\b');
                    else if (e == 'f') sb.Append('\f');
                    else if (e == 'u') { sb.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16)); i += 4; }
                    else sb.Append(e);
                }
                else sb.Append(s[i]);
                i++;
            }
            i++;                        // closing quote
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v, bool indent, int depth)
        {
            if (v == null) { sb.Append("null"); return; }
            // Enums are written as their names and chars as one-character strings.
            if (v is string || v is Enum || v is char) { Quote(sb, v.ToString()); return; }
            if (v is bool) { sb.Append((bool)v ? "true" : "false"); return; }
            // "R" with the invariant culture gives a round-trippable value that always uses '.' as
            // the decimal point.
            if (v is float) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (v is double) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (v is IConvertible)
            {
                TypeCode tc = ((IConvertible)v).GetTypeCode();
                // The SByte through Decimal range covers every integer type and decimal, which are
                // written unquoted. Other convertibles, such as DateTime, are quoted.
                if (tc >= TypeCode.SByte && tc <= TypeCode.Decimal) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
                else Quote(sb, Convert.ToString(v, CultureInfo.InvariantCulture));
                return;
            }

            // Checked before IEnumerable because a dictionary is also enumerable. Keys are written
            // as strings through invariant conversion.
            var dict = v as System.Collections.IDictionary;
            if (dict != null)
            {
                sb.Append('{');
                bool first = true;
                foreach (System.Collections.DictionaryEntry e in dict)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Break(sb, indent, depth + 1);
                    Quote(sb, Convert.ToString(e.Key, CultureInfo.InvariantCulture));
                    sb.Append(indent ? ": " : ":");
                    Write(sb, e.Value, indent, depth + 1);
                }
                // The closing break happens only after at least one entry, so an empty dictionary
                // writes "{}".
                if (!first) Break(sb, indent, depth);
                sb.Append('}');
                return;
            }

            var enu = v as System.Collections.IEnumerable;
            if (enu != null)
            {
                // Lists of scalars stay on one line.
                bool flat = true;
                // The array is flat only if every element is null or a non-string, non-enum
                // IConvertible. So [1, 2, 3] stays on one line, while any string or nested
                // collection puts each element on its own line.
                foreach (object o in enu) { if (o is string || o is Enum || (o != null && !(o is IConvertible))) { flat = false; break; } }
                sb.Append('[');
                bool first = true;
                foreach (object o in enu)
                {
                    if (!first) sb.Append(flat && indent ? ", " : ",");
                    first = false;
                    if (!flat) Break(sb, indent, depth + 1);
                    Write(sb, o, indent, depth + 1);
                }
                if (!first && !flat) Break(sb, indent, depth);
                sb.Append(']');
                return;
            }

            Quote(sb, v.ToString());
        }

        static void Break(StringBuilder sb, bool indent, int depth)
        {
            // In compact mode nothing is broken, so the output has no newlines or indentation.
            if (!indent) return;
            sb.Append('\n');
            // Indents two spaces per depth level.
            sb.Append(' ', depth * 2);
        }

        static void Quote(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"':  sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
