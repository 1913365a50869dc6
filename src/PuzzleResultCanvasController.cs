/*
 * Drives the post-puzzle result screen as a chain of animated stages across four sliding panels: a
 * rank panel, Result1 (score and stars), Result2 (mission, EXP, SP, hearts, rewards) and Result3
 * (deck avatar EXP, friend rental, bonus puzzle offer). ShowResultCanvas must run first; it resets
 * the panels, caches the server response and pre-fills the UI in InitializeParameters. Each stage
 * is a coroutine kept in a col_ field plus a list of its tweens, and its matching End method stops
 * the coroutine, completes the tweens so values land on their final numbers, then starts the next
 * stage. Result1 runs by itself up to the rank voice, and the button handlers OnClickResult1End
 * and OnClickResult2End move on from there. Update runs alongside the whole time, spawning
 * background bubbles and counting down the bonus-puzzle accept button.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PuzzleResultCanvasController : MonoBehaviour {

	/// <summary>
	/// Each voice array is indexed directly by response.result.rank in IShowRank, so it needs an
	/// element for every rank value the server can return.
	/// </summary>
	[Header("再生するボイスrank0, rank1, rank2, rank3")]
    public AudioClip[] kuro_rankvoices;
    public AudioClip[] shiro_rankvoices;
    public AudioClip[] huwa_rankvoices;
    public AudioClip[] natsu_rankvoices;
	
	[Header("Controllers")]
    public PuzzleGameController gamectrl;
    public PuzzleGameStagingController stagingctrl;
    public SEController sectrl;

    [Header("Result")]
    public PuzzleDataController.ResponsePuzzleEnd response;
    [Header("Parameters")]
    private float rootSlideTime = 1f;
    private Ease rootSlideEase = Ease.InOutSine;

    [Header("Progress")]
    public Progress currentProgress;
    public enum Progress
    {
        None,
        Start,
        ShowScoreBefore,
        ShowScoreAfter,
        ShowRank,
        InitializeResult1,
        ShowMissionResult,
        ShowParametersBefore,
        ShowParametersAfter,
		ShowParametersAdd,
        InitializeResult2,
    }

    [Header("RectTransform Roots")]
    public RectTransform rectTransform_Rank;
    public RectTransform rectTransform_RankContent;
    public RectTransform rectTransform_Result1;
    public RectTransform rectTransform_Result2;
    public RectTransform rectTransform_Result3;
    bool isMissionClear;
    /// <summary>
    /// Seconds between bubble spawns in Update; InitializeParameters replaces the inspector value
    /// according to the rank.
    /// </summary>
    public float shabonTime = 0.5f;
    /// <summary>
    /// Accumulates frame time and is reset to zero each time a bubble is spawned, giving one bubble
    /// per shabonTime seconds.
    /// </summary>
    float shabonTimer =0;
    /// <summary>
    /// Canvas size captured in ShowResultCanvas; the bonus banner uses it to place its image two
    /// screen widths off each side.
    /// </summary>
    Vector2 screenSize;

    [Header("Rank")]
    public Image[] rankImages;
    public Text scoreText;
    public RectTransform partnerL_Rect;
    public RectTransform partnerR_Rect;
    public RectTransform shiroshabon_Rect;
    public Sprite[] ShabonSprite;
    /// <summary>
    /// Backing value for the score count-up; it starts at 0, rises to score_before and then
    /// continues from there to the final score.
    /// </summary>
    int score = 0;
    /// <summary>
    /// Each stage keeps its coroutine handle and the tweens it created, so its End method can cut
    /// it short and snap every tween to its end state.
    /// </summary>
    List<Tween> tween_ShowScoreBefore;
    IEnumerator col_IShowScoreBefore;
    IEnumerator col_IShowScoreAfter;
    List<Tween> tween_ShowScoreAfter;
    IEnumerator col_IShowStar;
    List<Tween> tween_ShowStars;
    public int shaboncount = 3;
    [Header("Result2")]
    public Text missionHeaderText;
    public Text missionText;
    public Text missionProgressText;
    public Image missionGaugeFill;
    public Image missionStamp;
    public Text rankText;
    public Image expGaugeFill;
    /// <summary>
    /// Per deck slot 0 to 4 (deck index minus one): current displayed level and the EXP thresholds
    /// of that level and the next, advanced in place by UpdateAvatarEXPGauge as the gauge passes a
    /// threshold.
    /// </summary>
    int[] avatarlevel = new int[5];
    int[] avatarexpget = new int[5];
    int[] avatarexpbase = new int[5];
    int[] avatarexpnext = new int[5];
    public Text spValueText;
    public Text spAddValueText;
    public Text heartValueText;
    public Text heartAddValueText;
    public RectTransform imgLevelUpCutIn;
    public Transform rewardContent;
    /// <summary>
    /// True only when both mission objects exist and the mission has a non-empty name; it decides
    /// the Result2 mission block height and whether the mission animation runs.
    /// </summary>
    bool showMission = false;
    int missionProgress = 0;
    IEnumerator col_IShowMissionResult;
    List<Tween> tween_ShowMissionResult;
    /// <summary>
    /// exp, sp and heart hold the totals from before this play; spget and heartget are the gained
    /// amounts shown in the "+n" labels while they count up.
    /// </summary>
    int exp = 0;
    int sp = 0;
    int spget = 0;
    int heart = 0;
    int heartget = 0;
    IEnumerator col_IShowParametersBefore;
    List<Tween> tween_ShowParametersBefore;
    IEnumerator col_IShowParametersAfter;
    List<Tween> tween_ShowParametersAfter;
    /// <summary>
    /// EXP thresholds of the header user's current and next level; the EXP bar fill is the position
    /// of exp between these two.
    /// </summary>
    int userexpbase = 0;
    int userexpnext = 0;
    /// <summary>
    /// Set by UpdateUserEXPGauge when the bar crosses a level threshold, and consumed once by
    /// IShowParametersAfter to play the level-up cut-in.
    /// </summary>
    bool isLevelUp = false;
    IEnumerator col_IShowParametersAdd;
    List<Tween> tween_ShowParametersAdd;
    IEnumerator col_IShowReward;
    List<Tween> tween_ShowReward;

    [Header("Result3")]
    public Transform avatarsTransform;
    /// <summary>
    /// Accept-button label of the bonus-puzzle modal; while it is non-null Update rewrites it every
    /// frame with the remaining time.
    /// </summary>
    Text bonusPuzzleButtonText;
    float bonusTime;

    IEnumerator col_IShowAvatarEXP;
    IEnumerator col_IShowBonusPuzzleBanner;
    List<Tween> tween_ShowBonusPuzzleBanner;


    void Start () {
        // Gives this canvas a sound emitter so the SE calls made later through sectrl have
        // somewhere to play.
        SEController.AttachSEEmitter(transform);
    }

    void Update()
    {

        // The countdown runs only after IShowBonusPuzzleBanner has opened its modal and stored the
        // label, so bonusTime does not start falling while the banner is still sliding.
        if (bonusPuzzleButtonText != null)
        {
            // When time runs out the accept button is disabled, the label is frozen at 00:00 and
            // the reference is dropped, so this branch runs a single time.
            if (bonusTime <= 0)
            {
                bonusPuzzleButtonText.text = "";
                bonusPuzzleButtonText.transform.parent.GetComponent<Button>().interactable = false;
                bonusPuzzleButtonText.text = "はい\n" + "<size=36>" + "00:00" + "</size>";
                bonusPuzzleButtonText = null;
            }
            else
            {
                // Remaining seconds are shown as zero-padded minutes and seconds; for example
                // bonusTime 125.4 gives 2 minutes and 5 seconds, shown as "02:05".
                bonusPuzzleButtonText.text = "はい\n" + "<size=36>" + ((int)(bonusTime / 60)).ToString().PadLeft(2, '0') + ":" + ((int)(bonusTime % 60)).ToString().PadLeft(2, '0') + "</size>";
				bonusTime -= Time.deltaTime;
            }
        }
        // Bubbles spawn all the time the canvas is active, at the rank-dependent interval set in
        // InitializeParameters.
        shabonTimer += Time.deltaTime;
        if (shabonTime <= shabonTimer)
        {
            shabonTimer = 0f;
            CreateShabonEffect();
        }
	}

    public void OnClickBackground()
    {
    }

    /// <summary>
    /// Entry point: shows the canvas, stores the response, lays out the panels and starts the
    /// Result1 sequence.
    /// </summary>
    public void ShowResultCanvas(PuzzleDataController.ResponsePuzzleEnd response)
    {
        this.gameObject.SetActive(true);
        this.response = response;
        this.sectrl = SEController.GetController();
        // WaitForSeconds and every tween without SetUpdate(true) run on scaled time, so a time
        // scale left at zero would stall the whole result sequence.
        Time.timeScale = 1f;

        currentProgress = Progress.Start;

        // Read after the canvas is activated, so the size used for the off-screen positions comes
        // from the live layout.
        screenSize = GetComponent<RectTransform>().sizeDelta;

        //Root
        rectTransform_Rank.offsetMin = Vector2.zero;
        rectTransform_Rank.offsetMax = Vector2.zero;
        rectTransform_Rank.anchoredPosition = new Vector2(0f, 0f);
        
		rectTransform_Result1.offsetMin = Vector2.zero;
        rectTransform_Result1.offsetMax = Vector2.zero;
        rectTransform_Result1.anchoredPosition = new Vector2(screenSize.x, 0);
        
        rectTransform_Result2.offsetMin = Vector2.zero;
        rectTransform_Result2.offsetMax = Vector2.zero;
        rectTransform_Result2.anchoredPosition = new Vector2(screenSize.x, 0);

        rectTransform_Result3.offsetMin = Vector2.zero;
        rectTransform_Result3.offsetMax = Vector2.zero;
        rectTransform_Result3.anchoredPosition = new Vector2(screenSize.x, 0);

        //取得パラメーターを格納
        InitializeParameters();

        this.gameObject.SetActive(true);
        StartCoroutine(IInitializeResult1());
    }

    //埋める用のパラメーターデータ（取得分は除く)
    private void InitializeParameters(){
        exp = response.me.exp;
        sp = response.me.sp;
        heart = response.me.heart;

        rankText.text = "" + response.me.level;
        spValueText.text = "" + sp;
        heartValueText.text = "" + heart;

        //報酬初期化
        GameObject treasureObject = rewardContent.transform.GetChild(0).gameObject;
        treasureObject.SetActive(false);

        List<PuzzleDataController.Treasure> getTreasures = new List<PuzzleDataController.Treasure>();
        List<PuzzleDataController.Treasure> getRevenues = new List<PuzzleDataController.Treasure>();
        // Entries with the same id are merged into one, keeping the first object and counting
        // copies in its quantity; for ids 7, 7, 3 this gives 7 with quantity 2 and 3 with quantity
        // 1. The response objects themselves are changed.
        for (int i = 0;i < response.treasure.Length; ++i){
            PuzzleDataController.Treasure t = response.treasure[i] ;
            bool isAlready = false;
            foreach(PuzzleDataController.Treasure t2 in getTreasures){
                if(t.id == t2.id){
                    t2.quantity++;
                    isAlready = true;
                    break;
                }
            }
            if(!isAlready){
                t.quantity = 1;
                getTreasures.Add(t);
            }
        }
        for (int i = 0; i < response.revenue.Length; ++i){
            PuzzleDataController.Treasure t = response.revenue[i];
            bool isAlready = false;
            foreach(PuzzleDataController.Treasure t2 in getRevenues){
                if(t.id == t2.id){
                    t2.quantity++;
                    isAlready = true;
                    break;
                }
            }
            if(!isAlready){
                t.quantity = 1;
                getRevenues.Add(t);
            }
        }

        // Treasures are built closed: box shown, icon and count hidden, which is how IShowReward
        // later picks them out to open.
        foreach (PuzzleDataController.Treasure t in getTreasures){
            GameObject treasureParent = Instantiate(treasureObject);
            treasureParent.name = "Treasure_" + t.name + " x" + t.quantity;
            Debug.Log("Get" + treasureParent.name);
            treasureParent.transform.gameObject.SetActive(true);
            treasureParent.transform.SetParent(rewardContent);
            treasureParent.transform.localScale = new Vector3(1f, 1f, 1f);
            treasureParent.transform.Find("Count/Text").GetComponent<Text>().text = "x" + t.quantity;
            DownloadManager.GetManager().GetTexture(treasureParent.transform.Find("Avatar").GetComponent<Image>(), "AvatarIcon", "" + t.file_id_icon);
            treasureParent.transform.Find("Count").gameObject.SetActive(false);
            treasureParent.transform.Find("Avatar").GetComponent<Image>().enabled = false;
            treasureParent.transform.Find("Box").GetComponent<Image>().enabled = true;
        }

        // Revenues are built already open, with icon and count visible and no box, so IShowReward
        // leaves them alone.
        foreach (PuzzleDataController.Treasure t in getRevenues)
        {
            GameObject treasureParent = Instantiate(treasureObject);
            treasureParent.name = "Revenue_" + t.name + " x" + t.quantity;
            Debug.Log("Get" + treasureParent.name);
            treasureParent.transform.gameObject.SetActive(true);
            treasureParent.transform.SetParent(rewardContent);
            treasureParent.transform.localScale = new Vector3(1f, 1f, 1f);
            treasureParent.transform.Find("Count/Text").GetComponent<Text>().text = "x" + t.quantity;
            treasureParent.transform.Find("Count").gameObject.SetActive(true);
            DownloadManager.GetManager().GetTexture(treasureParent.transform.Find("Avatar").GetComponent<Image>(), "AvatarIcon", "" + t.file_id_icon);
            treasureParent.transform.Find("Avatar").GetComponent<Image>().enabled = true;
            treasureParent.transform.Find("Box").GetComponent<Image>().enabled = false;
        }
        // Scrolls the reward strip back to its left end, since new entries were just added.
        rewardContent.transform.parent.parent.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0;

        // Retry is offered for every puzzle whose type id is not 4.
        rectTransform_Result3.transform.Find("Modal/Button_Retry").GetComponent<Button>().interactable = (PuzzleDataController.GetController().result_PuzzleStart.response.puzzle.puzzle_type_id != 4);
        rectTransform_Result3.transform.Find("BonusPuzzleBanner").gameObject.SetActive(false);

        //EXPGauge初期化
        userexpbase = APIManager.GetUserEXPBaseByLevel(HeaderController.me.level);
        userexpnext = APIManager.GetUserEXPBaseByLevel(HeaderController.me.level + 1);
        // Fill is the share of the current level already earned; for example exp 150 with
        // thresholds 100 and 200 gives (150-100)/(200-100) = 0.5.
        expGaugeFill.fillAmount = (exp - userexpbase) / (float)(userexpnext - userexpbase);

        //レベル
        rankText.text = "" + response.me.level;

        //Missionが存在するか
        RectTransform missionTransform = rectTransform_Result2.transform.Find("Modal/Mission").GetComponent<RectTransform>();
        showMission = (response.puzzle_mission != null && response.user_puzzle_mission != null && !string.IsNullOrEmpty(response.puzzle_mission.name));
        // A preferred height of 0 collapses the mission block in its layout, so the rest of
        // Result2 closes up when there is no mission.
        missionTransform.GetComponent<LayoutElement>().preferredHeight = (showMission?350:0);

        //実績一覧を反映
        avatarexpnext = new int[5];
        avatarexpbase = new int[5];
        avatarlevel = new int[5];
        // Deck slots are 1-based (index 1 to 5) while the avatar rows and the per-slot arrays are
        // 0-based.
        for (int i = 0; i < 5; i++)
        {
            int index = i + 1;
            string userAvatarId = PuzzleDataController.GetController().result_PuzzleStart.response.user_deck.GetUserAvatarID(index);
            AvatarAPI.UserAvatar userAvatar = AvatarAPI.GetAPI().GetUserAvatarByUserAvatarId(userAvatarId, PuzzleDataController.GetController().result_PuzzlePrepare.response.user_avatar);
            if (userAvatar != null)
            {
                AvatarAPI.Avatar avatar = AvatarAPI.GetAPI().GetAvatarByAvatarID(userAvatar.avatar_id, PuzzleDataController.GetController().result_PuzzlePrepare.response.avatar);
                // Fills in the master avatar when the user avatar lacks it, so the later checks
                // here and in IShowAvatarEXP can read its attribute and max level.
                if (userAvatar.avatar == null)
                {
                    userAvatar.avatar = avatar;
                }
                //表示するか（スキルを除く）
                if (userAvatar.avatar != null && userAvatar.avatar.avatar_attribute_id != 0)
                {
                    avatarsTransform.GetChild(i).gameObject.SetActive(true);
                    //名前
                    avatarsTransform.GetChild(i).Find("Name").GetComponent<Text>().text = avatar.name;
                    avatarsTransform.GetChild(i).Find("Level").GetComponent<Text>().text = "Lv " + userAvatar.level + "/" + avatar.max_level;
                    //アイコン
                    DownloadManager.GetManager().GetTexture(avatarsTransform.GetChild(i).Find("Icon").GetComponent<Image>(), "AvatarIcon", "" + avatar.file_id_icon);
                    avatarexpnext[i] = AvatarAPI.GetAvatarEXPBaseByLevel(userAvatar, userAvatar.level+1, PuzzleDataController.GetController().result_PuzzlePrepare.response);
                    avatarexpbase[i] = AvatarAPI.GetAvatarEXPBaseByLevel(userAvatar, userAvatar.level, PuzzleDataController.GetController().result_PuzzlePrepare.response);
                    avatarlevel[i] = userAvatar.level;
                    int nowexp = userAvatar.exp;
                    float expFillAmount = (nowexp - avatarexpbase[i]) / (float)(avatarexpnext[i] - avatarexpbase[i]);
                    //デバッグ（経験値問題）
                    Debug.Log("ExpStartVal: i=" + i + ", exp=" + avatarexpbase[i] + "/ " + nowexp + " / " + avatarexpnext[i]);
                    // An avatar at max level shows a full gauge whatever its EXP, since no higher
                    // threshold applies.
                    if (userAvatar.avatar.max_level == userAvatar.level)
                    {
                        expFillAmount = 1;
                    }
                    avatarsTransform.GetChild(i).Find("Level/Gauge/Fill").GetComponent<Image>().fillAmount = expFillAmount;
                }
                else
                {
                    avatarsTransform.GetChild(i).gameObject.SetActive(false);
                }

            }
            else
            {
                avatarsTransform.GetChild(i).gameObject.SetActive(false);
            }
        }

        //Result3
        //レンタル
        Image iconRental = rectTransform_Result3.transform.Find("Modal/Rental/Icon").GetComponent<Image>();
        // The rental row shows the friend whose skill was borrowed; its icon comes from avatar
        // effect 6, with an empty id when that has no icon.
        DownloadManager.GetManager().GetTexture(iconRental, "AvatarIcon", PuzzleDataController.GetAvatarEffect(6).file_id_icon ?? "");
        rectTransform_Result3.transform.Find("Modal/Rental/Header/UserName").GetComponent<Text>().text = PuzzleDataController.friend.nickname + "<color=white>さんからスキルをレンタルしました</color>";
        rectTransform_Result3.transform.Find("Modal/Rental/AvatarName").GetComponent<Text>().text = PuzzleDataController.friend.name + " Lv " + PuzzleDataController.friend.level;
        // The tap handler picks one of three modals: already a friend, request already sent (by
        // flag or by an earlier successful add this session), or a confirmation whose accept sends
        // the friend request.
        rectTransform_Result3.transform.Find("Modal/Rental").GetComponent<Button>().onClick.AddListener(() => {
            FriendController friendctrl = GameObject.Find("PuzzleGameController").GetComponent<FriendController>();
            PuzzleDataController.Friend f = response.friend;
            if (f.friend_flag == 1)
            {
                GameObject modalobject = Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;
                Modal.ModalController c = modalobject.GetComponent<Modal.ModalController>();
                c.Initialize(PuzzleDataController.friend.nickname + "さんは既にフレンド登録済みです。");
            }else if (f.friend_request_flag == 1 || (friendctrl.response_friendrequestadd != null && friendctrl.response_friendrequestadd.status == (int)APIResponseStatus.Success && friendctrl.response_friendrequestadd.response.affected == 1))
            {
                GameObject modalobject = Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;
                Modal.ModalController c = modalobject.GetComponent<Modal.ModalController>();
                c.Initialize(PuzzleDataController.friend.nickname + "さんには既にフレンド申請を送っています。");
            }else{
                Modal.ModalController modal = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y01a").GetComponent<Modal.ModalController>());
                modal.Initialize(PuzzleDataController.friend.nickname + "さんをフレンド登録します。よろしいですか？", null, null, () => {
                    StartCoroutine(friendctrl.IFriendRequestAdd(PuzzleDataController.friend.user_id, PuzzleDataController.friend.nickname));
                });
            }
        });
        // Higher ranks spawn background bubbles more often: rank 1 every 2 s, rank 2 every 1 s,
        // rank 3 every 0.5 s, anything else every 2 s.
        switch (response.result.rank)
        {
            case 1:
                shabonTime = 2f;
                break;
            case 2:
                shabonTime = 1f;
                break;
            case 3:
                shabonTime = 0.5f;
                break;
            default:
                shabonTime = 2f;
                break;
        }
        
    }

	/// <summary>
	/// Prepares the Result1 visuals for the rank and slides Result1 in; the score sequence starts
	/// only once that slide completes.
	/// </summary>
	public IEnumerator IInitializeResult1()
	{
		currentProgress = Progress.InitializeResult1;

        scoreText.text = "0";
        switch (response.result.rank)
        {
            case 1:
                shaboncount = 5;
                break;
            case 2:
                shaboncount = 10;
                break;
            case 3:
                shaboncount = 20;
                break;
            default:
                shaboncount = 3;
                break;
        }
        UGUIImageAnimController partnerL = partnerL_Rect.GetComponent<UGUIImageAnimController>();
        UGUIImageAnimController partnerR = partnerR_Rect.GetComponent<UGUIImageAnimController>();
        // Ranks up to 2 show the bubble character; rank 3 or higher shows the partner pair
        // instead.
        shiroshabon_Rect.gameObject.SetActive(response.result.rank <= 2);
        partnerL.gameObject.SetActive(3 <= response.result.rank);
        partnerR.gameObject.SetActive(3 <= response.result.rank);
        
		// Attribute ids 3 and 4 use one partner pair and every other id uses the other, so the
		// animation names must exist on both controllers.
		switch(gamectrl.characterAttributeID)
		{
            case 3:
            case 4:
                partnerL.ChangeAnimation("Huwa");
                partnerR.ChangeAnimation("Natsuya");
                break;

            default:
                partnerL.ChangeAnimation("Kurose");
                partnerR.ChangeAnimation("Shirotani");
                break;
		}
        // At rank 3 both partner animations play at half their speed.
        if (response.result.rank == 3)
        {
            partnerL.currentAnim.speed /= 2;
            partnerR.currentAnim.speed /= 2;
        }

        // Waits one frame after the setup above, so ChangeWindow reads the canvas size after it
        // has settled.
        yield return null;

        // Rank has no end action; only the Result1 slide chains into the score count-up.
        ChangeWindow(null, rectTransform_Rank, null);
        ChangeWindow(null, rectTransform_Result1, () =>
        {
            col_IShowScoreBefore = IShowScoreBefore();
            StartCoroutine(col_IShowScoreBefore);
        });
    }
	/// <summary>
	/// Slides from off to the left and to in from the right over one second, both stretched to fill
	/// the canvas first; endAction runs when the incoming slide ends, so with no to panel it never
	/// runs.
	/// </summary>
	private void ChangeWindow(RectTransform from, RectTransform to, UnityEngine.Events.UnityAction endAction)
	{
        RectTransform r = this.GetComponent<RectTransform>();
        float time = 1;
        if (from != null)
        {
            from.anchorMin = new Vector2(0f, 0f);
            from.anchorMax = new Vector2(1f, 1f);
            from.offsetMin = new Vector2(0f, 0f);
            from.offsetMax = new Vector2(0f, 0f);
            from.DOAnchorPosX(-r.sizeDelta.x, time);
        }
        if (to != null)
        {
            to.anchorMin = new Vector2(0f, 0f);
            to.anchorMax = new Vector2(1f, 1f);
            // With stretch anchors an equal horizontal offset of one canvas width leaves the panel
            // full size but one width to the right, which is where the tween to x = 0 begins.
            to.offsetMin = new Vector2(r.sizeDelta.x, 0f);
            to.offsetMax = new Vector2(r.sizeDelta.x, 0f);
            to.DOAnchorPosX(0f, time).OnComplete(() =>
            {
                if (endAction != null)
                {
                    endAction();
                }
            });
            
        }
    }

	/// <summary>
	/// Spawns one rising bubble image: it starts just below the bottom edge at a random x, floats
	/// up past the top over 5 to 8 seconds and destroys itself there.
	/// </summary>
	public void CreateShabonEffect()
	{
		float interval = 5f;
		RectTransform screenRect = GetComponent<RectTransform>();
        Transform backeffectTransform = transform.Find("BackgroundEffect");

		GameObject shabonObject = new GameObject();
		shabonObject.transform.SetParent(backeffectTransform);
        shabonObject.transform.localPosition =new Vector3(0f, 0f, 0f);
        // Rank 3 bubbles are drawn at twice the scale of the others.
        shabonObject.transform.localScale = response.result.rank == 3 ? new Vector3(4f, 4f, 1f) : new Vector3(2f, 2f, 1f);
        Image shabonimg = shabonObject.AddComponent<Image>();
        shabonimg.rectTransform.anchorMin = new Vector2(0.5f, 0f);
        shabonimg.rectTransform.anchorMax = new Vector2(0.5f, 0f);
        shabonimg.rectTransform.pivot = new Vector2(0.5f, 0f);

        shabonimg.sprite = ShabonSprite[UnityEngine.Random.Range(0, ShabonSprite.Length)];
        shabonimg.SetNativeSize();
        // The starting y is minus the sprite height times its scale, so the whole bubble begins
        // out of view below the bottom edge.
        shabonimg.rectTransform.anchoredPosition = new Vector2(UnityEngine.Random.Range(-screenRect.sizeDelta.x / 2, screenRect.sizeDelta.x / 2), -shabonimg.rectTransform.sizeDelta.y* shabonimg.transform.localScale.y);

        shabonimg.rectTransform.DOAnchorPosY(screenRect.sizeDelta.y, UnityEngine.Random.Range(interval, interval + 3)).OnComplete(() =>
        {
            Destroy(shabonimg.gameObject);
        });
	}

    /// <summary>
    /// Counts the score label up from score to score_before after 0.5 s over 1 s, then waits 1.5 s
    /// in total before handing over to ShowScoreBeforeEnd.
    /// </summary>
    public IEnumerator IShowScoreBefore()
	{
        tween_ShowScoreBefore = new List<Tween>();
        float delaytime = 0f;
		currentProgress = Progress.ShowScoreBefore;

        delaytime += 0.5f;
        // The format "#,0" groups thousands, so 12345 appears as "12,345".
        tween_ShowScoreBefore.Add(DOTween.To(() =>this.score,(int x) => { this.score=x ;scoreText.text = x.ToString("#,0"); }, response.result.score_before, 1).SetEase(Ease.Linear).SetDelay(delaytime));
        delaytime += 1f;
        yield return new WaitForSeconds(delaytime);
        ShowScoreBeforeEnd();
	}

    /// <summary>
    /// Also used to skip ahead: completing the tweens sets the score to score_before at once before
    /// the next count-up starts from there.
    /// </summary>
    public void ShowScoreBeforeEnd()
    {
        foreach (Tween t in tween_ShowScoreBefore)
        {
            t.Complete();
        }
        StopCoroutine(col_IShowScoreBefore);
        col_IShowScoreAfter = IShowScoreAfter();
        StartCoroutine(col_IShowScoreAfter);
    }

    /// <summary>
    /// Continues the same score counter from score_before to the final score, then moves on to the
    /// stars after 1 s.
    /// </summary>
    public IEnumerator IShowScoreAfter()
    {
        float delaytime = 0f;
        currentProgress = Progress.ShowScoreAfter;
        

        delaytime += 0.5f;
        tween_ShowScoreAfter = new List<Tween>();
        tween_ShowScoreAfter.Add(DOTween.To(() => this.score, (int x) => { this.score = x; scoreText.text = x.ToString("#,0"); }, response.result.score, 1).SetEase(Ease.Linear).SetDelay(delaytime));
        delaytime += 0.5f;

        yield return new WaitForSeconds(delaytime);
        ShowScoreAfterEnd();
    }

    public void ShowScoreAfterEnd()
    {
        StopCoroutine(col_IShowScoreAfter);
        foreach (Tween t in tween_ShowScoreAfter)
        {
            t.Complete();
        }
        col_IShowStar = IShowRank();
        StartCoroutine(col_IShowStar);
    }

    /// <summary>
    /// Pops one star frame per rank point, 0.5 s apart, then plays the partner's voice for this
    /// rank.
    /// </summary>
    public IEnumerator IShowRank()
    {
        float delaytime = 0f;
        tween_ShowStars = new List<Tween>();
        currentProgress = Progress.ShowRank;
        delaytime += 0.5f;

        for (int i = 0; i < rankImages.Length; ++i)
        {
            // Stars stop at the rank, so rank 2 animates stars 0 and 1 only; the loop ends with
            // delaytime 1.5, giving a 2.0 s wait before the voice.
            if (response.result.rank <= i)
            {
                break;
            }

            Image starflame = rankImages[i].transform.GetChild(0).GetComponent<Image>();
            tween_ShowStars.Add(
                starflame.rectTransform.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetDelay(delaytime).OnStart(() =>{
                sectrl.PlaySE(SEController.SEType.PuzzleResultStar);
            }));
            delaytime += 0.5f;
        }

        
        
        
        yield return new WaitForSeconds(delaytime + 0.5f);

        int attrid = gamectrl.characterAttributeID;
        AudioClip voice = null;
        // Ids 0 and 2 share one voice list; for an id with no case voice stays null.
        switch (attrid){
            case 0:
            case 2:
                voice = shiro_rankvoices[response.result.rank];
                break;
            case 1:
                voice = kuro_rankvoices[response.result.rank];
                break;
            case 3:
                voice = huwa_rankvoices[response.result.rank];
                break;
            case 4:
                voice = natsu_rankvoices[response.result.rank];
                break;
        }

        VoiceController.GetController().PlayVoice(voice);

        ShowRankEnd();
    }

    /// <summary>
    /// Ends the automatic Result1 chain; the next stage waits for OnClickResult1End.
    /// </summary>
    public void ShowRankEnd()
    {
        StopCoroutine(col_IShowStar);
        foreach(Tween t in tween_ShowStars)
        {
            t.Complete();
        }
    }

    public void OnClickResult1End()
    {
        StartCoroutine(IOnClickResult1End());
    }

    public IEnumerator IOnClickResult1End()
    {
        yield return null;
        StartCoroutine(IInitializeResult2());
    }

    /// <summary>
    /// Moves the rank content up, fills the mission header and gauge with the progress from before
    /// this play, then swaps Result1 for Result2 and starts the mission stage when the slide ends.
    /// </summary>
    public IEnumerator IInitializeResult2()
	{
        yield return null;

		currentProgress = Progress.InitializeResult2;
		
        rectTransform_RankContent.DOAnchorPosY((isMissionClear ? 490 : 550), rootSlideTime);

        if (showMission)
        {
            missionProgress = response.user_puzzle_mission.progress;
            missionHeaderText.text = "ステージチャレンジ中";
            missionText.text = response.puzzle_mission.name;
            missionGaugeFill.DOFillAmount(missionProgress / (float) response.puzzle_mission.cond_count, 0.5f);
            missionProgressText.text = missionProgress + "/" + response.puzzle_mission.cond_count;
        }
        
        
        ChangeWindow(rectTransform_Result1, rectTransform_Result2, () =>
        {
            col_IShowMissionResult = IShowMissionResult();
            StartCoroutine(col_IShowMissionResult);
        });
        // Forces a layout pass so the mission block height chosen in InitializeParameters is
        // applied before Result2 is drawn.
        Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Runs the mission part of Result2 when a mission exists, then hands over to
	/// ShowMissionResultEnd; with no mission it moves on at once.
	/// </summary>
	public IEnumerator IShowMissionResult()
	{
        float delaytime = 0f;
        
		currentProgress = Progress.ShowMissionResult;
        tween_ShowMissionResult = new List<Tween>(); 
        if (showMission)
        {
            tween_ShowMissionResult.Add(DOTween.To(() => this.missionProgress, (int x) => {
                missionProgressText.text = missionProgress + "/" + response.puzzle_mission.cond_count;
                missionGaugeFill.fillAmount = this.missionProgress / (float)response.puzzle_mission.cond_count;
            }, 0, 0.5f).SetEase(Ease.Linear).SetDelay(delaytime).SetUpdate(true));
            delaytime += 0.5f;
            yield return new WaitForSeconds(delaytime);
            delaytime = 0;
            // Both values are ints, so the ratio is at least 1 only when progress has reached
            // cond_count; for example 3 of 3 gives 1 and the clear effects play, while 2 of 3
            // gives 0.
            if (missionProgress / response.puzzle_mission.cond_count >= 1)
            {
                Color Huwa = new Color(0.9921f, 0.9804f, 0.7882f);
                Color Gray = new Color(0.3725f, 0.3725f, 0.3725f);


                rectTransform_Result2.transform.Find("Modal/Mission/Background/Image").GetComponent<Image>().DOColor(Huwa, 0.5f);
                missionText.DOColor(Gray, 0.5f);

                // The header banner squashes to zero width, swaps its text while hidden and grows
                // back, each half taking 0.5 s.
                missionHeaderText.transform.parent.DOScaleX(0f, 0.5f).OnComplete(() => {
                    missionHeaderText.text = "ステージミッションクリア!!";
                    missionHeaderText.transform.parent.DOScaleX(1f, 0.5f);
                });
                missionStamp.DOFade(1, 1f);
                // The stamp starts at double size and shrinks to normal while fading in over 1 s,
                // and plays the stamp sound when it lands.
                missionStamp.rectTransform.localScale = new Vector3(2f, 2f, 1f);
                missionStamp.rectTransform.DOScale(new Vector3(1f, 1f, 1f), 1f).OnComplete(()=>{
                    SEController.GetController().PlaySE(SEController.SEType.Stamp);
                });
				yield return new WaitForSeconds(delaytime += 1.5f );
                delaytime = 0;
                // After the clear effects, the mission reward is shown by name and icon, and the
                // coroutine waits for that modal's auto-hide time before going on.
                BlackTextModalController.Show(response.puzzle_mission.object_name, response.puzzle_mission.file_id_icon ?? "");
				yield return new WaitForSeconds(BlackTextModalController.autohidetime);
                if (TutorialManager.IsPlaying) ShowTutorial2();

            }
            yield return new WaitForSeconds(delaytime);
        }
        ShowMissionResultEnd();
	}

    /// <summary>
    /// Completing the mission tweens snaps the gauge and label, after which the parameter count-up
    /// stage begins.
    /// </summary>
    public void ShowMissionResultEnd()
    {
        StopCoroutine(col_IShowMissionResult);
        foreach (Tween t in tween_ShowMissionResult)
        {
            t.Complete();
        }
        col_IShowParametersBefore = IShowParametersBefore();
        StartCoroutine(col_IShowParametersBefore);
    }

    /// <summary>
    /// Resets the gained counters to zero and, after 1 s, counts SP and hearts up to their before
    /// values over 1 s while the EXP bar runs from me.exp to me.exp + exp_before; the stage lasts 2
    /// s.
    /// </summary>
    public IEnumerator IShowParametersBefore()
	{
        float delaytime = 0f;
		spget = 0;
        heartget = 0;
        tween_ShowParametersBefore = new List<Tween>();
		
		currentProgress= Progress.ShowParametersBefore;
		
		delaytime += 1f;

        DOVirtual.DelayedCall(delaytime, () =>
        {
            StartEXPGauge(response.me.exp, response.me.exp + response.result.exp_before);
        });

        // SetUpdate(true) lets these count-ups run on unscaled time, unlike the score tweens.
        tween_ShowParametersBefore.Add(DOTween.To(() => this.spget, (int x) => { this.spget = x; spAddValueText.text = GetValueAddText(x); }, response.result.sp_before, 1).SetEase(Ease.Linear).SetDelay(delaytime).SetUpdate(true));
        tween_ShowParametersBefore.Add(DOTween.To(() => this.heartget, (int x) => { this.heartget = x; heartAddValueText.text = GetValueAddText(x); }, response.result.heart_before, 1).SetEase(Ease.Linear).SetDelay(delaytime).SetUpdate(true));

		delaytime += 1f;


		yield return new WaitForSeconds(delaytime);
        ShowParametersBeforeEnd();
    }
    /// <summary>
    /// The from parameter doubles as the tween's backing value through the closure; the tween is
    /// appended to tween_ShowParametersBefore whichever stage calls this, so
    /// ShowParametersBeforeEnd is the End method that completes it.
    /// </summary>
    private void StartEXPGauge(int from, int to)
    {
        tween_ShowParametersBefore.Add(DOTween.To(() => from, (int x) =>
        {
            from = x;
            UpdateUserEXPGauge(x);
        }, to, 1).SetEase(Ease.Linear).SetUpdate(true));
    }
    /// <summary>
    /// Dims the screen to 0.7 alpha while the level-up banner slides in from the right, holds for 2
    /// s (four fade times), then slides out left and fades, hiding the dim when done. It yields a
    /// single frame, so a caller waiting on it continues before the animation ends.
    /// </summary>
    private IEnumerator IPlayLevelUpCutIn()
    {
        float fadetime = 0.5f;
        Vector2 size = this.transform.GetComponent<RectTransform>().sizeDelta;
        Image bgimg = imgLevelUpCutIn.transform.parent.GetComponent<Image>();
        bgimg.gameObject.SetActive(true);
        bgimg.color = new Color(0f, 0f, 0f, 0f);
        imgLevelUpCutIn.anchoredPosition = new Vector2(size.x, 0f);
        bgimg.DOFade(0.7f, fadetime);
        bgimg.gameObject.SetActive(true);
        imgLevelUpCutIn.DOAnchorPosX(0f, fadetime).OnComplete(() => {
            imgLevelUpCutIn.DOAnchorPosX(-size.x, fadetime).SetDelay(fadetime * 4);
            bgimg.DOFade(0f, fadetime).SetDelay(fadetime * 4).OnComplete(()=> {
                bgimg.gameObject.SetActive(false);
            });
        });
        yield return null;
    }
    public void ShowParametersBeforeEnd()
    {
        StopCoroutine(col_IShowParametersBefore);
        foreach (Tween t in tween_ShowParametersBefore)
        {
            t.Complete();
        }
        col_IShowParametersAfter = IShowParametersAfter();
        StartCoroutine(col_IShowParametersAfter);
    }

    /// <summary>
    /// Runs only when the final EXP, SP or heart differs from the before value: the gained counters
    /// continue from their before values to the final ones, for example SP +10 rising on to +15,
    /// and the EXP bar carries on from me.exp + exp_before.
    /// </summary>
    public IEnumerator IShowParametersAfter()
    {
        currentProgress = Progress.ShowParametersAfter;
        float delaytime = 0f;
        tween_ShowParametersAfter = new List<Tween>(); 

        if (response.result.exp_before != response.result.exp || response.result.sp_before != response.result.sp || response.result.heart_before != response.result.heart)
        {
            delaytime += 1f;
            DOVirtual.DelayedCall(delaytime, () =>
            {
                StartEXPGauge(response.me.exp + response.result.exp_before, response.me.exp + response.result.exp);
            });
            tween_ShowParametersAfter.Add(DOTween.To(() => this.spget, (int x) => { this.spget = x; spAddValueText.text = GetValueAddText(x); }, response.result.sp, 1).SetEase(Ease.Linear).SetDelay(delaytime));
            tween_ShowParametersAfter.Add(DOTween.To(() => this.heartget, (int x) => { this.heartget = x; heartAddValueText.text = GetValueAddText(x); }, response.result.heart, 1).SetEase(Ease.Linear).SetDelay(delaytime));


            delaytime += 1f;
            yield return new WaitForSeconds(delaytime);
        }
        // isLevelUp was set by the EXP tweens; it is cleared here so the cut-in plays once even
        // though the bar may pass several thresholds.
        if (isLevelUp)
        {
            isLevelUp = false;
            yield return StartCoroutine(IPlayLevelUpCutIn());
        }
        ShowParametersAftersEnd();
    }

    /// <summary>
    /// Called on each tween step with the animated total EXP. Passing the next threshold raises the
    /// header level by one and loads that level's thresholds; for example with base 100, next 200
    /// and exp 250 the level rises, base becomes 200 and the fill is based on 250 minus 200.
    /// </summary>
    private void UpdateUserEXPGauge(int exp)
    {
        // Only one level is gained per call, so a jump past two thresholds in one step takes more
        // calls before the fill is back within 0 to 1.
        if (userexpnext <= exp) {
            HeaderController.me.level++;
            userexpbase = APIManager.GetUserEXPBaseByLevel(HeaderController.me.level);
            userexpnext = APIManager.GetUserEXPBaseByLevel(HeaderController.me.level + 1);
            Debug.Log("Level Up");
            isLevelUp = true;
            rankText.text = "" + HeaderController.me.level;
            rankText.transform.localScale = new Vector3(1f, 1f, 1f);
            rankText.transform.DOScale(1.1f, 0.5f).SetLoops(2, LoopType.Yoyo);
        }
        Debug.Log("" +userexpbase+"/"+exp+"/"+userexpnext);
        expGaugeFill.fillAmount = (exp - userexpbase) / (float)(userexpnext - userexpbase);

    }
    /// <summary>
    /// Same threshold logic as the user bar, for the deck avatar in row index, using the per-slot
    /// arrays filled in InitializeParameters and showing a LevelUp label that grows in vertically.
    /// </summary>
    private void UpdateAvatarEXPGauge(AvatarAPI.UserAvatar userAvatar, int index, int exp)
    {
        Debug.Log("ExpUpdateVal: i=" + index + ", exp=" + avatarexpbase[index] + "/ " + exp + " / " + avatarexpnext[index]);
        if (avatarexpnext[index] <= exp)
        {
            avatarlevel[index]++;
            avatarexpbase[index] = AvatarAPI.GetAvatarEXPBaseByLevel(userAvatar, avatarlevel[index], PuzzleDataController.GetController().result_PuzzlePrepare.response);
            avatarexpnext[index] = AvatarAPI.GetAvatarEXPBaseByLevel(userAvatar, avatarlevel[index] + 1, PuzzleDataController.GetController().result_PuzzlePrepare.response);
            Debug.Log("LevelUp: i=" + index + ", " + userAvatar);
            avatarsTransform.GetChild(index).Find("Level").GetComponent<Text>().text = "Lv " + avatarlevel[index] + "/" + userAvatar.avatar.max_level;

            Component lvup = avatarsTransform.GetChild(index).Find("Level/LevelUp").GetComponent<RectTransform>();
            lvup.transform.localScale = new Vector3(1, 0f, 1f);
            lvup.transform.DOScale(1f, 0.3f);
        }
        float expFillAmount = (exp - avatarexpbase[index]) / (float)(avatarexpnext[index] - avatarexpbase[index]);
        avatarsTransform.GetChild(index).Find("Level/Gauge/Fill").GetComponent<Image>().fillAmount = expFillAmount;
    }

    public void ShowParametersAftersEnd()
    {
        StopCoroutine(col_IShowParametersAfter);
        foreach (Tween t in tween_ShowParametersAfter)
        {
            t.Complete();
        }
        col_IShowParametersAdd = IShowParametersAdd();
        StartCoroutine(col_IShowParametersAdd);
    }

    /// <summary>
    /// Moves the gains into the totals: SP and heart totals count up to me value plus the result,
    /// while the "+n" labels count down to 0 over the same second after a 1 s delay.
    /// </summary>
    public IEnumerator IShowParametersAdd(){
        currentProgress = Progress.ShowParametersAdd;
        tween_ShowParametersAdd = new List<Tween>();
        float delaytime = 0f;
        delaytime += 1f;


        tween_ShowParametersAdd.Add(DOTween.To(() => sp, (int x) => { sp = x; spValueText.text =""+ x; }, (response.me.sp+response.result.sp), 1).SetEase(Ease.Linear).SetDelay(delaytime));
        tween_ShowParametersAdd.Add(DOTween.To(() => this.spget, (int x) => { this.spget = x; spAddValueText.text = GetValueAddText(x); }, 0, 1).SetEase(Ease.Linear).SetDelay(delaytime));

        tween_ShowParametersAdd.Add(DOTween.To(() => heart, (int x) => { heart = x; heartValueText.text = "" + x; }, (response.me.heart + response.result.heart), 1).SetEase(Ease.Linear).SetDelay(delaytime));
        tween_ShowParametersAdd.Add(DOTween.To(() => this.heartget, (int x) => { this.heartget = x; heartAddValueText.text = GetValueAddText(x); }, 0, 1).SetEase(Ease.Linear).SetDelay(delaytime));
        
        
        
        
        
        delaytime += 1f;
        yield return new WaitForSeconds(delaytime);
        ShowParametersAddEnd();
    }

    public void ShowParametersAddEnd(){
        StopCoroutine(col_IShowParametersAdd);
        foreach (Tween t in tween_ShowParametersAdd)
        {
            t.Complete();
        }
        col_IShowReward = IShowReward();
        StartCoroutine(col_IShowReward);
    }

    /// <summary>
    /// Opens every closed reward box at the same time after 0.5 s: the box fades out, a shine grows
    /// and shrinks, and the icon and count appear.
    /// </summary>
    public IEnumerator IShowReward()
    {
        tween_ShowReward = new List<Tween>();
        float delaytime = 0f;
        delaytime += 0.5f;

		// Index 0 is the template entry and is skipped; a disabled icon marks a treasure that
		// still has its box.
		for(int i = 1 ; i < rewardContent.childCount ; ++i ) {
            Transform treasureContent = rewardContent.GetChild(i).transform;
            if (treasureContent.Find("Avatar").GetComponent<Image>().enabled == false) {
                tween_ShowReward.Add(treasureContent.Find("Box").GetComponent<Image>().DOFade(0f, 0.5f).SetDelay(delaytime).OnStart(()=>{
                    sectrl.PlaySE(SEController.SEType.PuzzleResultStar);
                    //効果音
                    Image shineEffect = treasureContent.Find("ShineEffect").GetComponent<Image>();
                    shineEffect.rectTransform.localScale = new Vector3(0f, 0f, 0f);
                    shineEffect.rectTransform.DOScale(5f, 0.5f).SetRelative().OnComplete(() => {
                        shineEffect.rectTransform.DOScale(0f, 0.5f);
                        treasureContent.Find("Avatar").GetComponent<Image>().DOFade(1f, 0.1f);
                        // The icon colour is set to transparent right after its fade starts, so it
                        // is fully clear when enabled and the 0.1 s fade runs from there.
                        treasureContent.Find("Avatar").GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
                        treasureContent.Find("Avatar").GetComponent<Image>().enabled = true;
                        treasureContent.Find("Box").GetComponent<Image>().enabled = false;
                        treasureContent.Find("Count").gameObject.SetActive(true);

                    });
                }));
            }
        }


        yield return new WaitForSeconds(delaytime);
        ShowRewardEnd();
    }

    public void ShowRewardEnd() {
        StopCoroutine(col_IShowReward);
        foreach (Tween t in tween_ShowReward)
        {
            t.Complete();
        }
    }



    /// <summary>
    /// Skip button for Result2: calls every remaining End method in stage order, each of which runs
    /// the next stage up to its first wait and then completes its tweens, before moving to Result3.
    /// </summary>
    public void OnClickResult2End()
    {
        //表示をすべて差しはめる
        ShowMissionResultEnd();
        ShowParametersBeforeEnd();
        ShowParametersAftersEnd();
        ShowParametersAddEnd();
        ShowRewardEnd();
        StartCoroutine(IInitializeResult3());
    }

    /// <summary>
    /// Slides both the rank panel and Result2 out and Result3 in, starting avatar EXP and the bonus
    /// banner once Result3 is in place; in a tutorial the Result3 tutorial opens straight away.
    /// </summary>
    public IEnumerator IInitializeResult3() {
        currentProgress = Progress.InitializeResult2;
        yield return null;
        ChangeWindow(rectTransform_Rank, null, null);
        ChangeWindow(rectTransform_Result2, rectTransform_Result3, () => {
            col_IShowAvatarEXP = IShowAvatarEXP();
            StartCoroutine(col_IShowAvatarEXP);
            col_IShowBonusPuzzleBanner = IShowBonusPuzzleBanner();
            StartCoroutine(col_IShowBonusPuzzleBanner);
        });
        //チュートリアル
        if (TutorialManager.IsPlaying) ShowTutorial3();
    }

    /// <summary>
    /// Starts an EXP gauge for each deck avatar that has master data with an attribute id up to 4,
    /// one slot per frame.
    /// </summary>
    public IEnumerator IShowAvatarEXP()
    {
        int avatarExp = PuzzleDataController.GetController().result_PuzzleStart.response.puzzle.exp_avatar;
        Debug.Log("GetAvatarEXP: " + avatarExp);
        for (int i = 0; i < 5; ++i)
        {
            int index = i + 1;
            string userAvatarId = PuzzleDataController.GetController().result_PuzzleStart.response.user_deck.GetUserAvatarID(index);
            AvatarAPI.UserAvatar userAvatar = AvatarAPI.GetAPI().GetUserAvatarByUserAvatarId(PuzzleDataController.GetController().result_PuzzleStart.response.user_deck.GetUserAvatarID(index), PuzzleDataController.GetController().result_PuzzlePrepare.response.user_avatar);
            if (userAvatar != null && userAvatar.avatar != null && userAvatar.avatar.avatar_attribute_id <= 4)
            {
                StartAvatarEXPGauge(userAvatar, i);
            }
            yield return null;
        }
    }
    /// <summary>
    /// Tweens the gain from 0 to the puzzle's avatar EXP over 1 s, adding it to the avatar's stored
    /// EXP on each step; this tween is kept in no list, so no End method completes it.
    /// </summary>
    private void StartAvatarEXPGauge(AvatarAPI.UserAvatar userAvatar, int i)
    {
        DOTween.To(() => 0, (int x) =>
        {
            UpdateAvatarEXPGauge(userAvatar, i, x + userAvatar.exp);
        }, PuzzleDataController.GetController().result_PuzzleStart.response.puzzle.exp_avatar, 1).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Outside a tutorial and when the response offers a bonus puzzle: dims the screen, slides the
    /// banner in from two screen widths right, holds, then slides it out left and opens the
    /// accept/decline modal. bonusTime is loaded here, but Update counts it down only once the
    /// modal's label is stored.
    /// </summary>
    public IEnumerator IShowBonusPuzzleBanner()
    {
        tween_ShowBonusPuzzleBanner = new List<Tween>(); 
        float delaytime = 0f;
        if (!TutorialManager.IsPlaying && response.bonus.puzzle_id != 0)
        {
            rectTransform_Result3.transform.Find("BonusPuzzleBanner").gameObject.SetActive(true);
            Image backimg = rectTransform_Result3.transform.Find("BonusPuzzleBanner").GetComponent<Image>();
            Image forwardimg = rectTransform_Result3.transform.Find("BonusPuzzleBanner/Image").GetComponent<Image>();
            backimg.color = new Color(0f, 0f, 0f, 0f);
            tween_ShowBonusPuzzleBanner.Add(backimg.DOFade(0.5f, 1f).SetDelay(delaytime));

            forwardimg.rectTransform.anchoredPosition = new Vector2(screenSize.x * 2f, 0f);
            tween_ShowBonusPuzzleBanner.Add(forwardimg.rectTransform.DOAnchorPosX(0f, 0.3f).SetEase(Ease.OutSine).SetDelay(delaytime));
            delaytime += 1f;
            tween_ShowBonusPuzzleBanner.Add(forwardimg.rectTransform.DOAnchorPosX(0f, 0.3f).SetDelay(delaytime));
            delaytime += 1f;
            tween_ShowBonusPuzzleBanner.Add(backimg.DOFade(0f, 1f).SetDelay(delaytime));
            tween_ShowBonusPuzzleBanner.Add(
                forwardimg.rectTransform.DOAnchorPosX(-screenSize.x * 2f, 0.5f).SetEase(Ease.InSine).SetDelay(delaytime).OnComplete(() => {
                    Modal.ModalController modal = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y01a").GetComponent<Modal.ModalController>());
                    modal.Initialize("ボーナスパズル発生！\nボーナスパズルに進みますか？", null, null, () => {
                        // Accepting switches the target puzzle to the bonus one and opens the
                        // puzzle ready scene; declining only hides the banner.
                        PuzzleDataController.puzzleID = response.bonus.puzzle_id;
                        SceneDirector.ShowPuzzleReadyScene();
                    }, () =>
                    {
                        rectTransform_Result3.transform.Find("BonusPuzzleBanner").gameObject.SetActive(false);
                    });
                    bonusPuzzleButtonText = modal.transform.Find("Modal/Buttons/Button_Accept/Text").GetComponent<Text>();
                })
            );
            delaytime += 0.3f;
            bonusTime = response.bonus.time_limit;
        }
        yield return new WaitForSeconds(delaytime);
        ShowBonusPuzzleBannerEnd();
    }

    public void ShowBonusPuzzleBannerEnd()
    {
    }
    /// <summary>
    /// Formats a gained amount for the "+n" labels, for example 5 becomes "+5".
    /// </summary>
    private string GetValueAddText(int x)
    {
        return "+"+x.ToString();
    }

    /// <summary>
    /// Two tutorial steps: a message about the clear, then a highlight on Result2's next button
    /// whose callback runs OnClickResult2End.
    /// </summary>
    private void ShowTutorial2(){
        TutorialView.Show("", "チャレンジクリアです！\nストーリーポイントもたまりました", () =>{
            TutorialView.Show("Button_Next_Result2", "", () => {
                OnClickResult2End();
            }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "ResultCanvas");
        }, 0, 0, 0, 0, TutorialView.ShowType.Background , 0f, "ResultCanvas");
    }
    /// <summary>
    /// Two tutorial steps: a message, then a highlight on Result3's back button whose callback
    /// advances the tutorial step and returns to the home scene.
    /// </summary>
    private void ShowTutorial3(){
        TutorialView.Show("", "なんだか俺、\n少しだけ変われる気がします……！", () => {
            TutorialView.Show("Button_Back_Result3", "", () => {
                TutorialManager.CurrentStep = TutorialManager.Scenario002;
                SceneDirector.ShowHomeScene();
            }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "ResultCanvas");
        }, 0, 0, 0, 0, TutorialView.ShowType.Background , 0, "ResultCanvas");
    }
}
