/*
 * Drives the client's server calls end to end in one engine. Each test restarts the game with
 * Start and signs up a fresh player. It then runs controller coroutines through Call, whose result
 * is cast to the caller's response class, or asks endpoints directly through Get. Later assertions
 * read state that earlier calls changed, such as currencies, owned avatars, friends and unlock
 * lists, so the steps inside a test must keep their order. Tests that need two players either
 * restart or set a stored device ID and reload a scene.
 */
using System.Collections.Generic;
using System.Linq;
using Modal;
using UnityEngine;
using Xunit;
using static Tests.GameHarness;

namespace Tests
{
    // Each endpoint the client calls, through the caller's own coroutine (or GetData and the caller's parse class),
    // for a player signed up as the tutorial does; answers are checked against state that earlier calls changed.
    [Collection("Engine")]
    public class ServerEndpointTests
    {
        /// <summary>
        /// Finds the component on the scene's Canvas object, which is where the loaded screen's
        /// controller sits in these tests.
        /// </summary>
        static T On<T>() where T : Component { return GameObject.Find("Canvas").GetComponent<T>(); }
        /// <summary>
        /// Instantiates the named modal prefab from Resources and returns its component, so modals
        /// can be driven without the screen that normally opens them.
        /// </summary>
        static T Prefab<T>(string modal) { return ((GameObject)Object.Instantiate(Resources.Load("Common/Prefabs/Modal/" + modal))).GetComponent<T>(); }
        /// <summary>
        /// Returns the avatar deck response, which holds both the saved decks (user_deck) and every
        /// owned avatar (user_avatar); the tests count user_avatar to see gains and losses.
        /// </summary>
        static AvatarAPI.ResponseAvatarDeckAPI Deck() { return ((AvatarAPI.AvatarDeckAPI)Call(AvatarAPI.GetAPI(), AvatarAPI.GetAPI().IGetAvatarDeck())).response; }
        /// <summary>
        /// Searches inactive rows too. If several rows carry the nickname, the last one in
        /// hierarchy order is used.
        /// </summary>
        static FriendController.User Row(string nickname) { return GameObject.Find("Canvas").GetComponentsInChildren<FriendController.FriendElement>(true).Last(e => e.user.nickname == nickname).user; }

        [Fact]
        public void SignUpStoresThePlayerAndHomeGivesTheDaysLoginBonusOnce()
        {
            // A fresh Start and SignUp give a new player, so the numbers below do not depend on
            // other tests.
            Start();
            SignUp("ゆめ太");
            var home = Get<HomeController.GetHomeAPI>("home.php").response.home;
            // The first home call of the day hands out the login bonus at step 1. The second call,
            // just below, returns none.
            Assert.Equal(1, home.login_bonuses[0].result.last_step);
            Assert.Contains(home.message, m => m.body == "プレゼントが3件届いています！");
            Assert.Empty(Get<HomeController.GetHomeAPI>("home.php").response.home.login_bonuses);
            var news = NewsAPI.GetAPI();
            // News is fetched through NewsAPI's own GetData with a null argument, and its first
            // topic tag is checked.
            Assert.Equal("お知らせ", ((NewsAPI.ResponseNews)Call(news, news.GetData(null))).response.topic_tag[0].name);
        }

        [Fact]
        public void TheSavedProfileMovesToANewDeviceByItsPin()
        {
            Start();
            SignUp("ハル", "XAProfile");
            var pc = On<ProfileController>();
            // The new nickname is typed into the field before saving, so the save sends it.
            pc.TextUserName.text = "ハルカ";
            pc.GetUserProfileSave();
            // The pin is read after the save so that it belongs to the saved profile.
            string pin = ((ProfileController.UserProfile)Call(pc, pc.IGetUserProfile(null))).response.profile.pin;
            // The second Start does not sign up, so the takeover below is what brings the saved
            // player onto this fresh start.
            Start();
            var option = On<OptionTopController>();
            Call(option, option.IGetUserTakeOver(pin));
            Assert.Contains("ユーザの引き継ぎに成功しました。", Show());
            Load("XAProfile");
            var profile = ((ProfileController.UserProfile)Call(On<ProfileController>(), On<ProfileController>().IGetUserProfile(null))).response.profile;
            Assert.Equal("ハルカ", profile.nickname);
            // After a takeover the profile reports a pin different from the one used.
            Assert.NotEqual(pin, profile.pin);
        }

