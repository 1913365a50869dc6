/*
 * Turns link names and scene IDs into Unity scene loads behind a black fade, and keeps a one-step
 * scene history. LoadSceneByName maps a name to an ID. LoadScene parses the ID into a Scene and
 * routes it through ShowPageMoveCancelModal so unsaved edits can be confirmed. DoLoadScene then
 * records history and resolves the Unity scene name, and ChangeScene fades out and loads it. The
 * static CurrentScene, PrevScene and PageMoveCancelFlag are shared by every call. Fades and masks
 * are full-screen images added to the canvas that GetTopCanvas picks.
 */
using DG.Tweening;
using Modal;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneDirector : MonoBehaviour
{

    /// <summary>
    /// Scene identifier of the form code-number+subcode, such as "B-06d"; scenename is left empty
    /// here and is filled in later by DoLoadScene.
    /// </summary>
    public class Scene
    {
        public string code;
        public string number;
        public string subcode;
        public string scenename;
        public bool forceLoad { get; set; }
        public UnityEngine.Events.UnityAction afterLoadAction;

        /// <summary>
        /// Parses an ID. "B-06d" gives code "B", number "06", subcode "d"; "A-05" gives subcode "";
        /// "A", or an ID with two or more dashes, gives an empty number and subcode. The part after
        /// the dash needs at least two characters, since Substring(0, 2) throws on "B-6", and
        /// characters past the third are ignored.
        /// </summary>
        public Scene(string ID)
        {
            this.code = ID.Split('-')[0];
            if (ID.Split('-').Length == 2)
            {
                string numberAndSubcode = ID.Split('-')[1];
                this.number = numberAndSubcode.Substring(0, 2);
                this.subcode = 3 <= numberAndSubcode.Length ? numberAndSubcode[2].ToString() : "";
            }
            else
            {
                this.number = "";
                this.subcode = "";
            }
        }

        public Scene(string code, string number, string subnumber)
        {
            this.code = code;
            this.number = number;
            this.subcode = subnumber;
        }

        /// <summary>
        /// Leaves subcode null; ToString and the subcode comparisons in DoLoadScene treat that the
        /// same as an empty subcode.
        /// </summary>
        public Scene(string code, string number)
        {
            this.code = code;
            this.number = number;
        }

        public override string ToString()
        {
            string numberAndsubcode = this.number + this.subcode;

            // Rebuilds the ID, e.g. ("B","06","d") gives "B-06d" and ("B","","") gives just "B";
            // SaveCurrentScene compares these strings to spot a repeat.
            return code + (numberAndsubcode == "" ? "" : "-") + numberAndsubcode;
        }
    }

    /// <summary>
    /// When true, leaving through LoadScene first asks the user to confirm discarding unsaved data;
    /// every navigation that goes ahead sets it back to false.
    /// </summary>
    public static bool PageMoveCancelFlag = false;

    /// <summary>
    /// One-step history: SaveCurrentScene shifts CurrentScene into PrevScene, and LoadPrevScene
    /// reads PrevScene.
    /// </summary>
    private static SceneDirector.Scene CurrentScene;
    private static SceneDirector.Scene PrevScene;
    /// <summary>
    /// Duration in seconds of the DOTween alpha fades in FadeIn and FadeOut.
    /// </summary>
    private static float time = 0.5f;
    public static UnityEngine.Events.UnityAction action;

    // Start is called before the first frame update
    public void Start()
    {
    }

    /// <summary>
    /// Creates an empty placeholder on first use so callers never receive null; after that
    /// CurrentScene is non-null for the check in SaveCurrentScene.
    /// </summary>
    public static SceneDirector.Scene GetCurrentScene()
    {
        if (CurrentScene == null)
        {
            CurrentScene = new SceneDirector.Scene("", "", "");
        }
        return CurrentScene;
    }

    /// <summary>
    /// Same placeholder as GetCurrentScene. Once it has run, LoadPrevScene sees a non-null
    /// PrevScene and loads the empty ID, whose code "" reaches the logging default branch of
    /// DoLoadScene and loads nothing.
    /// </summary>
    public static SceneDirector.Scene GetPrevScene()
    {
        if (PrevScene == null)
        {
            PrevScene = new SceneDirector.Scene("", "", "");
        }
        return PrevScene;
    }

    /// <summary>
    /// Entry point for string links; the name goes through the same lookup as the Show* helpers.
    /// </summary>
    public static void JumpLink(string link)
    {
        UnityEngine.Debug.Log("JumpLink: " + link);
        LoadSceneByName(link);
    }

    public static void ChangeScene(SceneDirector.Scene scene)
    {
        ChangeScene(scene, true);
    }

    /// <summary>
    /// Loads only when the active Unity scene has a different name or forceLoad is set, so two IDs
    /// that resolve to one Unity scene, such as "C" and "C-11", do not reload it. With a fade, the
    /// load waits for the fade-out callback. FadeOut keeps its black mask, which goes away with the
    /// old scene when the single-mode load replaces it; the new scene's own FadeIn call, as in
    /// ShopController.Start, then reveals it.
    /// </summary>
    public static void ChangeScene(SceneDirector.Scene scene, bool enableFadeOut)
    {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != scene.scenename || scene.forceLoad)
        {
            if (enableFadeOut)
            {
                SceneDirector.FadeOut(delegate
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(scene.scenename);
                    // SceneManager.LoadScene finishes loading in the next frame, so
                    // afterLoadAction runs while the old scene is still the active one.
                    if (scene.afterLoadAction != null)
                    {
                        scene.afterLoadAction();
                    }
                });
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(scene.scenename);
                if (scene.afterLoadAction != null)
                {
                    scene.afterLoadAction();
                }
            }

        }
    }

    /// <summary>
    /// Skips the save when the new ID equals the current one and both slots are filled, so
    /// reloading a scene does not overwrite PrevScene with the scene itself. Example: prev "A", cur
    /// "B", saving "B" warns and keeps both; saving "B-04" gives prev "B", cur "B-04". While
    /// PrevScene is still null the check is skipped, so saving "A" twice yields prev "A", cur "A".
    /// </summary>
    public static void SaveCurrentScene(SceneDirector.Scene scene)
    {
        if (CurrentScene != null && PrevScene != null && CurrentScene.ToString() == scene.ToString())
        {
            UnityEngine.Debug.LogWarning("<color=green><b>Can't Save Scene</b></color>: " + PrevScene + " -> " + CurrentScene);
            return;
        }
        // Logs the values before the shift; PrevScene is assigned before CurrentScene so the old
        // current scene is not lost.
        UnityEngine.Debug.Log("<b><color=green>Save Scene</color></b>: (prev)" + PrevScene + " -> (cur)" + CurrentScene);
        SceneDirector.PrevScene = SceneDirector.CurrentScene;
        SceneDirector.CurrentScene = scene;
    }

    /// <summary>
    /// Sets forceLoad so ChangeScene reloads even when the previous ID resolves to the active Unity
    /// scene. The reload passes through LoadScene and SaveCurrentScene, so the history swaps: prev
    /// "A", cur "B" becomes prev "B", cur "A", and a second call returns to "B". With no history at
    /// all it falls back to the home scene.
    /// </summary>
    public static void LoadPrevScene()
    {
        if (SceneDirector.PrevScene != null)
        {
            UnityEngine.Debug.Log("LoadPrevScene: prevscene=" + SceneDirector.PrevScene.ToString());
            SceneDirector.PrevScene.forceLoad = true;
            SceneDirector.LoadScene(SceneDirector.PrevScene);
            return;
        }
        UnityEngine.Debug.LogWarning("LoadPrevScene: unknown(Load Home Scene)");
        ShowHomeScene();
    }


    /// <summary>
    /// Maps a link name to a scene ID, and several aliases share one target, e.g. "present" and
    /// "gift" both give "B-04". The IDs "DebugAvatarSelect" and "TutorialMovie" have no dash, so
    /// they parse to a bare code with an empty number.
    /// </summary>
    public static void LoadSceneByName(string name)
    {
        switch (name)
        {
            case "title": LoadScene("A"); break;
            case "tutorial": LoadScene("A-01a"); break;
            case "loginbonus": LoadScene("A-05"); break;
            case "home": LoadScene("B"); break;
            case "present": case "gift": LoadScene("B-04"); break;
            case "friend": LoadScene("B-06"); break;
            case "friend_request": LoadScene("B-06d"); break;
            case "friendtalk": LoadScene("B-08"); break;
            case "mission": LoadScene("B-09"); break;
            case "avatar": case "deck": LoadScene("C"); break;
            case "avatar_grow": LoadScene("C-11"); break;
            case "avatar_evolution": LoadScene("C-16"); break;
            case "avatar_sell": LoadScene("C-25"); break;
            // All of these names open the puzzle scene with code "D" and no number.
            case "clinic": case "puzzle_clear": case "puzzle_rank3": case "puzzle_avatar": case "puzzle_treasure": case "puzzle_skill": case "puzzle_chain": case "puzzle_cell": case "puzzle_score_max": 
            case "puzzle_score_total": case "user_level": case "puzzle_cell_1": case "puzzle_cell_2": case "puzzle_cell_3": case "puzzle_cell_4": case "puzzle_cell_5": case "puzzle_cell_6":

                LoadScene("D"); break;
            case "DebugAvatarSelect": LoadScene("DebugAvatarSelect"); break;
            
            case "clinicplay": LoadScene("D-03"); break;
            case "karte": case "avatarscenario": case "scenario": LoadScene("E"); break;
            case "scenarioselect": LoadScene("E-02"); break;
            case "story": LoadScene("E-05"); break;
            case "gacha": LoadScene("F"); break;
            case "pointgacha": LoadScene("F"); break;
            case "minigame": case "peep_clear": case "heart_max": LoadScene("G"); break;
            case "minigameplay": LoadScene("G-02"); break;
            case "event": LoadScene("H"); break;
            case "profile": LoadScene("XA"); break;
            case "shop": LoadScene("XB"); break;
            case "itembox": LoadScene("XC"); break;
            case "avatarlist": LoadScene("XD"); break;
            case "album": LoadScene("XE"); break;
            case "option": LoadScene("XF"); break;
            case "help": LoadScene("XG"); break;
            case "contact": LoadScene("XH"); break;
            case "background": LoadScene("XI"); break;
            case "backgroundar": LoadScene("XI-02"); break;

            //客側の遷移
            case "tutorialmovie": LoadScene("TutorialMovie"); break;

            //error
            default:
                // Unknown names open the Y02a modal showing the name and log an error; no scene
                // loads and the history is unchanged.
                GameObject modal = GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject;
                modal.GetComponent<ModalController>().Initialize("画面の遷移に失敗しました。\nシーン名: " + name, null, null);
                Debug.LogError("Can't find LoadSceneByName: name=" + name);
                break;
        }
    }

    

    /// <summary>
    /// Parses the ID and follows the confirmation path of LoadScene(Scene).
    /// </summary>
    public static void LoadScene(string sceneID)
    {
        LoadScene(new SceneDirector.Scene(sceneID));
    }

    /// <summary>
    /// ModalController.leaveModalWhenCloseをfalseにして使って下さい
    /// </summary>
    public static void ShowPageMoveCancelModal(UnityEngine.Events.UnityAction action)
    {
        // With unsaved data flagged, the Y01a modal is shown and the action runs only from the
        // callback passed as the fourth Initialize argument; if that callback never fires, the
        // flag stays set and nothing loads. Without the flag the action runs at once.
        if (SceneDirector.PageMoveCancelFlag)
        {
            GameObject modal = GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject;
            modal.GetComponent<ModalController>().Initialize(
                "まだ保存していない情報があります。このまま情報を保存せずページを移動してよろしいですか？"
                , null
                , null
                , delegate
                {
                    action();
                    SceneDirector.PageMoveCancelFlag = false;
                }
                , null
                );
        }
        else
        {
            action();
            SceneDirector.PageMoveCancelFlag = false;
        }
    }

    /// <summary>
    /// Every Show*, LoadSceneByName and LoadPrevScene call reaches DoLoadScene through here, so the
    /// unsaved-data check always comes first.
    /// </summary>
    public static void LoadScene(SceneDirector.Scene scene)
    {
        SceneDirector.ShowPageMoveCancelModal(delegate
        {
            SceneDirector.DoLoadScene(scene);
        });
    }

    /// <summary>
    /// Skips the unsaved-data confirmation, so callers that use it directly leave without asking.
    /// </summary>
    public static void DoLoadScene(SceneDirector.Scene scene)
    {
        SceneDirector.DoLoadScene(scene, true);
    }

    public static void DoLoadScene(SceneDirector.Scene scene, bool enableFadeOut)
    {
        // Clears the flag first, so a direct call also discards the pending unsaved state.
        SceneDirector.PageMoveCancelFlag = false;

        // History is saved before the name is resolved, so IDs that load nothing, such as "XF" or
        // an unknown code, still become CurrentScene.
        SaveCurrentScene(scene);
        UnityEngine.Debug.Log("LoadSceneByID: " + scene.ToString());

        // Within each code, number and subcode pick a variant and anything else gets that code's
        // default scene: "B-03" gives B01HomeScene, and "A-01" without subcode "a" gives A01Title.
        switch (scene.code)
        {
            case "A":
                if (scene.number == "05") { scene.scenename = "A05LoginBonus"; }
                else if (scene.number == "01" && scene.subcode == "a") { scene.scenename = "A01aTutorial"; }
                else { scene.scenename = "A01Title"; }
                break;
            case "B":
                if (scene.number == "04") { scene.scenename = "B04PresentBox"; }
                else if (scene.number == "06") { scene.scenename = "B06Friend"; }
                else if (scene.number == "08") { scene.scenename = "B08FriendTalk"; }
                else if (scene.number == "09") { scene.scenename = "B09Mission"; }
                else { scene.scenename = "B01HomeScene"; }
                break;
            case "C": scene.scenename = "CAvatar"; break;
            case "D":
                if (scene.number == "03") { scene.scenename = "D03PuzzleGameScene"; }
                else { scene.scenename = "DPuzzle"; }
                break;
            case "E":
                if (scene.number == "02") { scene.scenename = "E02ScenarioSelect"; }
                else if (scene.number == "05") { scene.scenename = "StoryScene"; }
                else { scene.scenename = "EKarteScene"; }
                break;
            case "F": scene.scenename = "FGachaScene"; break;
            case "G":
                if (scene.number == "02") { scene.scenename = "G02MiniGameScene"; }
                else { scene.scenename = "G01MiniGameReady"; }
                break;
            case "H": scene.scenename = "HEvent"; break;

            case "XA": scene.scenename = "XAProfile"; break;
            case "XB": scene.scenename = "XBShop"; break;
            case "XC": scene.scenename = "XCItemBox"; break;
            case "XD": scene.scenename = "XDAvatarList"; break;
            case "XE": scene.scenename = "XEAlbum"; break;
            case "XI":
                if (scene.number == "02" )
                    scene.scenename = "XI02MyPageAR";
                else
                scene.scenename = "XIMyPageBackground";
                break;
            case "DebugAvatarSelect": scene.scenename = "DebugAvatarSelect"; break;
            case "TutorialMovie": scene.scenename = "TutorialMovie"; break;
            // XF, XG and XH set no scene name, so the check below skips loading for them.
            case "XF": break;
            case "XG": break;
            case "XH": break;
            // Unknown codes, including the empty placeholder code, log an error and load nothing.
            default: UnityEngine.Debug.LogError("LoadScene failed: " + scene.ToString()); break;
        }

        // Only IDs that resolved to a Unity scene name reach ChangeScene.
        if (!string.IsNullOrEmpty(scene.scenename))
        {
            ChangeScene(scene, enableFadeOut);
        }
    }

    public static void ShowTitleScene() { LoadSceneByName("title"); }

    public static void ShowTutorialScene() { LoadSceneByName("tutorial"); }

    public static void ShowLoginScene() { LoadSceneByName("loginbonus"); }

    public static void ShowHomeScene() { LoadSceneByName("home"); }

    /// <summary>
    /// Sets forceLoad so the home scene reloads even when it is already active; "B" parses to code
    /// "B" with an empty number, giving B01HomeScene.
    /// </summary>
    internal static void ShowHomeScene_Force()
    {
        SceneDirector.LoadScene(new SceneDirector.Scene("B") { forceLoad = true });
    }

    public static void ShowPresentScene() { SceneDirector.LoadSceneByName("present"); }

    public static void ShowFriendScene() { SceneDirector.LoadSceneByName("friend"); }

    public static void ShowFriendTalkScene() { SceneDirector.LoadSceneByName("friendtalk"); }

    public static void ShowMissionScene() { SceneDirector.LoadSceneByName("mission"); }

    public static void ShowAvatarSelectScene() { SceneDirector.LoadSceneByName("avatar"); }

    /// <summary>
    /// Uses the ID directly, which parses to code "DebugAvatarSelect" with no number.
    /// </summary>
    public static void ShowDebugAvatarSelectScene() { SceneDirector.LoadScene("DebugAvatarSelect"); }

    public static void ShowPuzzleModeSelectModal() { ShowPuzzleReadyScene(); }

    //クリニックプレイ画面
    public static void ShowPuzzleReadyScene() { LoadSceneByName("clinic"); }

    public static void ShowPuzzleGameScene() { LoadSceneByName("clinicplay"); }

    //カルテ画面
    public static void ShowScenarioScene() { LoadSceneByName("karte"); }

    public static void ShowAvatarScenario() { SceneDirector.LoadSceneByName("avatarscenario"); }

    public static void ShowAvatarStory() { SceneDirector.LoadSceneByName("story"); }

    //フレンドイベント画面
    public static void ShowScenarioSelectScene() { SceneDirector.LoadSceneByName("scenarioselect"); }

    //ガチャ画面
    public static void ShowGachaScene() { SceneDirector.LoadSceneByName("gacha"); }

    public static void ShowPointGachaScene() { SceneDirector.LoadSceneByName("pointgacha"); }

    /// <summary>
    /// Chooses how the mini-game entry is paid, stores the choice in
    /// MiniGameDataController.consume, and loads "minigame" only once a payment is picked.
    /// </summary>
    public static void ShowMiniGameReadyScene() {
        // Without the header instance there are no balances to check: debug mode still enters with
        // "idselect", and otherwise the user is sent home.
        if (HeaderController.me == null)
        {
            Debug.LogError("HeaderController.me = null");

            // IDSelectモードならどの状況でもとりあえずプレイ出来るようにする
            if (MiniGameReadyController.isDebugMode)
            {
                MiniGameDataController.consume = "idselect";
                LoadSceneByName("minigame");
            }
            else
            {
                ShowHomeScene();
            }

            return;
        }

        string message = "ノゾキミをプレイしますか？";

        // 開発用にIDSelect(A01のチュートリアルで遊んでいるアバターのIDを手動で選び、そのデータで遊ぶ機能)用コード
        if (MiniGameReadyController.isIDSelectMode || MiniGameReadyController.isDebugMode)
        {
            // ID-select and debug modes enter without showing the cost modal.
            MiniGameDataController.consume = "idselect";
            LoadSceneByName("minigame");
            return;
        }

        // One Y01a modal is created up front and configured by whichever branch below applies.
        GameObject modal = GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject;

        // Cost priority: full BP (bp at or above bp_max) is spent first, then a ticket if any
        // remain, then diamonds.
        if (HeaderController.me.bp_max <= HeaderController.me.bp)
        {
            modal.GetComponent<ModalController>().Initialize(
                message
                , "プレイ"
                , "もどる"
                , delegate { MiniGameDataController.consume = "bp"; LoadSceneByName("minigame"); }
                , null
            );
        }
        else
        {
            if (0 < HeaderController.me.peep_ticket)
            {
                modal.GetComponent<ModalController>().Initialize(
                    message + "\nチケットを1枚消費します。"
                    , "プレイ"
                    , "もどる"
                    , delegate { MiniGameDataController.consume = "peep_ticket"; LoadSceneByName("minigame"); }
                    , null
                );
            }
            else
            {
                modal.GetComponent<ModalController>().Initialize(
                    message + "\nダイヤを<color=red>" + HeaderController.me.peep_diamond + "</color>個消費します。"
                    , "プレイ"
                    , "もどる"
                    , delegate { MiniGameDataController.consume = "diamond"; LoadSceneByName("minigame"); }
                    , null
                );
                // The play button is enabled only when diamond covers peep_diamond; with a cost of
                // 5 and 3 diamonds it stays disabled.
                modal.GetComponent<ModalController>().acceptButton.interactable = HeaderController.me.peep_diamond <= HeaderController.me.diamond;
            }
        }
    }

    public static void ShowMiniGameScene() { LoadSceneByName("minigameplay"); }
    public static void ShowEventScene() { LoadSceneByName("event"); }

    //XA 
    public static void ShowProfileScene() { LoadSceneByName("profile"); }

    //XB
    public static void ShowShopScene() { LoadSceneByName("shop"); }

    //XC
    public static void ShowItemBoxScene() { LoadSceneByName("itembox"); }

    //XD
    public static void ShowAvatarList() { LoadSceneByName("avatarlist"); }

    //XE
    public static void ShowAlbumScene() { LoadSceneByName("album"); }

    //XI
    public static void ShowBackgroundSelectARScene() { LoadSceneByName("backgroundar"); }

    public static void ShowBackgroundSelectScene() { LoadSceneByName("background"); }

    //客側の遷移

    public static void ShowTutorialMovieScene() { LoadSceneByName("tutorialmovie"); }

    //SEなどはそのままにしておきたいのなら不要
    public static void Mask()
    {
        // Opaque black overlay named "Mask", left in place until FadeIn finds and destroys it;
        // raycastTarget is off so it does not block input.
        UnityEngine.UI.Image image = SceneDirector.CreateMaskImage(false);
        image.name = "Mask";
        image.raycastTarget = false;
        image.color = new UnityEngine.Color(0f, 0f, 0f, 1f);
        UnityEngine.Vector3 localPosition = image.GetComponent<RectTransform>().localPosition;
        // Moved to local z -100, as FadeIn does with its own image.
        localPosition.z = -100f;
        image.GetComponent<RectTransform>().localPosition = localPosition;
    }

    public static void FadeIn()
    {
        FadeIn(null);
    }

    /// <summary>
    /// Removes a "Mask" overlay if there is one, then covers the canvas with opaque black and
    /// tweens its alpha from 1 to 0 over time, 0.5 s by default; when done it runs action and
    /// destroys the overlay.
    /// </summary>
    public static void FadeIn(UnityEngine.Events.UnityAction action)
    {
        // Find returns only the first direct child named "Mask", so at most one leftover mask is
        // removed per call.
        if (SceneDirector.GetTopCanvas().transform.Find("Mask") != null)
        {
            UnityEngine.Object.Destroy(SceneDirector.GetTopCanvas().transform.Find("Mask").gameObject);
        }
        UnityEngine.UI.Image maskImage = SceneDirector.CreateMaskImage(false);
        maskImage.name = "fadeIn";
        maskImage.raycastTarget = false;
        maskImage.color = new UnityEngine.Color(0f, 0f, 0f, 1f);

        // action runs before the overlay is destroyed, once the image is fully transparent.
        maskImage.DOFade(0f, time).OnComplete(delegate
        {
            if (action != null)
            {
                action();
            }
            UnityEngine.Object.Destroy(maskImage.gameObject);
        });
        Vector3 localPosition = maskImage.GetComponent<RectTransform>().localPosition;
        localPosition.z = -100f;
        maskImage.GetComponent<RectTransform>().localPosition = localPosition;
    }

    /// <summary>
    /// Keeps the black overlay after the fade; ChangeScene relies on this so the screen stays dark
    /// until the old scene is replaced.
    /// </summary>
    public static void FadeOut(UnityEngine.Events.UnityAction action)
    {
        SceneDirector.FadeOut(action, false);
    }

    /// <summary>
    /// With isAfterFadeMaskDestory true the overlay is destroyed right after action, which suits
    /// swaps inside one scene such as ShopController.ChangePage.
    /// </summary>
    public static void FadeOut(UnityEngine.Events.UnityAction action, bool isAfterFadeMaskDestory)
    {
        UnityEngine.UI.Image maskImage = SceneDirector.CreateMaskImage(false); //fadeout
        maskImage.name = "fadeOut";
        maskImage.raycastTarget = false;
        maskImage.color = new UnityEngine.Color(0f, 0f, 0f, 0f);
        // Alpha goes from 0 to 1 over time; action runs once the screen is fully black.
        maskImage.DOFade(1f, SceneDirector.time).OnComplete(delegate
        {
            if (action != null)
            {
                action();
            }
            if (isAfterFadeMaskDestory)
            {
                UnityEngine.Object.Destroy(maskImage.gameObject);
            }
        }); 
    }

    /// <summary>
    /// Adds a full-screen Image as the last child of the top canvas, so it draws above its
    /// siblings. With isUnderGrandMenu it moves to the index of the first GrandMenuController
    /// child, which places it just below that menu; every call in this class passes false. It needs
    /// an active canvas, since a null from GetTopCanvas makes the transform access throw.
    /// </summary>
    private static UnityEngine.UI.Image CreateMaskImage(bool isUnderGrandMenu)
    {
        GameObject image = new GameObject();
        UnityEngine.UI.Image imagecomponent = image.AddComponent<UnityEngine.UI.Image>();

        UnityEngine.Transform topCanvasTransform = SceneDirector.GetTopCanvas().transform;
        image.transform.SetParent(topCanvasTransform);

        if (isUnderGrandMenu)
        {
            for (int i = 0; i < topCanvasTransform.childCount; ++i)
            {
                if (topCanvasTransform.GetChild(i).GetComponent<GrandMenuController>() != null)
                {
                    image.transform.SetSiblingIndex(i);
                    break;
                }
            }
        }

        // SetParent keeps the world scale by default, so the local scale is reset to 1 under the
        // scaled canvas.
        image.transform.localScale = new Vector3(1, 1, 1);

        // Anchors at 0 and 1 with zero offsets stretch the image over the whole canvas.
        imagecomponent.rectTransform.anchorMin = new Vector2(0, 0);
        imagecomponent.rectTransform.anchorMax = new Vector2(1, 1);
        imagecomponent.rectTransform.offsetMin = Vector2.zero;
        imagecomponent.rectTransform.offsetMax = Vector2.zero;

        return imagecomponent;
    }

    /// <summary>
    /// Picks the active root Canvas with the highest renderOrder; the &lt;= comparison gives ties
    /// to the later root, e.g. roots at 0, 2, 2 yield the third. If no root carries a Canvas, a
    /// second pass takes the first active Canvas inside each active root. Returns null when nothing
    /// is found.
    /// </summary>
    public static UnityEngine.Canvas GetTopCanvas()
    {
        UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        GameObject[] rootObjects = scene.GetRootGameObjects();

        UnityEngine.Canvas topcanvas = null;
        // Any canvas whose renderOrder is -1000 or more can win the comparison.
        int maxrenderOrder = -1000;

        for (int i = 0; i < rootObjects.Length; ++i)
        {
            if (rootObjects[i].GetComponent<UnityEngine.Canvas>() != null && rootObjects[i].activeSelf)
            {
                UnityEngine.Canvas canvas = rootObjects[i].GetComponent<UnityEngine.Canvas>();
                if (maxrenderOrder <= canvas.renderOrder)
                {
                    maxrenderOrder = canvas.renderOrder;
                    topcanvas = canvas;
                }
            }
        }

        //topcanvasが見つからなかったとき
        if (topcanvas == null)
        {
            for (int i = 0; i < rootObjects.Length; ++i)
            {
                if (rootObjects[i].GetComponentInChildren<UnityEngine.Canvas>() != null && rootObjects[i].activeSelf)
                {
                    UnityEngine.Canvas canvas = rootObjects[i].GetComponentInChildren<UnityEngine.Canvas>();
                    if (maxrenderOrder <= canvas.renderOrder)
                    {
                        maxrenderOrder = canvas.renderOrder;
                        topcanvas = canvas;
                    }
                }
            }
        }

        return topcanvas;
    }


}
