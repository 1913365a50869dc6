using Xunit;
using static Tests.GameHarness;

namespace Tests
{
    [Collection("Engine")]
    public class HeaderAndNewsTests
    {
        // A buy the server refuses shows its message once, and the header keeps the player's diamonds.
        [Fact]
        public void ARefusedBuyShowsOneDialogAndTheHeaderKeepsItsValues()
        {
            Start();
            SignUp("リン");
            for (int i = 0; i < 16; i++) Get<APIManager.ResponseBase>("item_buy.php", "id", "3");   // 500 - 16 x 30 leaves 20 diamonds
            Load("B01HomeScene");
            string screen = Run("call HeaderController.OnClickHealAP", "wait", "click Canvas/Y04ab(Clone)/APContent/ShopPrototype(Clone)",
                "click Canvas/Y01a(Clone)/Modal/Buttons/Button_Accept", "wait", "show");
            Assert.Contains("Canvas/Y02a(Clone)/Modal/Text \"ダイヤが足りません。\"", screen);
            Assert.DoesNotContain("Y02a(Clone)#1", screen);
            Assert.Contains("Canvas/Header/Diamond/Value \"20\"", screen);
        }

        // AP just below its max, regenerating for long enough (here: fast), fills to the max and no further; at the top
        // level (next EXP equal to the base) the level bar is full.
        [Fact]
        public void APRegeneratesToItsMaxAndNoFurther()
        {
            Start();
            SignUp("ミナ", "B01HomeScene");
            APIManager.Me me = HeaderController.me;
            me.ap = me.ap_max - 0.5f;
            me.ap_speed = 1000000f;
            HeaderController.UpdateValues(me);
            Assert.Contains("Canvas/Header/Text_APValue \"" + me.ap_max + "/" + me.ap_max + "\"", Run("wait 1", "show"));

            me.exp_base = me.exp_next = me.exp;
            HeaderController.UpdateValues(me);
            Assert.Equal(1f, UnityEngine.GameObject.Find("Canvas/Header/Level/Slider/Background/Fill").GetComponent<UnityEngine.UI.Image>().fillAmount);
        }

        // The side menu's news lists each topic once under "all"; a topic opens its body, back returns, close closes.
        [Fact]
        public void ANewsTopicOpensItsBodyAndTheModalGoesBackAndCloses()
        {
            Start();
            SignUp("ソラ", "B01HomeScene");
            const string All = "Canvas/B02(Clone)/Modal/Contents/List/Content/Child0/Scroll View/Viewport/Content/";
            string screen = Run("call HeaderController.OnClickMenu", "call MenuController.OnClickNewsButton", "wait", "click " + All + "InfoPrefabs(Clone)", "wait", "show");
            Assert.DoesNotContain(All + "InfoPrefabs(Clone)#3", screen);
            Assert.Contains("[web] ゆめの世界へようこそ！", screen);
            Assert.DoesNotContain("[web]", Run("call InformationController.OnClickBackButton", "show"));
            Assert.DoesNotContain("B02(Clone)", Run("click Canvas/B02(Clone)/Modal/Buttons/Button_Cancel", "wait", "show"));
        }
    }
}
