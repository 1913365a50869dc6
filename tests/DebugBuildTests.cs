/*
 * Turns on the debug build flag and checks that the title shows its debug panel. The panel then
 * sets the tutorial step to 7, and the next start should open the scenario select screen.
 */
using System;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class DebugBuildTests
    {
        // A debug build shows the title's debug panel; its step change sends the next start where that step goes.
        [Fact]
        public void TheTitlesDebugPanelChangesTheTutorialStep()
        {
            const string Dialog = "Canvas/Y03ab(Clone)/Modal/";
            // The flag is cleared in finally, so later tests in the shared Engine collection see a
            // normal build even if this one fails.
            Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1");
            try
            {
                GameHarness.Start();
                GameHarness.SignUp("Debug", "A01Title");
                Assert.Contains("DebugInfoCanvas/DebugText", GameHarness.Show());
                string screen = GameHarness.Run("call TitleDebugButton.OnClickChangeTutorial", "type " + Dialog + "InputField 7",
                    "click " + Dialog + "Buttons/Button_Accept", "call TitleController.OnClickStart", "wait", "show");
                Assert.Contains("== E02ScenarioSelect", screen);
            }
            finally { Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", null); }
        }
    }
}
