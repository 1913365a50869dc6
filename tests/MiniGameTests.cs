using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
    // A round of the minigame (ノゾキミ) played from home at the console: at the round's second line the judge scores the
    // framing; the seed puts the characters to the right of where the view starts.
    [Collection("Engine")]
    public class MiniGameTests
    {
        // What the screen shows just after the first round's judge, for the drags made before it; beforeEnd runs before the
        // game is played to its end.
        static string FirstRound(Action beforeEnd, params string[] drags)
        {
            GameHarness.Start();
            GameHarness.SignUp("Peep", "B01HomeScene");
            GameHarness.Run("call HomeController.OnClickMiniGameButton", "click Canvas/Y01a(Clone)/Modal/Buttons/Button_Accept");
            GameHarness.Settle();
            GameHarness.Run("click Canvas/TextAndImageTabModal(Clone)/Modal/Buttons/Button_Accept");
            MiniGameController gc = GameObject.Find("Canvas").GetComponent<MiniGameController>();
            for (int i = 0; i < 900 && gc.gameState == 0; i++) EngineLoop.Frame();
            GameHarness.Run(drags);
            for (int i = 0; i < 900 && gc.gameState != 3; i++) EngineLoop.Frame();
            string shown = GameHarness.Run("wait 0.5", "show");
            if (beforeEnd != null) beforeEnd();
            // played to its end, as time up stops the view's drift (the menu's quit leaves it running)
            GameHarness.Run("wait");
            return shown;
        }

        [Fact]
        public void DraggingTheViewOntoTheCharactersPassesTheRound()
        {
            string shown = FirstRound(null, "drag 1000 960 0 960", "drag 1000 960 0 960", "drag 1000 960 800 960");
            Assert.Contains("Canvas/Game/Fukidashi/Text", shown);
            Assert.Matches("Canvas/PrefabScoreEffect\\(Clone\\)/Value \"\\+ [12]\"", shown);
        }

        [Fact]
        public void ARoundWithoutTheCharactersInViewFails()
        {
            string shown = FirstRound(null);
            Assert.Contains("Canvas/Game/Fukidashi/Text", shown);
            Assert.DoesNotContain("PrefabScoreEffect", shown);
            // each of a character's four faces is its own emotion file
            foreach (MiniGameDataController.Chara c in MiniGameDataController.peep.chara)
                Assert.Equal(new[] { c.file_id_emotion_1, c.file_id_emotion_2, c.file_id_emotion_3, c.file_id_emotion_4 }.Select(id => "MinigameCharacter/" + id + "_"),
                    c.spriteEmotions.Skip(1).Select(sp => sp.name));
        }

        // The mask area is scaled to cover the whole view (here a portrait view and a square sprite).
        [Fact]
        public void TheMaskAreaCoversTheWholeView()
        {
            var go = new GameObject("MaskArea");
            go.AddComponent<SpriteMask>().sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
            Vector3 scale = go.AddComponent<MiniGameMaskAreaController>().GetScale(1f);
            float height = Camera.main.orthographicSize * 2;
            Assert.True(scale.x >= height * Screen.width / Screen.height && scale.y >= height, scale.ToString());
        }

        // An end request that fails (a session the server no longer knows) is sent once, its dialog's retry being the only
        // further try.
        [Fact]
        public void AFailedEndRequestIsSentOnce()
        {
            string log = GameHarness.Errors(() => FirstRound(() => MiniGameDataController.result_PeepStart.response.session = "gone"));
            Assert.Single(Regex.Matches(log, "GetData\\(Start\\).*peep_end\\.php"));
        }
    }
}
