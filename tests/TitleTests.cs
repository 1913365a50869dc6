/*
 * Drives the title screen through the harness's command strings and checks the text dump each run
 * returns. The opening scene should hand over to the title, and a first start should offer either
 * a new game or a transfer. The title's menu, support, share and cache buttons should each open
 * their dialog without errors.
 */
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, so these never overlap with other
    /// Engine tests that use the harness.
    /// </summary>
    [Collection("Engine")]
    public class TitleTests
    {
        /// <summary>
        /// Path prefix of the modal that OnClickStart opens; both start buttons are addressed under
        /// it.
        /// </summary>
        const string Prompt = "Canvas/Y01a(Clone)/Modal/";

        [Fact]
        public void OpeningVideoEndsIntoTheTitle()
        {
            GameHarness.Start("A00Opening");
            string screen = GameHarness.Run("wait", "show");
            Assert.Contains("== A01Title", screen);
            Assert.Contains("Canvas/VersionText \"version ", screen);
        }

        [Fact]
        public void FirstStartAsksNewGameOrTransfer()
        {
            GameHarness.Start();
            string screen = GameHarness.Run("call TitleController.OnClickStart", "show");
            Assert.Contains("新しくゲームを始めるには『はじめから』", screen);
            Assert.Contains("Button_Accept/Text \"はじめから\"", screen);

            // Cancel is the other branch, and it should lead to the data transfer screen instead
            // of a new game.
            screen = GameHarness.Run("click " + Prompt + "Buttons/Button_Cancel", "show");
            Assert.Contains("データの引き継ぎ", screen);

            // A fresh start returns to the title, so the accept branch begins from an unused
            // prompt.
            GameHarness.Start();
            screen = GameHarness.Run("call TitleController.OnClickStart", "click " + Prompt + "Buttons/Button_Accept", "wait", "show");
            Assert.Contains("== A01aTutorial", screen);
            Assert.Contains("AgreementModal", screen);
        }

        [Fact]
        public void TitleButtonsOpenTheirDialogs()
        {
            GameHarness.Start();
            string screen = GameHarness.Run("call TitleController.OnClickMenu", "call TitleController.OnClickSupportOpen",
                "call TitleController.OnClickShare", "call TitleController.OnClickCacheClear", "show");
            // All four handlers run in one batch, so an error line from any of them fails the
            // test.
            Assert.DoesNotContain("error:", screen);
            Assert.Contains("Canvas/MenuModal/Modal", screen);
            Assert.Contains("Canvas/XH01(Clone)", screen);
            Assert.Contains("キャッシュクリアを実行すると", screen);
        }
    }
}
