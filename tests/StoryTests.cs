using System;
using System.IO;
using TenCount.Story;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StoryTests
    {
        [Fact]
        public void Scratch()
        {
            var err = new StringWriter(); var prev = Console.Error; Console.SetError(err);
            int ends = 0;
            StoryManager._endAction = () => ends++;
            StoryManager._scenarioText = "[bgm clip=\"bgm_a.mp3\"]\n[layer id=0 storage=\"bg_a\" x=100 time=1]\n[screen color=\"#000000\" alpha=0 time=1]\n[chara name=kurose]\nHello there\n[r]\nsecond\n[se clip=\"se_a.mp3\"]\n[voice clip=\"v_a.mp3\"]\n[shake time=0.5]\n[wait]\n[clear]\nNext page\n[wait]\n";
            var o = new StringWriter();
            var pf = Resources.Load("Common/Prefabs/Load") as GameObject;
            if (pf.transform.Find("LoadCanvas").GetComponent<Canvas>() == null) pf.transform.Find("LoadCanvas").gameObject.AddComponent<Canvas>();
            GameHarness.Start("StoryScene");
            foreach (var c in new[] { "show", "call StoryManager.OnClick", "show", "call StoryManager.OnClick", "show", "call StoryManager.OnClick", "show", "call StoryManager.OnClickMenuLog", "show", "call StoryManager.OnClickMenuSkip", "show" })
            { o.WriteLine("> " + c); o.Write(GameHarness.Run(c)); }
            o.WriteLine("ends=" + ends);
            void Dump(Transform t, string ind) { o.WriteLine(ind + t.name + " a=" + t.gameObject.activeSelf + " " + string.Join(",", System.Linq.Enumerable.Select(t.GetComponents<Component>(), x => x.GetType().Name + (x is UnityEngine.UI.Text ? "'" + ((UnityEngine.UI.Text)x).text + "'" : "")))); foreach (Transform c in t) Dump(c, ind + "  "); }
            foreach (var r in EngineLoop.Roots()) Dump(r.transform, "");
            Console.SetError(prev);
            File.WriteAllText("/tmp/story/out.txt", o.ToString()); File.WriteAllText("/tmp/story/err.txt", err.ToString());
        }
    }
}
