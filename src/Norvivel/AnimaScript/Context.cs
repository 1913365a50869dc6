/*
 * Parses a text script into a flat list of commands and runs them in order. LoadModule must come
 * first: it registers handler methods, and SetScript rejects any command that has no handler,
 * apart from jump and return, which Context runs itself. Execute steps a program counter until a
 * handler calls Yield or the list runs out. Call and return share a stack of return indices, and
 * labels map to indices in the list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Norvivel.AnimaScript
{
    /// <summary>
    /// スクリプトの実行状態。コマンドは LoadModule したオブジェクトの (Context, Command) メソッド
    /// </summary>
    public class Context
    {
        /// <summary>
        /// Keys are lower-cased method names, but script command names are matched as written, so a
        /// tag must use the lower-case form. A later module with a method of the same name replaces
        /// the earlier handler.
        /// </summary>
        Dictionary<string, Action<Context, Command>> _methods = new Dictionary<string, Action<Context, Command>>();
        List<Command> _commands = new List<Command>();
        /// <summary>
        /// Each label maps to the index of the command that follows it; a label at the end of the
        /// script maps to the list length, so jumping there ends the script.
        /// </summary>
        Dictionary<string, int> _labels = new Dictionary<string, int>();
        Stack<int> _stack = new Stack<int>();
        Command _current;
        /// <summary>
        /// Holds the index of the next command to run, not the current one; Call pushes this value
        /// as its return point.
        /// </summary>
        int _pc;
        bool _yield;
        bool _end;

        /// <summary>
        /// module の public メソッド (Context, Command) を小文字の名前でコマンドに登録
        /// </summary>
        public void LoadModule(object module)
        {
            // With these flags GetMethods also returns inherited public instance methods; static
            // methods and any with another signature or a return value are skipped.
            foreach (var method in module.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = method.GetParameters();
                if (method.ReturnType == typeof(void) && ps.Length == 2
                    && ps[0].ParameterType == typeof(Context) && ps[1].ParameterType == typeof(Command))
                {
                    _methods[method.Name.ToLowerInvariant()] =
                        (Action<Context, Command>)method.CreateDelegate(typeof(Action<Context, Command>), module);
                }
            }
        }

        /// <summary>
        /// Resets the position, the call stack and the end flag, but keeps the parsed commands and
        /// labels.
        /// </summary>
        public void Clear()
        {
            _pc = 0;
            _stack.Clear();
            _end = false;
        }

        /// <summary>
        /// スクリプトを解析して label (null なら先頭) から始める
        /// </summary>
        public void SetScript(string script, string label)
        {
            // Parsing fills locals, and the current script is replaced only after the whole text
            // validates, so an error leaves the previous script and position untouched.
            var commands = new List<Command>();
            var labels = new Dictionary<string, int>();
            var lines = script.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var source = lines[i].Trim();
                if (source.StartsWith("*"))
                {
                    var name = source.Substring(1).Trim();
                    if (labels.ContainsKey(name))
                    {
                        throw Command.Error(i + 1, source, $"duplicate label '{name}'");
                    }
                    labels[name] = commands.Count;
                    continue;
                }
                int pos = 0;
                while (pos < source.Length)
                {
                    var command = new Command { Line = i + 1, Source = source };
                    // One line may hold several commands. For example, "Hello [wait time=1] world"
                    // gives message with text=Hello, then wait with time=1, then message with
                    // text=world.
                    if (source[pos] == '[')
                    {
                        pos = ParseTag(command, source, pos + 1);
                    }
                    else
                    {
                        // Text runs to the next tag and becomes [message text=...].
                        int end = source.IndexOf('[', pos);
                        end = end < 0 ? source.Length : end;
                        command.Name = "message";
                        AddParameter(command, "text", source.Substring(pos, end - pos).Trim());
                        pos = end;
                    }
                    commands.Add(command);
                    while (pos < source.Length && char.IsWhiteSpace(source[pos])) pos++;
                }
            }
            // Jump targets are checked here as well as when they run, so a misspelt label fails
            // when the script loads rather than partway through it.
            foreach (var command in commands)
            {
                if (command.Name == "jump")
                {
                    FindLabel(labels, command, command.GetParameter<string>(this, "to"));
                }
                else if (command.Name != "return" && !_methods.ContainsKey(command.Name ?? ""))
                {
                    throw command.Error($"unknown command '{command.Name}'");
                }
            }
            _commands = commands;
            _labels = labels;
            Clear();
            // A start label missing from the script makes the dictionary indexer throw
            // KeyNotFoundException, not the line-numbered FormatException.
            _pc = label == null ? 0 : labels[label];
        }

        /// <summary>
        /// 現在のスクリプトのコマンド（"" のみ）
        /// </summary>
        public IEnumerable<Command> CommandBlock(string name)
        {
            return _commands;
        }

        /// <summary>
        /// Yield されるかスクリプトが終わるまでコマンドを実行する
        /// </summary>
        public void Execute()
        {
            // Only a handler calling Yield stops the loop before the end, so a script whose
            // handlers never yield runs to its last command in one call.
            _yield = false;
            while (!_yield)
            {
                if (_pc >= _commands.Count)
                {
                    _end = true;
                    return;
                }
                // Because _pc advances before the handler runs, a Call made inside the handler
                // returns to the command after this one.
                var command = _commands[_pc++];
                _current = command;
                if (command.Name == "return")
                {
                    if (_stack.Count == 0)
                    {
                        throw command.Error("return without call");
                    }
                    // Resumes at the command after the one whose handler called Call.
                    _pc = _stack.Pop();
                }
                else if (command.Name == "jump")
                {
                    _pc = FindLabel(_labels, command, command.GetParameter<string>(this, "to"));
                }
                else
                {
                    _methods[command.Name](this, command);
                }
            }
        }

        public bool IsEnd()
        {
            return _end;
        }

        public void Yield()
        {
            _yield = true;
        }

        /// <summary>
        /// label を呼び出す。[return] で呼び出し元の次に戻る。script は現在のスクリプト (null) のみ
        /// </summary>
        public void Call(string script, string label)
        {
            // The label is looked up before the push, so an unknown label throws and leaves the
            // stack unchanged.
            var pc = FindLabel(_labels, _current, label);
            _stack.Push(_pc);
            _pc = pc;
        }

        static int FindLabel(Dictionary<string, int> labels, Command at, string label)
        {
            int pc;
            if (!labels.TryGetValue(label, out pc))
            {
                throw at.Error($"unknown label '{label}'");
            }
            return pc;
        }

        /// <summary>
        /// Starts just after '[' and returns the index after the closing ']'. The first word is the
        /// command name, and each later word is a key, optionally followed by =value or ="value".
        /// For example, [wait time="1.5" noblock] gives the name wait, time=1.5 and
        /// noblock=noblock.
        /// </summary>
        static int ParseTag(Command command, string s, int pos)
        {
            while (true)
            {
                while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
                if (pos >= s.Length)
                {
                    throw command.Error("unclosed tag");
                }
                if (s[pos] == ']')
                {
                    return pos + 1;
                }
                var key = ReadWord(s, ref pos, true);
                if (command.Name == null)
                {
                    command.Name = key;
                    continue;
                }
                // A parameter without a value takes its own name (noblock, close).
                var value = key;
                if (pos < s.Length && s[pos] == '=')
                {
                    pos++;
                    if (pos < s.Length && s[pos] == '"')
                    {
                        // A quoted value runs to the next double quote, so it may hold spaces and
                        // ']' but not a double quote.
                        int end = s.IndexOf('"', pos + 1);
                        if (end < 0)
                        {
                            throw command.Error("unclosed tag");
                        }
                        value = s.Substring(pos + 1, end - pos - 1);
                        pos = end + 1;
                    }
                    else
                    {
                        value = ReadWord(s, ref pos, false);
                    }
                }
                AddParameter(command, key, value);
            }
        }

        /// <summary>
        /// Keys also stop at '=' so that key=value splits in two; values stop only at whitespace or
        /// ']', so an unquoted value may contain '='.
        /// </summary>
        static string ReadWord(string s, ref int pos, bool isKey)
        {
            int start = pos;
            while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != ']' && !(isKey && s[pos] == '=')) pos++;
            return s.Substring(start, pos - start);
        }

        static void AddParameter(Command command, string name, string value)
        {
            // A repeated key replaces the earlier value.
            command.Parameters[name] = new Parameter { Command = command, Name = name, Value = value };
        }
    }
}