        [Fact]
        public void ReceivedGiftsLeaveTheListAndEnterTheLog()
        {
            Start();
            SignUp("ミオ", "B04PresentBox");
            var pc = On<PresentController>();
            var gifts = ((PresentController.GiftAPI)Call(pc, pc.IGetGift())).response;
            // Single requires exactly one diamond gift among the sign-up presents.
            var diamonds = gifts.gift.Single(g => g.name == "ダイヤ");
            Call(pc, pc.IGetGiftRecieve(diamonds));
            Assert.Contains("プレゼントを受け取りました。", Show());
            var log = ((PresentController.GiftLogAPI)Call(pc, pc.IGetGiftLog())).response;
            // Receiving that one gift raises diamonds by 100, e.g. 500 becomes 600, and the log
            // shows only that gift.
            Assert.Equal(gifts.me.diamond + 100, log.me.diamond);
            Assert.Equal(diamonds.id, log.gift.Single().id);
            // Receiving all remaining gifts must leave the gift list empty.
            Call(pc, pc.IGetGiftRecieveAll());
            Assert.Contains("ゆめのかけら", Show());
            Assert.Empty(((PresentController.GiftAPI)Call(pc, pc.IGetGift())).response.gift);
        }

        [Fact]
        public void ARequestReachesTheOtherPlayerWhoAllowsGreetsOnceADayAndDeletes()
        {
            Start();
            SignUp("ハナ", "XAProfile");
            // The first player's device ID is kept so the test can act as that player again after
            // the second one signs up.
            string hana = APIManager.GetDeviceID(), code = ((ProfileController.UserProfile)Call(On<ProfileController>(), On<ProfileController>().IGetUserProfile(null))).response.profile.friend_code;
            Start();
            SignUp("ツキ", "B06Friend");
            // The search by the first player's friend code must match exactly one user, who
            // receives the request.
            var found = Get<FriendController.ResponseFriendSearch>("friend_search.php", "friend_code", code).response.user.Single();
            Call(On<FriendController>(), On<FriendController>().IFriendRequestAdd(found.id, found.nickname));
            Assert.Contains("フレンド申請をハナさんに送りました。", Show());
            // Switching the stored device ID back makes the reloaded friend screen belong to the
            // first player, who now holds the received request.
            AddAPI.SetDeviceID(hana);
            Load("B06Friend");
            var fc = On<FriendController>();
            Call(fc, fc.IFriendRequestAllow(Row("ツキ"), true));
            Assert.True(fc.result_requestallow.response.affected);
            var tsuki = Row("ツキ");
            Call(fc, fc.IFriendHello(tsuki.id, tsuki.nickname, tsuki));
            // One greeting adds 10 friend points. A second greeting to the same friend on the same
            // day fails, as the next assertion shows.
            Assert.Equal(10, HeaderController.me.fp);
            Call(fc, fc.IFriendHello(tsuki.id, tsuki.nickname, tsuki));
            Assert.Contains("ツキさんへのあいさつに失敗しました。", Show());
            // The detail view is opened through the row's own element, and Settle lets its request
            // finish before the result is read.
            tsuki.friendelem.OnClickShowFriendDetail(tsuki, true);
            Settle();
            Assert.Equal("ツキ", fc.result_friendview.response.profile.nickname);
            Call(fc, fc.IFriendDelete(tsuki));
            // After the delete, the friend list fetched from the server no longer holds the second
            // player.
            Assert.DoesNotContain(Get<FriendController.ResponseFriend>("friend.php").response.friend, u => u.nickname == "ツキ");
        }

