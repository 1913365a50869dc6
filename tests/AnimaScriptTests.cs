/*
 * Tests the script interpreter by running scripts against a Module whose methods act as commands
 * and append to Log, so each test compares that log. Execute runs commands until one calls Yield.
 * The script ends only after an Execute finds nothing left to run. Calls jump to labels, and
 * return resumes after the calling line. Parse errors are raised when the script is set, while
 * errors in labels or parameters reached at run time are raised by Execute. Both kinds name the
 * script line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Norvivel.AnimaScript;
using Xunit;

public class AnimaScriptTests
{
    /// <summary>
    /// Each public (Context, Command) method serves as the script command of the same name. Plain
    /// text runs as Message, as the "Hello" entry in the first test shows.
    /// </summary>
    public class Module
    {
        public List<string> Log = new List<string>();
        /// <summary>
        /// Yield makes Execute return after this command, which is why the first Execute stops
        /// right after "Hello".
        /// </summary>
        public void Message(Context c, Command m) { Log.Add(m.GetParameter<string>(c, "text")); c.Yield(); }
        public void R(Context c, Command m) { Log.Add("r"); }
        public void Wait(Context c, Command m) { Log.Add("wait"); c.Yield(); }
        public void Name(Context c, Command m) { Log.Add("name " + m.GetParameter<string>(c, "text")); }
        public void Layer(Context c, Command m) { Log.Add("layer " + m.GetParameter<int>(c, "id") + " " + m.GetParameter<string>(c, "storage", "")); }
        /// <summary>
        /// Calls the label chara_&lt;name&gt; as a subroutine; a missing label shows up only when
        /// Execute reaches this command.
        /// </summary>
        public void Chara(Context c, Command m) { c.Call(null, "chara_" + m.GetParameter<string>(c, "name")); }
    }

    /// <summary>
    /// The module is loaded before SetScript because the script is checked against loaded commands,
    /// so the unknown command case throws out of this call.
    /// </summary>
    static (Context, Module) Load(string script)
    {
        var context = new Context();
        var module = new Module();
        context.LoadModule(module);
        context.SetScript(script, null);
        return (context, module);
    }

    [Fact]
    public void ExecuteRunsToEachYieldAndEndsOnlyAfterAnExecuteFindsNoCommand()
    {
        // Trace: the first Execute logs Hello and yields; the second runs r and then wait, which
        // yields again; the blank line adds nothing.
        var (context, module) = Load("Hello [r]\n\n[wait]");
        context.Execute();
        Assert.Equal(new[] { "Hello" }, module.Log);
        context.Execute();
        Assert.Equal(new[] { "Hello", "r", "wait" }, module.Log);
        // After the yield from wait the context has not ended; one more Execute that finds no
        // command ends it, and extra calls add no entries.
        Assert.False(context.IsEnd());
        context.Execute();
        context.Execute();
        Assert.True(context.IsEnd());
        Assert.Equal(3, module.Log.Count);
    }

    [Fact]
    public void CallReturnsAfterTheCallerAndJumpSkipsBodies()
    {
        // The jump skips the chara_a body, chara calls it, and return resumes after the caller, so
        // the body's name entry appears exactly once, followed by r.
        var (context, module) = Load("[jump to=top]\n*chara_a\n[name text=A]\n[return]\n*top\n[chara name=a]\n[r]");
        context.Execute();
        Assert.Equal(new[] { "name A", "r" }, module.Log);
        Assert.True(context.IsEnd());
    }

    [Fact]
    public void ParametersParseInvariantWithDefaultsAndFlags()
    {
        var culture = CultureInfo.CurrentCulture;
        // German culture uses a comma as the decimal separator, so "0.5" reads as 0.5 only if
        // parameters are parsed culture-invariantly.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var (context, _) = Load("[r x=\"0.5\" id=3 s=\"a b\" on=true noblock]");
            var command = context.CommandBlock("").Single();
            Assert.Equal(0.5f, command.GetParameter<float>(context, "x"));
            Assert.Equal(3, command.GetParameter<int>(context, "id"));
            Assert.True(command.GetParameter<bool>(context, "on"));
            Assert.Equal("a b", command.GetParameter("s").Evaluate<string>(null));
            // A bare flag with no value reads back as its own name.
            Assert.Equal("noblock", command.GetParameter<string>(context, "noblock"));
            // An absent parameter returns the supplied default.
            Assert.Equal(1.5f, command.GetParameter<float>(context, "y", 1.5f));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData("[r]\n[bogus a=1]", "line 2: unknown command 'bogus'")]
    [InlineData("[r]\n[jump to=none]", "line 2: unknown label 'none'")]
    [InlineData("*a\n*a", "line 2: duplicate label 'a'")]
    public void ParseErrorsNameTheLine(string script, string message)
    {
        Assert.Contains(message, Assert.Throws<FormatException>(() => Load(script)).Message);
    }

    [Theory]
    [InlineData("[r]\n[layer]", "line 2: missing parameter 'id'")]
    [InlineData("[r]\n[chara name=b]", "line 2: unknown label 'chara_b'")]
    public void RunErrorsNameTheLine(string script, string message)
    {
        var (context, _) = Load(script);
        Assert.Contains(message, Assert.Throws<FormatException>(() => context.Execute()).Message);
    }

    [Fact]
    public void SubDefinesEveryCharaAndSkipsItsBodies()
    {
        // Sub.txt must end in a newline so the appended chara lines start on their own lines.
        var sub = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Sub.txt"));
        Assert.EndsWith("\n", sub);
        var (context, module) = Load(sub + "[chara name=kurose]\n[chara name=shirotani]\n[chara name=huwa]\n[chara name=natsuya]\nHi");
        context.Execute();
        Assert.Equal(new[] { "name Kurose", "layer 1 chara_kurose", "name Shirotani", "layer 1 chara_shirotani",
            "name Huwa", "layer 1 chara_huwa", "name Natsuya", "layer 1 chara_natsuya", "Hi" }, module.Log);
        // The chara bodies also stay in the top-level command block, where one layer command
        // carries storage chara_huwa.
        Assert.Contains(context.CommandBlock(""), c => c.HasParameter("storage") && c.GetParameter("storage").Evaluate<string>(null) == "chara_huwa");
    }
}
