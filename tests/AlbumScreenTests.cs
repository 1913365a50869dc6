/*
 * Signs up, opens the illustration album, goes back to the top and opens the album again, then
 * counts the button rows under the event content.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class AlbumScreenTests
    {
        // The illustration album shows its 40 thumbnails once, however often it is opened.
        [Fact]
        public void TheIllustrationAlbumKeepsOneSetOfThumbnails()
        {
            GameHarness.Start();
            GameHarness.SignUp("Rei", "XEAlbum");
            string screen = GameHarness.Run("call AlbumController.OnClickIllustAlbum", "wait", "call AlbumController.OnClickGoToTop", "wait",
                "call AlbumController.OnClickIllustAlbum", "wait", "show");
            // Multiline anchors match one screen row each, and [^/\n]+ keeps only direct children,
            // so thumbnails added again by the second open would raise the count above 40.
            Assert.Equal(40, Regex.Matches(screen, "^Canvas/XE02_EventContent/[^/\\n]+ \\[button\\]$", RegexOptions.Multiline).Count);
        }
    }
}
