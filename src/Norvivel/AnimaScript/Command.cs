/*
 * Holds one parsed script command: its name, its source line number and text, and its parameters
 * by name. Callers read parameters raw or converted to a type, and every failure becomes a
 * FormatException that carries the line number and the source text.
 */
using System;
using System.Collections.Generic;

namespace Norvivel.AnimaScript
{
    /// <summary>
    /// スクリプトの1コマンド [name key="value" flag]
    /// </summary>
    public class Command
    {
        internal string Name;
        internal int Line;
        internal string Source;
        internal Dictionary<string, Parameter> Parameters = new Dictionary<string, Parameter>();

        public bool HasParameter(string name)
        {
            return Parameters.ContainsKey(name);
        }

        public Parameter GetParameter(string name)
        {
            Parameter parameter;
            // When the name is absent, TryGetValue leaves the out value at null, and that null is
            // returned.
            Parameters.TryGetValue(name, out parameter);
            return parameter;
        }

        /// <summary>
        /// 必須の引数。無ければ行番号付きの例外
        /// </summary>
        public T GetParameter<T>(Context context, string name)
        {
            var parameter = GetParameter(name);
            if (parameter == null)
            {
                throw Error($"missing parameter '{name}'");
            }
            return parameter.Evaluate<T>(context);
        }

        /// <summary>
        /// The default covers only an absent parameter; one that is present but cannot be converted
        /// still throws.
        /// </summary>
        public T GetParameter<T>(Context context, string name, T def)
        {
            return HasParameter(name) ? GetParameter<T>(context, name) : def;
        }

        internal Exception Error(string message)
        {
            return Error(Line, Source, message);
        }

        internal static Exception Error(int line, string source, string message)
        {
            return new FormatException($"AnimaScript line {line}: {message}: {source}");
        }
    }
}
