/*
 * Holds one raw parameter string and converts it on demand to the type a handler asks for,
 * reporting bad values through the owning command's line-numbered error.
 */
using System;
using System.Globalization;

namespace Norvivel.AnimaScript
{
    /// <summary>
    /// コマンドの引数（スクリプトに書かれた値）
    /// </summary>
    public class Parameter
    {
        internal Command Command;
        internal string Name;
        internal string Value;

        /// <summary>
        /// 値を T (string, int, float, bool) に変換する。数値はカルチャに依存しない
        /// </summary>
        public T Evaluate<T>(Context context)
        {
            try
            {
                // InvariantCulture makes "1.5" read as 1.5 on any locale; "abc" read as int, or
                // "300" read as byte, ends in the catch below.
                return (T)Convert.ChangeType(Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                throw Command.Error($"parameter '{Name}' value '{Value}' is not {typeof(T).Name}");
            }
        }
    }
}
