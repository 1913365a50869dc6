using System;
using System.IO;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class FriendScreenTests
    {
        // A tab shows its own page only; a report with the 3rd reason picked logs that reason.
        [Fact]
        public void ATabShowsItsPageAndAReportLogsThePickedReason()
        {
            GameHarness.Start();
            GameHarness.SignUp("Friend", "B06Friend");
            Assert.Contains("Content/Child0/", GameHarness.Show());
            string screen = GameHarness.Run("click Canvas/Mypage/Tab/Tabs/Search", "wait", "show");
            Assert.Contains("Content/Child3/", screen);
            Assert.DoesNotContain("Content/Child0/", screen);

            var err = new StringWriter();
            TextWriter prev = Console.Error;
            Console.SetError(err);
            try { GameHarness.Run("call FriendElement.OnClickReport", "click Canvas/Y03d(Clone)/Modal/Content/Cause/Toggle(Clone)#2", "click Canvas/Y03d(Clone)/Modal/Buttons/Button_Accept"); }
            finally { Console.SetError(prev); }
            Assert.Contains("通報処理: category=通報カテゴリ3", err.ToString());
        }
    }
}
