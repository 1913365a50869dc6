/*
 * Drives the friend screen and its TabController through the shared harness. Each test restarts
 * the game and signs up a fresh player. The tests cover tab paging, the report reason, tabs given
 * directly, friend details and greeting confirmation. The Engine collection keeps these tests from
 * running in parallel with others that share the engine.
 */
using System.Collections.Generic;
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
            // Before the click only Child0 rows are listed; after it Child3 rows appear and Child0
            // rows are gone.
            string screen = GameHarness.Run("click Canvas/Mypage/Tab/Tabs/Search", "wait", "show");
            Assert.Contains("Content/Child3/", screen);
            Assert.DoesNotContain("Content/Child0/", screen);

            // Errors returns what the run logs. The #2 suffix picks the third toggle clone, so the
            // logged category ends in 3.
            string log = GameHarness.Errors(() => GameHarness.Run("call FriendElement.OnClickReport", "click Canvas/Y03d(Clone)/Modal/Content/Cause/Toggle(Clone)#2", "click Canvas/Y03d(Clone)/Modal/Buttons/Button_Accept"));
            Assert.Contains("通報処理: category=通報カテゴリ3", log);
        }

        // A child under the tab parent that is no tab sets nothing up again; a near tab clicked before a far tab's
        // slide ends keeps its page shown.
        [Fact]
        public void AQuickSecondClickKeepsItsPageAndAnotherChildUnderTabsSetsNothingUp()
        {
            GameHarness.Start();
            GameHarness.SignUp("Friend", "B06Friend");
            TabController tab = GameObject.Find("Canvas/Mypage/Tab").GetComponent<TabController>();
            // A plain object under the tab parent with no button on it. The controller must not
            // log InitializeTab because of it.
            new GameObject("Frame").transform.SetParent(tab.tabparent.transform);
            string log = GameHarness.Errors(() =>
            {
                // Tab 3 starts a slide, and tab 1 is clicked three frames later, before that slide
                // ends. After the wait, page 1 must stay active and page 3 hidden.
                tab.OnClickTab(3);
                for (int i = 0; i < 3; i++) EngineLoop.Frame();
                tab.OnClickTab(1);
                GameHarness.Run("wait 1");
            });
            Assert.DoesNotContain("InitializeTab", log);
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
            // Builds a minimal setup with two pages under Content, each holding a Scroll View, and
            // two image buttons under Tabs.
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
            // Both lists are assigned before the wait lets frames run, so the controller starts
            // with them as if they had been set in the Inspector.
            TabController ctrl = tab.AddComponent<TabController>();
            ctrl.tabcontents = new List<RectTransform> { content.GetComponent<RectTransform>() };
            ctrl.tabs = new List<Button>(buttons);
            GameHarness.Run("wait 1");
            buttons[1].onClick.Invoke();
            GameHarness.Run("wait 1");
            // Still two tabs, so the Tabs children were not added on top of the given list.
            Assert.Equal(2, ctrl.tabs.Count);
            Assert.Equal(1, ctrl.currentTabIndex);
            Assert.True(content.transform.GetChild(1).gameObject.activeSelf);
            Assert.False(content.transform.GetChild(0).gameObject.activeSelf);
        }

        // A friend's detail opens when their set has no top, and a failed detail request leaves no load screen behind.
        [Fact]
        public void ADetailWithoutATopOpensAndAFailedOneHidesTheLoadScreen()
        {
            GameHarness.Start();
            GameHarness.SignUp("Noa");
            AvatarAPI api = AvatarAPI.GetAPI();
            AvatarAPI.UserDeck[] decks = ((AvatarAPI.AvatarDeckAPI)GameHarness.Call(api, api.IGetAvatarDeck())).response.user_deck;
            // A first avatar id of "0" leaves the first set without a top, and the next call saves
            // that change.
            decks[0].user_avatar_id_1 = "0";
            GameHarness.Call(api, api.IGetAvatarDeckSave(decks, null));
            // The friend code lets the second player find this account after the restart.
            string code = GameHarness.Get<ProfileController.UserProfile>("user_profile.php").response.profile.friend_code;

            GameHarness.Start();
            GameHarness.SignUp("Friend", "B06Friend");
            FriendController.User noa = GameHarness.Get<FriendController.ResponseFriendSearch>("friend_search.php", "friend_code", code).response.user[0];
            FriendController.FriendElement row = GameObject.Find("Canvas/Mypage/Tab/Content/Child0/Scroll View/Viewport/Content/friendElement(Clone)").GetComponent<FriendController.FriendElement>();
            row.OnClickShowFriendDetail(noa, false);
            // Settle lets the detail request finish before the screen is read.
            GameHarness.Settle();
            Assert.Contains("FriendDetail(Clone)/Window/Content/Name \"Noa\"", GameHarness.Show());
            Assert.Null(GameObject.Find("Load"));

            // This request is expected to fail, and the Load object must still be removed
            // afterward.
            GameHarness.Call(row.friendctrl, row.friendctrl.IGetFriendView(new FriendController.User { id = 99999 }));
            Assert.Null(GameObject.Find("Load"));
        }

        // The greet button on a friend's row asks first; the greeting is sent on yes.
        [Fact]
        public void AGreetingFromARowIsConfirmedFirst()
        {
            GameHarness.Start();
            GameHarness.SignUp("Friend", "B06Friend");
            const string Row = "Canvas/Mypage/Tab/Content/Child0/Scroll View/Viewport/Content/friendElement(Clone)/Button";
            // Clicking the row's button only opens the confirmation, and the button stays enabled.
            // It becomes disabled only after Accept sends the greeting.
            string screen = GameHarness.Run("click " + Row, "wait", "show");
            Assert.Contains("Canvas/Y01a(Clone)/Modal/Text \"もちもちさんに挨拶を送ります。よろしいですか？\"", screen);
            Assert.Contains(Row + " [button]", screen);
            Assert.Contains(Row + " [button disabled]", GameHarness.Run("click Canvas/Y01a(Clone)/Modal/Buttons/Button_Accept", "wait", "show"));
        }
    }
}
