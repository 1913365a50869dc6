/*
 * Receives a new player's first gift through the API, then opens the gift box scene B-04a and
 * expects that gift's name as a row title.
 */
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class PresentScreenTests
    {
        // The gift box opened on its log (B-04a) lists a received gift.
        [Fact]
        public void TheBoxOpenedOnItsLogListsAReceivedGift()
        {
            GameHarness.Start();
            GameHarness.SignUp("Mio");
            PresentController.Present gift = GameHarness.Get<PresentController.GiftAPI>("gift.php", "gift_category_id", "0").response.gift[0];
            // A status of 0 means the server accepted the receive.
            Assert.Equal(0, GameHarness.Get<APIManager.ResponseBase>("gift_receive.php", "id", gift.id + "").status);
            SceneDirector.LoadScene("B-04a");
            GameHarness.Settle();
            Assert.Contains("Title \"" + gift.name + "\"", GameHarness.Show());
        }
    }
}
