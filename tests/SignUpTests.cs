/*
 * Plays the sign-up path as input steps through GameHarness.Run: the title's start button, the
 * terms and agreement modals, then name and birthday entry, each followed by the controller call
 * that reads the typed value. The checks read the shown screen text.
 */
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class SignUpTests
    {
        // A new player from the title through the tutorial's sign-up to home; a second start goes straight home.
        [Fact]
        public void NewPlayerSignsUpIntoHomeAndComesBackThere()
        {
            GameHarness.Start();
            // Each typed value is followed by a call to the tutorial controller's update method
            // before the modal's accept button is pressed.
            string home = GameHarness.Run(
                "call TitleController.OnClickStart",
                "click Canvas/Y01a(Clone)/Modal/Buttons/Button_Accept",
                "click Canvas/AgreementModal/Modal/Buttons/Button_Accept",
                "type Canvas/inputUserName Hanako",
                "call TutorialController.UpdateNameInput",
                "click Canvas/InputNameModal/Modal/Buttons/Button_Accept",
                "type Canvas/inputYear 1990", "type Canvas/inputMonth 3", "type Canvas/inputDay 7",
                "call TutorialController.UpdateBirthdayInput",
                "click Canvas/InputBirthdayModal/Modal/Buttons/Button_Accept",
                "click Canvas/CheckInputModal/Modal/Buttons/Button_Accept",
                "click Canvas/Y01a(Clone)/Modal/Buttons/Button_Cancel",
                "wait", "show");
            Assert.Contains("== B01HomeScene", home);
            // A new player's header shows 500 diamonds, and the login bonus modal is open.
            Assert.Contains("Canvas/Header/Diamond/Value \"500\"", home);
            Assert.Contains("Modal/Header/Text \"ログインボーナス\"", home);

            GameHarness.Load("A01Title");
            // Loading the title again and pressing start skips the tutorial and reaches home.
            string again = GameHarness.Run("call TitleController.OnClickStart", "wait", "show");
            Assert.Contains("== B01HomeScene", again);
        }
    }
}
