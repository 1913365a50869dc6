using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class EngineUiTests
    {
        static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }

        [Fact]
        public void PopTextRisesOnSimulatedTimeThenFadesAndDestroysItself()
        {
            GameObject pop = new GameObject("pop");
            Text text = Child<Text>(pop, "Text");
            pop.AddComponent<PopText>();
            Frames(30);
            Assert.InRange(text.transform.localPosition.y, 74.5f, 75.5f);
            Assert.True(DOTween.IsTweening(text.transform));
            EngineLoop.RunUntilIdle(300);
            Assert.Equal(100f, text.transform.localPosition.y, 3);
            Assert.Equal(0f, text.color.a, 3);
            Assert.True(pop == null);
        }

        [Fact]
        public void YoyoGoesThereAndBackWhileEndlessLoopsAreNotWaitedForAndStopWithTheirTarget()
        {
            Transform t = new GameObject("yoyo").transform;
            int steps = 0, done = 0;
            t.DOScaleX(3f, 1f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo).OnStepComplete(() => steps++).OnComplete(() => done++);
            Frames(30);
            Assert.Equal(3f, t.localScale.x, 3);
            Frames(15);
            Assert.Equal(2f, t.localScale.x, 3);
            EngineLoop.RunUntilIdle(100);
            Assert.Equal(1f, t.localScale.x, 3);
            Assert.Equal(new[] { 2, 1 }, new[] { steps, done });
            Tween forever = t.DOScaleY(2f, 0.5f).SetLoops(-1, LoopType.Restart);
            Assert.True(EngineLoop.RunUntilIdle(100) < 100);
            Assert.True(forever.IsPlaying());
            Object.Destroy(t.gameObject);
            Frames(2);
            Assert.False(forever.IsPlaying() || DOTween.IsTweening(t));
        }

        [Fact]
        public void ToggleGroupKeepsOneToggleOn()
        {
            GameObject content = new GameObject("toggles");
            ToggleGroup group = content.AddComponent<ToggleGroup>();
            Toggle a = Child<Toggle>(content, "a"), b = Child<Toggle>(content, "b");
            a.group = group;
            b.group = group;
            string log = "";
            a.onValueChanged.AddListener(v => log += "a" + v + " ");
            b.onValueChanged.AddListener(v => log += "b" + v + " ");
            a.isOn = true;
            b.isOn = true;
            b.isOn = false;
            Assert.True(b.isOn && !a.isOn);
            Assert.Equal("aTrue aFalse bTrue bTrue ", log);
        }

        [Fact]
        public void TypedTextPassesEmojiKillerAndTheCharacterLimit()
        {
            GameObject form = new GameObject("EmojiForm");
            InputField field = Child<InputField>(form, "Name");
            field.characterLimit = 4;
            field.gameObject.AddComponent<EmojiKiller>();
            EngineLoop.Frame();
            string ended = null;
            int changes = 0;
            field.onEndEdit.AddListener(s => ended = s);
            field.onValueChanged.AddListener(s => changes++);
            ConsoleRunner.Execute("type EmojiForm/Name a\U0001F600bcdef", new StringWriter());
            Assert.Equal("abcd", field.text);
            Assert.Equal("abcd", ended);
            Assert.Equal(4, changes);
        }

        [Fact]
        public void ConsoleClicksInteractableButtonsAndShowsTheScreen()
        {
            GameObject canvas = new GameObject("ConsoleCanvas");
            Child<Text>(canvas, "Title").text = "Hello";
            Button ok = Child<Button>(canvas, "Ok"), no = Child<Button>(canvas, "Ok");
            no.interactable = false;
            int clicks = 0;
            ok.onClick.AddListener(() => clicks++);
            no.onClick.AddListener(() => clicks += 10);
            StringWriter output = new StringWriter();
            foreach (string command in new[] { "click ConsoleCanvas/Ok", "click ConsoleCanvas/Ok#1", "click ConsoleCanvas/Nope", "show" })
                ConsoleRunner.Execute(command, output);
            Assert.Equal(1, clicks);
            string screen = output.ToString();
            Assert.Contains("error: no object at 'ConsoleCanvas/Nope'", screen);
            Assert.Contains("ConsoleCanvas/Title \"Hello\"\n", screen.Replace("\r", ""));
            Assert.Contains("ConsoleCanvas/Ok [button]\nConsoleCanvas/Ok#1 [button disabled]\n", screen.Replace("\r", ""));
        }
    }
}
