/*
 * Serializes an object graph as JSON text onto the TextWriter passed to the constructor. Encode
 * picks one branch by runtime type and calls itself for dictionary values, list elements and
 * public instance fields, so nested data is written depth first in a single pass. WriteString
 * quotes and escapes every key and string. The order of the type checks matters, because strings
 * also enumerate and dictionaries are also enumerable.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;


namespace Norvivel.ObjectPack
{
    /// <summary>
    /// JSONエンコーダー
    /// </summary>
    public sealed class JsonEncoder
    {
        private readonly TextWriter writer;

        public JsonEncoder(TextWriter writer)
        {
            this.writer = writer;
        }

        /// <summary>
        /// オブジェクトをJSONで書き出し(辞書はオブジェクト、リストは配列、その他は public フィールド)
        /// </summary>
        /// <param name="obj">オブジェクト</param>
        public void Encode(object obj)
        {
            if (obj == null)
            {
                writer.Write("null");
            }
            else if (obj is string || obj is char)
            {
                WriteString(obj.ToString());
            }
            else if (obj is bool)
            {
                writer.Write((bool)obj ? "true" : "false");
            }
            else if (obj is Enum)
            {
                // Enums are written as their numeric value: format "D" gives the underlying
                // integer, so a member with value 2 becomes 2, not its name.
                writer.Write(((Enum)obj).ToString("D"));
            }
            else if (obj is double || obj is float)
            {
                // 整数値の実数も実数として読み戻せるように ".0" を付ける
                string text = ((IFormattable)obj).ToString("R", CultureInfo.InvariantCulture);
                // Round-trip text lacks a marker only for whole numbers. 3.0 formats as "3" and
                // becomes "3.0". "2.5", "1E+20", "NaN" and "Infinity" already contain '.', 'E',
                // 'N' or 'I', so they pass through unchanged.
                writer.Write(text.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? text + ".0" : text);
            }
            else if (obj.GetType().IsPrimitive || obj is decimal)
            {
                writer.Write(((IFormattable)obj).ToString(null, CultureInfo.InvariantCulture));
            }
            else if (obj is IDictionary)
            {
                // Checked before IEnumerable because a dictionary also enumerates. Keys are turned
                // into strings with the invariant culture, so a key 1.5 is written as "1.5". An
                // empty dictionary gives {}.
                writer.Write('{');
                string separator = "";
                foreach (DictionaryEntry entry in (IDictionary)obj)
                {
                    writer.Write(separator);
                    WriteString(System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    writer.Write(':');
                    Encode(entry.Value);
                    separator = ",";
                }
                writer.Write('}');
            }
            else if (obj is IEnumerable)
            {
                writer.Write('[');
                string separator = "";
                foreach (object element in (IEnumerable)obj)
                {
                    writer.Write(separator);
                    Encode(element);
                    separator = ",";
                }
                writer.Write(']');
            }
            else
            {
                writer.Write('{');
                string separator = "";
                // Only public instance fields are written, in the order reflection returns them.
                // Properties and non-public fields are left out, and an object with no public
                // fields gives {}.
                foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    writer.Write(separator);
                    WriteString(field.Name);
                    writer.Write(':');
                    Encode(field.GetValue(obj));
                    separator = ",";
                }
                writer.Write('}');
            }
        }

        private void WriteString(string text)
        {
            writer.Write('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': writer.Write("\\\""); break;
                    case '\\': writer.Write("\\\\"); break;
                    case '\b': writer.Write("\\b"); break;
                    case '\f': writer.Write("\\f"); break;
                    case '\n': writer.Write("\\n"); break;
                    case '\r': writer.Write("\\r"); break;
                    case '\t': writer.Write("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            writer.Write("\\u" + ((int)c).ToString("x4"));
                        }
                        else
                        {
                            writer.Write(c);
                        }
                        break;
                }
            }
            writer.Write('"');
        }
    }
}
