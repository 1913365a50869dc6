/*
 * Reads one JSON value from text character by character and builds the result through an
 * IObjectMapper, which creates each object and list and receives each property and element.
 * Parsing is recursive descent, driven by peeking at the next non-whitespace character, and each
 * nested value is complete before it is attached to its parent. Numbers become long or double, and
 * any syntax error is a FormatException carrying the count of characters read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;


namespace Norvivel.ObjectPack
{
    /// <summary>
    /// JSONデコーダー(値はマッパーで生成)
    /// </summary>
    public sealed class JsonDecoder
    {
        private readonly TextReader reader;
        private readonly IObjectMapper mapper;
        /// <summary>
        /// Counts the characters consumed so far, skipped whitespace included, and is reported in
        /// error messages.
        /// </summary>
        private int position;

        public JsonDecoder(string jsonString, IObjectMapper mapper) : this(new StringReader(jsonString), mapper)
        {
        }

        public JsonDecoder(TextReader reader, IObjectMapper mapper)
        {
            this.reader = reader;
            this.mapper = mapper;
        }

        /// <summary>
        /// JSON値を一つ読み込み(不正な文字列は FormatException)
        /// </summary>
        /// <returns>マッパーで生成したオブジェクト</returns>
        public object Decode()
        {
            object value = ReadValue(null, null);
            // Trailing whitespace is allowed, but any other character after the value is an error.
            if (Next() != -1)
            {
                throw Error("値の後に余分な文字");
            }
            return value;
        }

        private object ReadValue(object target, string propertyName)
        {
            // Dispatches on the peeked character without consuming it; any unrecognised character
            // goes to ReadNumber, which reports it.
            switch (Next())
            {
                case '{': return ReadObject(target, propertyName);
                case '[': return ReadArray(target, propertyName);
                case '"': return ReadString();
                case 't': Expect("true"); return true;
                case 'f': Expect("false"); return false;
                case 'n': Expect("null"); return null;
                default: return ReadNumber();
            }
        }

        private object ReadObject(object target, string propertyName)
        {
            Read();
            // The mapper receives the parent and the key this object will be stored under, so it
            // can choose which type to create; the top-level value passes null for both.
            object obj = mapper.CreateObject(target, propertyName);
            if (Next() == '}')
            {
                Read();
                return obj;
            }
            do
            {
                if (Next() != '"')
                {
                    throw Error("キーがありません");
                }
                string key = ReadString();
                if (Next() != ':')
                {
                    throw Error("':' がありません");
                }
                Read();
                // The value is fully built before SetProperty attaches it, and a repeated key
                // calls SetProperty again.
                mapper.SetProperty(obj, key, ReadValue(obj, key));
            } while (Separator('}'));
            return obj;
        }

        private object ReadArray(object target, string propertyName)
        {
            Read();
            object array = mapper.CreateArray(target, propertyName);
            if (Next() == ']')
            {
                Read();
                return array;
            }
            do
            {
                // Elements receive the array as their parent and the array's own property name, so
                // the mapper can choose the element type from that name.
                mapper.AddElement(array, ReadValue(array, propertyName));
            } while (Separator(']'));
            return array;
        }

        /// <summary>
        /// Consumes one character: ',' means another member follows, and the closing character ends
        /// the container. For "[1,]" the comma continues the loop, then ']' reaches ReadNumber and
        /// fails as an invalid character.
        /// </summary>
        private bool Separator(char close)
        {
            int c = Next();
            Read();
            if (c == ',' || c == close)
            {
                return c == ',';
            }
            throw Error("',' か '" + close + "' がありません");
        }

        private string ReadString()
        {
            Read();
            StringBuilder builder = new StringBuilder();
            for (int c = Read(); c != '"'; c = Read())
            {
                if (c == -1)
                {
                    throw Error("文字列が閉じていません");
                }
                if (c == '\\')
                {
                    c = Read();
                    switch (c)
                    {
                        case '"': case '\\': case '/': break;
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'u':
                            char[] hex = { (char)Read(), (char)Read(), (char)Read(), (char)Read() };
                            if (!int.TryParse(new string(hex), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out c))
                            {
                                throw Error("不正な \\u エスケープ");
                            }
                            break;
                        default: throw Error("不正なエスケープ");
                    }
                }
                builder.Append((char)c);
            }
            return builder.ToString();
        }

        private object ReadNumber()
        {
            StringBuilder builder = new StringBuilder();
            // Collects every character that can appear in a JSON number, then decides the type.
            // For example, "42" gives long 42, "4.2e1" gives double 42, and "12345678901234567890"
            // overflows long and becomes a double.
            while ("+-0123456789.eE".IndexOf((char)reader.Peek()) >= 0)
            {
                builder.Append((char)Read());
            }
            string text = builder.ToString();
            long integer;
            double real;
            if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
            {
                return integer;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
            {
                return real;
            }
            // Empty text means the peeked character does not start any value.
            throw Error(text.Length == 0 ? "不正な文字" : "不正な数値");
        }

        private void Expect(string word)
        {
            foreach (char ch in word)
            {
                // Checks the literal one character at a time, so "tru" or "nul" fail here.
                if (Read() != ch)
                {
                    throw Error(word + " ではありません");
                }
            }
        }

        // 空白を飛ばして次の文字を返す(終端は -1)
        private int Next()
        {
            while (reader.Peek() != -1 && char.IsWhiteSpace((char)reader.Peek()))
            {
                Read();
            }
            return reader.Peek();
        }

        private int Read()
        {
            // The read that returns -1 at the end of input is counted too.
            position++;
            return reader.Read();
        }

        private FormatException Error(string message)
        {
            return new FormatException("JSON: " + message + " (" + position + "文字目)");
        }
    }
}