        [Fact]
        public void ASentRequestCanBeWithdrawnAReceivedOneDeniedAndAllFriendsGreeted()
        {
            Start();
            SignUp("ソラ", "B06Friend");
            var fc = On<FriendController>();
            // A fresh account's friend screen already lists this seeded player, and another seeded
            // player is shown as a received request further down.
            var yumemi = Row("ゆめみ");
            Call(fc, fc.IFriendRequestAdd(yumemi.id, yumemi.nickname, yumemi));
            Assert.Equal(yumemi.id, Get<FriendController.ResponseFriendRequest>("friend_request.php", "type", "sent").response.friend.Single().id);
            // The sent request is withdrawn straight through the endpoint. One affected row
            // confirms it, and the sent list is empty afterwards.
            Assert.Equal(1, Get<FriendController.ResponseFriendRequestDelete>("friend_request_delete.php", "id", yumemi.id + "").response.affected);
            Assert.Empty(Get<FriendController.ResponseFriendRequest>("friend_request.php", "type", "sent").response.friend);
            // Passing false denies the received request, which then leaves the received list.
            Call(fc, fc.IFriendRequestAllow(Row("ねむねむ"), false));
            Assert.True(fc.result_requestallow.response.affected);
            Assert.Empty(Get<FriendController.ResponseFriendRequest>("friend_request.php", "type", "received").response.friend);
            Call(fc, fc.IFriendHelloAll());
            // Greeting all friends together yields 10 friend points for this account.
            Assert.Equal(10, HeaderController.me.fp);
        }

        [Fact]
        public void GachaChargesItsCostAddsTheDrawnAvatarsAndRefusesWhenThePlayerCannotPay()
        {
            Start();
            SignUp("アオ", "FGachaScene");
            var gc = On<GachaController>();
            // The button of type 1 is the draw that returns ten avatars.
            var ten = ((GachaController.GachaList)Call(gc, gc.IGetGachaList(null))).response.gacha_page[0].gacha.Single(g => g.gacha_button_type_id == 1);
            Call(gc, gc.IGetGachaExecute(ten));
            var drawn = gc.result_gachaExecute.response;
            Assert.Equal(10, drawn.avatars.Length);
            // The player signs up with 500 diamonds, so 200 left means the draw cost 300. A second
            // draw then needs 300 with only 200 held and is refused.
            Assert.Equal(200, drawn.me.diamond);
            Assert.Equal(4, drawn.avatars[0].iconTexture.width);
            // 16 owned avatars means the account held 6 before the ten were added. The refused
            // draw leaves that count unchanged.
            Assert.Equal(16, Deck().user_avatar.Length);
            Call(gc, gc.IGetGachaExecute(ten));
            Assert.Contains("ダイヤが足りません。", Show());
            Assert.Equal(16, Deck().user_avatar.Length);
        }

        [Fact]
        public void AvatarsLeftOutOfTheSavedDeckCanFeedGrowthAndBeSold()
        {
            Start();
            SignUp("ソウ");
            var api = AvatarAPI.GetAPI();
            var decks = Deck().user_deck;
            // Avatar IDs are taken from slots 1, 5 and 6 of the first saved deck.
            int pajama = int.Parse(decks[0].user_avatar_id_1), mask = int.Parse(decks[0].user_avatar_id_5), pillow = int.Parse(decks[0].user_avatar_id_6);
            // Slots 5 and 6 are cleared in every deck, so the two avatars sit in no saved deck and
            // may be fed or sold.
            foreach (var d in decks) d.user_avatar_id_5 = d.user_avatar_id_6 = "";
            Call(api, api.IGetAvatarDeckSave(decks, null));
            // An emptied slot reads back as "0", not as the empty string that was sent.
            Assert.Equal("0", Deck().user_deck[0].user_avatar_id_5);
            // The first avatar absorbs the second, reaching 50 exp and level 3, with 265 hearts
            // left.
            var grow = ((AvatarAPI.AvatarGrow)Call(api, api.IAvatarGrow(new List<int> { pajama, mask }, null))).response;
            Assert.Equal(50, grow.exp_after);
            Assert.Equal(3, grow.level_after);
            Assert.Equal(265, grow.me.heart);
            var sell = ((AvatarAPI.AvatarSell)Call(api, api.IAvatarSell(new List<int> { pillow }, null))).response;
            // Selling one avatar moves hearts from 265 to 315, so it fetched 50. The 6 owned
            // avatars drop to 4: one fed, one sold.
            Assert.Equal(315, sell.me.heart);
            Assert.Equal(4, Deck().user_avatar.Length);
        }

