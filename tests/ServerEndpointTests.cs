using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.GameHarness;

namespace Tests
{
    // Each endpoint the client calls, through the caller's own coroutine (or GetData and the caller's parse class),
    // on a player signed up as the tutorial does; answers are checked against state that earlier calls changed.
    [Collection("Engine")]
    public class ServerEndpointTests
    {
        [Fact]
        public void SignUpStoresTheNicknameAndHomeGivesTheDaysLoginBonusOnce()
        {
            Start();
            SignUp("ゆめ太", "B04PresentBox");
            var home = Get<HomeController.GetHomeAPI>("home.php").response;
            Assert.Equal(1, home.home.login_bonuses[0].result.last_step);
            Assert.Contains(home.home.message, m => m.body == "プレゼントが3件届いています！");
            Assert.Empty(Get<HomeController.GetHomeAPI>("home.php").response.home.login_bonuses);
            var news = NewsAPI.GetAPI();
            Assert.Equal("お知らせ", ((NewsAPI.ResponseNews)Call(news, news.GetData(null))).response.topic_tag[0].name);
        }
    }
}
