/*
 * Plays story scripts through StoryManager the way the scenario screen starts them: the script and
 * an end callback are set in static fields, then the story scene is started. Tests then step time
 * with Run waits and taps and check the shown text, the layers, the audio sources, the file loads
 * in the log and how often the end callback fires.
 */
using System.Linq;
using TenCount.Story;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The story scene (E-05) as ScenarioSelectController opens it: _scenarioText and _endAction set, then StoryScene loaded.
    public class StoryTests
    {
        /// <summary>
        /// Counts calls of the end callback. Play resets it, so each test sees only its own ends.
        /// </summary>
        static int ends;

        // Starts the scene with the scenario; returns the StoryManager and what the game logged meanwhile.
        static StoryManager Play(string scenario, out string log)
        {
            ends = 0;
            // Both static fields must be set before the scene starts, which is when the manager
            // reads them.
            StoryManager._endAction = () => ends++;
            StoryManager._scenarioText = scenario;
            log = GameHarness.Errors(() => GameHarness.Start("StoryScene"));
            return GameObject.Find("Canvas").GetComponent<StoryManager>();
        }

        [Fact]
        public void ScenarioTypesCompletesWaitsLogsAndSkipsToOneEnd()
        {
            string log;
            // The script sets music, a background, the screen colour and a name, then has two
            // lines joined by [r] before a [wait]. After that it clears, changes the character and
            // plays sound.
            StoryManager sm = Play("[bgm clip=\"bgm_a.mp3\" volume=0.8]\n[layer id=0 storage=\"bg_a\" x=100 time=1]\n[screen color=\"#000000\" alpha=0 time=1]\n"
                + "[name text=\"Mika\"]\nGood morning, this is the first line.\n[r]\nSecond line.\n[wait]\n[clear]\n[chara name=kurose]\n"
                + "[se clip=\"se_a.mp3\"]\n[voice clip=\"voice_a.mp3\"]\n[shake time=0.5]\nThird line after the wait.\n[wait]\n", out log);
            // Commands before the first text have already run by the time the scene is up: layer 0
            // is at x 100, the screen is clear and the music plays.
            Assert.Equal(100f, sm.Layers[0].rectTransform.anchoredPosition.x);
            Assert.Equal(0f, sm.ScreenLayer.color.a);
            Assert.True(sm.AudioSources[0].isPlaying);

            // 0.3 s of typing shows the first eight characters of the line.
            string typing = GameHarness.Run("wait 0.3", "show");
            Assert.Contains("Canvas/MessageBox/NameBox/NameText \"Mika\"", typing);
            Assert.Contains("\"Good mor\"", typing);
            // A tap while typing completes the page up to [wait] and holds there, so the text
            // after the wait is not shown.
            string held = GameHarness.Run("call StoryManager.OnClick", "wait 1", "show");
            Assert.Contains("\"Good morning, this is the first line.\\nSecond line.\"", held);
            Assert.DoesNotContain("Third", held);

            // The next tap clears the page and types on. The name box now shows the character set
            // by [chara], and its image fills layer 1.
            string next = GameHarness.Run("call StoryManager.OnClick", "wait 0.1", "show");
            Assert.Contains("Canvas/MessageBox/NameBox/NameText \"Kurose\"", next);
            Assert.Matches("MessageText \"Th[a-z ]*\"", next);
            Assert.Same(sm.FileLoader.GetTexture("chara_kurose"), sm.Layers[1].texture);
            Assert.Same(sm.FileLoader.GetAudio("voice_a.mp3"), sm.AudioSources[2].clip);

            // The log lists each page under its speaker's name in brackets.
            Assert.Contains("Canvas/LogView/LogText \"\\n【Mika】\\nGood morning, this is the first line.\\nSecond line.\\n【Kurose】\\nThird line after the wait.\"",
                GameHarness.Run("call StoryManager.OnClickMenuLog", "show"));
            // Skip runs the end callback once. Later taps and waits do not call it again.
            GameHarness.Run("call StoryManager.OnClickMenuSkip");
            Assert.Equal(1, ends);
            GameHarness.Run("wait 2", "call StoryManager.OnClick", "wait 2");
            Assert.Equal(1, ends);
        }

        [Fact]
        public void FilesAreFetchedOnceImagesFirstBeforeTheScriptRuns()
        {
            string log;
            // The same image and the same audio file are each asked for twice.
            StoryManager sm = Play("[bgm clip=\"bgm_b.mp3\"]\n[se clip=\"bgm_b.mp3\"]\n[layer id=0 storage=\"bg_b\"]\n[layer id=2 storage=\"bg_b\"]\nHi\n[wait]\n", out log);
            var loaded = log.Split('\n').Where(l => l.StartsWith("Loaded ")).ToArray();
            // The four character images load first, then the background. Each file is fetched
            // once, images before audio.
            Assert.Equal(new[] { "Loaded Image: chara_kurose", "Loaded Image: chara_shirotani", "Loaded Image: chara_huwa", "Loaded Image: chara_natsuya",
                "Loaded Image: bg_b", "Loaded Audio: bgm_b.mp3" }, loaded);
            // The audio request goes to the file endpoint, and the clip it loads is the one placed
            // on music source 0.
            Assert.Contains("/api/2/file.php?name=bgm_b.mp3", log);
            Assert.NotNull(sm.AudioSources[0].clip);
            Assert.Same(sm.FileLoader.GetAudio("bgm_b.mp3"), sm.AudioSources[0].clip);
        }

        // A layer moved at once (time 0, no alpha) shows again; text after a tap-flushed line (and a colour change) types on after
        // it; the name stays shown.
        [Fact]
        public void LayersMovedAtOnceStayShownAndFlushedTextIsKept()
        {
            string log;
            StoryManager sm = Play("[layer id=0 storage=\"bg_a\" x=100]\n[layer id=2 storage=\"bg_a\" y=50]\n[name text=\"Mika\"]\n"
                + "Good morning, this is the first line.\n[text color=\"#000000\"]\n[wait]\nSecond line.\n[wait]\n", out log);
            // Layers placed without time or alpha are fully shown.
            Assert.Equal(1f, sm.Layers[0].color.a);
            Assert.Equal(1f, sm.Layers[2].color.a);
            // Taps at 0.3 s and after 1 s flush the first line and then move to the second page.
            // The text checked afterwards must still begin with the first line.
            GameHarness.Run("wait 0.3", "call StoryManager.OnClick", "wait 1", "call StoryManager.OnClick");
            string next = GameHarness.Run("wait 0.1", "show");
            Assert.Contains("Canvas/MessageBox/NameBox/NameText \"Mika\"", next);
            Assert.Contains("MessageText \"Good morning, this is the first line.", next);
        }

        // Files asked for while no load screen exists still load, and the loader is ready after them.
        [Fact]
        public void FilesAskedForWithNoLoadScreenStillLoad()
        {
            string log;
            StoryManager sm = Play("Hi\n[wait]\n", out log);
            // Clearing the load screen after start checks that the loader works without one.
            StoryManager.loadScreen = null;
            sm.FileLoader.RequireImage("bg_late");
            sm.FileLoader.RequireAudio("late.mp3");
            GameHarness.Run("wait");
            Assert.True(sm.FileLoader.IsReady());
            Assert.NotNull(sm.FileLoader.GetTexture("bg_late"));
            Assert.NotNull(sm.FileLoader.GetAudio("late.mp3"));
        }

        [Fact]
        public void UnknownCommandStopsWithItsLine()
        {
            string log;
            Play("Hello\n[dance step=1]\n", out log);
            // The expected line number is the Sub text resource's split count plus one, so editing
            // that resource changes the number in the message.
            int line = Resources.Load<TextAsset>("Sub").text.Split('\n').Length + 1;
            Assert.Contains("AnimaScript line " + line + ": unknown command 'dance': [dance step=1]", log);
            // The script stops at the unknown command, and the text before it is not shown.
            Assert.DoesNotContain("Hello", GameHarness.Show());
        }
    }
}
