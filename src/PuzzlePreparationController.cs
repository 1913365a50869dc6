/*
 * Runs the stage-selection screen and the stage-detail modal that come before a puzzle starts.
 * Start fetches the puzzle list and builds one map page for each enabled map, with stage buttons
 * placed by percentage anchors. It then sorts the pages by type order and shows a bonus banner,
 * whose countdown Update redraws each frame. Tapping an unlocked stage stores its puzzle id, calls
 * the prepare API and fills a new detail modal with mission progress, rewards, support items, deck
 * avatars and friends. IShowStageDetail sets result_PuzzlePrepare, StageDetailModalCtrl,
 * transformSupportItems, deckTabCtrl and AvatarsTransform, and the later handlers read them, so
 * those handlers depend on it having run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using System;
using UnityEngine.Events;
using Modal;

public class PuzzlePreparationController : MonoBehaviour
{
    /// <summary>
    /// D01b is the map screen that IStart activates. D01a is the friend-picker modal whose list
    /// IShowStageDetail rebuilds. D09a and D09b are the screens that ShowD09a and ShowD09b switch
    /// to. bonusrect is the bonus banner, and RankingTab is the panel that OnClickRankingTab
    /// slides.
    /// </summary>
    [SerializeField]
    RectTransform D01a, D01b, D09a, D09b, bonusrect, RankingTab;
    [SerializeField]
    private AudioClip voice_PuzzleStart;

    /// <summary>
    /// Filled by IPuzzlePrepareAPI for the chosen stage. IStart also reads its friend count to size
    /// the loading screen, so this field must already hold a response when Start runs.
    /// </summary>
    public PuzzlePrepare result_PuzzlePrepare;
    public PuzzleSelectModal.ResponsePuzzleList result_PuzzleList;
    public Text timerText;
    private Transform transformSupportItems;
    private TabController deckTabCtrl;
    private int[] startIndex = new int[4];
    public Sprite heartIcon, diamondIcon;
    /// <summary>
    /// The end point of the bonus, set from bonus_remain and compared with HeaderController.dSecond
    /// in Update. The banner's remaining time is the difference between the two values.
    /// </summary>
    private float bonusTime;
    /// <summary>
    /// Update scales and hides this banner reference, while the slide tweens and the text setup use
    /// bonusrect.
    /// </summary>
    public RectTransform bonusRect;
    [HeaderAttribute("条件表示で使うアイコン。null, 時間, レベル, アバター, シナリオ")]
    public Sprite[] condicon;
    private Transform AvatarsTransform;
    private ModalController StageDetailModalCtrl;
    public GameObject prefab_RewardElement, prefab_RewardIcon;
    public GameObject prefabs_Friend;
    public GameObject prefab_Guest;
    public GameObject prefabs_MapElement;
    public GameObject prefabs_StageElement;

    /// <summary>
    /// Indexed by map.typeorder, so the array must cover the highest type order in use.
    /// </summary>
    public Sprite[] pinImages;
    public Sprite clockimage, lockimage;
    /// <summary>
    /// One flag per deck tab. A flag becomes true once that deck's dress-up image has been built,
    /// so switching back to the tab does not rebuild it. It is reallocated for each detail modal.
    /// </summary>
    bool[] loadedAvatar;
    /// <summary>
    /// Indexed by map.typeorder for the mask tint and the selected tab text. Entry 0 serves as the
    /// colour of unselected tab text.
    /// </summary>
    public Color[] selectcolor;
    private bool isRankingShow;
    
    public List<TextAndImageTabModal.ModalContent> howtocontent;

    /// <summary>
    /// Tween duration in seconds for the ranking tab slide.
    /// </summary>
    float time = 0.5f;

    public enum GameMode
    {
        Main,
        Event,
        Exam
    }
    public static GameMode gameMode = GameMode.Main;
    /// <summary>
    /// Attached to each map page at runtime, so that sorting and tab handlers can read the map data
    /// back from the page's transform.
    /// </summary>
    public class PuzzleMap : MonoBehaviour
    {
        public PuzzleSelectModal.Map map;
        public void Initialize(PuzzleSelectModal.Map map) { this.map = map; }
    }

    #region PuzzlePrepare
    /// <summary>
    /// JSON envelope for the prepare call, filled by JsonUtility, which needs the [Serializable]
    /// attributes and public fields.
    /// </summary>
    [Serializable]
    public class PuzzlePrepare : APIManager.ResponseBase
    {
        public ResponsePuzzlePrepare response;
    }

    [Serializable]
    public class ResponsePuzzlePrepare : AvatarAPI.ResponseAvatarDeckAPI
    {
        public Mission[] mission;
        public Reward[] reward;
        public Reward[] treasure;
        /// <summary>
        /// Enemy drops. Each entry's code (1 to 3) picks which enemy slot of puzzle it is listed
        /// under in the reward modal.
        /// </summary>
        public Reward[] enemy;
        public Ranking ranking;
        /// <summary>
        /// Read at indices 0 to 3, both when the detail modal is built and when costs are totalled,
        /// so the response must carry at least four items.
        /// </summary>
        public SupportItem[] support_item;
        public Friend[] friend;
        public int ap;
        public int diamond;

        public UserPuzzleMission[] user_puzzle_mission;
        /// <summary>
        /// Selects which mission and user progress the detail modal shows. It is also stored as
        /// PuzzleDataController.picked_puzzle_mission_id.
        /// </summary>
        public int puzzle_mission_id;
        public PuzzleDataController.AvatarEffect puzzle;
    }

    [Serializable]
    public class Reward
    {
        public int code;
        public string name;
        public string file_id_icon;
    }

    [Serializable]
    public class Mission
    {
        public string name;
        public string file_id_icon;
        public int id;
        public int puzzle_id;
        public int first_flag;
        public int cell_id_unlock;
        public int object_id;
        public int cond_puzzle_cell_id;
        public int cond_total_flag;
        /// <summary>
        /// Denominator of the mission gauge. UserPuzzleMission.progress is the numerator.
        /// </summary>
        public int cond_count;
        public string object_name;
    }

    [Serializable]
    public class UserPuzzleMission
    {
        public int id;
        public int user_id;
        public int puzzle_id;
        public int puzzle_mission_id;
        public int progress;
        /// <summary>
        /// A value of 1 shows the "Get" mark on the mission reward icon.
        /// </summary>
        public int complete_flag;
        public string created;
        public string updated;
    }

    [Serializable]
    public class Ranking
    {
        public int score;
        public int rank;
    }

    /// <summary>
    /// Cost or stock of one support item. A nonzero count means the player already holds it, so its
    /// heart and diamond costs are neither shown nor added to the total.
    /// </summary>
    [Serializable]
    public class SupportItem
    {
        public int file_id_icon;
        public string description = "ここに説明が入る";
        public int heart;
        public int diamond;
        public int count;
    }

    [Serializable]
    public class Friend
    {
        public int user_id;
        public int user_avatar_id;
        public string name;
        public int file_id_icon;
        public string nickname;
        public int level;
        public string skill_name;
        /// <summary>
        /// A value of 1 builds the entry from prefabs_Friend; any other value uses prefab_Guest.
        /// </summary>
        public int friend_flag;

        /// <summary>
        /// Multi-line dump of every field, written to the log for each friend as the list is built.
        /// </summary>
        public override string ToString()
        {
            string ret = "";

            ret    +=   "user_id = "     +        user_id    +   "\n";
            ret    +=   "user_avatar_id = "     +        user_avatar_id    +   "\n";
            ret    +=   "name = "    +       name    +   "\n";
            ret    +=   "file_id_icon = "    +       file_id_icon    +   "\n";
            ret    +=   "nickname = "   +        nickname    +   "\n";
            ret    +=   "level = "   +        level   +   "\n";
            ret    +=   "skill_name = "   +        skill_name   +   "\n";
            ret    +=   "friend_flag = "   +        friend_flag   +   "\n";

            return ret;
        }
    }
    #endregion

    #region PuzzlePrepareScene
    // Use this for initialization
    void Start()
    {
        // Masks the screen now; IStart fades it back in only after the map pages, sorting and
        // header are ready.
        SceneDirector.Mask();
        StartCoroutine(IStart());
    }

    IEnumerator IStart()
    {
        // Sized for five steps plus one step per friend.
        LoadScreenController load = LoadScreenController.Show(5 + result_PuzzlePrepare.response.friend.Length);
        // Resets every screen under Canvas/Content to its anchor before only D01b is left active.
        foreach (Transform child in GameObject.Find("Canvas/Content").transform)
            child.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        SetSceneActive(D01b);

        // IPuzzleListAPI lives on PuzzleSelectModal, so the component is added on demand when the
        // prefab lacks it.
        if (GetComponent<PuzzleSelectModal>() == null) {
            gameObject.AddComponent<PuzzleSelectModal>();
        }
        IEnumerator col_list = GetComponent<PuzzleSelectModal>().IPuzzleListAPI();
        yield return StartCoroutine(col_list);
        yield return col_list;
        // The puzzle-list coroutine's last yielded value is the parsed response; reading Current
        // after it finishes relies on that object being its final yield. It is null when the
        // request or parsing failed; its error dialog is already shown then.
        if (col_list.Current == null)
        {
            yield break;
        }
        // Values on each Map and Cell are changed below (typeorder), and later handlers read them
        // through PuzzleMap.
        result_PuzzleList = ((PuzzleSelectModal.PuzzleList)col_list.Current).response;

        foreach (var map in result_PuzzleList.map) {
            // Maps with enable_flag 0 get no page, so they never appear in the tabs or the bottom
            // pins.
            if (map.enable_flag != 0) {
                var mapElement = Instantiate(prefabs_MapElement).transform;
                mapElement.gameObject.name = map.name;

                // Waits for the background texture so that SetSize works from the loaded sprite. A
                // null file id is passed as an empty string.
                yield return StartCoroutine(DownloadManager.GetManager().IGetTexture(mapElement.transform.Find("Background").GetComponent<Image>(), "MapBackground", map.file_id_bg ?? ""));
                mapElement.transform.Find("Background").GetComponent<SetImageSize>().SetSize();

                // Zero offsets make the page match its anchors inside Map/Contents, whatever size
                // the prefab had.
                mapElement.SetParent(D01b.transform.Find("Map/Contents"));
                mapElement.transform.localScale = new Vector3(1, 1, 1);
                mapElement.transform.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                mapElement.transform.GetComponent<RectTransform>().offsetMax = Vector2.zero;

                mapElement.gameObject.AddComponent<PuzzleMap>().Initialize(map);

                // Swaps puzzle types 2 and 3 and keeps any other type as it is. For example, type
                // 2 gives typeorder 3 and type 3 gives 2. typeorder then drives the sort, the pin
                // sprite, the colours and the bottom tab buttons.
                if (map.puzzle_type_id == 2) {
                    map.typeorder = 3;
                } else if (map.puzzle_type_id == 3) {
                    map.typeorder = 2;
                } else {
                    map.typeorder = map.puzzle_type_id;
                }
                
                foreach (var stage in map.cell)
                {
                    // Copy of the cell captured by this stage's click listener.
                    var tmpstage = stage;

                    var stageElement = Instantiate(prefabs_StageElement).transform;
                    stageElement.transform.SetParent(mapElement.transform.Find("Background"));
                    stageElement.transform.localScale = new Vector3(1, 1, 1);

                    DownloadManager.GetManager().GetTexture(stageElement.transform.Find("Icon/Image").GetComponent<Image>(), "MapCell", "" + stage.file_id);

                    bool isNewStage = false;

                    stageElement.gameObject.name = stage.name;
                    stageElement.transform.Find("Text").GetComponent<Text>().text = stage.name;
                    var stagepos = stageElement.transform.GetComponent<RectTransform>();
                    stageElement.Find("LP/Text").GetComponent<Text>().text = "消費 <color=#6fcec4>" + stage.ap + "</color>";
                    //遷移ボタンの位置を決定                    
                    stagepos.anchorMin = new Vector2(stage.x, stage.y)/100;
                    stagepos.anchorMax = new Vector2(stage.x, stage.y) / 100;
                    stagepos.anchoredPosition = Vector2.zero;

                    //conditionを設定
                    var conditionbase = stageElement.Find("Cond").GetComponent<RectTransform>();
                    // The condition box shows only when the cell has at least one condition text,
                    // so cond_text must be non-null.
                    conditionbase.gameObject.SetActive(stage.cond_text.Length!=0);
                    // The first child of the box is the layout template. It is cloned once per
                    // condition and deactivated after the loop, so only the clones stay visible.
                    var template = conditionbase.GetChild(0).gameObject;
                    template.name = "original";

                    string conditiondebug = "";
                    for (int j = 0; j < stage.cond_text.Length; j++) {
                        var condition = Instantiate(template);
                        condition.name = stage.cond_text[j].text;
                        condition.transform.Find("Icon").GetComponent<Image>().sprite = condicon[stage.cond_text[j].puzzle_cond_icon_id];
                        condition.transform.Find("Text").GetComponent<Text>().text = stage.cond_text[j].text;
                        condition.gameObject.SetActive(true);
                        condition.transform.SetParent(conditionbase.transform);
                        condition.transform.localScale = new Vector3(1, 1, 1);
                        conditiondebug += "iconid: " + stage.cond_text[j].puzzle_cond_icon_id + ", text: " + stage.cond_text[j].text + "\n";
                    }
                    template.SetActive(false);

                    stageElement.Find("New").gameObject.SetActive(isNewStage);

                    // The lock value from the list response. 0 makes the stage tappable, 1 shows
                    // the clock mask and 2 shows the lock mask. -1 (no lock entry) shows no mask,
                    // yet the stage still gets no click listener.
                    int lockstatus = GetMapLockID(stage.puzzle_id);
                    bool islockpuzzle = (lockstatus == 1 || lockstatus == 2);
                    string lockdbg = "";
                    stageElement.transform.Find("CondMask").gameObject.SetActive(islockpuzzle);
                    var maskicon = stageElement.transform.Find("CondMask/Image").GetComponent<Image>();
                    
                    if (lockstatus == 2) {
                        lockdbg += "lock by cond\n";
                        maskicon.sprite = lockimage;
                    } else if (lockstatus == 1) {
                        lockdbg += "lock by time\n";
                        maskicon.GetComponent<Image>().sprite = clockimage;
                    }
                    // Resizes the mask icon to whichever sprite was just chosen.
                    maskicon.SetNativeSize();

                    lockdbg += stage.ToString() + "lockstate: " + lockstatus + "\n\nCondText\n" + conditiondebug;


                    Debug.Log(lockdbg);
                    stageElement.transform.Find("PinImage").GetComponent<Image>().sprite = pinImages[map.typeorder];

                    // The tint comes from the map type's colour with alpha forced to 0.8, so the
                    // stage stays faintly visible under the mask.
                    var maskcolor = selectcolor[map.typeorder];
                    maskcolor.a = 0.8f;
                    stageElement.transform.Find("CondMask").GetComponent<Image>().color = maskcolor;

                    var button = stageElement.transform.GetComponent<Button>();
                    // Only fully unlocked stages (status 0) open the detail modal.
                    if (lockstatus == 0)
                    {
                        button.onClick.AddListener(() => {
                            StartCoroutine(IShowStageDetail(tmpstage));
                        });
                    }
                }
            }
        }

        // Clears the chosen puzzle until a stage or the bonus banner is tapped.
        PuzzleDataController.puzzleID = 0;

        // A bonus stage is built only when time remains. Its Cell carries just the puzzle id and
        // name, so the detail modal uses default values for everything else.
        if (0 < result_PuzzleList.bonus_remain) {
            bonusTime = result_PuzzleList.bonus_remain;
            bonusrect.gameObject.SetActive(true);
            bonusrect.transform.Find("Text").GetComponent<Text>().text = result_PuzzleList.bonus_text;
            timerText = bonusrect.transform.Find("Timer/Text").GetComponent<Text>();
            var bonusstage = new PuzzleSelectModal.Cell();
            bonusstage.puzzle_id = result_PuzzleList.bonus_puzzle_id;
            bonusstage.name = result_PuzzleList.bonus_text;
            bonusrect.GetComponent<Button>().onClick.AddListener(() => {
                StartCoroutine(IShowStageDetail(bonusstage));
            });
            // Slides the banner in to x=0; Update slides it back out once the time runs out.
            bonusrect.DOAnchorPosX(0, 0.5f);
        }

        // Sorts the map pages by moving the largest remaining page to the front each pass. Pages
        // ordered earlier shift right each time, so the final order is ascending by typeorder and
        // then by order. For example, typeorders 1, 3, 2 end as 1, 2, 3.
        var mapContents = D01b.transform.Find("Map/Contents");
        for (int y = 0; y < mapContents.transform.childCount; y++) {
            int top = y;
            for (int k = y; k < mapContents.transform.childCount; k++) {
                var candidate = mapContents.GetChild(k).GetComponent<PuzzleMap>().map;
                var current = mapContents.GetChild(top).GetComponent<PuzzleMap>().map;
                // Strict comparisons keep the earliest scanned page when typeorder and order are
                // both equal.
                if (candidate.typeorder > current.typeorder) {
                    top = k;
                } else if (candidate.typeorder == current.typeorder && candidate.order > current.order) {
                    top = k;
                }
            }
            mapContents.GetChild(top).transform.SetAsFirstSibling();
        }

        HeaderController.UpdateValues(result_PuzzleList.me);
        // Initialized only after sorting, so that tab index i matches child i for OnMapChange and
        // the other tab handlers.
        D01b.Find("Map").GetComponent<TabController>().InitializeTab();
        load.Hide();

		SEController.AttachSEEmitter(GameObject.Find("Canvas").transform);

        // Waits one frame so the layout settles before the fade-in.
        yield return null;
        SceneDirector.FadeIn();

        // During the tutorial the scripted dialogs run. Otherwise the how-to modal opens once: the
        // PlayerPrefs flag is written before it shows, so it will not open again.
        if (TutorialManager.IsPlaying) {
            TutorialStart();
        } else if (PlayerPrefs.GetInt("HowToReadPuzzle", 0) == 0) {
            PlayerPrefs.SetInt("HowToReadPuzzle", 1);

            var modalObj = ModalController.CreateModalObject("TextAndImageTabModal");
            modalObj.GetComponent<TextAndImageTabModal>().Initialize(howtocontent);
        }
    }

    IEnumerator IShowStageDetail(PuzzleSelectModal.Cell stage)
    {
        // Must be set before the API call, because IPuzzlePrepareAPI sends this id.
        PuzzleDataController.puzzleID = stage.puzzle_id;

        yield return null;
        var col_prepare = IPuzzlePrepareAPI();
        yield return StartCoroutine(col_prepare);
        // Current holds the last value yielded by IPuzzlePrepareAPI, which is null when the
        // request or parsing failed; its error dialog is already shown then.
        result_PuzzlePrepare = (PuzzlePrepare)col_prepare.Current;
        if (result_PuzzlePrepare == null)
        {
            yield break;
        }

        yield return null;
        // One step per support item, one for the avatar background and one per friend, plus spare
        // steps.
        LoadScreenController load = LoadScreenController.Show(5 + result_PuzzlePrepare.response.friend.Length);
        
        // A new detail modal is created on every tap and its parts are cached in fields. The
        // handlers therefore always act on the latest modal.
        StageDetailModalCtrl = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/StageDetailModal")).GetComponent<ModalController>();
        StageDetailModalCtrl.transform.Find("Modal/Text_StageName").GetComponent<Text>().text = stage.name;
        transformSupportItems = StageDetailModalCtrl.transform.Find("Modal/SupportItems");

        deckTabCtrl = StageDetailModalCtrl.transform.Find("Modal/AvatarTab").GetComponent<TabController>();
        deckTabCtrl.InitializeTab();
        // Tab changes refresh the avatar slots of the newly selected deck.
        deckTabCtrl.onChange = () => { OnChangedTabValueAvatar(); };
        AvatarsTransform = StageDetailModalCtrl.transform.Find("Modal/AvatarTab/Avaters");

        UpdateSupportItemCost(-1);
        // Must be allocated before OnChangedTabValueAvatar, which indexes it by deck tab.
        loadedAvatar = new bool[result_PuzzlePrepare.response.user_deck.Length];
        OnChangedTabValueAvatar();
        
        D01b.transform.Find("Score/Value").GetComponent<NumberController>().SetNumber(result_PuzzlePrepare.response.ranking.score);
        D01b.transform.Find("Score/Ranking/Value").GetComponent<NumberController>().SetNumber(result_PuzzlePrepare.response.ranking.rank);

        // Both lookups return null when no entry matches the id. In that case the "no mission"
        // text is shown and the gauge is hidden.
        Mission mission = GetMission(result_PuzzlePrepare.response.puzzle_mission_id);
        UserPuzzleMission user_mission = GetUserMission(result_PuzzlePrepare.response.puzzle_mission_id);
        PuzzleDataController.picked_puzzle_mission_id = result_PuzzlePrepare.response.puzzle_mission_id;

        if (mission != null && user_mission != null)
        {
            StageDetailModalCtrl.transform.Find("Modal/Mission/Text").GetComponent<Text>().text = mission.name;
            // Fill is progress divided by cond_count. For example, 3 of 5 gives 0.6 and the label
            // "3/5".
            StageDetailModalCtrl.transform.Find("Modal/Mission/Gauge/Fill").GetComponent<Image>().fillAmount = (float)user_mission.progress / mission.cond_count;
            StageDetailModalCtrl.transform.Find("Modal/Mission/Gauge/Text").GetComponent<Text>().text = user_mission.progress + "/" + mission.cond_count;
        }
        else
        {
            StageDetailModalCtrl.transform.Find("Modal/Mission/Text").GetComponent<Text>().text = "未クリアのチャレンジはありません。";
            StageDetailModalCtrl.transform.Find("Modal/Mission/Gauge").gameObject.SetActive(false);
        }

        //ミッション背景設定
        DownloadManager.GetManager().GetTexture(StageDetailModalCtrl.transform.Find("Modal/Mission/Mask/Background").GetComponent<Image>(), "Background", "" + stage.file_id);

        var RewardList = StageDetailModalCtrl.transform.Find("Modal/Reward/Scroll View/Viewport/Content");
        // The first child is the icon template. It is cloned only for a mission reward with a real
        // icon id (not null and not "0"), and then it is hidden.
        var reward1 = RewardList.GetChild(0).gameObject;
        if (mission != null && user_mission != null) {
            if (mission.file_id_icon != null && mission.file_id_icon != "0") {
                var missionrewardobj = Instantiate(reward1);
                missionrewardobj.name = user_mission.puzzle_mission_id.ToString();
                missionrewardobj.transform.SetParent(RewardList);
                missionrewardobj.transform.localScale = new Vector3(1, 1, 1);
                DownloadManager.GetManager().GetTexture(missionrewardobj.transform.GetComponent<Image>(), "AvatarIcon", mission.file_id_icon);
                missionrewardobj.transform.Find("Get").gameObject.SetActive(user_mission.complete_flag == 1);
            }
        }
        reward1.gameObject.SetActive(false);


        // The reward modal is rebuilt on every click. It lists stage drops and treasure, then
        // enemy drops grouped by code. Entries with a code other than 1, 2 or 3 are ignored, and
        // empty enemy groups get no section.
        StageDetailModalCtrl.transform.Find("Modal/Reward/Button_Reward").GetComponent<Button>().onClick.AddListener(() => {
            var rewardmodal = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/RewardModal")).GetComponent<ModalController>();
            rewardmodal.Initialize();
            var tsf = rewardmodal.transform.Find("Modal/Scroll View/Viewport/Content");

            AddDropListContent(tsf, "ステージドロップ", null, result_PuzzlePrepare.response.reward);
            AddDropListContent(tsf, "宝箱", null, result_PuzzlePrepare.response.treasure);

            List<Reward> enemydrop1 = new List<Reward>();
            List<Reward> enemydrop2 = new List<Reward>();
            List<Reward> enemydrop3 = new List<Reward>();
            foreach (var g in result_PuzzlePrepare.response.enemy) {
                switch (g.code) {
                    case 1: enemydrop1.Add(g);break;
                    case 2: enemydrop2.Add(g); break;
                    case 3: enemydrop3.Add(g); break;
                }
            }
            if (0 < enemydrop1.Count) AddDropListContent(tsf, result_PuzzlePrepare.response.puzzle.name_enemy_1, result_PuzzlePrepare.response.puzzle.file_id_enemy_1,  enemydrop1.ToArray()); 
            if (0 < enemydrop2.Count) AddDropListContent(tsf, result_PuzzlePrepare.response.puzzle.name_enemy_2, result_PuzzlePrepare.response.puzzle.file_id_enemy_2, enemydrop2.ToArray());
            if (0 < enemydrop3.Count) AddDropListContent(tsf, result_PuzzlePrepare.response.puzzle.name_enemy_3, result_PuzzlePrepare.response.puzzle.file_id_enemy_3, enemydrop3.ToArray());

        });

        // More than one child means at least one reward icon was cloned besides the hidden
        // template, so the first label is shown. Otherwise the second label is shown.
        StageDetailModalCtrl.transform.Find(("Modal/Reward/Scroll View/Text")).GetComponent<Text>().text = (1 < StageDetailModalCtrl.transform.Find("Modal/Reward/Scroll View/Viewport/Content").childCount ? "報酬アイテム" : "集計中");

        #region SupportItems

        for (int i = 0; i < 4; i++)
        {
            // Per-iteration copy, so each toggle listener reports its own slot.
            var index = i;
            var supportData = result_PuzzlePrepare.response.support_item[i];
            Transform support = transformSupportItems.GetChild(i);
            support.GetComponent<Toggle>().onValueChanged.AddListener(val => { UpdateSupportItemCost(index); });
            DownloadManager.GetManager().GetTexture(support.GetComponent<Image>(), "AvatarIcon", supportData.file_id_icon.ToString());
            string supportCount = "";
            var supportcost = support.transform.Find("Cost/Image").GetComponent<Image>();
            Debug.Log("Heart: " + supportData.heart + ", Diamond=" + supportData.diamond + ", Count=" + supportData.count);

            // When several fields are nonzero, the later check wins the label. For example,
            // heart=10 with count=2 shows "2 個" and hides the cost icon, because owned items cost
            // nothing.
            if (supportData.heart != 0)
            {
                supportCount = supportData.heart.ToString();
                supportcost.gameObject.SetActive(true);
                supportcost.sprite = heartIcon;
            }

            if (supportData.diamond != 0)
            {
                supportCount = supportData.diamond.ToString();
                supportcost.sprite = diamondIcon;
                supportcost.gameObject.SetActive(true);
            }

            if (supportData.count != 0)
            {
                supportCount = supportData.count + " 個";
                supportcost.gameObject.SetActive(false);
            }

            support.transform.Find("Cost/Text").GetComponent<Text>().text = supportCount;
            load.AddProgress();
            yield return null;
        }


        // Redraws the start-button costs once all four toggles are wired.
        UpdateSupportItemCost(-1);
        #endregion
        Debug.Log(AvatarsTransform.name);
        // Only the first deck tab's background is downloaded; the resulting sprite is then shared
        // with every tab.
        var bg = AvatarsTransform.GetChild(0).transform.Find("KisekaeView/Kisekae").GetComponent<Image>();
        yield return StartCoroutine(DownloadManager.GetManager().IGetTexture(bg, "Background", result_PuzzlePrepare.response.avatar_bg ?? ""));
        load.AddProgress();
        foreach (Transform avater in AvatarsTransform) {
            avater.transform.Find("KisekaeView/Kisekae").GetComponent<Image>().sprite = bg.sprite;
        }

        yield return null;
        var content = D01a.transform.Find("Modal/Scroll View/Viewport/Content");
        // Removes friend entries left over from an earlier stage before the list is rebuilt.
        foreach (Transform kid in content) {
            Destroy(kid.gameObject);
        }
        // Cleared so that the first friend in the response becomes the default selection.
        PuzzleDataController.friend = null;
        foreach (Friend friend in result_PuzzlePrepare.response.friend)
        {
            Debug.Log("SupportFriend\n" + friend.ToString());
            if (PuzzleDataController.friend == null) SelectFriend(friend);

            GameObject friendElement = Instantiate(friend.friend_flag == 1 ? prefabs_Friend : prefab_Guest);
            friendElement.transform.SetParent(content);
            friendElement.transform.localScale = new Vector3(1, 1, 1);
            friendElement.transform.localPosition = new Vector3(0, 0, 0);

            friendElement.transform.Find("FriendName").GetComponent<Text>().text = friend.nickname;
            friendElement.transform.Find("Title").GetComponent<Text>().text = friend.skill_name;
            // The level is padded to two characters; for example, level 5 gives "Lv. 5".
            friendElement.transform.Find("Introduction").GetComponent<Text>().text = "Lv." + friend.level.ToString().PadLeft(2, ' ') + "  " + friend.name;
            DownloadManager.GetManager().GetTexture(friendElement.transform.Find("Icon").GetComponent<Image>(), "AvatarIcon", friend.file_id_icon + "");

            // Tapping a friend selects them as the support friend and closes the picker.
            friendElement.transform.GetComponent<Button>().onClick.AddListener(() => {
                SelectFriend(friend);
                D01a.GetComponent<ModalController>().HideModal();
            });
            load.AddProgress();
            yield return null;
        }
        load.Hide();

        // The start callback runs the same checks as OnClickClinicStart.
        StageDetailModalCtrl.Initialize(null, null, () => {
            StartCoroutine(IOnClickClinicStart()); });

        if (TutorialManager.IsPlaying) {
            ShowTutorialDetail();
        }
    }

    /// <summary>
    /// Adds one titled section of reward icons to the reward modal. The header icon is hidden when
    /// the file id is null, empty or "0". The section's transform is returned.
    /// </summary>
    private Transform AddDropListContent(Transform contentparent, string headername, string header_file_id, Reward[] rewards)
    {
        var obj = Instantiate(prefab_RewardElement);
        obj.name = headername;
        obj.transform.SetParent(contentparent);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = new Vector3(1, 1, 1);
        obj.transform.Find("Header/Text").GetComponent<Text>().text = headername;

        if (header_file_id == "0" || string.IsNullOrEmpty(header_file_id)) {
            obj.transform.Find("Header/Icon").GetComponent<Image>().enabled = false;
        } else {
            DownloadManager.GetManager().GetTexture(obj.transform.Find("Header/Icon").GetComponent<Image>(), "AvatarIcon", header_file_id);
        }

        var rewardcontentparent = obj.transform.Find("Content").transform;
        foreach (var reward in rewards) {
            var icon = Instantiate(prefab_RewardIcon);
            icon.transform.SetParent(rewardcontentparent);
            icon.transform.localScale = new Vector3(1, 1, 1);
            DownloadManager.GetManager().GetTexture(icon.transform.GetComponent<Image>(), "AvatarIcon", reward.file_id_icon);
        }

        return obj.transform;
    }

    public void OnClickShowRewardModal()
    {
        Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/RewardModal")).GetComponent<ModalController>().Initialize();
    }

    public void OnClickShowMissionModal()
    {
        Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/MissionModal")).GetComponent<ModalController>().Initialize();
    }

    /// <summary>
    /// The chosen friend is stored in static data for the puzzle start. Their icon goes into the
    /// sixth slot (child 5) of every deck tab's AvatarList.
    /// </summary>
    private void SelectFriend(Friend friend)
    {
        PuzzleDataController.friend = friend;
        foreach (Transform t in AvatarsTransform)
            DownloadManager.GetManager().GetTexture(t.Find("AvatarList").GetChild(5).transform.GetComponent<Image>(), "AvatarIcon", "" + friend.file_id_icon);
    }

    private void Update()
    {
        // Runs every frame. Once the bonus end point is reached, the banner slides left by its own
        // width and is then deactivated.
        if (bonusTime <= HeaderController.dSecond)
        {
            bonusrect.DOAnchorPosX(-bonusrect.sizeDelta.x, 0.5f).OnComplete(() => {
                bonusRect.gameObject.SetActive(false);
            });
        }
        else
        {
            bonusRect.DOScaleX(1, 0.5f);
            float remain = bonusTime - HeaderController.dSecond;
            // Shows the remaining time as mm:ss with two-digit padding; for example, 125.7 gives
            // "02:05".
            timerText.text = ((int)(remain / 60)).ToString().PadLeft(2, '0') + ":" + ((int)(remain % 60)).ToString().PadLeft(2, '0');
        }
    }
    #endregion

    public void OnClickBack()
    {
        SceneDirector.ShowHomeScene();
    }

    public void ShowD09a()
    {
        SceneDirector.SaveCurrentScene(new SceneDirector.Scene("D-09a"));
        // D09a fades back in on its own, while D09b's switch leaves the fade-in to other code.
        SceneDirector.FadeOut(() => { SetSceneActive(D09a); SceneDirector.FadeIn(); }, true);
    }

    public void ShowD09b()
    {
        SceneDirector.SaveCurrentScene(new SceneDirector.Scene("D-09b"));
        SceneDirector.FadeOut(() => { SetSceneActive(D09b); }, true);
    }

    //D-01bの操作
    public void OnChangedTabValueAvatar()
    {
        // Returns early until the prepare data and a selected tab exist, because the tab's
        // onChange can fire before then.
        if (result_PuzzlePrepare == null || result_PuzzlePrepare.response.user_deck == null ||deckTabCtrl.currentTabIndex < 0) {
            return;
        }
        int tabindex = deckTabCtrl.currentTabIndex;
        if (result_PuzzlePrepare.response.user_deck.Length <= tabindex) {
            return;
        }
        var content = AvatarsTransform.transform.GetChild(tabindex).transform.Find("AvatarList");
        // Fills the five deck slots. GetUserAvatarID is 1-based, so slot i reads position i + 1.
        // Each slot's name is set to its user-avatar id, and the icon loads only when an avatar is
        // found.
        for (int i = 0; i < 5; i++) {
            int index = i;
            var u_id = result_PuzzlePrepare.response.user_deck[tabindex].GetUserAvatarID(i + 1);
            var avatar = AvatarAPI.GetAPI().GetAvatarByUserAvatarId(u_id, result_PuzzlePrepare.response.user_avatar,result_PuzzlePrepare.response.avatar);
            
            var ima = content.transform.GetChild(i).GetComponent<Image>();
            ima.gameObject.name = u_id;
            if (avatar != null) {
                DownloadManager.GetManager().GetTexture(ima, "AvatarIcon", avatar.file_id_icon + "");
            }
            var button = content.transform.GetChild(i).GetComponent<Button>();
            // Listeners are cleared first, because this runs on every tab change and would
            // otherwise stack duplicate handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => ShowAvatarStatus(index + 1, result_PuzzlePrepare.response));
        }
        // The sixth child is the friend slot, which opens the friend picker.
        var fbutton = content.transform.GetChild(5).GetComponent<Button>();
        fbutton.onClick.RemoveAllListeners();
        fbutton.onClick.AddListener(() => {
            OnClickFriendSkillModal();});

        // The dress-up image is built once per deck. The completion callback sets the flag for the
        // tab that was current when the build began.
        if (!loadedAvatar[tabindex]) {
            StartCoroutine(AvatarImageCreator.GetManager().CreateAvatarsImage(
                AvatarsTransform.GetChild(tabindex).transform.Find("KisekaeView/Kisekae"),
                result_PuzzlePrepare.response.user_deck[tabindex],
                result_PuzzlePrepare.response.user_avatar,
                result_PuzzlePrepare.response.avatar,
                result_PuzzlePrepare.response.avatar_layer,
                () => { loadedAvatar[tabindex] = true; },
                new Vector2(0.5f, 1)));
        }
    }

    public void OnMapChange() {
        var tabindex = D01b.Find("Map").GetComponent<TabController>().currentTabIndex;
        // The label is the page's object name, which IStart set from map.name.
        D01b.transform.Find("Map/StageName/Text").GetComponent<Text>().text = D01b.Find("Map/Contents").GetChild(tabindex).name;
        UpdateMapChangeTabColor();
    }

    /// <summary>
    /// type_id is compared with typeorder, not puzzle_type_id. Because the pages are sorted, the
    /// match is the first page of that type.
    /// </summary>
    public void OnClickMapChangeByTypeID(int type_id) {
        var maps = D01b.transform.Find("Map/Contents").transform;
        for (int i = 0; i < maps.transform.childCount; i++) {
            if (maps.GetChild(i).GetComponent<PuzzleMap>().map.typeorder == type_id) {
                D01b.transform.Find("Map").GetComponent<TabController>().OnClickTab(i);
                break;
            }
        }
    }

    /// <summary>
    /// Bottom pins are matched by object name against the current page's typeorder. The matching
    /// pin shows its selected marks and its type colour, and the rest use selectcolor[0].
    /// </summary>
    private void UpdateMapChangeTabColor()
    {
        var tabindex = D01b.transform.Find("Map").GetComponent<TabController>().currentTabIndex;
        var typeid = D01b.transform.Find("Map/Contents").GetChild(tabindex).GetComponent<PuzzleMap>().map.typeorder;
        for (int i = 0; i < D01b.transform.Find("Map/BottomPin").childCount; i++) {
            var bottomobj = D01b.transform.Find("Map/BottomPin").GetChild(i);
            bool isselected = bottomobj.name == typeid.ToString();
            bottomobj.Find("Selected").gameObject.SetActive(isselected);
            bottomobj.Find("Pin").gameObject.SetActive(isselected);
            bottomobj.Find("Text").GetComponent<Text>().color = selectcolor[isselected ? typeid : 0];
        }
    }

    public void OnClickD01OverAllRanking()
    {
        GameObject Modal = Instantiate(Resources.Load("Common/Prefabs/Modal/D02")) as GameObject;
        // Opens the ranking for the current puzzle id, with the player's rank from the prepare
        // response.
        Modal.GetComponent<RankingModal>().Initialize(RankingModal.RankingType.puzzleranking, PuzzleDataController.puzzleID + "", result_PuzzlePrepare.response.ranking.rank);
    }

    public void OnClickD01FriendRanking()
    {
        GameObject Modal = Instantiate(Resources.Load("Common/Prefabs/Modal/D02")) as GameObject;
        Modal.GetComponent<RankingModal>().Initialize(RankingModal.RankingType.puzzleranking, PuzzleDataController.puzzleID + "", result_PuzzlePrepare.response.ranking.rank);
    }

    public void OnClickClinicStart() {
        StartCoroutine(IOnClickClinicStart());
    }

    public void OnClickFriendSkillModal() {
        D01a.GetComponent<ModalController>().Initialize();
    }


    /// <summary>
    /// Called by each support toggle and after setup to redraw the start-button costs through
    /// GetSupportItemCost.
    /// </summary>
    public void UpdateSupportItemCost(int index)
    {
        if (1 <= index && index <= 4) {
            var supportItem = result_PuzzlePrepare.response.support_item[index];
        }
        GetSupportItemCost();
    }

    /// <summary>
    /// Shows AP and diamond costs on the start button and returns the heart total. Diamonds start
    /// from the response's base diamond value and hearts start at zero. Each toggled item without
    /// stock adds its costs. For example, hearts 100 on and diamonds 5 on give heart 100 and
    /// diamond base + 5.
    /// </summary>
    public int GetSupportItemCost()
    {
        #region SupportItems

        var toggleStart = StageDetailModalCtrl.transform.Find("Modal/Button_Start/Cost");
        // The AP label is shown only when the stage costs AP.
        toggleStart.Find("LP").gameObject.SetActive(result_PuzzlePrepare.response.ap != 0);
        toggleStart.Find("LP/Text").GetComponent<Text>().text = result_PuzzlePrepare.response.ap + "";

        int heart = 0, diamond = result_PuzzlePrepare.response.diamond;
        for (int i = 0; i < 4; i++)
        {
            var supportData = result_PuzzlePrepare.response.support_item[i];
            if (transformSupportItems.GetChild(i).GetComponent<Toggle>().isOn && supportData.count == 0)
            {
                heart += supportData.heart;
                diamond += supportData.diamond;
            }
        }

        toggleStart.Find("Heart").gameObject.SetActive(heart != 0);
        toggleStart.Find("Heart/Text").GetComponent<Text>().text = heart + "";
        toggleStart.Find("Diamond").gameObject.SetActive(diamond != 0);
        toggleStart.Find("Diamond/Text").GetComponent<Text>().text = diamond + "";
        foreach (Transform t in transformSupportItems)
            if (t.GetComponent<Toggle>() != null && t.GetComponent<Toggle>().isOn)
                break;
        return heart;

        #endregion
    }

    //D-01b(Modal/AvatarDescriptionModal)
    public void ShowAvatarStatus(int categoryID, AvatarAPI.ResponseAvatarDeckAPI response)
    {
        // The deck index is captured when the modal opens, so the confirm callback updates that
        // deck even if the tab changes meanwhile.
        int decknum = deckTabCtrl.currentTabIndex;
        var avatar_id = result_PuzzlePrepare.response.user_deck[decknum].GetUserAvatarID(categoryID);
        var user_avatar = AvatarAPI.GetAPI().GetUserAvatarByUserAvatarId(avatar_id, result_PuzzlePrepare.response.user_avatar);
        
        foreach (AvatarAPI.Avatar avatar in result_PuzzlePrepare.response.avatar) {
            if (user_avatar != null && avatar.id == user_avatar.avatar_id) {
                user_avatar.avatar = avatar;
                break;
            }
        }
        var coordinatectrl = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/C05")).GetComponent<CoordinateController>();
        coordinatectrl.Initialize("着替え", "着替える", "キャンセル", () => {
            coordinatectrl.SetCoordinate(response);
            StartCoroutine(UpdateAvatarGraphic(
                AvatarsTransform.transform.GetChild(decknum).transform.Find("KisekaeView/Kisekae"),
                response.user_deck[decknum],
                response.user_avatar,
                response.avatar,
                response.avatar_layer));
            OnChangedTabValueAvatar();
        },
        () => { },
        decknum,categoryID, result_PuzzlePrepare.response);
    }

    IEnumerator UpdateAvatarGraphic(Transform root,
        AvatarAPI.UserDeck deck, AvatarAPI.UserAvatar[] userAvatars, AvatarAPI.Avatar[] avatars, AvatarAPI.AvatarLayer[] layers) {
        yield return StartCoroutine(AvatarImageCreator.GetManager().CreateAvatarsImage(root,deck,userAvatars,avatars,layers, null, new Vector2(0.5f,1)));
    }

    public void OnClickGoToAvatarCoordinate()
    {
        SceneDirector.LoadScene(new SceneDirector.Scene("C-03"));
    }

    public IEnumerator IOnClickClinicStart()
    {
        // Checks AP first and hearts second; the puzzle starts only when both are enough. A lack
        // of AP opens the header's AP recovery flow.
        if (HeaderController.me.ap < result_PuzzlePrepare.response.ap)
        {
            GameObject.Find("Canvas/Header").GetComponent<HeaderController>().OnClickHealAP();
        }
        else if (HeaderController.me.heart < GetSupportItemCost())
        {
            GameObject Modal = Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;
            Modal.GetComponent<ModalController>().Initialize("ハートPtが不足しています。");
        }
        else
        {
            List<string> user_avatar_ids = new List<string>();
            List<AvatarAPI.UserAvatar> userAvatars = new List<AvatarAPI.UserAvatar>();
            int tabindex = deckTabCtrl.currentTabIndex;
            // Collects all six deck positions (1 to 6) for the start request and keeps their user
            // avatars so their avatar ids can be copied back.
            for (int i = 0; i < 6; i++) {
                var id = result_PuzzlePrepare.response.user_deck[tabindex].GetUserAvatarID(i + 1);
                user_avatar_ids.Add(id);
                var avat = AvatarAPI.GetAPI().GetUserAvatarByUserAvatarId(id, result_PuzzlePrepare.response.user_avatar);
                userAvatars.Add(avat);
            }
            List<int> supportItem = new List<int>();
            // Sends six flags, one per position. A flag is 1 only for a toggled child whose index
            // is below childCount - 1, so the last child never counts, and positions beyond the
            // toggles are 0.
            for (int i = 0; i < 6; i++)
            {
                if (i < transformSupportItems.childCount - 1 && transformSupportItems.GetChild(i).transform.GetComponent<Toggle>() != null
                     && transformSupportItems.GetChild(i).transform.GetComponent<Toggle>().isOn)
                    supportItem.Add(1);
                else
                    supportItem.Add(0);
            }
            Debug.Log("<color=orange>ReproTracked:パズル開始</color>");
            Repro.Track("パズル_【タップ】パズル開始");
            Repro.SetIntUserProfile("経験有無_パズル", 1);
            // OnClickClinicStart is passed as the callback the request can use to run the start
            // again.
            var col = PuzzleDataController.GetController().IGetPuzzleStart(user_avatar_ids, supportItem, OnClickClinicStart);
            yield return StartCoroutine(col);

            var api = PuzzleDataController.GetController().result_PuzzleStart;
            if (api.status == (int)APIResponseStatus.Success)
            {
                // Copies the deck's avatar ids into the six start-response avatars, so the
                // response must hold at least six entries.
                for(int i = 0; i < 6; i++) {
                    api.response.avatar[i].avatar_id = userAvatars[i].avatar_id;
                }
                api.response.user_deck = result_PuzzlePrepare.response.user_deck[tabindex];

                // Support effects are turned into a static AvatarEffect read by the game scene.
                // Variety is stored negated, and bomb sets the probability of cell[7].
                PuzzleDataController.supportItem = new PuzzleDataController.AvatarEffect();
                PuzzleDataController.supportItem.avatar_category_id = 7;
                PuzzleDataController.supportItem.tap = api.response.support.tap;
                PuzzleDataController.supportItem.scorebonus = api.response.support.score_bonus;
                PuzzleDataController.supportItem.cell_variety = -api.response.support.variety;
                PuzzleDataController.supportItem.cell[7].probability = api.response.support.bomb;
                Debug.Log("<color=cyan>SupportItem</color>\n" + api.response.support.ToString());
                VoiceController.GetController().PlayVoice(voice_PuzzleStart);
                SceneDirector.ShowPuzzleGameScene();
            }
        }
    }

    

#region Ranking

    //タブの左側が見えないから見えるようにした
    public void OnClickRankingTab()
    {
        // Each click flips between two layouts. The shown layout centres the tab at the top and
        // offsets it by 20. The hidden layout anchors it to the right edge at -82 with a left
        // pivot.
        isRankingShow = !isRankingShow;

        if (isRankingShow)
        {
            RankingTab.DOAnchorMin(new Vector2(0.5f, 1), time);
            RankingTab.DOAnchorMax(new Vector2(0.5f, 1), time);
            RankingTab.DOPivotX(0.5f, time);
            RankingTab.DOAnchorPosX(+20, time);
        }
        else
        {
            RankingTab.DOAnchorMin(new Vector2(1, 1), time);
            RankingTab.DOAnchorMax(new Vector2(1, 1), time);
            RankingTab.DOPivotX(0, time);
            RankingTab.DOAnchorPosX(-82, time);
        }
    }
#endregion

    /// <summary>
    /// Activates only the given screen among the children of Canvas/Content.
    /// </summary>
    private void SetSceneActive(RectTransform activeScene)
    {
        foreach (Transform child in GameObject.Find("Canvas/Content").transform)
            child.gameObject.SetActive(child.gameObject == activeScene.gameObject);
    }


    /// <summary>
    /// Returns the lock value of the first lock entry with this puzzle id, or -1 when there is
    /// none.
    /// </summary>
    private int GetMapLockID(int puzzleid)
    {
        foreach (PuzzleSelectModal.Lock l in result_PuzzleList.@lock) {
            if (l.id == puzzleid) {
                return l.@lock;
            }
        }
        return -1;
    }

    public void PuzzlePrepareAPI()
    {
        StartCoroutine(IPuzzlePrepareAPI());
    }

    /// <summary>
    /// Requests prepare data for PuzzleDataController.puzzleID with the device id. The retry
    /// callback restarts the request through PuzzlePrepareAPI. The last value yielded is the parsed
    /// response, or null on failure, and callers read it through Current.
    /// </summary>
    public IEnumerator IPuzzlePrepareAPI()
    {
        string url = "puzzle_prepare.php";
        WWWForm formData = new WWWForm();
        Dictionary<string, string> param = new Dictionary<string, string> {
            {"d", APIManager.GetDeviceID()},
            {"id", "" + PuzzleDataController.puzzleID}
        };
        var col = APIManager.GetAPIManager().GetData(url, param, null, () => PuzzlePrepareAPI(), null);
        yield return StartCoroutine(col);

        if (col.Current != null)
        {
            try
            {
                Debug.Log((string)col.Current);
                // The parsed result is also shared with PuzzleDataController, and the header
                // values are refreshed from it.
                result_PuzzlePrepare = JsonUtility.FromJson<PuzzlePrepare>((string)col.Current);
                PuzzleDataController.GetController().result_PuzzlePrepare = result_PuzzlePrepare;

                HeaderController.UpdateValues(result_PuzzlePrepare.response.me);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_PuzzlePrepare = null;
            }
        }
        else
        {
            result_PuzzlePrepare = null;
        }

        yield return result_PuzzlePrepare;
    }

    /// <summary>
    /// Returns the first mission with this id, or null.
    /// </summary>
    private Mission GetMission(int puzzle_mission_id)
    {
        foreach (Mission m in result_PuzzlePrepare.response.mission)
        {
            if (m.id == puzzle_mission_id)
                return m;
        }
        return null;
    }

    /// <summary>
    /// Matches on puzzle_mission_id, not on the record's own id, and returns the first hit or null.
    /// </summary>
    private UserPuzzleMission GetUserMission(int puzzle_mission_id)
    {
        foreach (UserPuzzleMission m in result_PuzzlePrepare.response.user_puzzle_mission)
        {
            if (m.puzzle_mission_id == puzzle_mission_id)
                return m;
        }
        return null;
    }

    /// <summary>
    /// Three chained dialogs. The last one highlights the object by that name and invokes its
    /// button, which opens that stage's detail.
    /// </summary>
    private void TutorialStart() {
        TutorialView.Show("", "なるほど！\nカフェに行って、\nパズルをプレイするんですね！", () => {
            TutorialView.Show("", "パズルを頑張れば、\n俺もきっと、成長できる……", () => {
                TutorialView.Show("カフェ", "", () => {
                    GameObject.Find("カフェ").GetComponent<Button>().onClick.Invoke();
                }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "Canvas");
            }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "Canvas");
        }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "Canvas");
    }

    /// <summary>
    /// Five chained dialogs. The last one invokes Button_Start, which runs the same start checks as
    /// a player tap.
    /// </summary>
    private void ShowTutorialDetail() {
        TutorialView.Show("", "これを順番にクリアしていけばいいってことですね？", () => {
            TutorialView.Show("", "なるほど……", () => {
                TutorialView.Show("", "どうして俺にここまでしてくれるんです？", () => {
                    TutorialView.Show("", "それも……これをクリアすればわかるんですね", () => {
                        TutorialView.Show("Button_Start", "", () => {
                            var btn = GameObject.Find("Button_Start");
                            btn.GetComponent<Button>().onClick.Invoke();
                        }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "Canvas");
                    }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "Canvas");
                }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "Canvas");
            }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "Canvas");
        }, 0, 0, 0, 0, TutorialView.ShowType.Background, 0f, "Canvas");
    }
}
