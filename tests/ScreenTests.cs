using System;
using System.IO;
using Xunit;

namespace Tests
{
    // Each screen a signed-up player reaches loads and shows itself with nothing logged as an error.
    public class ScreenTests
    {
        [Theory]
        [InlineData("B01HomeScene")] [InlineData("B04PresentBox")] [InlineData("B06Friend")] [InlineData("B08FriendTalk")]
        [InlineData("CAvatar")] [InlineData("DPuzzle")] [InlineData("E02ScenarioSelect")] [InlineData("EKarteScene")]
        [InlineData("FGachaScene")] [InlineData("G02MiniGameScene")] [InlineData("HEvent")] [InlineData("XAProfile")]
        [InlineData("XBShop")] [InlineData("XCItemBox")] [InlineData("XDAvatarList")] [InlineData("XEAlbum")] [InlineData("XIMyPageBackground")]
        public void ScreenLoadsAndShowsWithoutError(string scene)
        {
            var err = new StringWriter();
            TextWriter prev = Console.Error;
            Console.SetError(err);
            string shown;
            try
            {
                GameHarness.Start();
                // The minigame is entered through its ready scene, after SceneDirector has stored how the play is paid.
                if (scene == "G02MiniGameScene") MiniGameDataController.consume = "peep_ticket";
                GameHarness.SignUp("Screen", scene == "G02MiniGameScene" ? "G01MiniGameReady" : scene);
                shown = GameHarness.Show();
            }
            finally { Console.SetError(prev); }
            Assert.StartsWith("== " + scene + "\n", shown.Replace("\r", ""));
            Assert.DoesNotMatch("(?m)^(Exception|Error): ", err.ToString());
        }
    }
}
