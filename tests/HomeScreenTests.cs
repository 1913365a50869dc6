using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class HomeScreenTests
    {
        // Home's panels slide in from off screen once the big banner closes: the exam (bonus) panel comes back to where
        // it rests, as the others do.
        [Fact]
        public void TheExamPanelSlidesBackOnScreen()
        {
            GameHarness.Start();
            GameHarness.SignUp("Yui", "B01HomeScene");
            GameHarness.Run("click Canvas/A06ForceInformation/Modal/Buttons/Button_Accept", "wait");
            Assert.Equal(Vector2.zero, GameObject.Find("Canvas/ExamRect").GetComponent<RectTransform>().anchoredPosition);
        }
    }
}