        [Fact]
        public void TheGiftedMaterialEvolvesAnAvatarWhichThenLocks()
        {
            Start();
            SignUp("メイ", "B04PresentBox");
            // Receiving all gifts first brings in the material avatar (avatar_id 121) that the
            // evolution needs.
            Call(On<PresentController>(), On<PresentController>().IGetGiftRecieveAll());
            var api = AvatarAPI.GetAPI();
            var owned = Deck().user_avatar;
            int pajama = owned.First(u => u.avatar_id == 101).id;
            // Avatar 101 combined with material 121 becomes avatar 111, leaving 200 hearts.
            var evolved = ((AvatarAPI.AvatarEvolution)Call(api, api.IAvatarEvolution(new List<int> { pajama, owned.First(u => u.avatar_id == 121).id }, null))).response;
            Assert.Equal(111, evolved.user_avatar_evolution.avatar_id);
            Assert.Equal(200, evolved.me.heart);
            Call(api, api.IAvatarLock(pajama, 1, null));
            Assert.Equal(1, Deck().user_avatar.Single(u => u.id == pajama).lock_flag);
        }

        [Fact]
        public void ShopItemsCostDiamondsAndOwnedItemsAreUsedUp()
        {
            Start();
            SignUp("ナギ");
            var shop = Prefab<ItemShopModal>("ItemShop");
            // Category 1 must list exactly one item, which the test buys.
            shop.ItemCategoryId = 1;
            shop.Initialize();
            Settle();
            shop.OnClickBuy(ItemShopModal.result_ItemShop.response.item.Single());
            Settle();
            var bought = ItemShopModal.result_ItemBuy.response.me;
            // 500 diamonds at sign-up minus the 30 the item costs leaves 470.
            Assert.Equal(470, bought.diamond);
            Assert.Contains("ダイヤ30個でAP回復(ダイヤ)を購入しました。", Show());
            var cure = Prefab<CureModal>("Y04ab");
            cure.Initialize();
            Settle();
            // Using item 1 raises AP by exactly 50 over the value reported after the purchase.
            Assert.Equal((int)bought.ap + 50, (int)((CureModal.ItemUse)Call(cure, cure.IItemUseAPI(CureModal.result_ItemList.response.item.Single(i => i.id == 1)))).response.me.ap);
            Assert.Equal(1, ((CureModal.ItemList)Call(cure, cure.IItemListAPI())).response.item.Single(i => i.id == 1).quantity);
            // The diamond log holds a single entry of -30 for the purchase.
            Assert.Equal(-30, Get<DiamongLogController.GetDiamondLogAPI>("diamond_log.php").response.log.Single().param_value);
            var iap = Prefab<ShopModal>("XB02");
            Assert.Equal("diamond_100", ((ShopModal.ProductList)Call(iap, iap.IProductListAPI())).response.iap_product[0].identifier);
        }

        [Fact]
        public void APuzzleRoundChargesApAndItsEndAddsTheScoresRewards()
        {
            Start();
            SignUp("カイ");
            // Before any play, puzzle 2's entry in the lock list reads 2. After puzzle 1 ends it
            // reads 0.
            Assert.Equal(2, Get<PuzzleSelectModal.PuzzleList>("puzzle_list.php").response.@lock.Single(l => l.id == 2).@lock);
            // The static puzzle ID and friend are set before the start call, as the preparation
            // step does in the game.
            PuzzleDataController.puzzleID = 1;
            var prepare = Get<PuzzlePreparationController.PuzzlePrepare>("puzzle_prepare.php", "id", "1").response;
            PuzzleDataController.friend = prepare.friend[0];
            var pdc = PuzzleDataController.GetController();
            // Avatar IDs are read from slots 1 to 5 of the first saved deck.
            var deck = Enumerable.Range(1, 5).Select(prepare.user_deck[0].GetUserAvatarID).ToList();
            var start = ((PuzzleDataController.PuzzleStartAPI)Call(pdc, pdc.IGetPuzzleStart(deck, new List<int> { 0, 0, 0, 0, 0, 0 }, null))).response;
            // Starting the round leaves the player with 45 AP.
            Assert.Equal(45, (int)start.me.ap);
            // A score of 7000 is sent. The result gives rank 3 and 45 exp while the account's exp
            // reads 0.
            var end = ((PuzzleDataController.PuzzleEndAPI)Call(pdc, pdc.IGetPuzzleEnd(start.session, 7000, 0, 0, 0, new int[13], new List<int> { 0, 0, 0, 0, 0 }))).response;
            Assert.Equal(3, end.result.rank);
            Assert.Equal(0, end.me.exp);
            Assert.Equal(45, end.result.exp);
            var ranking = Prefab<RankingModal>("D02");
            ranking.Initialize(RankingModal.RankingType.puzzleranking, "1", 0);
            Settle();
            // The ranking lists 7700 for this player after the 7000 sent.
            Assert.Equal(7700, ranking.result_ranking.response.ranking.Single(r => r.nickname == "カイ").score);
            Assert.Equal(0, Get<PuzzleSelectModal.PuzzleList>("puzzle_list.php").response.@lock.Single(l => l.id == 2).@lock);
        }

