using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The avatar screen (CAvatar) as Player's table builds it, for a player who drew the 10-card gacha.
    [Collection("Engine")]
    public class AvatarScreenTests
    {
        // the first row under `under` that is off, passing over a card named `skip`
        static string FirstOff(string screen, string under, string skip = null)
        {
            return Regex.Matches(screen, "^(" + Regex.Escape(under) + "[^\\n]+) \\[toggle off\\]$", RegexOptions.Multiline).Select(m => m.Groups[1].Value)
                .FirstOrDefault(row => skip == null || !row.Contains(skip)) ?? "";
        }

        // A drawn card goes into set 1 and is saved; then the first top is enhanced with a drawn card to the level and hearts the preview showed.
        [Fact]
        public void ACardIsSetAndSavedAndTheTopIsEnhanced()
        {
            GameHarness.Start();
            GameHarness.SignUp("Hanako");
            Assert.Equal(0, GameHarness.Get<APIManager.ResponseBase>("gacha_execute.php", "id", "1").status);
            GameHarness.Load("CAvatar");
            AvatarAPI.UserAvatar card = AvatarAPI.GetAPI().result_AvatarDeck.response.user_avatar.First(u => u.equip_flag == 0 && u.avatar.avatar_category_id <= 4);
            int category = card.avatar.avatar_category_id;
            string c05 = GameHarness.Run("call AvatarSelectController.OnClickC01Coodinate", "wait", "call AvatarSelectController.OnClickC03CoordinateButton " + category, "wait", "show");
            GameHarness.Run("click " + FirstOff(c05, "Canvas/C05(Clone)/Modal/Scroll View/Viewport/Content/"), "click Canvas/C05(Clone)/Modal/Buttons/Button_Accept", "wait",
                "call AvatarSelectController.OnClickC03SaveCoordinate", "wait");
            Assert.Equal(card.id + "", GameHarness.Get<AvatarAPI.AvatarDeckAPI>("avatar_deck.php").response.user_deck[0].GetUserAvatarID(category));

            GameHarness.Load("CAvatar");
            string c12 = GameHarness.Run("call AvatarSelectController.OnClickC01Enhance", "wait", "click Canvas/C11/Tab/Content/Child0/Scroll View/Viewport/Content/ゆめのパジャマ上", "wait", "show");
            // the drawn SSR card (星空スニーカー) as material would cost more hearts (310) than a new player holds (300)
            string preview = GameHarness.Run("click " + FirstOff(c12, "Canvas/prefab_C12(Clone)/Modal/Tab/Content/", "星空スニーカー"), "wait", "show");
            string level = Regex.Match(preview, "Level/New \"\\s*(\\d+) /").Groups[1].Value, heart = Regex.Match(preview, "▶ (\\d+)").Groups[1].Value;
            Assert.NotEqual("1", level);
            string result = GameHarness.Run("click Canvas/prefab_C12(Clone)/Modal/Buttons/Button_Accept", "wait", "click Canvas/C13/Modal/Buttons/Button_Accept", "wait", "show");
            Assert.Contains("Canvas/Y11ab(Clone)/Modal/Status/Status/Text \"ゆめのパジャマ上\"", result);
            Assert.Contains("Content/ゆめのパジャマ上/Level \"Lv." + level + "\"", result);
            AvatarAPI.ResponseAvatarDeckAPI deck = GameHarness.Get<AvatarAPI.AvatarDeckAPI>("avatar_deck.php").response;
            Assert.Equal(level, deck.user_avatar[0].level + "");
            Assert.Equal(heart, deck.me.heart + "");
        }

        // Each pair of rank ids is one rarity tier (N, R, SR, SSR), as the gacha picks its card and icon effects.
        [Fact]
        public void EachPairOfRankIdsIsOneRarityTier()
        {
            int[] tiers = Enumerable.Range(1, 8).Select(rank => new AvatarAPI.Avatar { avatar_rank_id = rank }.GetRareRank0To3()).ToArray();
            Assert.Equal(new[] { 0, 0, 1, 1, 2, 2, 3, 3 }, tiers);
        }

        // Request values are escaped: a set name with & and = is stored whole.
        [Fact]
        public void ASetNameWithAmpersandIsStoredWhole()
        {
            GameHarness.Start();
            GameHarness.SignUp("Hanako");
            AvatarAPI api = AvatarAPI.GetAPI();
            AvatarAPI.UserDeck[] decks = ((AvatarAPI.AvatarDeckAPI)GameHarness.Call(api, api.IGetAvatarDeck())).response.user_deck;
            decks[1].name = "春&夏=1";
            GameHarness.Call(api, api.IGetAvatarDeckSave(decks, null));
            Assert.Equal("春&夏=1", ((AvatarAPI.AvatarDeckAPI)GameHarness.Call(api, api.IGetAvatarDeck())).response.user_deck[1].name);
        }

        // The coordinate page's set name follows the tab; the evolution preview shows the evolved card's skill value
        // (ゆめのパジャマ上＋: tap-up 3 at level 1, where the base card has 1).
        [Fact]
        public void TheSetNameFollowsTheTabAndTheEvolutionPreviewShowsTheEvolvedSkill()
        {
            GameHarness.Start();
            GameHarness.SignUp("Hanako", "CAvatar");
            string c03 = GameHarness.Run("call AvatarSelectController.OnClickC01Coodinate", "wait", "call Canvas/C03/Tab/TabController.OnClickTab 1", "wait", "show");
            Assert.Contains("Canvas/C03/Tab/AvatarsMask/SetName/Text \"セット2\"", c03);
            GameHarness.Load("CAvatar");
            string c12 = GameHarness.Run("call AvatarSelectController.OnClickC01Evolution", "wait",
                "click Canvas/C11/Tab/Content/Child0/Scroll View/Viewport/Content/ゆめのパジャマ上", "wait", "show");
            Assert.Contains("Content/Value \"タップアップ\\nタップ回数が1 → 3増える\"", c12);
        }
    }
}
