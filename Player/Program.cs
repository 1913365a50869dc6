// The start: Unity's part. A table of the scenes (root objects and the components the code expects
// on them), the first scene, then the console runner in place of the screen and touch input.
using System;
using Modal;
using TenCount.Story;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    // Scenes whose code refreshes the header after a server call, and the scenes the grand menu marks.
    static readonly string[] Header = { "B01HomeScene", "B04PresentBox", "B06Friend", "B09Mission", "CAvatar", "DPuzzle", "EKarteScene", "E02ScenarioSelect", "FGachaScene", "G01MiniGameReady", "HEvent", "XAProfile", "XBShop" };
    static readonly string[] GrandMenu = { "B01HomeScene", "B09Mission", "CAvatar", "DPuzzle", "EKarteScene", "E02ScenarioSelect", "FGachaScene" };
    static bool registered;

    static void Add(string scene, string path, params Type[] components) { SceneTable.Add(scene, path, components); }

    // Objects that the code finds by name only (the tutorial guide's targets), by path under the objects that hold
    // them, made once the scene is built: a placeholder's Find makes what is missing, below its serialized fields too.
    static void Named(string scene, params string[] paths)
    {
        OnLoad(scene, () => { foreach (string path in paths) GameObject.Find(path.Split('/')[0]).transform.Find(path.Substring(path.IndexOf('/') + 1)); });
    }

    // What a scene sets up that the table's paths cannot say (serialized values, wiring), once the scene is built.
    static void OnLoad(string scene, Action loaded) { SceneManager.sceneLoaded += (s, mode) => { if (s.name == scene) loaded(); }; }

    // Every scene has a camera (Camera.main), an event system and the root canvas "Canvas" that the code finds by name.
    static void Scene(string scene, params Type[] onCanvas)
    {
        Add(scene, "Main Camera", typeof(Camera));
        Add(scene, "EventSystem", typeof(EventSystem), typeof(EventSystemUpdater));
        Add(scene, "Canvas", typeof(Canvas));
        Add(scene, "Canvas", onCanvas);
        if (Array.IndexOf(Header, scene) >= 0) Add(scene, "Canvas/Header", typeof(HeaderController));
        if (Array.IndexOf(GrandMenu, scene) >= 0) Add(scene, "Canvas/Y09_GrandMenu", typeof(GrandMenuController));
        // the grand menu's tabs in the order it marks them: home, story, puzzle, avatar, gacha
        if (Array.IndexOf(GrandMenu, scene) >= 0) foreach (string tab in new[] { "Button_Home", "Button_Story", "Button_Puzzle", "Button_Avater", "Button_Gacha" }) Add(scene, "Canvas/Y09_GrandMenu/Content/" + tab);
    }

    // a text asset that a scene or prefab assigns: a plain text file under Resources/Legal
    static TextAsset Legal(string name) { return Resources.Load<TextAsset>("Legal/" + name); }

    public static void Register()
    {
        if (registered) return;
        registered = true;
        Scene("A00Opening", typeof(OpeningController));
        Scene("A01Title", typeof(TitleController), typeof(OptionTopController));
        SceneTable.Count("A01Title", "TitleController.TitleBackgroundImages", 3);
        // the title's debug objects, kept by a debug build only: info and tutorial buttons, device and build text, FPS, the device id panel
        Add("A01Title", "DebugInfoCanvas", typeof(ActiveOnlyDebugBuild), typeof(TitleDebugButton), typeof(DebugInfoController));
        Add("A01Title", "DebugInfoCanvas/BuildInfo/Text", typeof(DebugTextController));
        Add("A01Title", "DebugInfoCanvas/FPS", typeof(ShowDebugInfo));
        Add("A01Title", "DebugInfoCanvas/Contents/DebugDID");
        SceneTable.Inactive("A01Title", "DebugInfoCanvas/Contents");
        // a scene's own modals are hidden, not destroyed, when they close, so the scene can show them again
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            foreach (GameObject root in scene.GetRootGameObjects())
                foreach (ModalController modal in root.GetComponentsInChildren<ModalController>(true)) modal.leaveModalWhenClose = true;
        };
        Scene("A01aTutorial", typeof(TutorialController));
        OnLoad("A01aTutorial", () => GameObject.Find("Canvas").GetComponent<TutorialController>().tosText = Legal("Terms"));
        foreach (string modal in new[] { "InputNameModal", "InputBirthdayModal", "CheckInputModal" }) SceneTable.Inactive("A01aTutorial", "Canvas/" + modal);
        Scene("A05LoginBonus", typeof(LoginBonusController));
        Scene("B01HomeScene", typeof(HomeController));
        SceneTable.Inactive("B01HomeScene", "Canvas/A06ForceInformation");
        Add("B01HomeScene", "Canvas/A06ForceInformation/Modal/Toggle", typeof(Toggle));
        // the minigame stage-select button, shown to a dev_flag-1 account; its Button is added on load (a Button the
        // table placed would be what every serialized Button field points at)
        Add("B01HomeScene", "Canvas/Contents/MiniGameStageSelectButton", typeof(DebugButtonController));
        OnLoad("B01HomeScene", () =>
        {
            Button stageSelect = GameObject.Find("Canvas/Contents/MiniGameStageSelectButton").AddComponent<Button>();
            stageSelect.onClick.AddListener(GameObject.Find("Canvas").GetComponent<HomeController>().OnClickMiniGameStageSelectButton);
        });
        Named("B01HomeScene", "Canvas/BottomButtons/PuzzleButton", "Canvas/BottomButtons/StroyButton", "Canvas/MinigameRect/MinigameButton", "Canvas/Header/Menu");
        Scene("B04PresentBox", typeof(PresentController));
        Scene("B06Friend", typeof(FriendController));
        Add("B06Friend", "Canvas/Mypage/Tab", typeof(TabController));
        // the friend tabs: four pages under Content (friends, sent requests, received requests, search), a button for each under Tabs
        for (int i = 0; i < 4; i++) Add("B06Friend", "Canvas/Mypage/Tab/Content/Child" + i);
        foreach (string tab in new[] { "Friend", "Requesting", "Add", "Search" }) Add("B06Friend", "Canvas/Mypage/Tab/Tabs/" + tab);
        SceneTable.Count("B06Friend", "TabController.tabs", 0);
        OnLoad("B06Friend", () =>
        {
            TabController tabs = GameObject.Find("Canvas/Mypage/Tab").GetComponent<TabController>();
            tabs.tabcontents = new System.Collections.Generic.List<RectTransform> { tabs.transform.Find("Content").GetComponent<RectTransform>() };
            tabs.tabparent = tabs.transform.Find("Tabs").gameObject;
        });
        Scene("B08FriendTalk", typeof(FriendMessageController));
        Scene("B09Mission", typeof(MissionController));
        Scene("CAvatar", typeof(AvatarSelectController));
        Named("CAvatar", "Canvas/C01/Button_Coordinate", "Canvas/C03/Card_C03ab", "Canvas/C03/Button_Save_C03ab", "Canvas/C03/Button_Back");
        Add("CAvatar", "Canvas/TouchBlockMask");
        // the five lists of C11 (by category) show their inactive icons one by one when C11 is shown
        OnLoad("CAvatar", () =>
        {
            Transform canvas = GameObject.Find("Canvas").transform;
            for (int i = 0; i < 5; i++) canvas.Find("C11/Tab/Content").GetChild(i).Find("Scroll View/Viewport/Content").gameObject.AddComponent<UIFadeInByOrderController>();
            // C13 (the enhance/evolve/sell confirm) is the scene's own modal too; its controller is made here, after the hook above ran
            canvas.Find("C13").GetComponent<ModalController>().leaveModalWhenClose = true;
        });
        Scene("DPuzzle", typeof(PuzzlePreparationController));
        // the stage detail's SupportItems: the four support toggles, then one last child that is not a toggle
        for (int i = 0; i < 4; i++) Add("Common/Prefabs/Modal/StageDetailModal", "Modal/SupportItems/Child" + i, typeof(Toggle));
        Add("Common/Prefabs/Modal/StageDetailModal", "Modal/SupportItems/Frame");
        // its start button is the modal's accept button (Modal/Buttons holds none), and Frame holds no toggle
        SceneTable.Built("Common/Prefabs/Modal/StageDetailModal", modal =>
        {
            new GameObject("Buttons").transform.SetParent(modal.transform.Find("Modal"));
            modal.GetComponent<ModalController>().acceptButton = modal.transform.Find("Modal/Button_Start").GetComponent<Button>();
            modal.transform.Find("Modal/SupportItems/Frame").gameObject.isPlaceholder = false;
        });
        Add("D03PuzzleGameScene", "PuzzleGameController", typeof(PuzzleGameController), typeof(FriendController));
        Scene("D03PuzzleGameScene");
        Add("D03PuzzleGameScene", "Canvas/Main", typeof(PuzzleGameStagingController));
        Add("D03PuzzleGameScene", "Canvas/MenuWindow", typeof(MenuWindowController));
        SceneTable.Inactive("D03PuzzleGameScene", "Canvas/MenuWindow");
        Add("D03PuzzleGameScene", "SkillCanvas", typeof(Canvas));
        // rewardContent (a child of the controller's object) must sit two levels below the ScrollRect.
        Add("D03PuzzleGameScene", "ResultCanvas", typeof(Canvas));
        Add("D03PuzzleGameScene", "ResultCanvas/Result", typeof(PuzzleResultCanvasController));
        SceneTable.Inactive("D03PuzzleGameScene", "ResultCanvas/Result");
        Named("D03PuzzleGameScene", "ResultCanvas/Result/rectTransform_Result2/Modal/Button_Next_Result2");
        SceneTable.Count("D03PuzzleGameScene", "PuzzleResultCanvasController.rankImages", 3);
        SceneTable.Count("D03PuzzleGameScene", "AnimationImage.sprites", 1);
        SceneTable.Count("D03PuzzleGameScene", "PuzzleGameController.skillGauges", 6);
        // face images by attribute id (1..6), skill voices by (rank - 1) / 2 for ranks 5..8
        foreach (string f in new[] { "LaughtFaceImages", "WorriedFaceImages" }) SceneTable.Count("D03PuzzleGameScene", "PuzzleGameStagingController." + f, 7);
        foreach (string f in new[] { "Kurose", "Shirotani", "Huha", "Natsuya" }) SceneTable.Count("D03PuzzleGameScene", "PuzzleGameStagingController.voice_Skill_" + f, 4);
        // a board cell shows its attribute (爆弾/宝箱 for bombs and boxes) and the hits it still takes; the result its rank's stars
        ConsoleRunner.describe = c => c is CellController ? AvatarAPI.GetAttributeName(((CellController)c).attribute_id) + (1 < ((CellController)c).hp ? " hp " + ((CellController)c).hp : "")
            : c is PuzzleResultCanvasController && ((PuzzleResultCanvasController)c).response != null ? "rank " + ((PuzzleResultCanvasController)c).response.result.rank : null;
        // the level-up cut-in sits on its own backdrop (inactive), which the result turns off again after the cut-in
        OnLoad("D03PuzzleGameScene", () =>
        {
            GameObject backdrop = new GameObject("LevelUpBackdrop");
            backdrop.AddComponent<Image>();
            backdrop.SetActive(false);
            PuzzleResultCanvasController result = GameObject.Find("ResultCanvas").transform.Find("Result").GetComponent<PuzzleResultCanvasController>();
            backdrop.transform.SetParent(result.transform);
            result.imgLevelUpCutIn.SetParent(backdrop.transform);
        });
        // mapContent (a child of the controller's object) must sit two levels below the ScrollRect.
        Scene("E02ScenarioSelect");
        Add("E02ScenarioSelect", "Canvas/Scroll View/Viewport", typeof(ScenarioSelectController));
        SceneTable.Count("E02ScenarioSelect", "ScenarioSelectController.cellobjects", 10);
        SceneTable.Count("E02ScenarioSelect", "AnimationImage.sprites", 1);
        Named("E02ScenarioSelect", "Canvas/Button_Back");
        Scene("StoryScene");
        // the message, name box and next arrow sit in the message box, which hide UI turns off
        Add("StoryScene", "Canvas/MessageBox/Message", typeof(Message));
        Add("StoryScene", "Canvas/MessageBox/NameBox", typeof(NameBox));
        Add("StoryScene", "Canvas/MessageBox/NextArrow", typeof(NextArrow));
        Add("StoryScene", "Canvas/LogView", typeof(LogView));
        SceneTable.Inactive("StoryScene", "Canvas/LogView");
        Add("StoryScene", "Canvas", typeof(StoryManager), typeof(FileLoader));
        Scene("EKarteScene", typeof(ScenarioController));
        Named("EKarteScene", "Canvas/チュートリアル");
        Scene("FGachaScene", typeof(GachaController));
        // the gacha button prefab, whose clones the guide points at by their clone name
        OnLoad("FGachaScene", () => GameObject.Find("Canvas").GetComponent<GachaController>().Prefab_GachaButton1.name = "GachaButton1");
        Scene("G01MiniGameReady", typeof(MiniGameReadyController));
        Add("G02MiniGameScene", "Background");
        Add("G02MiniGameScene", "Objects");
        Add("G02MiniGameScene", "Characters");
        Scene("G02MiniGameScene", typeof(MiniGameController));
        Add("G02MiniGameScene", "Canvas/MenuWindow", typeof(MenuWindowController));
        SceneTable.Inactive("G02MiniGameScene", "Canvas/MenuWindow");
        // the framing raycast looks for the characters' masks on their layer (Default); while the game's clock runs a
        // console command plays a short step, as a player's next touch comes while the game goes on
        OnLoad("G02MiniGameScene", () => GameObject.Find("Canvas").GetComponent<MiniGameController>().targetLayer = 1 << LayerMask.NameToLayer("Default"));
        ConsoleRunner.playing = () => SceneManager.GetActiveScene().name == "G02MiniGameScene" && MiniGameController.isGameActive;
        Scene("HEvent", typeof(EventTopController));
        SceneTable.Inactive("HEvent", "Canvas/H04");
        Scene("XAProfile", typeof(ProfileController));
        Scene("XBShop", typeof(ShopController));
        OnLoad("XBShop", () =>
        {
            ShopController shop = GameObject.Find("Canvas").GetComponent<ShopController>();
            shop.Shikin = Legal("Shikin");
            shop.Tokushou = Legal("Tokushou");
        });
        Scene("XCItemBox", typeof(ItemBoxController));
        Scene("XDAvatarList", typeof(AvatrerListController));
        Scene("XEAlbum", typeof(AlbumController));
        Scene("XIMyPageBackground", typeof(MyPageBackgroundController));
        Scene("XI02MyPageAR", typeof(ARController));
        Scene("DebugAvatarSelect", typeof(DebugSetAvatar));
        Scene("TutorialMovie", typeof(TutorialMovieController));
        // Prefab contents, keyed by the Resources path: the side menu that the header opens; the puzzle data
        // that DPuzzle fills and D03PuzzleGameScene reads (it must survive the load); the load screen's canvas;
        // the tutorial guide's default pointer anchor; the option modal, whose backup reads the profile on its own object.
        Add("Common/Prefabs/B11_Menu", "", typeof(MenuController));
        // the news modal (opened from the side menu): its detail pane holds the web view that shows a topic's body
        Add("Common/Prefabs/Modal/B02", "detailrect/WebView", typeof(UniWebView));
        Add("Common/Prefabs/Manager/PuzzleDataController", "", typeof(PuzzleDataController), typeof(DontDestoryGameobjectInDebug));
        Add("Common/Prefabs/Load", "LoadCanvas", typeof(Canvas));
        Add("Common/Prefabs/TutorialView", "KuroImageAnchor");
        Add("Common/Prefabs/Modal/XF01", "", typeof(OptionTopController), typeof(ProfileController));
        // the support modals' tabs: terms, policy, rights
        foreach (string modal in new[] { "XH01", "XH02" })
        {
            ContactController contact = Resources.Load<ContactController>("Common/Prefabs/Modal/" + modal);
            contact.tos = Legal("Terms");
            contact.policy = Legal("Policy");
            contact.rights = Legal("Rights");
        }
    }

    public static void Main()
    {
        Register();
        SceneManager.LoadScene("A00Opening");
        EngineLoop.Frame();
        ConsoleRunner.Run(Console.In, Console.Out);
    }
}
