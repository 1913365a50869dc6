/*
 * Builds the event top screen from one event.php response: reward lists grouped by point border
 * and by rank range, how-to pages, rotating card images, the banner, remaining days, point totals
 * and the next reward. IStart fetches the data through IGetEvent and stops early unless the status
 * is Success. It then fills the screen behind a loading screen and fades in. Update cycles the
 * card images by cross-fading between the children of Cards. The button handlers read the stored
 * result_eventinfo to choose the map, puzzle or ranking to open, so they rely on it having been
 * filled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using Modal;
using DG.Tweening;
using UnityEngine.Events;

public class EventTopController : MonoBehaviour
{
	/// <summary>
	/// These are JSON shapes parsed by JsonUtility. Field names must match the response keys
	/// exactly, and keys missing from the response leave the defaults.
	/// </summary>
	[System.Serializable]
	public class EventInfo : APIManager.ResponseBase
	{
		public ResponseEventInfo response;
	}
	[System.Serializable]
	public class ResponseEventInfo
	{
		public APIManager.Me me;
		public Event @event;
		public BackgroundImage[] image;
		public EventPage[] page;
		public RewardPoint[] reward_point;
		public RewardRanking[] reward_ranking;
		public UserRanking ranking;
		public Message[] message;
		/// <summary>
		/// 期間終了までの残り日数
		/// </summary>
		public int remain_days;
	}
	[System.Serializable]
	public class Event
	{
		public int id;
		public int map_id;
		public int puzzle_id;
		public int puzzle_id_fever;
		public int cell_count;
		public int fever_flag;
		public string file_id_banner;
		public string banner_link;
		public string period_begin;
		public string period_end;
	}
	[System.Serializable]
	public class EventPage
	{
		public int number;
		public int file_id;
		public string description;
	}
	[System.Serializable]
	public class RewardPoint
	{
		public int number;
		public int ep;
		public int id;
		public string name;
		public int file_id_icon;
	}
	[System.Serializable]
	public class RewardRanking
	{
		public int number;
		public int rank_min;
		public int rank_max;
		public int id;
		public string name;
		public int file_id_icon;
	}
	[System.Serializable]
	public class UserRanking
	{
		public int ep;
		public int ep_total;
		public int rank;
	}
	[System.Serializable]
	public class Message
	{
		public string body;
	}
	[System.Serializable]
	public class BackgroundImage
    {
		public int number;
		public string file_id;
	}

    [SerializeField]
	private RectTransform H01;
	[SerializeField]
	private RectTransform H04;
	public GameObject prefabPageImage;
	public GameObject prefabPageText;
	/// <summary>
	/// Seconds each card stays shown before ChangeCard advances.
	/// </summary>
	private float cardtime = 3f;
	/// <summary>
	/// Index of the visible child under Cards.
	/// </summary>
	private int cardindex = 0;
	private float cardtimer = 0f;
	public Text text_RemainDays;
	public Text text_Period;
	private List<TextAndImageTabModal.ModalContent> howtocontents;
	public GameObject prefabRewardBox;
	public GameObject prefabRewardElement;
	public List<GameObject> hideObjects;
	/// <summary>
	/// Whether the hideObjects are currently shown; OnClickBackground flips it.
	/// </summary>
	private bool isShow = true;
	public EventInfo result_eventinfo;

	private void Start ()
    {
        SceneDirector.Mask();
        StartCoroutine(IStart());
	}

    private IEnumerator IStart() {
        // On retry the whole IStart is started again; on cancel the home scene is shown.
        yield return StartCoroutine(IGetEvent(() => { StartCoroutine(IStart()); }, () => {
            SceneDirector.ShowHomeScene();
        }));

        if (result_eventinfo == null || result_eventinfo.status != (int)APIResponseStatus.Success)
        {
            yield break;
        }

        LoadScreenController load = LoadScreenController.Show();

        Transform t04rewardbox = H04.transform.Find("Modal/Tab/Content").GetChild(0).Find("Scroll View/Viewport/Content");
        Transform t04rankreward = H04.transform.Find("Modal/Tab/Content").GetChild(1).Find("Scroll View/Viewport/Content");

        // 報酬のボーダー
        int previous = -1;
        GameObject box = null;
        List<RewardPoint> pointList = new List<RewardPoint>();
        // Rows share a box while their ep equals the previous row's ep, so eps 100, 100, 200 make
        // two boxes; the list must arrive grouped by ep. pointList keeps every row for the
        // next-reward search below.
        foreach (RewardPoint point in result_eventinfo.response.reward_point)
        {
            pointList.Add(point);
            if (point.ep != previous)
            {
                box = Instantiate(prefabRewardBox);
                box.transform.SetParent(t04rewardbox);
                box.transform.localScale = new Vector3(1f, 1f, 1f);
                box.transform.Find("Header/Rank").gameObject.SetActive(false);
                box.transform.Find("Header/Border/Text").GetComponent<Text>().text = "ボーダー: " + point.ep + " Pt";

                previous = point.ep;
            }
            GameObject elem = Instantiate(prefabRewardElement);
            elem.transform.SetParent(box.transform.Find("Rewards"));
            elem.transform.localScale = new Vector3(1f, 1f, 1f);
            Image thumb = elem.transform.Find("Thumbnail").GetComponent<Image>();
            DownloadManager.GetManager().GetTexture(thumb, "AvatarIcon", point.file_id_icon + "", "");
            elem.transform.Find("Text").GetComponent<Text>().text = point.name;
        }
        // みんなのEROCARABのランキングと報酬
        previous = -1;
        int previousMin = -1;
        box = null;
        foreach (EventTopController.RewardRanking point in result_eventinfo.response.reward_ranking)
        {
            // A new box starts whenever rank_min or rank_max differs from the previous row. For
            // example, ranges 1–1, 1–1, 2–10 give two boxes, the first headed 1〜1位.
            if (previousMin != point.rank_min || previous != point.rank_max)
            {
                box = Instantiate(prefabRewardBox);
                box.transform.SetParent(t04rankreward);
                box.transform.localScale = new Vector3(1f, 1f, 1f);
                box.transform.Find("Header/Rank/Text").GetComponent<Text>().text = point.rank_min + "〜" + point.rank_max + "位";
                box.transform.Find("Header/Border").gameObject.SetActive(false);
                previousMin = point.rank_min;
                previous = point.rank_max;
            }
            GameObject elem = Instantiate(prefabRewardElement);
            elem.transform.SetParent(box.transform.Find("Rewards"));
            elem.transform.localScale = new Vector3(1f, 1f, 1f);
            Image thumb = elem.transform.Find("Thumbnail").GetComponent<Image>();
            DownloadManager.GetManager().GetTexture(thumb, "AvatarIcon", point.file_id_icon + "", "");
            elem.transform.Find("Text").GetComponent<Text>().text = point.name + "";
        }

        // how to
        howtocontents = new List<TextAndImageTabModal.ModalContent>();
        foreach (EventPage page in result_eventinfo.response.page)
        {
            // Waits for each page in turn because the content list needs the finished texture. A
            // failed download gives a null texture, and the page then shows no image.
            IEnumerator col = DownloadManager.GetManager().IGetTexture(null, "EventPage", page.file_id + "", "", false, null);
            yield return StartCoroutine(col);

            Texture2D tex2d = (Texture2D)col.Current;
            Sprite pageSprite = tex2d == null ? null : Sprite.Create(tex2d, new Rect(0f, 0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
            howtocontents.Add(new TextAndImageTabModal.ModalContent(pageSprite, page.description));
        }

        // Event card image
        Transform cardcontents = GameObject.Find("Canvas/H01/Cards").transform;
        // Card images are created at runtime and downloaded one after another. IGetTexture sets
        // alpha to 1 when it finishes, so the colour is set afterwards: only the first card stays
        // opaque, and the rest start at alpha 0 for ChangeCard to fade in.
        for (int i = 0; i < result_eventinfo.response.image.Length; i ++) {
            Image img = new GameObject().AddComponent<Image>();
            img.transform.SetParent(cardcontents);
            img.transform.localScale = new Vector3(1f, 1f, 1f);
            yield return StartCoroutine(DownloadManager.GetManager().IGetTexture(img, "Still", result_eventinfo.response.image[i].file_id, ""));

            img.preserveAspect = true;
            img.rectTransform.anchorMin = new Vector2(0f, 0f);
            img.rectTransform.anchorMax = new Vector2(1f, 1f);
            img.rectTransform.offsetMin = new Vector2(0f, 0f);
            img.rectTransform.offsetMax = new Vector2(0f, 0f);
            img.color = (i == 0) ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0f);
        }


        // main panel
        Image front = GameObject.Find("Canvas/H01/EventImage").GetComponent<Image>();
        DownloadManager.GetManager().GetTexture(front, "EventBanner", result_eventinfo.response.@event.file_id_banner ?? "", "");
        SlideBannerController banners = H01.transform.Find("Banners").GetComponent<SlideBannerController>();

        text_RemainDays.text = "終了まであと" + result_eventinfo.response.remain_days + "日";
        text_Period.text = "開催期間\n" + result_eventinfo.response.@event.period_end + "まで";
        H01.transform.Find("Points/SumPoint/Value").GetComponent<Text>().text = result_eventinfo.response.ranking.ep_total + "Pt";
        H01.transform.Find("Points/EventPoint/Value").GetComponent<Text>().text = result_eventinfo.response.ranking.ep + "Pt";
        
        // 次の報酬までの獲得ポイントと報酬
        pointList.Sort((a, b) => { return a.ep - b.ep; });
        RewardPoint next = null;
        foreach (RewardPoint point in pointList)
        {
            if (result_eventinfo.response.ranking.ep_total < point.ep)
            {
                next = point;
                break;
            }
        }
        // When every border is already reached, the next-reward text and icon keep their prefab
        // state.
        if (next != null) {
            int ePoint = next.ep - result_eventinfo.response.ranking.ep_total;
            Text text = H01.transform.Find("Points/NextRewardPoint/Text").GetComponent<Text>();
            text.transform.parent.gameObject.SetActive(0 < ePoint);
            text.text = "次の報酬まで " + ePoint + "Pt";
            DownloadManager.GetManager().GetTexture(H01.transform.Find("Points/Icon").GetComponent<Image>(), "AvatarIcon", next.file_id_icon+"", null);
        }

        load.Hide();

        yield return null;
        SceneDirector.FadeIn();
    }

    private void Update()
    {
        // The timer runs from the first frame, before any cards exist.
        this.cardtimer += Time.deltaTime;
        if (this.cardtime <= this.cardtimer)
        {
            ChangeCard();
        }
    }
    
    /// <summary>
    /// Wraps to 0 past the last child, so 3 cards cycle 0, 1, 2, 0, each fade taking one second.
    /// With zero or one card the index comes back to itself and nothing fades.
    /// </summary>
    private void ChangeCard()
    {
        this.cardtimer = 0f;

        int previousIndex = this.cardindex;
        this.cardindex++;

        Transform cardcontents = H01.Find("Cards");
        if (cardcontents.childCount <= this.cardindex) { this.cardindex = 0; }
        if (this.cardindex != previousIndex)
        {
            cardcontents.GetChild(previousIndex).GetComponent<Image>().DOFade(0f, 1f);
            cardcontents.GetChild(this.cardindex).GetComponent<Image>().DOFade(1f, 1f);
        }
    }
    
    /// <summary>
    /// EROCARABスライドトグルのボタンを押すと呼ばれる
    /// </summary>
    public void OnClickXE01TabSlide()
    {
        float end;
        // Toggles the slide: at x = 0 it moves out, otherwise back to 0, linearly over half a
        // second.
        if (H01.transform.Find("SlideToggle").GetComponent<RectTransform>().anchoredPosition.x == 0)
        {
            end = 971.8f; // 画面の横幅
        }
        else
        {
            end = 0f;
        }
        H01.transform.Find("SlideToggle").GetComponent<RectTransform>().DOAnchorPosX(end, 0.5f).SetEase(Ease.Linear);
    }
    /// <summary>
    /// EROCARABカルテのボタンを押すと呼ばれる
    /// </summary>
    public void OnClickXE01ShowEventKarte()
    {
        ScenarioSelectController.mapID = result_eventinfo.response.@event.map_id+"";
        SceneDirector.ShowScenarioSelectScene();
    }
    /// <summary>
    /// EROCARAB診療室のボタンを押すと呼ばれる
    /// </summary>
    public void OnClickXE01ShowEventClinic()
    {
		// fever_flag 0 picks puzzle_id; any other value picks puzzle_id_fever.
		PuzzleDataController.puzzleID = result_eventinfo.response.@event.fever_flag == 0 ? result_eventinfo.response.@event.puzzle_id : result_eventinfo.response.@event.puzzle_id_fever;
        SceneDirector.ShowPuzzleReadyScene();
    }
    /// <summary>
    /// EROCARABランキングのボタンを押すと呼ばれる
    /// </summary>
    public void OnClickXE01ShowEventRanking()
    {
		(Instantiate(Resources.Load("Common/Prefabs/Modal/D02")as GameObject)).GetComponent<RankingModal>()
															   .Initialize(RankingModal.RankingType.eventranking, result_eventinfo.response.@event.id + "", result_eventinfo.response.ranking.rank);
    }
    /// <summary>
    /// 報酬一覧画面を表示します
    /// </summary>
    public void OnClickXE01ShowRewardList()
    {
        // Uses the ModalController already on H04 rather than a new instance, and sets
        // leaveModalWhenClose before Initialize.
        ModalController modal = H04.GetComponent<ModalController>();
        modal.leaveModalWhenClose = true;
        modal.Initialize(null, null, null);
    }
    /// <summary>
    /// EROCARAB遊び方のボタンを押すと呼ばれる
    /// </summary>
    public void OnClickXE01HowTo()
    {
		GameObject modal = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/TextAndImageTabModal"));
		// howtocontents stays null until IStart has finished its how-to loop.
		modal.GetComponent<TextAndImageTabModal>().Initialize(howtocontents);
    }
    public void OnClickXE01Back()
    {
		SceneDirector.ShowHomeScene();
    }
    public void OnClickBackground()
    {
        // Each press flips visibility of all listed objects together; destroyed or unset entries
        // are skipped.
        isShow = !isShow;
        foreach (GameObject hide in hideObjects)
        {
            if (hide != null)
            {
                hide.SetActive(isShow);
            }
        }
    }


    /// <summary>
    /// Sends the device id to event.php through APIManager.GetData and parses the returned string.
    /// result_eventinfo ends null when no string comes back, or when parsing throws, in which case
    /// the JSON error modal is shown. On Success the header is refreshed from response.me.
    /// </summary>
    public IEnumerator IGetEvent(UnityAction retryAction, UnityAction cancelAction)
    {
        string url = "event.php";
        Dictionary<string, string> fields = new Dictionary<string, string> {
                    { "d", APIManager.GetDeviceID() }
                };
        IEnumerator corou = APIManager.GetAPIManager().GetData(url, fields, null, retryAction, cancelAction);
        yield return StartCoroutine(corou);

        if (corou.Current != null)
        {
            try
            {
                result_eventinfo = JsonUtility.FromJson<EventInfo>(corou.Current as string);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_eventinfo = null;
            }
        }
        else
        {
            result_eventinfo = null;
        }

		if (result_eventinfo != null && result_eventinfo.status == (int)APIResponseStatus.Success) {
			HeaderController.UpdateValues(result_eventinfo.response.me);
		}
    }
}
