/*
 * Plays the tutorial through the harness and checks that tapping the intro video requests its
 * story only once. The first test chooses each input from the current screen dump until the
 * mission scene appears. The second sends raw pointer input frame by frame and counts the matching
 * request lines in the collected log.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class TutorialTests
    {
        // A new player signs up, reads the story and taps each guide to the tutorial's end (and, where a guide leaves
        // it to the screen, what the player taps there); a gacha visit afterwards draws nothing without its confirm.
        [Fact]
        public void NewPlayerFollowsTheGuideToTheTutorialsEnd()
        {
            GameHarness.Start();
            GameHarness.Run("call TitleController.OnClickStart", "click Canvas/Y01a(Clone)/Modal/Buttons/Button_Accept",
                "click Canvas/AgreementModal/Modal/Buttons/Button_Accept", "type Canvas/inputUserName Hanako", "call TutorialController.UpdateNameInput",
                "click Canvas/InputNameModal/Modal/Buttons/Button_Accept", "type Canvas/inputYear 1990", "type Canvas/inputMonth 3", "type Canvas/inputDay 7",
                "call TutorialController.UpdateBirthdayInput", "click Canvas/InputBirthdayModal/Modal/Buttons/Button_Accept",
                "click Canvas/CheckInputModal/Modal/Buttons/Button_Accept", "click Canvas/Y01a(Clone)/Modal/Buttons/Button_Accept", "wait");
            bool resultShown = false;
            // The 300-round cap makes a stuck tutorial fail the assertions below instead of
            // hanging.
            for (int i = 0; i < 300 && TutorialManager.IsPlaying; i++)
            {
                // While a TutorialView exists, tapping it advances the guide and the round
                // restarts. Only when the call reports no such component does the scene itself
                // need input.
                if (!GameHarness.Run("call TutorialView.OnClick", "wait").Contains("no component TutorialView")) continue;
                string screen = GameHarness.Show();
                if (screen.StartsWith("== B09Mission")) break;
                if (screen.StartsWith("== StoryScene")) GameHarness.Run("call StoryManager.OnClickMenuSkip");
                else if (screen.StartsWith("== FGachaScene")) GameHarness.Run("call GachaController.OnClickNaderu", "wait 3");
                else if (screen.Contains("Y02a(Clone)")) GameHarness.Run("click Canvas/Y02a(Clone)/Modal/Buttons/Button_Accept");
                else if (screen.Contains("ResultCanvas/Result [")) GameHarness.Run("call PuzzleResultCanvasController.OnClickResult" + (resultShown ? "2End" : "1End"), "wait 5");
                else if (screen.StartsWith("== D03PuzzleGameScene") && PuzzleGameController.remainTapCount > 0)
                {
                    // With the budget set to one, board cells are clicked in screen order only
                    // while remainTapCount stays at one. This stops the clicks after the first one
                    // that changes the count.
                    PuzzleGameController.remainTapCount = 1;
                    foreach (Match m in Regex.Matches(screen, "(PuzzleGameController/board/\\d, \\d) \\[")) if (PuzzleGameController.remainTapCount == 1) GameHarness.Run("click " + m.Groups[1].Value);
                }
                resultShown |= screen.Contains("ResultCanvas/Result [");
                GameHarness.Run("wait");
            }
            Assert.False(TutorialManager.IsPlaying);
            Assert.StartsWith("== B09Mission", GameHarness.Show());

            // This should show a confirm modal with the diamond count still at 500, and no
            // TutorialView.
            GameHarness.Load("FGachaScene");
            string gacha = GameHarness.Run("click Canvas/F01/GachaBanner/Contents/1/Buttons/1_1", "wait", "show");
            Assert.DoesNotContain("TutorialView", gacha);
            Assert.Contains("Canvas/Header/Diamond/Value \"500\"", gacha);
            Assert.Contains("Y01b(Clone)/Modal/Text \"ダイヤ300個を使用しガチャを行います。よろしいですか？\"", gacha);
        }

        // Taps on the intro video skip it once: one story request, and the story opens.
        [Fact]
        public void TapsOnTheIntroVideoAskForItsStoryOnce()
        {
            GameHarness.Start();
            GameHarness.SignUp("Movie");
            string log = GameHarness.Errors(() =>
            {
                SceneManager.LoadScene("TutorialMovie");
                EngineLoop.Frame();
                // Each tap holds the pointer down for one frame and clears it on the next, so the
                // second tap comes after the first was handled.
                for (int i = 0; i < 2; i++)
                {
                    Input.SetPointer(new Vector2(500, 500), TouchPhase.Began);
                    EngineLoop.Frame();
                    Input.ClearPointer();
                    EngineLoop.Frame();
                }
                GameHarness.Settle();
            });
            // Exactly one match means the second tap sent no further scenario_read.php request.
            Assert.Single(Regex.Matches(log, "GetData\\(Start\\).*scenario_read\\.php"));
            Assert.StartsWith("== StoryScene", GameHarness.Show());
        }
    }
}
