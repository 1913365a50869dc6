using System;
using System.Linq;
using Modal;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.GameHarness;

namespace Tests
{
    // The dialogs' own work: what they show from their input and from the server's answers, failed ones included.
    [Collection("Engine")]
    public class ModalTests
    {
        const string Retry = "click Canvas/Y01a(Clone)/Modal/Buttons/Button_Accept";

        static T Prefab<T>(string modal) { return ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/" + modal))).GetComponent<T>(); }

        const string SystemError = "{\"status\":1,\"message\":\"システムエラー\",\"response\":{}}";

        // A list request answered with a system error: the error dialog's retry fetches the list again and shows it.
        [Fact]
        public void ARetriedListIsShownAfterASystemError()
        {
            Start();
            SignUp("リトライ");
            var cure = Prefab<CureModal>("Y04ab");
            Answering(q => SystemError, () => { cure.Initialize(); Settle(); });
            Assert.Contains("再試行", Show());
            Assert.Contains("APPrototype(Clone)/Title \"AP回復ドリンク\"", Run(Retry, "wait", "show"));

            var shop = Prefab<ItemShopModal>("ItemShop");
            shop.ItemCategoryId = 1;
            Answering(q => SystemError, () => { shop.Initialize(); Settle(); });
            Assert.Contains("ItemShop(Clone)/Modal/Scroll View/Viewport/Content/Child0(Clone)/Text \"AP回復(ダイヤ)\"", Run(Retry, "wait", "show"));

            var help = Prefab<HelpController>("XG01");
            Answering(q => SystemError, () => { help.Initialize(); Settle(); });
            Assert.Contains("Content/prefab_MainCategory(Clone)/Text \"遊び方\"", Run(Retry, "wait", "show"));
        }

        // A help or ranking list answer that is not JSON shows the error dialog and builds no list, with no exception.
        [Fact]
        public void AListThatIsNotJsonBuildsNothing()
        {
            Start();
            SignUp("ヘルプ");
            string log = Errors(() => Answering(q => "{", () =>
            {
                Prefab<HelpController>("XG01").Initialize();
                Prefab<RankingModal>("D02").Initialize(RankingModal.RankingType.puzzleranking, "1", 0);
                Settle();
            }));
            Assert.DoesNotContain("NullReferenceException", log);
            Assert.DoesNotContain("prefab_MainCategory", Show());
        }

        // Rank 20 is the last row of the first page (ranks 1-20): "my rank" loads that page and scrolls to its bottom.
        [Fact]
        public void MyRankOnAPagesLastRowOpensThatPage()
        {
            Start();
            SignUp("ランク");
            var ranking = Prefab<RankingModal>("D02");
            Answering(q =>
            {
                int offset = int.Parse(q.Split('&').Single(kv => kv.StartsWith("offset=")).Substring(7));
                string rows = string.Join(",", Enumerable.Range(offset + 1, 20).Select(r => "{\"rank\":" + r + ",\"nickname\":\"p" + r + "\",\"score\":" + (1000 - r) + "}"));
                return "{\"status\":0,\"message\":\"\",\"response\":{\"ranking\":[" + rows + "],\"num_rows\":40}}";
            }, () =>
            {
                ranking.Initialize(RankingModal.RankingType.puzzleranking, "1", 20);
                Settle();
                Run("click Canvas/D02(Clone)/Modal/Buttons/Button_MyRanking", "wait");
            });
            Assert.Contains(ranking.result_ranking.response.ranking, r => r.rank == 20);
            Assert.True(ranking.transform.Find("Modal/Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition < 0.1f);
        }

        // The backup dialog: declining a reissue leaves the clipboard alone; the mail link carries the whole text, escaped.
        [Fact]
        public void TheBackupDialogKeepsTheClipboardAndEscapesTheMail()
        {
            Start();
            var backup = Prefab<BackupController>("XF03");
            backup.Initialize(null, null, null, "Hanako", "69398651");
            Settle();
            GUIUtility.systemCopyBuffer = "メモ";
            backup.OnClickRebuild();
            Run("click Canvas/Y01a(Clone)/Modal/Buttons/Button_Cancel", "wait");
            Assert.Equal("メモ", GUIUtility.systemCopyBuffer);

            string url = Output(backup.OnClickSendMail).Split('\n')[0].Trim().Substring("[OpenURL] ".Length);
            Assert.DoesNotContain(" ", url);
            Assert.Equal("アプリのデータ引き継ぎに使用するコードです。\nユーザーID：Hanako\n引き継ぎコード：69398651",
                Uri.UnescapeDataString(url.Substring(url.IndexOf("&body=") + 6)));
        }

        // Under a scaled canvas a cloned row keeps its template's size, and the illustrated notice shows its picture.
        [Fact]
        public void ClonedRowsKeepTheirSizeAndTheNoticeShowsItsPicture()
        {
            Start();
            GameObject.Find("Canvas").transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            var support = Prefab<SelectSupportItemModal>("SelectSupportItemModal");
            support.Initialize();
            Transform content = support.transform.Find("Modal/Scroll View/Viewport/Content");
            Assert.Equal(6, content.Cast<Transform>().Count(row => row.name.EndsWith("(Clone)")));
            Assert.All(content.Cast<Transform>(), row => Assert.Equal(Vector3.one, row.localScale));

            var notice = Prefab<NotificationDialogWithIllust>("NotificationDialogWithIllust");
            var picture = new Sprite();
            notice.Initialize("お知らせ", picture, "本文", "OK", null);
            Assert.Same(picture, notice.transform.Find("Modal/Illust/Image").GetComponent<Image>().sprite);
        }
    }
}
