/*
 * Shows one page of a server ranking, either event or puzzle, inside the base dialog. Initialize
 * sets the title and loads the first page. IUpdateElement fetches a page through IGetRanking,
 * which leaves the parsed reply in result_ranking. It then sorts the entries by rank, rebuilds the
 * scroll content from prefab_RankingElemObject, and rewires the previous, next and own-rank
 * buttons with the new offset. Each page holds limitcount entries, and IUpdateElement rounds every
 * offset down to a multiple of it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Modal
{
    public class RankingModal : ModalController
    {
        public GameObject prefab_RankingElemObject;

        /// <summary>
        /// Medal sprites for ranks 1 to 3, indexed by rank minus 1, so at least three are needed.
        /// </summary>
        public Sprite[] rankImages;

        private string id;
        /// <summary>
        /// The user's own rank; 0 or less disables the own-rank button.
        /// </summary>
        private int myrank;

        private Text title;
        private Button myRankingButton;
        private Button nextButton;
        private Button prevButton;

        /// <summary>
        /// Page size, used in the button labels, the offset rounding and the paging steps.
        /// </summary>
        private int limitcount = 20;

        /// <summary>
        /// Filled by IGetRanking, and null after a failed request or parse.
        /// </summary>
        public RankingInfo result_ranking;

        public enum RankingType
        {
            eventranking,
            puzzleranking
        }

        [System.Serializable]
        public class RankingInfo : APIManager.ResponseBase
        {
            public ResponseRankingInfo response;
        }

        [System.Serializable]
        public class ResponseRankingInfo
        {
            public APIManager.Me me;
            public Ranking[] ranking;
            /// <summary>
            /// Total entry count; the next button stays active only while another page starts below
            /// it.
            /// </summary>
            public int num_rows;
        }

        [System.Serializable]
        public class Ranking
        {
            public int ep;              //EP
            public int ep_total;        //累計EP
            public int score;           //PazzleスコアSUM
            public int rank;            //ランキング
            public string nickname;     //ユーザ名
            public string introduction; //挨拶
            public int last_active;
        }

        public override void InitializePath()
        {
            base.InitializePath();

            // These lookups start from modalRect, which base.InitializePath has just set, so the
            // base call must come first.
            title = modalRect.transform.Find("Text").GetComponent<Text>();
            myRankingButton = modalRect.transform.Find("Buttons/Button_MyRanking").GetComponent<Button>();
            nextButton = modalRect.transform.Find("Buttons/Button_Next").GetComponent<Button>();
            prevButton =  modalRect.transform.Find("Buttons/Button_Prev").GetComponent<Button>();

            prevButton.transform.Find("Text").GetComponent<Text>().text = "前の" + limitcount + "件";
            nextButton.transform.Find("Text").GetComponent<Text>().text = "次の" + limitcount + "件";
        }

        public void Initialize(RankingType type, string id, int myrank)
        {
            // With null texts and no callbacks, the base shows the dialog with its prefab text,
            // and a tap on the backdrop closes it. The title is set afterwards because
            // InitializePath finds it during this call.
            base.Initialize(null, null, null);

            this.id = id;

            this.myrank = myrank;

            switch (type)
            {
                case RankingType.eventranking:
                    title.text = "イベントランキング";
                    break;

                case RankingType.puzzleranking:
                    title.text = "パズルランキング";
                    break;
            }

            // Offset 1 rounds to the first page: (1 / 20) * 20 = 0.
            UpdateElement(type, 1);
        }

        private void UpdateElement(RankingType type, int offset)
        {
            StartCoroutine(IUpdateElement(type, offset));
        }

        private IEnumerator IUpdateElement(RankingType type, int offset)
        {
            // Integer division rounds down to a page start, e.g. 45 becomes 40 and 20 stays 20.
            offset = (offset / limitcount) * limitcount;

            // On failure the retry action reloads the same page; a failed or refused request
            // leaves the list as it was.
            yield return StartCoroutine(IGetRanking(offset, type, () => UpdateElement(type, offset)));
            if (result_ranking == null || result_ranking.status != (int)APIManager.ErrorCodes.ERROR_NONE)
            {
                yield break;
            }

            //順位順にソートしてるのはロジックのチェンジによる暫定対応。
            var rankings = result_ranking.response.ranking;
            // Exchange sort in place on the reply array: each outer pass brings the smallest
            // remaining rank to position i. For example, ranks 3,1,2 become 1,3,2 after i = 0 and
            // 1,2,3 after i = 1.
            for (int i = 0;i< rankings.Length;i++)
            {
                for (int j = i + 1; j < rankings.Length; j++)
                {
                    if(rankings[j].rank < rankings[i].rank)
                    {
                        Ranking temp = rankings[i];
                        rankings[i] = rankings[j];
                        rankings[j] = temp;
                    }
                }
            }

            var contenttrans = transform.Find("Modal/Scroll View/Viewport/Content");

            foreach (Transform child in contenttrans)
            {
                // Destroy takes effect at the end of the frame, so the old rows are gone by the
                // next frame.
                Destroy(child.gameObject);
            }

            foreach (Ranking ranking in result_ranking.response.ranking)
            {
                GameObject row = Instantiate(prefab_RankingElemObject);

                row.transform.SetParent(contenttrans);
                row.transform.localScale = new Vector3(1f, 1f, 1f);

                row.transform.Find("UserInfo/UserName").GetComponent<Text>().text = ranking.nickname ?? "";
                row.transform.Find("UserInfo/Introduction").GetComponent<Text>().text = ranking.introduction;
                row.transform.Find("UserInfo/Level").GetComponent<Text>().text = "";

                // Ranks 1 to 3 show a medal sprite and hide the number; other ranks hide the image
                // and show the number instead.
                if (ranking.rank <= 3)
                {
                    row.transform.Find("Rank").GetComponent<Image>().sprite = rankImages[ranking.rank - 1];
                    row.transform.Find("Rank/Value").gameObject.SetActive(false);

                }
                else
                {
                    row.transform.Find("Rank").GetComponent<Image>().enabled = false;
                    row.transform.Find("Rank/Value").GetComponent<NumberController>().value = ranking.rank;
                }


                string score = "";
                // Puzzle rankings show score and event rankings show ep. N0 adds the current
                // culture's group separators and no decimals, e.g. 12345 becomes 12,345 in English
                // cultures.
                if (type == RankingType.puzzleranking)
                {
                    score = ranking.score.ToString("N0");
                }
                else
                {
                    score = ranking.ep.ToString("N0");
                }
                row.transform.Find("Score").GetComponent<Text>().text = score;
            }

            // With 20 per page, offset 0 disables previous. For num_rows 45, next is enabled at
            // offset 20 (40 < 45) but disabled at offset 40 (60 < 45 is false).
            prevButton.interactable = (0 <= offset - limitcount);
            nextButton.interactable = ((offset + limitcount) < result_ranking.response.num_rows);

            myRankingButton.interactable = (0 < myrank);

            // Listeners are replaced on every refresh, so the closures carry the current offset
            // and only one handler runs per click.
            prevButton.onClick.RemoveAllListeners();
            //前のprevboutton
            prevButton.onClick.AddListener(() => UpdateElement(type, offset - limitcount));

            nextButton.onClick.RemoveAllListeners();
            //次のだよ。
            nextButton.onClick.AddListener(() => UpdateElement(type, offset + limitcount));

            myRankingButton.onClick.RemoveAllListeners();
            myRankingButton.onClick.AddListener(() => StartCoroutine(GoToMyRank(type)));

            // A value of 1 scrolls to the top of the new page.
            transform.Find("Modal/Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        }

        private IEnumerator GoToMyRank(RankingType type)
        {
            // This jumps to the page holding myrank (ranks start at 1), e.g. myrank 45 gives offset
            // 40 and myrank 20 offset 0.
            yield return IUpdateElement(type, ((myrank - 1) / limitcount) * limitcount);

            // The position is the fraction down the page, e.g. (45 - 1) % 20 = 4 gives 1 - 4/20 = 0.8.
            // It treats rows as evenly spaced, with 1 at the top.
            float verticalposition = 1 - ((float)((myrank - 1) % limitcount) / limitcount);

            transform.Find("Modal/Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = verticalposition;
        }

        /// <summary>
        /// Runs GetData to completion and reads its last yielded value as the reply text.
        /// </summary>
        public IEnumerator IGetRanking(int offset,RankingType type, UnityAction retryAction)
        {
            string path;

            switch (type)
            {
                case RankingType.eventranking:
                    path = "event_ranking.php";
                    break;

                // Any type other than eventranking uses the puzzle endpoint.
                default:
                    path = "puzzle_ranking.php";
                    break;
            }

            var param = new Dictionary<string, string>
            {
                {"d", APIManager.GetDeviceID()},
                {"id", id },
                {"offset", $"{offset}"}
            };

            var col = APIManager.GetAPIManager().GetData(path, param, null, retryAction);
            yield return StartCoroutine(col);

            // A null final value clears result_ranking.
            if (col.Current != null)
            {
                try
                {
                    // A reply that JsonUtility cannot parse shows the JSON error modal and also
                    // leaves result_ranking null.
                    result_ranking = JsonUtility.FromJson<RankingInfo>((string)col.Current);
                }
                catch
                {
                    APIManager.ShowJsonErrorModal();
                    result_ranking = null;
                }
            }
            else
            {
                result_ranking = null;
            }
        }
    }
}