        [Fact]
        public void AReadStoryCellPassesAndUnlocksTheNextOne()
        {
            Start();
            SignUp("ユウ");
            // the tutorial story's cell (2) is passed from sign-up, read or skipped
            Assert.Equal(new[] { 1, 2, 3 }, Get<ScenarioSelectController.MapGetBaseResponse>("map_get.php", "id", "1").response.unlock);
            // Reading cell 3 succeeds and returns its text, and cell 4 then joins the unlock list.
            var read = Get<ScenarioSelectController.ResponseScenarioRead>("scenario_read.php", "id", "3").response;
            Assert.Equal("OK", read.cond);
            Assert.Contains("もちもちしたもの", read.content);
            Assert.Contains(4, Get<ScenarioSelectController.MapGetBaseResponse>("map_get.php", "id", "1").response.unlock);
            // comp_current for the map list reads 2 after these reads.
            Assert.Equal(2, Get<ScenarioController.MapListResponseBase>("map_list.php").response.comp_current);
            // A scenario can also be fetched by its code instead of its ID.
            Assert.Contains("ようこそ、夢の世界へ。", Get<ScenarioSelectController.ResponseScenarioRead>("scenario_read.php", "cd", "gen001").response.content);
        }

        [Fact]
        public void AMinigameSessionCostsATicketAndEndsOnce()
        {
            Start();
            SignUp("ルイ");
            var mg = MiniGameDataController.GetController();
            // The first listed minigame is chosen, and the payment type is set before the start
            // call.
            MiniGameDataController.minigameID = ((MiniGameDataController.PeepList)Call(mg, mg.IPeepListAPI(null))).response.peep[0].id;
            MiniGameDataController.consume = "peep_ticket";
            var start = ((MiniGameDataController.PeepStart)Call(mg, mg.IPeepStartAPI())).response;
            // Starting spends the player's only peep ticket, which leaves 0.
            Assert.Equal(0, start.me.peep_ticket);
            Assert.Equal("教室のぞき", start.peep.name);
            // The first end returns two treasures. Ending the same session again returns status 3,
            // so it ends only once.
            Assert.Equal(2, ((MiniGameDataController.PeepEnd)Call(mg, mg.IPeepEndAPI(1200, 2, null))).response.treasure.Length);
            Assert.Equal(3, ((MiniGameDataController.PeepEnd)Call(mg, mg.IPeepEndAPI(1200, 2, null))).status);
        }

        [Fact]
        public void TheEventRanksPlayersByPointsAndHelpOpensAnArticle()
        {
            Start();
            SignUp("ネネ", "HEvent");
            // The event screen loads its event info itself during sign-up.
            var ev = On<EventTopController>().result_eventinfo.response;
            // A new player with no points reports rank 0.
            Assert.Equal(0, ev.ranking.rank);
            var ranking = Prefab<RankingModal>("D02");
            ranking.Initialize(RankingModal.RankingType.eventranking, ev.@event.id + "", ev.ranking.rank);
            Settle();
            // The event ranking is opened with the event's ID, and a seeded player leads it.
            Assert.Equal("ゆめみ", ranking.result_ranking.response.ranking[0].nickname);
            var help = Prefab<HelpController>("XG01");
            help.Initialize();
            Settle();
            Assert.Contains("アカウント", Show());
            // Opening help detail 3 shows the article about the profile takeover code.
            help.ShowDetail(3);
            Settle();
            Assert.Contains("プロフィールの引き継ぎコードを使います。", Show());
        }
    }
}
