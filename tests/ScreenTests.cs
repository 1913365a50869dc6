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
            string shown = null;
            string log = GameHarness.Errors(() =>
            {
                GameHarness.Start();
                // The minigame is entered through its ready scene, after SceneDirector has stored how the play is paid.
                if (scene == "G02MiniGameScene") MiniGameDataController.consume = "peep_ticket";
                GameHarness.SignUp("Screen", scene == "G02MiniGameScene" ? "G01MiniGameReady" : scene);
                shown = GameHarness.Show();
            });
            Assert.StartsWith("== " + scene + "\n", shown.Replace("\r", ""));
            Assert.DoesNotMatch("(?m)^(Exception|Error): ", log);
        }

        // A scenario map whose download fails (the server out of reach) goes on to the scenario list, as a map without cells does.
        [Fact]
        public void AScenarioMapThatFailsToLoadFallsBackToTheList()
        {
            GameHarness.Start();
            GameHarness.SignUp("Screen");
            GameHarness.WithApiHost(GameHarness.Unreachable, () => GameHarness.Load("E02ScenarioSelect"));
            Assert.StartsWith("== EKarteScene", GameHarness.Show());
        }
    }
}
