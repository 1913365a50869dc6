using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class FriendScreenTests
    {
        // A tab shows its own page only; a report with the 3rd reason picked logs that reason.
        [Fact]
        public void ATabShowsItsPageAndAReportLogsThePickedReason()
        {
            GameHarness.Start();
            GameHarness.SignUp("Friend", "B06Friend");
            Assert.Contains("Content/Child0/", GameHarness.Show());
            string screen = GameHarness.Run("click Canvas/Mypage/Tab/Tabs/Search", "wait", "show");
            Assert.Contains("Content/Child3/", screen);
            Assert.DoesNotContain("Content/Child0/", screen);

            var err = new StringWriter();
            TextWriter prev = Console.Error;
            Console.SetError(err);
            try { GameHarness.Run("call FriendElement.OnClickReport", "click Canvas/Y03d(Clone)/Modal/Content/Cause/Toggle(Clone)#2", "click Canvas/Y03d(Clone)/Modal/Buttons/Button_Accept"); }
            finally { Console.SetError(prev); }
            Assert.Contains("通報処理: category=通報カテゴリ3", err.ToString());
        }

        // A child under the tab parent that is no tab sets nothing up again; a near tab clicked before a far tab's
        // slide ends keeps its page shown.
        [Fact]
        public void AQuickSecondClickKeepsItsPageAndAnotherChildUnderTabsSetsNothingUp()
        {
            GameHarness.Start();
            GameHarness.SignUp("Friend", "B06Friend");
            TabController tab = GameObject.Find("Canvas/Mypage/Tab").GetComponent<TabController>();
            new GameObject("Frame").transform.SetParent(tab.tabparent.transform);
            var err = new StringWriter();
            TextWriter prev = Console.Error;
            Console.SetError(err);
            try
            {
                tab.OnClickTab(3);
                for (int i = 0; i < 3; i++) EngineLoop.Frame();
                tab.OnClickTab(1);
                GameHarness.Run("wait 1");
            }
            finally { Console.SetError(prev); }
            Assert.DoesNotContain("InitializeTab", err.ToString());
            Transform content = tab.transform.Find("Content");
            Assert.True(content.GetChild(1).gameObject.activeSelf);
            Assert.False(content.GetChild(3).gameObject.activeSelf);
        }

        // Tabs given in the Inspector stay the only tabs though a Tabs child holds the same buttons: the second shows
        // the second page.
        [Fact]
        public void InspectorTabsAreNotJoinedByTheTabsChildren()
        {
            GameHarness.Start();
            GameHarness.SignUp("Friend", "B06Friend");
            var tab = new GameObject("Tab2");
            tab.transform.SetParent(GameObject.Find("Canvas").transform);
            var content = new GameObject("Content");
            var tabs = new GameObject("Tabs");
            content.transform.SetParent(tab.transform);
            tabs.transform.SetParent(tab.transform);
            var buttons = new List<Button>();
            for (int i = 0; i < 2; i++)
            {
                var page = new GameObject("Page" + i);
                page.transform.SetParent(content.transform);
                new GameObject("Scroll View").transform.SetParent(page.transform);
                var button = new GameObject("Tab" + i);
                button.transform.SetParent(tabs.transform);
                button.AddComponent<Image>();
                buttons.Add(button.AddComponent<Button>());
            }
            TabController ctrl = tab.AddComponent<TabController>();
            ctrl.tabcontents = new List<RectTransform> { content.GetComponent<RectTransform>() };
            ctrl.tabs = new List<Button>(buttons);
            GameHarness.Run("wait 1");
            buttons[1].onClick.Invoke();
            GameHarness.Run("wait 1");
            Assert.Equal(2, ctrl.tabs.Count);
            Assert.Equal(1, ctrl.currentTabIndex);
            Assert.True(content.transform.GetChild(1).gameObject.activeSelf);
            Assert.False(content.transform.GetChild(0).gameObject.activeSelf);
        }
    }
}
