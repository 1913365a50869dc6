/*
 * Builds and runs a scrollable scenario map screen. On start it masks the screen and requests the
 * map for the static mapID. It then fills the content panel with one prefab per cell, draws a line
 * for each connection and places the walking and goal characters. Each cell's button listener
 * checks the player's values and opens a confirmation modal. Confirming calls GetScenarioRead,
 * which posts the read request and hands the returned content to the story scene. Static fields
 * (mapID, rewardObj, rewardMessage) carry state across scene reloads, so the next load of this
 * screen can show the reward modal for the scenario just read.
 */
using DG.Tweening;
using Modal;
using System.Collections;
using System.Collections.Generic;
using TenCount.Story;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScenarioSelectController : MonoBehaviour
{
    /// <summary>
    /// Scrolled content that every cell, line and character is parented to; its parent's parent
    /// must hold the ScrollRect used for saving and restoring the scroll position.
    /// </summary>
    [SerializeField] private RectTransform mapContent;
    [SerializeField] private Text TitleText;
    [SerializeField] private Text SPValue;
    [SerializeField] private Text KPValue;

    /// <summary>
    /// Prefabs indexed directly by cell_type_id, so a type id of 9 needs at least ten entries in
    /// this list.
    /// </summary>
    public List<GameObject> cellobjects;
    public GameObject lineobj;

    readonly Color LockColor = new Color(0.5f, 0.5f, 0.5f);
    const float lineWidth = 8.0f;
    const float chapterDistance = 225f;
    const float iconDistance = 190f;
    const string url = "map_get.php";

    /// <summary>
    /// Static so it survives the forced scene reload used for map jumps; the key for the map
    /// request and the suffix of the saved scroll-position keys.
    /// </summary>
    public static string mapID = "1";

    /// <summary>
    /// Set by ScenarioReadCheck when a read succeeds and consumed, then cleared, by the next
    /// IInitializeMap, which shows a reward modal once.
    /// </summary>
    public static RewardObject rewardObj;
    public static string rewardMessage;

    // ペップシナリオ終了時の位置指定に使用
    public static Vector2 pos;

    public Sprite peepIcon;
    public Sprite boxIcon;

    public RectTransform mapchara;
    public RectTransform goalchara;
    public RectTransform goalcharas;
    /// <summary>
    /// Chosen in the cell click handler when a confirmation modal opens, and read later by
    /// IReadScenario to decide whether to play the key animation before the story.
    /// </summary>
    bool showUnlockStaging;

    /// <summary>
    /// Pages shown once in the how-to modal after the first map load outside the tutorial.
    /// </summary>
    public List<Modal.TextAndImageTabModal.ModalContent> howtocontent;
    //   <Sprite image , string name, string text >

    [System.Serializable]
    public class MapGetBaseResponse : APIManager.ResponseBase
    {
        public MapGetResponse response;
    }

    /// <summary>
    /// Parsed response of the last map request, or null when the download or the parse failed.
    /// </summary>
    public MapGetBaseResponse result = null;

    /// <summary>
    /// Set while cells are built: StartRect from the last type-6 cell and GoalRect from the last
    /// type-7 cell.
    /// </summary>
    RectTransform StartRect;
    RectTransform GoalRect;
    /// <summary>
    /// True only when both a start and a goal cell exist; the characters are shown and placed only
    /// then.
    /// </summary>
    bool enableShowCharacter;

    public Image img_lock;
    public Image img_key;
    public Image img_unlock;
    public Image img_effect;


    [System.Serializable]
    public class MapGetResponse
    {
        public APIManager.Me me;

        public Map map;
        public Cell[] cell;
        public Connect[] connect;
        /// <summary>
        /// Ids of cells the server reports as unlocked; IInitializeMap copies membership into
        /// Cell.isUnlocked.
        /// </summary>
        public int[] unlock;
        /// <summary>
        /// Ids of cells already read or opened; copied into Cell.isPassed.
        /// </summary>
        public int[] pass;
        public UserMapData user_map_data;
    }


    [System.Serializable]
    public class Map
    {
        public int id;
        public string cd;
        public string name;
        public int width;
        public int height;
        public string file_id_background;
        public string file_id_banner;
        public string created;
        public string updated;
    }


    [System.Serializable]
    public class Cell
    {
        public int id;
        public int puzzle_stage_id = 1;
        public int cell_type_id;
        public int x;
        public int y;
        public int cond_pass;
        public int cond_level;
        public int cond_heart;
        public int cond_diamond;
        public int cond_sp;
        public int cond_ep;
        public int cond_kp;
        public string cond_avatar_name;
        public int cond_avatar_level;
        public string map_id;
        public string link_name;
        public int peep_id;
        public string scenario_id;
        public string scenario_name;

        /// <summary>
        /// RectTransform of the instantiated cell object, filled in at build time so the box
        /// confirmation can reach its Read marker.
        /// </summary>
        public Transform transform;

        // マップ作成のために追加
        public bool isUnlocked;
        public bool isPassed;
    }


    [System.Serializable]
    public class Connect
    {
        public int cell_id;
        /// <summary>
        /// Each connection is drawn as a line from cell_id_from to cell_id.
        /// </summary>
        public int cell_id_from;
    }


    [System.Serializable]
    public class UserMapData
    {
        public int id;
        public int user_id;
        public int map_id;
        /// <summary>
        /// Cell the walking character is placed beside when the map loads.
        /// </summary>
        public int cell_id_last;
        public int new_flag;
        public int comp_count;
        /// <summary>
        /// Together with goal_message_flag this picks the character state: 0 shows the walker and
        /// the goal character; otherwise goal_message_flag 0 plays the goal animation and any other
        /// value shows only the pair.
        /// </summary>
        public int goal_unlock_flag;
        public int goal_message_flag;
    }


    /// <summary>
    /// Component added to each cell object to carry its Cell data; the connection loop and
    /// character placement look cells up by this component, while clicks are handled by the Button
    /// listener wired in IInitializeMap.
    /// </summary>
    public class CellButton : MonoBehaviour
    {
        public Cell cell;

        public virtual void OnClickButton()
        {
        }
    }

    public class ScenarioButton : CellButton
    {
        public override void OnClickButton()
        {
        }
    }

    public class ChatButton : CellButton
    {
        public override void OnClickButton()
        {
        }
    }

    public class PhoneButton : CellButton
    {
        public override void OnClickButton()
        {
        }
    }

    public class BoxButton : CellButton
    {
        public override void OnClickButton()
        {
        }
    }

    public class JumpButton : CellButton
    {
        public override void OnClickButton()
        {
        }
    }

    public class PuzzleButton : CellButton
    {
        public override void OnClickButton()
        {
        }
    }


    void Start()
    {
        StartLoadMap();
    }

    // Staging for GoalMessageFlag (デバッグ用)
    void Update()
    {
        // Editor-only shortcuts on macOS: E plays the goal animation and L plays the unlock
        // animation without server data.
        if (Application.platform == RuntimePlatform.OSXEditor
            && Input.GetKeyDown(KeyCode.E))
        {
            StartCoroutine(IShowGoalStaging());
        }

        if (Application.platform == RuntimePlatform.OSXEditor
            && Input.GetKeyDown(KeyCode.L))
        {
            StartCoroutine(IShowUnlockStaging());
        }
    }

    /// <summary>
    /// Stores the normalized scroll position in PlayerPrefs under keys suffixed with mapID, so each
    /// map keeps its own position; IInitializeMap reads them back.
    /// </summary>
    void SaveScrollPosition()
    {
        ScrollRect rt = mapContent.transform.parent.parent.GetComponent<ScrollRect>();
        PlayerPrefs.SetFloat("ScenarioSelectScrollX_" + mapID, rt.normalizedPosition.x);
        PlayerPrefs.SetFloat("ScenarioSelectScrollY_" + mapID, rt.normalizedPosition.y);
    }

    /// <summary>
    /// Saves the position first so returning to this map restores the same view.
    /// </summary>
    public void OnClickBack()
    {
        SaveScrollPosition();

        SceneDirector.ShowScenarioScene(); //一つ前のタイトルに戻る
    }

    /// <summary>
    /// Also passed as the retry action of the map request, so a retry masks the screen again and
    /// restarts the whole load.
    /// </summary>
    void StartLoadMap()
    {
        SceneDirector.Mask();
        StartCoroutine(ILoadMap());
    }

    /// <summary>
    /// Requests the map, parses it, builds the screen through IInitializeMap, then fades in and,
    /// once outside the tutorial, opens the how-to modal the first time.
    /// </summary>
    IEnumerator ILoadMap()
    {
        var DataPostForm = new WWWForm();

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("d", APIManager.GetDeviceID());
        dict.Add("id", mapID);

        // col.Current holds the last value yielded by the request coroutine; a null value is
        // treated as a failed download.
        var col = APIManager.GetAPIManager().GetData(url, dict, null, () => StartLoadMap());
        yield return StartCoroutine(col);

        if (col.Current != null)
        {
            try
            {
                // Any exception here, including a missing response or me field, shows the JSON
                // error modal and leaves result null.
                result = JsonUtility.FromJson<MapGetBaseResponse>(col.Current as string);
                HeaderController.UpdateValues(result.response.me);
                SPValue.text = "" + result.response.me.sp;
                KPValue.text = "" + result.response.me.kp;
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result = null;
            }
        }
        else
        {
            result = null;
        }

        // Runs even when result is null, so IInitializeMap can send the player to the fallback
        // scene.
        yield return StartCoroutine(IInitializeMap(result));

        SceneDirector.FadeIn();

        // チュートリアル中はスキップ
        if (!TutorialManager.IsPlaying && PlayerPrefs.GetInt("HowToReadScenario", 0) == 0)
        {
            // The flag is set before the modal opens, so the how-to pages appear at most once per
            // install.
            PlayerPrefs.SetInt("HowToReadScenario", 1);
            TextAndImageTabModal mc = ModalController.CreateModalObject("TextAndImageTabModal").GetComponent<TextAndImageTabModal>();
            mc.Initialize(howtocontent);
        }

        // Yields the parsed response as the coroutine's last value.
        yield return result;
    }

    /// <summary>
    /// Builds the map in stages and advances a loading bar at each stage, yielding a frame between
    /// cells and between lines.
    /// </summary>
    IEnumerator IInitializeMap(MapGetBaseResponse ret)
    {
        // Runs only after ILoadMap has finished; a failed download or failed JSON parse hands over
        // a null ret, which goes to the fallback scene as a parsed response without response or
        // cell does.
        if (ret == null || ret.response == null || ret.response.cell == null)
        {
            SceneDirector.ShowAvatarScenario();
            yield break;
        }

        // One progress step for the background, one per cell, one per connection and one for the
        // reward modal; for example 10 cells, 12 connections and a pending reward give 24 steps,
        // which match the AddProgress calls below.
        LoadScreenController lc = LoadScreenController.Show(1 + ret.response.cell.Length + ret.response.connect.Length + (rewardObj == null ? 0 : 1));

        TitleText.text = ret.response.map.name;
        var map = ret.response.map;

        // The extra half screen height leaves scroll room past the map; for a 2000-unit map on a
        // 1920-pixel screen the content becomes 2000 + 960 = 2960 tall.
        mapContent.sizeDelta = new Vector2(map.width, map.height + Screen.height / 2);

        var bg = GameObject.Find("Canvas/Background").GetComponent<Image>();
        // Waits for the background download; the callback resizes the image after the texture is
        // set.
        yield return StartCoroutine(DownloadManager.GetManager().IGetTexture(bg, "map/file_id_background", map.file_id_background, "",
                () => bg.GetComponent<SetImageSize>().SetSize()));

        lc.AddProgress();
        yield return null;

        var cells = ret.response.cell;

        for (var c = 0; c < cells.Length; c++)
        {
            var cell = cells[c];
            // The prefab comes from cellobjects at the type id, so every type id the server sends
            // must be a valid index.
            var cellobj = cellobjects[cell.cell_type_id];
            var cellrect = GameObject.Instantiate(cellobj).GetComponent<RectTransform>();
            // The name "cell_<id>" is how the connection loop and the tutorial steps find this
            // cell later.
            cellrect.name = "cell_" + cell.id;

            cellrect.transform.SetParent(mapContent.transform);
            cellrect.transform.localScale = new Vector3(1, 1, 1);

            int x = cell.x;
            // Moves the server's y into a centered range; with a map height of 2000 a cell at y
            // 300 is placed at 300 - 1000 = -700, and integer division drops the half for odd
            // heights.
            int y = cell.y - map.height / 2;
            cellrect.anchoredPosition = new Vector2(x, y);


            // Zオーダーを調整するために追加
            var localPos = cellrect.transform.localPosition;
            localPos.z = 0.0f;
            cellrect.transform.localPosition = localPos;

            // 解放状態を取得
            cell.isUnlocked = (System.Array.IndexOf(ret.response.unlock, cell.id) >= 0);
            // Membership is checked with Array.IndexOf, so a null unlock or pass array throws and
            // ends the build.
            cell.isPassed = (System.Array.IndexOf(ret.response.pass, cell.id) >= 0);
            cell.transform = cellrect.transform;

            // ボタン元データ取得
            var icon = cellrect.transform.Find("Icon");
            // The child lookups below assume Icon, ChapterNumber, Cost/Mask, Mask, Read and Lock
            // all exist whenever Icon does.
            if (icon != null)
            {
                var iconImage = cellrect.transform.Find("Icon").GetComponent<Image>();
                if (cell.cell_type_id == 5)
                {
                    iconImage.sprite = boxIcon;
                }
                else if (cell.cell_type_id == 9)
                {
                    iconImage.sprite = peepIcon;
                }

                cellrect.transform.Find("ChapterNumber").GetComponent<Text>().text = "" + cell.id;
                cellrect.transform.Find("Cost/Mask").GetComponent<Image>().enabled = false;
                // The gray mask hides locked cells, the Read marker shows on unlocked unread
                // cells, and the lock icon shows on unread cells that need keys.
                cellrect.transform.Find("Mask").GetComponent<Image>().enabled = !cell.isUnlocked;
                cellrect.transform.Find("Read").GetComponent<Image>().enabled = cell.isUnlocked && !cell.isPassed;
                cellrect.transform.Find("Lock").GetComponent<Image>().enabled = !cell.isPassed && 0 < cell.cond_kp;

            }

            // ここから、セルごとにボタンのプレハブを振り分け
            CellButton cb = null;
            // Picks a button component by type id: 6 and 7 also record the start and goal cells
            // and show the link name, 8 gets no component and therefore no click handling, and an
            // unknown id only logs a warning.
            switch (cell.cell_type_id)
            {

                case 1:
                    cb = cellrect.gameObject.AddComponent<ScenarioSelectController.CellButton>();
                    break;

                case 2:
                    cb = cellrect.gameObject.AddComponent<ScenarioSelectController.ScenarioButton>();
                    break;

                case 3:
                    cb = cellrect.gameObject.AddComponent<ScenarioSelectController.ChatButton>();
                    break;

                case 4:
                    cb = cellrect.gameObject.AddComponent<ScenarioSelectController.PhoneButton>();
                    break;

                case 5:
                    cb = cellrect.gameObject.AddComponent<ScenarioSelectController.BoxButton>();
                    break;

                case 6:
                case 7:
                    if (cell.cell_type_id == 6)
                    {
                        StartRect = cellrect;
                    }
                    else
                    {
                        GoalRect = cellrect;
                    }
                    cb = cellrect.gameObject.AddComponent<ScenarioSelectController.JumpButton>();
                    // Start and goal prefabs must contain a Text child, or this lookup throws.
                    cb.transform.Find("Text").GetComponent<Text>().text = cell.link_name;
                    break;

                case 8:
                    break;

                case 9:
                    cb = cellrect.gameObject.AddComponent<ScenarioSelectController.PuzzleButton>();
                    break;


                default:
                    Debug.LogWarning("UnknownCell: cell_type_id" + cell.cell_type_id);
                    break;
            }

            // Set cond values
            if (cb != null && cb.transform.Find("Cost") != null)
            {
                // Only an SP cost is shown on the cell; with cond_sp 0 the Cost object is hidden,
                // and it is also hidden once the cell is passed.
                string costName = "";
                int cost = 0;
                if (0 < cell.cond_sp)
                {
                    costName = "SP";
                    cost = cell.cond_sp;
                }
                cb.transform.Find("Cost").gameObject.SetActive(costName != "" && !cell.isPassed);
                cb.transform.Find("Cost/Text").GetComponent<Text>().text = "" + cost;
            }

            if (cb != null)
            {
                // Links the component to its data so later lookups by CellButton can read the cell
                // id.
                cb.cell = cell;

                var cellbuttonbtn = cb.GetComponent<Button>();

                if (cellbuttonbtn != null)
                {
                    // Clears any listeners that came with the prefab, so only the handler below
                    // runs.
                    cellbuttonbtn.onClick.RemoveAllListeners();
                    cellbuttonbtn.onClick.AddListener(() =>
                    {
                        // Uses the player values from the map response as they were when the map
                        // loaded, not values changed since.
                        APIManager.Me me = ret.response.me;
                        // Means the player meets every condition; it is separate from
                        // cell.isUnlocked, which comes from the server's unlock list.
                        bool isUnlocked = true;
                        List<string> condDescriptions = new List<string>();
                        List<string> costDescriptions = new List<string>();

                        // Costの確認
                        if (0 < cell.cond_diamond)
                        {
                            // Each positive cost adds a line to the cost text and fails the check
                            // when the player has less; a zero cost adds nothing and blocks
                            // nothing.
                            costDescriptions.Add("ダイヤ" + cell.cond_diamond + "個");
                            if (me.diamond < cell.cond_diamond)
                            {
                                isUnlocked = false;
                            }
                        }
                        if (0 < cell.cond_heart)
                        {
                            costDescriptions.Add(cell.cond_heart + "ハートPt");
                            if (me.heart < cell.cond_heart)
                            {
                                isUnlocked = false;
                            }
                        }
                        if (0 < cell.cond_sp)
                        {
                            costDescriptions.Add(cell.cond_sp + "ストーリーPt");
                            if (me.sp < cell.cond_sp)
                            {
                                isUnlocked = false;
                            }
                        }
                        if (0 < cell.cond_ep)
                        {
                            costDescriptions.Add(cell.cond_ep + "イベントPt");
                            if (me.ep < cell.cond_ep)
                            {
                                isUnlocked = false;
                            }
                        }
                        if (0 < cell.cond_kp)
                        {
                            costDescriptions.Add("鍵" + cell.cond_kp + "個");
                            if (me.kp < cell.cond_kp)
                            {
                                isUnlocked = false;
                            }
                        }

                        // 初期condの確認
                        if (0 < cell.cond_level)
                        {
                            // Rank is a condition without a cost, so it is listed only in the
                            // requirement message, placed before the costs.
                            condDescriptions.Add("RANK " + cell.cond_level);
                            if (me.level < cell.cond_level)
                            {
                                isUnlocked = false;
                            }
                        }
                        condDescriptions.AddRange(costDescriptions);


                        // Server lock takes priority: a locked cell shows only the lock message,
                        // whatever the player holds.
                        if (!cell.isUnlocked)
                        {
                            // 開放されてないとき
                            GameObject obj = Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;
                            ModalController mc = obj.GetComponent<ModalController>();

                            // Start and goal cells get a message about the map ahead; every other
                            // type gets the scenario message.
                            string text = "この" + (cell.cell_type_id == 6 || cell.cell_type_id == 7 ? "先のマップ" : "シナリオ") + "はロックされています。";
                            mc.Initialize(text);

                        }
                        else if (isUnlocked || cell.isPassed)
                        {
                            // 解放条件が合致しているか、解放済みの時
                            MoveCharaceter(mapchara, cellbuttonbtn.GetComponent<RectTransform>(), new Vector2(100, -100), true);

                            // ボタンを押したらモーダルが開いて、OKならシナリオ呼び出し処理
                            if (cell.cell_type_id == 2 || cell.cell_type_id == 3 || cell.cell_type_id == 4 || cell.cell_type_id == 9)
                            {
                                // Types 2, 3, 4 and 9 pick one of three messages: reread for
                                // passed cells, plain confirmation when there is no cost, or a
                                // list of the costs to be spent.
                                string msg;
                                // Cleared first so a flag left from an earlier cell cannot trigger
                                // the key animation on a reread or a free read.
                                showUnlockStaging = false;
                                if (cell.isPassed)
                                {
                                    msg = "「" + cell.scenario_name + "」をもう一度読みますか？";
                                }
                                else if (costDescriptions.Count == 0)
                                {
                                    msg = "「" + cell.scenario_name + "」を読みます。よろしいですか？";
                                }
                                else
                                {
                                    // The key animation is chosen only on a paid first read; the
                                    // flag is cleared above for rereads and free reads.
                                    msg = "以下を使用して「" + cell.scenario_name + "」を読みます。よろしいですか？\n\n" + string.Join("\n", costDescriptions.ToArray());
                                    if (0 < cell.cond_kp)
                                    {
                                        showUnlockStaging = true;
                                    }
                                    else
                                    {
                                        showUnlockStaging = false;
                                    }
                                }

                                GameObject obj = Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject;
                                ModalController mc = obj.GetComponent<ModalController>();

                                // Type 9 also records the mini-game id and opens the mini-game
                                // ready scene right after starting the read request.
                                if (cell.cell_type_id == 9)
                                {
                                    mc.Initialize(msg, "はい", "いいえ", () =>
                                     {
                                         //シナリオ進行度更新
                                         GetScenarioRead(cell);

                                         MiniGameReadyController.isIDSelectMode = true;
                                         MiniGameDataController.minigameID = cell.peep_id;

                                         SceneDirector.ShowMiniGameReadyScene();
                                     });
                                }
                                else
                                {

                                    // For other scenario types the read request alone drives the
                                    // scene change, through ScenarioReadCheck and IReadScenario.
                                    mc.Initialize(msg, "はい", "いいえ", () => GetScenarioRead(cell));

                                }

                                // チュートリアル専用
                                if (TutorialManager.IsPlaying)
                                {
                                    // In the tutorial the accept button is highlighted over the
                                    // modal that just opened.
                                    TutorialModal();
                                }

                            }
                            else if (cell.cell_type_id == 5)
                            {
                                // Treasure box: a passed box only reports it is already open.
                                string msg;
                                if (cell.isPassed)
                                {
                                    msg = "宝箱は開封済みです。";
                                }
                                else
                                {
                                    msg = "以下を使用して宝箱を開けます。よろしいですか？\n\n" + string.Join("\n", costDescriptions.ToArray());
                                }

                                GameObject obj = Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject;
                                ModalController mc = obj.GetComponent<ModalController>();
                                // On confirm, the read request is sent, a reward modal opens and
                                // the Read marker on the box is turned on.
                                mc.Initialize(msg, "はい", "いいえ", () =>
                                {
                                    //シナリオ進行度更新
                                    GetScenarioRead(cell);

                                    //モーダルを表示
                                    GameObject obj2 = Instantiate(Resources.Load("Common/Prefabs/Modal/E06")) as GameObject;
                                    ModalController mc2 = obj2.GetComponent<ModalController>();
                                    mc2.Initialize();
                                    cell.transform.Find("Read").gameObject.SetActive(true);
                                });

                            }
                            else if ((cell.cell_type_id == 6 || cell.cell_type_id == 7) && cell.isUnlocked)
                            {
                                // シーン移動だったら
                                if (cell.map_id != null && cell.map_id != "0")
                                {
                                    // 今いるMAPIdを保存する
                                    SaveScrollPosition();

                                    // シーン遷移を伴うページ遷移はこれを使用
                                    mapID = cell.map_id;
                                    // Stores the target map in the static mapID before a forced
                                    // reload of the same scene, so the new Start loads that map; a
                                    // null or "0" map_id does nothing.
                                    SceneDirector.LoadScene(new SceneDirector.Scene("E-02") { forceLoad = true });
                                }
                            }
                        }
                        else
                        {
                            // 条件が合致しない場合
                            string msg =
                              "このシナリオを読むには以下が必要です。\n\n" + string.Join("\n", condDescriptions.ToArray());
                            // Lists the rank first, then every cost, whether or not each one is
                            // met.
                            GameObject obj = Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;
                            ModalController mc = obj.GetComponent<ModalController>();
                            mc.Initialize(msg);
                        }
                    });
                }
            }

            // One progress step per cell, matching the count passed to the loading screen.
            lc.AddProgress();
            yield return null;

        }

        cells = null;

        // Defaults are the horizontal center and the bottom, used when no position was saved for
        // this map.
        var pos = new Vector2(PlayerPrefs.GetFloat("ScenarioSelectScrollX_" + mapID, 0.5f), PlayerPrefs.GetFloat("ScenarioSelectScrollY_" + mapID, 0f));
        mapContent.transform.parent.parent.GetComponent<ScrollRect>().normalizedPosition = pos;

        var connect = ret.response.connect;

        // Draws each connection after all cells exist, since both ends are found by name.
        for (var l = 0; l < connect.Length; l++)
        {
            var link = connect[l];

            CellButton firstCell = null;
            CellButton secondCell = null;

            // A connection whose end cell is missing or has no CellButton, such as a type-8 cell,
            // draws no line but still counts a progress step.
            if (mapContent.Find("cell_" + link.cell_id_from) != null)
            {
                firstCell = mapContent.Find("cell_" + link.cell_id_from).GetComponent<CellButton>();
            }

            if (mapContent.Find("cell_" + link.cell_id) != null)
            {
                secondCell = mapContent.Find("cell_" + link.cell_id).GetComponent<CellButton>();
            }


            if (firstCell != null && secondCell != null)
            {
                var lineO = GameObject.Instantiate(lineobj).GetComponent<RectTransform>();
                lineO.name = "line_" + link.cell_id_from + "_" + link.cell_id;

                RectTransform secondCellRect = secondCell.GetComponent<RectTransform>();
                RectTransform firstCellRect = firstCell.GetComponent<RectTransform>();

                lineO.transform.SetParent(mapContent.transform);
                // Moved to the front of the child list so lines draw behind the cells.
                lineO.transform.SetAsFirstSibling();
                lineO.transform.localScale = new Vector3(1, 1, 1);
                lineO.transform.localPosition = Vector3.zero;

                float distance = Vector2.Distance(secondCellRect.anchoredPosition, firstCellRect.anchoredPosition);
                lineO.sizeDelta = new Vector2(lineWidth, distance);
                lineO.anchoredPosition = (secondCellRect.anchoredPosition + firstCellRect.anchoredPosition) / 2;
                lineO.transform.up = secondCellRect.anchoredPosition - firstCellRect.anchoredPosition;
            }

            lc.AddProgress();
            yield return null;
        }

        // Called once after all cells and lines exist under the content.
        SEController.AttachSEEmitter(mapContent);

        connect = null;


        //マスター用レイアウト生成のために追加
        enableShowCharacter = StartRect != null && GoalRect != null;
        // Characters are moved to the end of the child list so they draw above cells and lines.
        if (enableShowCharacter)
        {
            mapchara.transform.SetAsLastSibling();
            goalchara.transform.SetAsLastSibling();
            goalcharas.transform.SetAsLastSibling();

            foreach (Transform child in mapContent)
            {
                // Places the walker beside the last visited cell at once; if no cell matches, it
                // stays where it was.
                if (child.GetComponent<CellButton>() != null && child.GetComponent<CellButton>().cell.id == ret.response.user_map_data.cell_id_last)
                {
                    MoveCharaceter(mapchara, child.GetComponent<RectTransform>(), new Vector2(100, 15), false);
                }
            }

            // The goal character and the pair are offset from the goal cell, with no walk.
            MoveCharaceter(goalchara, GoalRect, new Vector2(-250, 0), false);
            MoveCharaceter(goalcharas, GoalRect, new Vector2(0, 50), false);

            if (ret.response.user_map_data.goal_unlock_flag == 0)
            {
                mapchara.gameObject.SetActive(true);
                goalchara.gameObject.SetActive(true);
                goalcharas.gameObject.SetActive(false);
            }
            else
            {
                if (ret.response.user_map_data.goal_message_flag == 0)
                {
                    goalcharas.gameObject.SetActive(false);
                    StartCoroutine(IShowGoalStaging());
                }
                else
                {
                    mapchara.gameObject.SetActive(false);
                    goalchara.gameObject.SetActive(false);
                    goalcharas.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            // Without both a start and a goal cell, none of the three characters is shown.
            mapchara.gameObject.SetActive(false);
            goalchara.gameObject.SetActive(false);
            goalcharas.gameObject.SetActive(false);
        }

        // もし、チュートリアルが進行中であれば、スクロールの必要がいるため、スクロールを実行する
        if (TutorialManager.IsPlaying)
        {
            // Runs after the scroll position and cells are set, so the tutorial highlight can find
            // the cells.
            TutorialStart();
        }

        // Shows the reward from the last successful read once, then clears both static fields so
        // it does not show again.
        if (rewardObj != null && rewardObj.file_id_icon != null)
        {
            GameObject obj = Instantiate(Resources.Load("Common/Prefabs/Modal/E06")) as GameObject;
            ModalController mc = obj.GetComponent<ModalController>();
            var image = mc.transform.Find("Modal/Background/Image").GetComponent<Image>();
            // Waits for the icon download before the modal is opened.
            yield return StartCoroutine(DownloadManager.GetManager().IGetTexture(image, "AvatarIcon", rewardObj.file_id_icon, ""));

            // 文章が指定されていたら、文章を表示する
            var textObj = mc.transform.Find("Modal/Background/Text").GetComponent<Text>();
            // The message text is hidden when no reward message was sent.
            textObj.gameObject.SetActive(!string.IsNullOrEmpty(ScenarioSelectController.rewardMessage));
            textObj.text = ScenarioSelectController.rewardMessage;

            // The last progress step, counted only when a reward was pending.
            lc.AddProgress();

            mc.Initialize();
            yield return null;

            //　チュートリアル表示のためにコードを追加
            Canvas.ForceUpdateCanvases();

            rewardObj = null;
            rewardMessage = null;
        }

        // Hidden only when every stage, including the reward modal, has finished.
        lc.Hide();
    }

    /// <summary>
    /// Tweens the character's anchored position to the cell plus an offset, playing run on start
    /// and stand on completion.
    /// </summary>
    void MoveCharaceter(RectTransform charaRect, RectTransform cellRect, Vector2 pos, bool playWalkAnimation)
    {
        var oriCharaPos = charaRect.anchoredPosition;
        var cellPos = cellRect.anchoredPosition + pos;
        // Duration grows with distance at 1000 units per second; a 500-unit walk takes 0.5 s, and
        // when playWalkAnimation is false the duration is 0 so the character is placed at once.
        var time = Vector2.Distance(oriCharaPos, cellPos) / 1000f; //1000でばらす.pxあたりの時間
        charaRect.DOAnchorPos(cellPos, playWalkAnimation ? time : 0, false).SetEase(Ease.Linear)
        .OnStart(() =>
        {
            charaRect.GetComponent<UGUIImageAnimController>().ChangeAnimation("run");
        }).OnComplete(() =>
        {
            charaRect.GetComponent<UGUIImageAnimController>().ChangeAnimation("stand");
        });
    }

    /// <summary>
    /// Plays the key unlock sequence under an input-blocking mask; it takes about 6 s before the
    /// mask is removed.
    /// </summary>
    IEnumerator IShowUnlockStaging()
    {
        CreateMaskImage();
        yield return null;

        var canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();
        var group = GameObject.Find("Canvas").transform.Find("LockAnimation").GetComponent<CanvasGroup>();
        var maskObject = group.transform.Find("Mask").GetComponent<Image>();

        group.alpha = 0;
        // Starts the key one canvas width to the left so it slides in from outside the view.
        img_key.rectTransform.anchoredPosition = new Vector2(-canvas.sizeDelta.x, img_key.rectTransform.anchoredPosition.y);

        group.gameObject.SetActive(true);

        float fadetime = 1f;
        // Each step starts a tween and then waits its duration, so the steps run one after
        // another.
        group.DOFade(1, fadetime);
        yield return new WaitForSeconds(fadetime);

        float keytime = 1f;
        img_key.rectTransform.DOAnchorPosX(86.7f, keytime);
        yield return new WaitForSeconds(keytime);

        float flashtime = 1f;
        // Both effect tweens loop with no end.
        img_effect.rectTransform.DOScale(new Vector3(1f, 1f, 1f), 1f).SetEase(Ease.InSine).SetLoops(-1, LoopType.Restart);
        img_effect.DOFade(0f, 1f).SetEase(Ease.InSine).SetLoops(-1, LoopType.Restart);
        yield return new WaitForSeconds(flashtime);

        float unlocktime = 1f;
        var backgroundEffect = maskObject.transform.GetComponent<Image>();
        // A two-loop yoyo flashes the background to white and back over 2 s, while only 1 s is
        // waited before the lock image is swapped.
        backgroundEffect.DOColor(Color.white, unlocktime).SetLoops(2, LoopType.Yoyo);
        backgroundEffect.DOFade(1, unlocktime).SetLoops(2, LoopType.Yoyo);
        yield return new WaitForSeconds(unlocktime);

        img_lock.gameObject.SetActive(false);
        img_unlock.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);

        // The mask is removed as the fade-out starts, so input is possible during the last second
        // of the fade.
        DeleteMaskImage();
        group.DOFade(0, fadetime).OnComplete(() => {
            group.gameObject.SetActive(false);
        });

    }

    /// <summary>
    /// Plays the goal animation under a mask: the walker runs toward the goal while the content
    /// scrolls, then the walker and the goal character meet and are replaced by the pair.
    /// </summary>
    IEnumerator IShowGoalStaging()
    {
        // 操作させないようにマスクを作る
        CreateMaskImage();

        float time = 3f;
        // The walker stops 250 units to the right of the goal cell and takes 3 s whatever the
        // distance.
        var destPos = GoalRect.anchoredPosition + new Vector2(250, 0);
        mapchara.DOAnchorPos(destPos, time, false).SetEase(Ease.Linear)
        .OnStart(() =>
        {
            mapchara.GetComponent<UGUIImageAnimController>().ChangeAnimation("run");
        }).OnComplete(() =>
        {
            mapchara.GetComponent<UGUIImageAnimController>().ChangeAnimation("stand");
        });

        // Scrolls the content so the goal cell's height comes into view during the run.
        mapContent.DOAnchorPosY(-GoalRect.anchoredPosition.y, time, false).SetEase(Ease.Linear);

        // Waits an extra half second after the run before the meeting step.
        yield return new WaitForSeconds(time + 0.5f);


        float time2 = 1f;
        // The walker and the goal character each move to 70 units on either side of the goal, 50
        // units above it, and are hidden when they arrive.
        mapchara.DOAnchorPosY(GoalRect.anchoredPosition.y + 50f, time2, false).SetEase(Ease.Linear);
        mapchara.DOAnchorPosX(GoalRect.anchoredPosition.x + 70, time2, false).SetEase(Ease.Linear)
        .OnStart(() =>
        {
            mapchara.GetComponent<UGUIImageAnimController>().ChangeAnimation("meet");
        }).OnComplete(() =>
        {
            mapchara.gameObject.SetActive(false);
        });

        goalchara.DOAnchorPosY(GoalRect.anchoredPosition.y + 50f, time2, false).SetEase(Ease.Linear);
        goalchara.DOAnchorPosX(GoalRect.anchoredPosition.x - 70, time2, false).SetEase(Ease.Linear)
        .OnStart(() =>
            {
                goalchara.GetComponent<UGUIImageAnimController>().ChangeAnimation("meet");
            }).OnComplete(() =>
            {
                goalchara.gameObject.SetActive(false);
            });

        yield return new WaitForSeconds(time2);

        // Shown after the 1 s meeting step, when the other two characters have been hidden.
        goalcharas.gameObject.SetActive(true);
        goalcharas.GetComponent<UGUIImageAnimController>().ChangeAnimation("meet");

        // マスクを削除する
        DeleteMaskImage();
    }

    // Mask生成（解放スタイル用）
    void CreateMaskImage()
    {
        // Adds a full-screen, fully transparent Image under the Canvas; as a raycast target it
        // catches taps so the map cannot be used during an animation.
        GameObject obj = new GameObject("MaskObject");
        obj.transform.SetParent(GameObject.Find("Canvas").transform);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = new Vector3(1, 1, 1);
        var image = obj.AddComponent<Image>();
        image.color = new Color(1, 1, 1, 0);
        image.rectTransform.anchorMin = new Vector2(0, 0);
        image.rectTransform.anchorMax = new Vector2(1, 1);
        image.rectTransform.offsetMin = new Vector2(0, 0);
        image.rectTransform.offsetMax = new Vector2(0, 0);
    }

    // Mask削除
    void DeleteMaskImage()
    {
        // Removes the object found at this path; each call removes at most one mask.
        GameObject obj = GameObject.Find("Canvas/MaskObject");
        if (obj != null)
        {
            Destroy(obj);
        }
    }

    /// <summary>
    /// Starts the read request with no custom end action, so after the story the scenario select
    /// scene is shown.
    /// </summary>
    public void GetScenarioRead(Cell cell)
    {
        GetScenarioRead(cell, null);
    }

    public void GetScenarioRead(Cell cell, UnityAction endAction)
    {
        // The retry action calls this method again with the same arguments, so a retry sends the
        // whole request again.
        StartCoroutine(IGetScenarioRead(cell, () => GetScenarioRead(cell, endAction), endAction));
    }

    [System.Serializable]
    public class ResponseScenarioRead : APIManager.ResponseBase
    {
        public Response_ResponseScenarioRead response;
    }

    [System.Serializable]
    public class Response_ResponseScenarioRead
    {
        /// <summary>
        /// Result of the server's condition check, handled by ScenarioReadCheck: OK, SP, PASS or
        /// another value.
        /// </summary>
        public string cond;
        public APIManager.Me me;
        public string content;
        /// <summary>
        /// Reward to show when the select screen loads again; copied to the static rewardObj.
        /// </summary>
        public RewardObject @object;
        public string reward_message;
        public string adjust_token;
    }

    [System.Serializable]
    public class RewardObject
    {
        public string id;
        public string name;
        public string file_id_icon;
    }

    ResponseScenarioRead result_ResponseScenarioRead;
    /// <summary>
    /// Posts the cell id to the read endpoint and, only when the response parses and reports
    /// success, updates the header and hands the result to ScenarioReadCheck.
    /// </summary>
    IEnumerator IGetScenarioRead(Cell cell, UnityAction retryAction, UnityAction endAction)
    {
        string url = "scenario_read.php";
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("d", APIManager.GetDeviceID());
        dict.Add("id", "" + cell.id);

        var col = APIManager.GetAPIManager().GetData(url, dict, null, retryAction);
        yield return StartCoroutine(col);

        if (col.Current != null)
        {
            try
            {
                result_ResponseScenarioRead = JsonUtility.FromJson<ResponseScenarioRead>(col.Current as string);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_ResponseScenarioRead = null;
            }
        }
        else
        {
            result_ResponseScenarioRead = null;
        }

        // A null result or a status other than success ends here with no further action.
        if (result_ResponseScenarioRead != null)
        {
            if (result_ResponseScenarioRead.status == (int)APIResponseStatus.Success)
            {
                HeaderController.UpdateValues(result_ResponseScenarioRead.response.me);
                ScenarioReadCheck(result_ResponseScenarioRead, cell, endAction);
            }
        }
    }

    /// <summary>
    /// Acts on the server's condition: OK plays the story, SP opens the shortage modal, and PASS or
    /// any other value only logs a warning.
    /// </summary>
    void ScenarioReadCheck(ResponseScenarioRead result, Cell cell, UnityAction scenarioEndAction)
    {
        if (result.response.cond == "OK")
        {
            Debug.Log("ScenarioReadCheck success!\n" + result.response.content);

            // Sends the tracking event only when a token was returned.
            if ((result.response.cond == "OK") && (!string.IsNullOrEmpty(result.response.adjust_token)))
            {
                AdjustController.SendEvent(result.response.adjust_token);
            }
            else
            {
                Debug.Log("No Adjust Token");
            }

            var data = result.response.content;
            // Stored in statics so the reward modal can be shown after the story ends and this
            // screen loads again.
            rewardObj = result.response.@object;
            rewardMessage = result.response.reward_message;

            // Runs when the story ends: fades out, then opens the scenario select scene or, when
            // given, the caller's end action.
            UnityAction EndAction = () =>
            {
                SceneDirector.FadeOut(() =>
                 {
                     if (scenarioEndAction == null)
                     {
                         SceneDirector.ShowScenarioSelectScene();
                     }
                     else
                     {
                         scenarioEndAction.Invoke();
                     }
                 });
            };

            // Started on this controller, so the coroutine stops if this object is destroyed
            // before it finishes.
            StartCoroutine(IReadScenario(data, EndAction));
        }
        else if (result.response.cond == "SP")
        {
            // スタミナ不足
            GameObject obj = GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02d")) as GameObject;
            ModalController mc = obj.GetComponent<ModalController>();
            mc.Initialize();
        }
        else if (result.response.cond == "PASS")
        {
            // 閲覧済みにつきもう見れない
            Debug.LogWarning("cond = " + result_ResponseScenarioRead.response.cond);
        }
        else
        {
            Debug.LogWarning("Check \"cond\" before access to scenario_read API. cond = " + result_ResponseScenarioRead.response.cond);
        }

    }

    /// <summary>
    /// Plays the key animation first when the click handler chose it, then gives the story text and
    /// end action to StoryManager, saves the scroll position and opens the story scene.
    /// </summary>
    IEnumerator IReadScenario(string content, UnityAction endAction)
    {
        yield return null;

        if (showUnlockStaging)
        {
            yield return StartCoroutine(IShowUnlockStaging());
        }

        yield return null;

        // Set before the scene change so the story scene can read them.
        StoryManager._scenarioText = content;
        StoryManager._endAction = endAction;
        SaveScrollPosition();
        SceneDirector.ShowAvatarStory();

    }



    // **** 新規用チュートリアル ****

    public void TutorialStart()
    {
        // Picks the tutorial step from the current step; any other step, including a finished
        // tutorial, leads to the back-button step.
        if (TutorialManager.CurrentStep == TutorialManager.Scenario001)
        {
            TutorialScenario001();
        }
        else if (TutorialManager.CurrentStep == TutorialManager.Scenario002)
        {
            TutorialScenario002();
        }
        else if (TutorialManager.CurrentStep == TutorialManager.Scenario003)
        {
            TutorialScenario003();
        }
        else
        {
            TutorialScenarioDone();
        }
    }

    /// <summary>
    /// Highlights cell 2 and, when tapped, runs its click listener and advances to the next step,
    /// which relies on cells being named "cell_&lt;id&gt;".
    /// </summary>
    public void TutorialScenario001()
    {
        TutorialView.Show("cell_2", "", () =>
        {
            GameObject.Find("cell_2").GetComponent<Button>().onClick.Invoke();
            TutorialManager.CurrentStep = TutorialManager.Scenario002;
        });
    }

    public void TutorialScenario002()
    {
        TutorialView.Show("cell_3", "", () =>
        {
            GameObject.Find("cell_3").GetComponent<Button>().onClick.Invoke();
            TutorialManager.CurrentStep = TutorialManager.Scenario003;
        });
    }

    public void TutorialScenario003()
    {
        TutorialView.Show("cell_4", "", () =>
        {
            GameObject.Find("cell_4").GetComponent<Button>().onClick.Invoke();
            TutorialManager.CurrentStep = TutorialManager.ScenarioDone;
        });
    }

    public void TutorialScenarioDone()
    {
        // The last step highlights the back button, then marks the scenario part as finished and
        // moves the tutorial on.
        TutorialView.Show("Button_Back", "", () =>
        {
            TutorialManager.CurrentStep = TutorialManager.Last;
            TutorialManager.GoNextStep();
        });
    }

    /// <summary>
    /// Called right after a confirmation modal opens, so the accept button exists when it is looked
    /// up.
    /// </summary>
    public void TutorialModal()
    {
        TutorialView.Show("Button_Accept", "", () =>
        {
            GameObject.Find("Button_Accept").GetComponent<Button>().onClick.Invoke();
        });
    }


}
