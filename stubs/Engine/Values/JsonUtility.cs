// Stand-in for Unity's JsonUtility: public and [SerializeField] instance fields, nested [Serializable]
// classes, arrays and List<T>, numbers, strings, bools, enums as numbers. Unknown keys are ignored;
// missing keys and values of another kind keep the field's value, but a class, array or list field is never left null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            var root = Parser.Parse(json) as Dictionary<string, object>;
            if (root == null) throw new ArgumentException("JSON must represent an object type.");
            // Unity throws an ArgumentException when asked to create a MonoBehaviour or
            // ScriptableObject this way. This stub builds any type, and uses an uninitialised
            // object when there is no parameterless constructor.
            return (T)Fill(New(typeof(T)), root);
        }

        /// <summary>
        /// Unity also has a ToJson(object, bool prettyPrint) overload and FromJsonOverwrite, which
        /// this stub lacks, so output here is always compact.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, 0);
            return sb.ToString();
        }

        static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (Type c in chain)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && Supported(f.FieldType))
                        yield return f;
        }

        static Type Element(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        static bool Plain(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
                && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract);
        }

        static bool Supported(Type t) { Type e = Element(t); return Plain(e ?? t); }

        static object Fill(object target, Dictionary<string, object> json, int depth = 0)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                object v;
                json.TryGetValue(f.Name, out v);
                // Unity never leaves a [Serializable] class, array or list field null: a missing key or a null makes the
                // object or an empty array (down to its nesting limit of 10, which ends a class that holds its own type)
                if (v == null && depth < 10 && f.GetValue(target) == null && f.FieldType.IsClass && f.FieldType != typeof(string)) v = Element(f.FieldType) != null ? new List<object>() : (object)new Dictionary<string, object>();
                if (v == null) continue;
                bool ok;
                object value = Convert(f.FieldType, v, f.GetValue(target), out ok, depth + 1);
                if (ok) f.SetValue(target, value);
            }
            return target;
        }

        static object Convert(Type t, object v, object current, out bool ok, int depth)
        {
            ok = true;
            Type e = Element(t);
            if (e != null)
            {
                var items = v as List<object>;
                if (items == null) { ok = false; return null; }
                IList list = t.IsArray ? (IList)Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    bool itemOk;
                    object item = Convert(e, items[i], null, out itemOk, depth);
                    if (!itemOk) item = e.IsValueType ? Activator.CreateInstance(e) : e == typeof(string) ? "" : New(e);
                    if (t.IsArray) list[i] = item; else list.Add(item);
                }
                return list;
            }
            if (t == typeof(string)) { ok = v is string; return v; }
            if (t == typeof(bool)) { ok = v is bool; return v; }
            if (t.IsPrimitive || t.IsEnum)
            {
                var n = v as Number;
                if (n == null) { ok = false; return null; }
                Type u = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                object r;
                long l;
                if (u == typeof(float) || u == typeof(double) || !long.TryParse(n.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                {
                    double d = double.Parse(n.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                    r = u == typeof(float) ? (object)(float)d : u == typeof(double) ? (object)d : System.Convert.ChangeType((long)d, u, CultureInfo.InvariantCulture);
                }
                else r = System.Convert.ChangeType(l, u, CultureInfo.InvariantCulture);
                return t.IsEnum ? Enum.ToObject(t, r) : r;
            }
            var obj = v as Dictionary<string, object>;
            if (obj == null) { ok = false; return null; }
            return Fill(current ?? New(t), obj, depth);
        }

        static void WriteObject(StringBuilder sb, object obj, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, f.Name);
                sb.Append(':');
                WriteValue(sb, f.FieldType, f.GetValue(obj), depth);
            }
            sb.Append('}');
        }

        // As Unity does, a null string is written as "", a null list as [] and a null class as its defaults,
        // and nesting stops at depth 10.
        static void WriteValue(StringBuilder sb, Type t, object v, int depth)
        {
            Type e = Element(t);
            if (e != null)
            {
                sb.Append('[');
                if (v != null)
                {
                    int i = 0;
                    foreach (object item in (IList)v) { if (i++ > 0) sb.Append(','); WriteValue(sb, e, item, depth); }
                }
                sb.Append(']');
            }
            else if (t == typeof(string)) WriteString(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t == typeof(float) || t == typeof(double))
            {
                string s = t == typeof(float) ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : ((double)v).ToString("R", CultureInfo.InvariantCulture);
                sb.Append(s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? s + ".0" : s);
            }
            else if (t.IsEnum) sb.Append(System.Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            else if (t.IsPrimitive) sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (depth >= 10) sb.Append("{}");
            else WriteObject(sb, v ?? New(t), depth + 1);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        class Number { public string Text; }

        // JSON text -> Dictionary<string, object>, List<object>, string, Number, bool or null.
        class Parser
        {
            readonly string s;
            int i;
            Parser(string s) { this.s = s; }

            public static object Parse(string json)
            {
                var p = new Parser(json);
                object v = p.Value();
                p.Skip();
                if (p.i < json.Length) p.Fail("The document root must not be followed by other values.");
                return v;
            }

            void Fail(string what) { throw new ArgumentException("JSON parse error: " + what + " (at " + i + ")"); }
            void Skip() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
            char Peek() { Skip(); if (i >= s.Length) Fail("Invalid value."); return s[i]; }
            void Expect(char c) { if (Peek() != c) Fail("Missing '" + c + "'."); i++; }

            object Value()
            {
                char c = Peek();
                if (c == '{')
                {
                    i++;
                    var d = new Dictionary<string, object>();
                    if (Peek() == '}') { i++; return d; }
                    do
                    {
                        if (Peek() != '"') Fail("Missing a name for object member.");
                        string k = Str();
                        Expect(':');
                        d[k] = Value();
                    } while (Next('}'));
                    return d;
                }
                if (c == '[')
                {
                    i++;
                    var l = new List<object>();
                    if (Peek() == ']') { i++; return l; }
                    do l.Add(Value()); while (Next(']'));
                    return l;
                }
                if (c == '"') return Str();
                if (Word("true")) return true;
                if (Word("false")) return false;
                if (Word("null")) return null;
                int start = i;
                if (i < s.Length && s[i] == '-') i++;
                if (i >= s.Length || !char.IsDigit(s[i])) Fail("Invalid value.");
                if (s[i] == '0') i++; else Digits();
                if (i < s.Length && s[i] == '.') { i++; if (Digits() == 0) Fail("Missing fraction of a number."); }
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                {
                    i++;
                    if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
                    if (Digits() == 0) Fail("Missing exponent in number.");
                }
                return new Number { Text = s.Substring(start, i - start) };
            }

            // After an item: true on ',' (another item follows), false on the closing bracket.
            bool Next(char close)
            {
                char c = Peek();
                i++;
                if (c == ',') return true;
                if (c != close) Fail("Missing a comma or '" + close + "'.");
                return false;
            }

            int Digits() { int n = 0; while (i < s.Length && char.IsDigit(s[i])) { i++; n++; } return n; }
            bool Word(string w) { if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false; i += w.Length; return true; }

            string Str()
            {
                i++;
                var sb = new StringBuilder();
                while (true)
                {
                    if (i >= s.Length) Fail("Missing a closing quotation mark in string.");
                    char c = s[i++];
                    if (c == '"') return sb.ToString();
                    if (c < 0x20) Fail("Invalid encoding in string.");
                    if (c != '\\') { sb.Append(c); continue; }
                    if (i >= s.Length) Fail("Invalid escape character in string.");
                    c = s[i++];
                    switch (c)
                    {
                        case '"': case '\\': case '/': sb.Append(c); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            int code = 0;
                            if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) Fail("Incorrect hex digit after \\u escape in string.");
                            sb.Append((char)code);
                            i += 4;
                            break;
                        default: Fail("Invalid escape character in string."); break;
                    }
                }
            }
        }
    }
}
