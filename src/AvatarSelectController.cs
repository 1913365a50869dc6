/*
 * Drives the avatar (skill) screen: a menu page, a deck coordination page, and one shared list
 * page used for enhancing, evolving, selling and browsing cards. Every entry point first refreshes
 * the deck data held by the AvatarAPI singleton, then swaps pages with ChangePage's fade, and each
 * list is rebuilt from that cached response. Enhance and evolution go from a list button to a
 * material picker modal (C12), which recomputes cost and preview on every toggle, then to a
 * confirmation modal (C13), a server call, a staging animation and a result modal; selling skips
 * the picker. Successful operations mark consumed entries isDeleted and rebuild the list in reload
 * mode, while TutorialIndex threads a scripted tutorial through these handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class AvatarSelectController : MonoBehaviour {
	/// <summary>
	/// Mode for the C11 list. It picks the title, which entries are filtered out, whether icons are
	/// toggles (sell) or buttons, and what a tap does.
	/// </summary>
	public enum SelectType{
		enhance, evolution, sell, skilllist, cardlist
	}
	/// <summary>
	/// C01 is the menu page shown at start and after returning to top; page transitions in this
	/// class move away from it.
	/// </summary>
	[SerializeField]
	private RectTransform C01;
	/// <summary>
	/// C03 is the coordination page with one tab per deck set; its TabController's onChange is
	/// assigned in Start and reassigned in IInitializeC03a.
	/// </summary>
	[SerializeField]
	private RectTransform C03;
	/// <summary>
	/// C11 is the shared list page. Its "Tab/Content" children 0–4 hold the lists for categories
	/// 1–5, and several methods walk them by that index.
	/// </summary>
	[SerializeField]
	private RectTransform C11;
	/// <summary>
	/// C10 is only deactivated in Start.
	/// </summary>
	[SerializeField]
	private RectTransform C10;
	/// <summary>
	/// C13 is the confirmation modal reused for every enhance, evolution and sale; ShowC13Modal
	/// clears and refills it each time.
	/// </summary>
	[SerializeField]
	private RectTransform C13;

	/// <summary>
	/// Root of the evolution staging scene; IEvolutionAvatar activates it and EvoStaging_End
	/// deactivates it.
	/// </summary>
	public GameObject C14;

	public GameObject prefab_StatusElement;
	public GameObject prefab_C12;
	public GameObject prefab_C08;

	/// <summary>
	/// Holds the most recently created material picker. ShowC12Modal overwrites it on each open,
	/// and the enhance and evolution success paths hide whatever it points to.
	/// </summary>
	public Transform C12;

	private Rect canvasrect;

	/// <summary>
	/// Indexed by avatar_attribute_id in IEvolutionAvatar, so it needs an entry at every attribute
	/// id an evolving avatar can have.
	/// </summary>
	public GameObject[] prefabEvoAnimObjs;
	/// <summary>
	/// Evolution staging materials. IEvolutionAvatar blanks all four with alphazeroTexture, then
	/// gives only the still pair the before and after textures when a card image exists.
	/// </summary>
	public Material evoBeforeIconMaterial;
	public Material evoAfterIconMaterial;
	public Material evoBeforeStillMaterial;
	public Material evoAfterStillMaterial;
	public Texture alphazeroTexture;

	public GameObject prefab_EnhanceStaging;

	/// <summary>
	/// Pages for the how-to modal shown the first time the enhance or evolution list opens outside
	/// the tutorial.
	/// </summary>
	public List<Modal.TextAndImageTabModal.ModalContent> howto_enhance;
	public List<Modal.TextAndImageTabModal.ModalContent> howto_evolution;

	/// <summary>
	/// Set by UpdateAvatarDeckAPI from the coroutine's last value; most other code reads the API
	/// singleton's own result_AvatarDeck instead.
	/// </summary>
	public AvatarAPI.AvatarDeckAPI result_AvatarDeck;
    public GameObject AvatarButtonElement;
    public GameObject AvatarToggleElement;

    /// <summary>
    /// evocounts holds, per material avatar id, how many more owned copies ShowC12Modal may
    /// preselect; counts is the running tally used to sort owned copies. Both are rebuilt for each
    /// evolution picker.
    /// </summary>
    private Dictionary<int, int> evocounts;
    private Dictionary<int, int> counts;
    /// <summary>
    /// Heart cost from the last UpdateC12Modal run. The picker's OK handler passes it negated to
    /// ShowC13Modal, which shows its absolute value.
    /// </summary>
    private int heartcost;
    /// <summary>
    /// Last evolution response; the staging callback reads result.response.me from it after the
    /// background fade.
    /// </summary>
    public AvatarAPI.AvatarEvolution result;
    /// <summary>
    /// Spawned evolution animation, destroyed by EvoStaging_End once the white mask fades out
    /// again.
    /// </summary>
    private GameObject evoanimobj;
    /// <summary>
    /// Before and after states stored by IEvolutionAvatar for EvoStaging_End, which runs later from
    /// the animation's end event.
    /// </summary>
    private AvatarAPI.UserAvatar baseAvatar;
    private AvatarAPI.UserAvatar newAvatar;
    /// <summary>
    /// Tutorial step. ShowTutorial acts on 0, 1, 3 and 4; value 2 means waiting for the coordinate
    /// modal to close.
    /// </summary>
    private int TutorialIndex;

	// Use this for initialization
	void Start () {
        // Masks the screen, shows only C01 with every page reset to its anchor, starts the deck
        // fetch (which fades back in), then Initialize may jump straight to another page based on
        // the saved scene.
        SceneDirector.Mask();
        canvasrect = GameObject.Find("Canvas").GetComponent<RectTransform>().rect;

        // Only the menu page starts active; the other pages are turned on by ChangePage.
        C01.gameObject.SetActive(true);
        C03.gameObject.SetActive(false);
        C11.gameObject.SetActive(false);
        C01.anchoredPosition = Vector2.zero;
        C03.anchoredPosition = Vector2.zero;
        C11.anchoredPosition = Vector2.zero;
        C10.gameObject.SetActive(false);
        C13.gameObject.SetActive(false);
        C13.gameObject.SetActive(false);

        C14.gameObject.SetActive(false);

        // Runs alongside Initialize below; the entry paths Initialize picks start a fetch of their
        // own as well.
        StartCoroutine(UpdateAvatarDeckAPI());

        // Baseline tab handler that only relabels the set name; IInitializeC03a replaces it with
        // one that also builds deck graphics.
        C03.Find("Tab").GetComponent<TabController>().onChange = () => {
            OnChangeC03Tab();
        };

        Initialize();
	}

	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Runs the fetch coroutine to completion and takes its final yielded value as the response.
    /// The header then reads me from the singleton's cached result, and the fade-in lifts the mask
    /// set by Start or an entry path.
    /// </summary>
    private IEnumerator UpdateAvatarDeckAPI(){
        var col = AvatarAPI.GetAPI().IGetAvatarDeck();
        yield return StartCoroutine(col);
        result_AvatarDeck = (AvatarAPI.AvatarDeckAPI)col.Current;
        HeaderController.UpdateValues(AvatarAPI.GetAPI().result_AvatarDeck.response.me);
        SceneDirector.FadeIn();

        // TutorialIndex stays 0 until step 0's next action runs, so each fetch finished before
        // then shows step 0.
        if(TutorialManager.IsPlaying && TutorialIndex == 0) {
            ShowTutorial();
        }
    }

	/// <summary>
	/// Restores the page from the number of the saved scene: "03" opens coordination, "11" enhance,
	/// "16" evolution and "25" sell; any other value records this screen as scene "C-01". Every
	/// route except sell masks the screen first.
	/// </summary>
	private void Initialize(){
		switch(SceneDirector.GetCurrentScene().number){
		case "03": SceneDirector.Mask(); OnClickC01Coodinate(); break;
		case "11": SceneDirector.Mask(); OnClickC01Enhance(); break;
		case "16": SceneDirector.Mask(); OnClickC01Evolution(); break;
		case "25": OnClickC01SellAvatar(); break;
		default: SceneDirector.SaveCurrentScene(new SceneDirector.Scene("C-01")); break;
		}
	}

	//ページ遷移
	public void ChangePage(RectTransform from, RectTransform to){
        // The pages are swapped only while the screen is faded out, and both are reset to anchor
        // zero so no earlier offset carries over. Tutorial step 1 is shown only after a
        // menu-to-coordination move, once the fade-in ends.
        SceneDirector.FadeOut(() => {
            from.gameObject.SetActive(false);
            to.gameObject.SetActive(true);
            from.anchoredPosition = new Vector2(0, 0);
            to.anchoredPosition = new Vector2(0, 0);
            SceneDirector.FadeIn(() => {
                if(TutorialManager.IsPlaying && TutorialIndex == 1 && from == C01 && to == C03) {
                    ShowTutorial();
                }
            });
        }, true);
	}

	/// <summary>
	/// When the previous scene is recorded as "C-01" or "C", it returns to this screen's menu
	/// through OnClickTop; any other value loads that previous scene.
	/// </summary>
	public void OnClickC03Back(){
        if(SceneDirector.GetPrevScene().ToString() == "C-01" || SceneDirector.GetPrevScene().ToString() == "C"){
            OnClickTop();
        }else{
            SceneDirector.LoadPrevScene();
        }
	}

	//TOPボタン押下：シーン戻し
	public void OnClickTop(){
        // The page reset runs only from ShowPageMoveCancelModal's callback; inside it the scene is
        // saved as "C-01" at once, while the fade-out is still running.
        SceneDirector.ShowPageMoveCancelModal(() => {
            SceneDirector.FadeOut(() => {
                C01.gameObject.SetActive(true);
                C03.gameObject.SetActive(false);
                C11.gameObject.SetActive(false);
                SceneDirector.FadeIn();
            }, true);

            SceneDirector.SaveCurrentScene(new SceneDirector.Scene("C-01"));
        });
	}

	public void OnClickC01Coodinate(){
		StartCoroutine(IOnClickC01Coodinate());
	}

	/// <summary>
	/// Refreshes the deck first so the coordination page is built from current data;
	/// IInitializeC03a then runs alongside the fade started by ChangePage.
	/// </summary>
	public IEnumerator IOnClickC01Coodinate(){
        yield return StartCoroutine(UpdateAvatarDeckAPI());
		StartCoroutine(IInitializeC03a());
		ChangePage(C01, C03);
	}

	public void OnClickC01Enhance(){
		StartCoroutine(IOnClickC01Enhance());
	}

	/// <summary>
	/// Same refresh-then-build pattern; isReload false resets each list's scroll position to the
	/// top.
	/// </summary>
	public IEnumerator IOnClickC01Enhance(){
        yield return StartCoroutine(UpdateAvatarDeckAPI());
		StartCoroutine(InitializeAvatarSelect(SelectType.enhance, false));
		ChangePage(C01, C11);
	}

	public void OnClickC01Evolution(){
		StartCoroutine(IOnClickC01Evolution());
	}

	/// <summary>
	/// Here the page change starts before the list rebuild; both start in the same frame, and the
	/// list fills in over later frames because it yields per icon.
	/// </summary>
	public IEnumerator IOnClickC01Evolution(){
        yield return StartCoroutine(UpdateAvatarDeckAPI());
		ChangePage(C01, C11);
		StartCoroutine(InitializeAvatarSelect(SelectType.evolution, false));
	}

	/// <summary>
	/// The card and skill lists use the data from the last fetch without refreshing it.
	/// </summary>
	public void OnClickC01CardList(){
		StartCoroutine(InitializeAvatarSelect(SelectType.cardlist, false));
		ChangePage(C01, C11);
	}

	public void OnClickC01AvatarList(){
		StartCoroutine(InitializeAvatarSelect(SelectType.skilllist, false));
		ChangePage(C01, C11);
	}

	/// <summary>
	/// Closet expansion is handled entirely by the modal loaded from Resources.
	/// </summary>
	public void OnClickC01ClosetExpansion(){
		Modal.ExpandClosetController modal = ((GameObject)Object.Instantiate(Resources.Load("Common/Prefabs/Modal/C02"))).GetComponent<Modal.ExpandClosetController>();
        modal.Initialize();
	}

	public void OnClickC01SellAvatar(){
        StartCoroutine(IOnClickC01SellAvatar());
	}

    public IEnumerator IOnClickC01SellAvatar(){
        yield return StartCoroutine(UpdateAvatarDeckAPI());
        ChangePage(C01, C11);
        StartCoroutine(InitializeAvatarSelect(SelectType.sell, false));
    }

    public void OnClickC01Back(){
        SceneDirector.ShowHomeScene();
    }

    /// <summary>
    /// Builds the coordination page: selects tab 0, downloads the background, and labels each tab
    /// "セット" plus its 1-based number. The avatarloaded flags are captured by the tab handler, so a
    /// set's graphic is built only on the first visit to its tab.
    /// </summary>
    private IEnumerator IInitializeC03a(){
        // The loading screen counts one step for the background and one per deck set; with three
        // sets the count is 4, matched by one AddProgress before the loop and one per pass.
        int count = AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck.Length + 1;
        LoadScreenController load = LoadScreenController.Show(count);

        C03.Find("Tab").GetComponent<TabController>().currentTabIndex = 0;
        StartCoroutine(C03.Find("Tab").GetComponent<TabController>().ISetTabPosition());

        AvatarAPI.ResponseAvatarDeckAPI result = AvatarAPI.GetAPI().result_AvatarDeck.response;
        DownloadManager.GetManager().GetTexture(C03.Find("Tab/AvatarsMask/BackgroundMask/Image").GetComponent<Image>(), "Background", result.avatar_bg, "");


        load.AddProgress();
        yield return null;

        // Shared by every closure made in the loop, so the handler that survives sees flags set
        // from any visit.
        bool[] avatarloaded = new bool[AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck.Length];

        for(int i = 0; i < AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck.Length; i++){
            // Tab buttons are addressed by child index, so "Tab/Buttons/Tabs" needs at least as
            // many children as there are deck sets.
            C03.Find("Tab/Buttons/Tabs").GetChild(i).Find("Text").GetComponent<Text>().text = "セット" + (i + 1);
            // The handler is replaced on every pass, and the last one stays; it also updates the
            // set name as Start's handler does. Each set's graphic is built only once, the first
            // time its tab is shown.
            C03.Find("Tab").GetComponent<TabController>().onChange = () => {
                OnChangeC03Tab();
                int index = C03.Find("Tab").GetComponent<TabController>().currentTabIndex;
                if(!avatarloaded[index]){
                    StartCoroutine(UpdateAvatarGraphic(C03.Find("Tab/AvatarsMask/Avatars").GetChild(index).transform, result.user_deck[index], result.user_avatar, result.avatar, result.avatar_layer));
                    avatarloaded[index] = true;
                }
            };

            load.AddProgress();
            yield return null;
        }

        load.Hide();
    }

	/// <summary>
	/// Opens the clothing picker for one category on the current set. On OK the modal writes its
	/// choice into the cached deck response, the page-move flag is raised and only this set's
	/// graphic is redrawn; OK and cancel both advance the tutorial.
	/// </summary>
	public void OnClickC03CoordinateButton(int categoryID){
        int decknum = C03.Find("Tab").GetComponent<TabController>().currentTabIndex;

        List<AvatarAPI.UserAvatar> useravatars = new List<AvatarAPI.UserAvatar>();
        // Collects owned avatars of the requested category; entries with no avatar data are left
        // out.
        foreach(AvatarAPI.UserAvatar ur in AvatarAPI.GetAPI().result_AvatarDeck.response.user_avatar){
            if(ur.avatar != null && categoryID.Equals(ur.avatar.avatar_category_id)){
                useravatars.Add(ur);
            }
        }

        Modal.CoordinateController coordinatectrl = ((GameObject)Object.Instantiate(Resources.Load("Common/Prefabs/Modal/C05"))).GetComponent<Modal.CoordinateController>();
        coordinatectrl.Initialize("着替え", "OK", "キャンセル", () => {
            AvatarAPI.ResponseAvatarDeckAPI result = AvatarAPI.GetAPI().result_AvatarDeck.response;
            // Raised when the coordination changes; OnClickC03SaveCoordinate lowers it again.
            SceneDirector.PageMoveCancelFlag = true;
            coordinatectrl.SetCoordinate(result);

            // decknum was captured when the modal opened, so the redraw targets that set even if
            // the tab has changed since.
            StartCoroutine(UpdateAvatarGraphic(C03.Find("Tab/AvatarsMask/Avatars").GetChild(decknum), result.user_deck[decknum], result.user_avatar, result.avatar, result.avatar_layer));

            TutorialOnCloseCoordinate();
        }, () => {
            TutorialOnCloseCoordinate();
        }, decknum, categoryID, AvatarAPI.GetAPI().result_AvatarDeck.response);

    }

    /// <summary>
    /// Moves to tutorial step 3, the save hint, whatever the modal's outcome.
    /// </summary>
    private void TutorialOnCloseCoordinate() {
        if(TutorialManager.IsPlaying) {
            Debug.Log("coordinatectrl");
            TutorialIndex = 3;
            ShowTutorial();
        }
    }

	//アバター表示ボタン押下
	public void OnC03ClickGacha(){
        SceneDirector.ShowGachaScene();
	}

    /// <summary>
    /// Analytics are recorded only outside the tutorial. The page-move flag is cleared right away,
    /// before the save request finishes.
    /// </summary>
    public void OnClickC03SaveCoordinate(){
        if(!TutorialManager.IsPlaying) {
            Debug.Log("<color=orange>ReproTracked:着替保存</color>");
            Repro.Track("スキル_【タップ】着替え_スキルセット保存");
            Repro.SetIntUserProfile("経験有無_着せ替え", 1);
        }
        StartCoroutine(IOnClickC03SaveCoordinate());
        SceneDirector.PageMoveCancelFlag = false;
	}

    /// <summary>
    /// The save is sent with the whole user_deck array. Its completion callback goes to
    /// ShowTutorial, which returns at once outside the tutorial and otherwise shows step 4.
    /// </summary>
    private IEnumerator IOnClickC03SaveCoordinate(){
        IEnumerator col = AvatarAPI.GetAPI().IGetAvatarDeckSave(AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck, () => {
            ShowTutorial();
        });
        yield return StartCoroutine(col);
    }

    public void OnClickC03EnlargeAvatar(){
        int number = C03.Find("Tab").GetComponent<TabController>().currentTabIndex;
    }

    /// <summary>
    /// Opens a text input prefilled with the current tab label. On OK the name is written into the
    /// cached user_deck entry and the tab label, then OnChangeC03Tab refreshes the set-name text;
    /// nothing is sent until the next save.
    /// </summary>
    public void OnClickC03ChangeName(){
        int index = C03.Find("Tab").GetComponent<TabController>().currentTabIndex;
        Modal.InputDialog inputdialog = ((GameObject)Object.Instantiate(Resources.Load("Common/Prefabs/Modal/Y03ab"))).GetComponent<Modal.InputDialog>();
        inputdialog.Initialize("セット名称の変更", "セットを変更します。", "OK", "キャンセル", () => {
            string setname = inputdialog.inputfield.text;
            AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck[index].name = setname;
            C03.Find("Tab/Tabs").GetChild(index).transform.Find("Text").GetComponent<Text>().text = setname;
            OnChangeC03Tab();
        }, null, C03.Find("Tab/Tabs").GetChild(index).transform.Find("Text").GetComponent<Text>().text, 1);
    }
        
    /// <summary>
    /// Shows "セット" with the 1-based index of the selected tab, so index 0 shows "セット1".
    /// </summary>
    public void OnChangeC03Tab(){
        int decknum = C03.Find("Tab").GetComponent<TabController>().currentTabIndex;
        C03.Find("Tab/AvatarsMask/SetName/Text").GetComponent<Text>().text = "セット" + (decknum + 1);
    }

    //ステータス確認ボタン押下
    public void OnClickC03ShowStatus(){
        // Lists every skill of the five avatars in the selected set at their current levels. Old
        // rows are destroyed except the NoSkill placeholder, which is shown only when no slot
        // yields a skill.
        int decknumber = C03.Find("Tab").GetComponent<TabController>().currentTabIndex;

        Modal.ModalController modal = Instantiate(prefab_C08).GetComponent<Modal.ModalController>();
        modal.Initialize("ステータス確認", "OK", null);

        Transform status = modal.transform.Find("Modal/Scroll View/Viewport/Content");
        foreach (Transform child in status) {
            if (child.gameObject.name != "NoSkill") {
                Destroy(child.gameObject);
            }
        }

        int skillCount = 0;
        // The deck keeps its five slots as separate fields, so the switch maps the loop counter to
        // user_avatar_id_1 through user_avatar_id_5.
        for (int i = 1; i <= 5; i++) {
            string id = "";
            switch (i) {
            case 1:
                id = AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck[decknumber].user_avatar_id_1; break;
            case 2:
                id = AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck[decknumber].user_avatar_id_2; break;
            case 3:
                id = AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck[decknumber].user_avatar_id_3; break;
            case 4:
                id = AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck[decknumber].user_avatar_id_4; break;
            case 5:
                id = AvatarAPI.GetAPI().result_AvatarDeck.response.user_deck[decknumber].user_avatar_id_5; break;
            }

            AvatarAPI.UserAvatar ua = AvatarAPI.GetAPI().GetUserAvatarByUserAvatarId(id, AvatarAPI.GetAPI().result_AvatarDeck.response.user_avatar);
            // An empty or unknown slot id finds no avatar and adds no rows.
            if (ua != null) {
                List<AvatarAPI.AvatarSkill> skills = ua.avatar.GetSkillDatas(ua.level, AvatarAPI.GetAPI().result_AvatarDeck.response);
                for (int j = 0; j < skills.Count; j++) {
                    skillCount++;
                    GameObject e = Instantiate(prefab_StatusElement);
                    // active_flag 1 marks a tap skill; any other value a base skill.
                    string typestring = (skills[j].active_flag == 1 ? "[タップスキル] " : "[ベーススキル] ");

                    e.transform.Find("Title").GetComponent<Text>().text = typestring + skills[j].name;
                    // The {value} placeholder takes the value formatted with the skill's own
                    // format string, so value 1.5 with format "0.0" becomes "1.5".
                    e.transform.Find("Detail/Text").GetComponent<Text>().text = skills[j].description.Replace("{value}", skills[j].value.ToString(skills[j].format));
                    e.transform.SetParent(status);
                    e.transform.localScale = new Vector3(1, 1, 1);
                }
            }
        }
        modal.transform.Find("Modal/Scroll View/Viewport/Content/NoSkill").gameObject.SetActive(skillCount == 0);
    }

    private void InitializeStatusCheck(int decknum){
    }

    /// <summary>
    /// Wraps the avatar image builder so it can be started as one coroutine, with scale 1.
    /// </summary>
    private IEnumerator UpdateAvatarGraphic(Transform root, AvatarAPI.UserDeck deck, AvatarAPI.UserAvatar[] userAvatars, AvatarAPI.Avatar[] avatars, AvatarAPI.AvatarLayer[] layers){
        yield return StartCoroutine(AvatarImageCreator.GetManager().CreateAvatarsImage(root, deck, userAvatars, avatars, layers, null, new Vector2(1,1)));
    }

	//強化進化売却処理
	private IEnumerator InitializeAvatarSelect(SelectType type, bool isReload){
        // Rebuilds the C11 list for one mode: the sell footer and button show only for sell, the
        // title follows the mode, and card-list mode hides tabs and footer. Each of the five
        // category lists is cleared and refilled one icon per frame, and a second after that the
        // first-run how-to modal may appear.
        Text title = C11.Find("Title/Text").GetComponent<Text>();
        C11.Find("Tab/Inner/SellFP").gameObject.SetActive(type == SelectType.sell);
        C11.Find("Button_Sell").gameObject.SetActive(type == SelectType.sell);
        C11.Find("Tab/Inner/SellFP/Text").GetComponent<Text>().text = "+ " + 0;

        switch(type){
        case SelectType.enhance: title.text = "スキル強化"; break;
        case SelectType.evolution: title.text = "スキル進化"; break;
        case SelectType.sell: UpdateSellUI(); title.text = "スキル売却"; break;
        case SelectType.skilllist: title.text = "スキルリスト"; break;
        case SelectType.cardlist: title.text = "カードリスト"; break;
        default: Debug.LogError("Unknown Type: " + type); break;
        }

        TabController tabctrl = C11.Find("Tab").GetComponent<TabController>();
		tabctrl.transform.Find("Tabs").GetComponent<GridLayoutGroup>();

        // Resets the list to the first tab before the rebuild.
        tabctrl.OnClickTab(0);
        int categoryid = C11.Find("Tab").GetComponent<TabController>().currentTabIndex;

		AvatarAPI.ResponseAvatarDeckAPI deck = AvatarAPI.GetAPI().result_AvatarDeck.response;

        bool cardlistmode = type == SelectType.cardlist;
		C11.Find("Tab/Tabs").gameObject.SetActive(!cardlistmode);
		C11.Find("Tab/Inner").gameObject.SetActive(!cardlistmode);
		GridLayoutGroup grid = C11.Find("Tab/Content").GetChild(0).Find("Scroll View/Viewport/Content").GetComponent<GridLayoutGroup>();
		// Card-list mode uses three 380-unit columns in the first grid; every other mode uses four
		// 276.56-unit columns.
		grid.cellSize = cardlistmode ? new Vector2(380, 380) : new Vector2(276.56f, 276.56f);
		grid.constraintCount = cardlistmode ? 3 : 4;

		// The counter shows GetAvatarCount over the capacity, for example "37/100".
		C11.Find("Tab/Inner/Count/Value/Text").GetComponent<Text>().text = GetAvatarCount(deck.user_avatar) + "/" + AvatarAPI.GetAPI().result_AvatarDeck.response.me.avatar_capacity;
        Debug.Log("<color=orange>ReproTracked:カード獲得数</color>");
        Repro.SetIntUserProfile("ユーザ情報_カード獲得数", GetAvatarCount(deck.user_avatar));

        // The loop counter is the category id, and its list is child i-1 of "Tab/Content".
        for(int i = 1; i <= 5; i++){
            Transform root = C11.Find("Tab/Content").GetChild(i - 1).Find("Scroll View/Viewport/Content");
            // On a reload the scroll position is kept so the list doesn't jump after an operation.
            if(!isReload){
                C11.Find("Tab/Content").GetChild(i - 1).Find("Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
            }

			// Old icons are only queued for destruction and stay in the hierarchy until the end of
			// the frame.
			foreach (Transform child in root) {
				Destroy(child.gameObject);
			}

            foreach(AvatarAPI.UserAvatar useravatar in deck.user_avatar){
                // Category filter first, then per-mode exclusions, where continue inside a case
                // skips this avatar entirely.
                if(!IsNotIconCreateable(useravatar, i)){
                    switch(type){
                    case SelectType.enhance:
                        // Rank 0 and category 6 are excluded from enhance, evolution and sell;
                        // enhance also skips type 4 and evolution type 3.
                        if(useravatar.avatar.avatar_rank_id == 0 || useravatar.avatar.avatar_category_id == 6 || useravatar.avatar.avatar_type_id == 4){
                            continue;
                        }
                        break;
                    case SelectType.evolution:
                        if(useravatar.avatar.avatar_rank_id == 0 || useravatar.avatar.avatar_category_id == 6 || useravatar.avatar.avatar_type_id == 3){
                            continue;
                        }
                        break;
                    case SelectType.sell:
                        if(useravatar.avatar.avatar_rank_id == 0 || useravatar.avatar.avatar_category_id == 6){
                            continue;
                        }
                        break;
                    case SelectType.cardlist:
                        // The card list shows only category 1, and further below drops any whose
                        // card file id is 0.
                        if(useravatar.avatar.avatar_category_id != 1){
                            continue;
                        }
                        break;
                    }

                    GameObject element;
                    if(type == SelectType.sell){
                        element = Instantiate(AvatarToggleElement);
                    }else{
                        element = Instantiate(AvatarButtonElement);
                    }
                    // The page fades its hidden icons in when it is shown; on a reload it is already shown,
                    // so the new icons show at once.
                    element.gameObject.SetActive(isReload);
                    element.transform.SetParent(root);
                    element.transform.localScale = new Vector3(1, 1, 1);
                    SEController.AttachSEEmitter(element.transform);

                    UserAvatarElement elementcomp = element.AddComponent<UserAvatarElement>();
                    elementcomp.userAvatar = useravatar;
                    elementcomp.UpdateIconElement();

                    if(type == SelectType.sell){
                        Toggle toggle = element.transform.GetComponent<Toggle>();
                        toggle.onValueChanged.RemoveAllListeners();
                        // Locked or equipped avatars are shown but can't be toggled for sale;
                        // every toggle change recomputes the sale total.
                        toggle.interactable = useravatar.lock_flag == 0 && useravatar.equip_flag == 0;
                        toggle.GetComponent<Toggle>().onValueChanged.AddListener((bool isOn) => {
                            UpdateSellUI();
                        });

                        UserAvatarElement elementcomp2 = element.AddComponent<UserAvatarElement>();
                        elementcomp2.userAvatar = useravatar;
                        elementcomp2.UpdateIconElement();

                    }else if(type == SelectType.enhance || type == SelectType.evolution){
                        Button button = element.transform.GetComponent<Button>();
                        button.interactable = useravatar.lock_flag == 0 && useravatar.equip_flag == 0;
                        button.onClick.RemoveAllListeners();

                        // Evolution is blocked when the avatar has no evolution entries or an even
                        // rank id; enhance is blocked at max level. Example: rank id 3 with
                        // evolution entries stays tappable, rank id 4 does not.
                        if ((type == SelectType.evolution && 
                            (useravatar.avatar.evolution == null || useravatar.avatar.evolution.Length == 0 || (useravatar.avatar.avatar_rank_id % 2) == 0)) ||
                            (type == SelectType.enhance && useravatar.level == useravatar.avatar.max_level)) {
                            button.GetComponent<Button>().interactable = false;
                        } else {
                            button.GetComponent<Button>().interactable = true;
                            // The closure captures this pass's avatar and opens the material
                            // picker for it, in evolution mode or not.
                            button.GetComponent<Button>().onClick.AddListener(() => {
                                switch (type) {
                                case SelectType.enhance:
                                    StartCoroutine(ShowC12Modal(useravatar, deck, false)); 
                                    break;
                                case SelectType.evolution:
                                    StartCoroutine(ShowC12Modal(useravatar, deck, true)); 
                                    break;
                                }
                            });
                        }
                    }else{
                        var button = element.transform.GetComponent<Button>();
                        button.onClick.RemoveAllListeners();
                        // An avatar without a card file is removed from the card list; continue
                        // also skips this element's per-frame yield.
                        if(type == SelectType.cardlist && useravatar.avatar.file_id_card == 0){
                            Destroy(button.gameObject);
                            continue;
                        }
                        button.GetComponent<Button>().onClick.AddListener(() => {
                            // The skill list opens the detail modal, whose callback re-reads
                            // lock_flag to refresh this icon's lock badge.
                            if(type == SelectType.skilllist){
                                var cardDetail = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y11ab")).GetComponent<Modal.CardDetailController>();
                                cardDetail.Initialize(useravatar.avatar, useravatar, deck, () => {
                                //ロック表示状態更新
                                button.transform.Find("Lock").gameObject.SetActive(useravatar.lock_flag == 1);
                            });
                            }else{
                                // The card list opens the still image by its card file id.
                                Modal.StillModalController modal = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/StillModal")).GetComponent<Modal.StillModalController>();
                                modal.Initialize("" + useravatar.avatar.file_id_card);
                            }
                        });
                    }
                    // Yields once per built icon so long lists spread over several frames.
                    yield return null;
                }
            }
        }
        yield return new WaitForSeconds(1f);

        if(!TutorialManager.IsPlaying) {
            // The PlayerPrefs flag is set before the modal opens, so each how-to shows once per
            // install even if closed at once.
            if (type == SelectType.enhance && PlayerPrefs.GetInt("HowToReadEnhance", 0) == 0) {
                PlayerPrefs.SetInt("HowToReadEnhance", 1);
                Modal.TextAndImageTabModal modal = Modal.ModalController.CreateModalObject("TextAndImageTabModal").GetComponent<Modal.TextAndImageTabModal>();
                modal.Initialize(howto_enhance);
            }
            if (type == SelectType.evolution && PlayerPrefs.GetInt("HowToReadEvolution", 0) == 0) {
                PlayerPrefs.SetInt("HowToReadEvolution", 1);
                Modal.TextAndImageTabModal modal = Modal.ModalController.CreateModalObject("TextAndImageTabModal").GetComponent<Modal.TextAndImageTabModal>();
                modal.Initialize(howto_evolution);
            }
        }
    }

    /// <summary>
    /// Gathers every toggled, undeleted entry from all five lists and prices them with GetFPValue
    /// before the confirmation.
    /// </summary>
    public void OnClickSellButton(){
        List<AvatarAPI.UserAvatar> sellavatars = new List<AvatarAPI.UserAvatar>();
        for(int i = 1; i <= 5; i++){
            Transform root = C11.Find("Tab/Content").GetChild(i - 1).Find("Scroll View/Viewport/Content");
            sellavatars.AddRange(GetSelectingUserElements(root));
        }
        int fp = GetFPValue(sellavatars, AvatarAPI.GetAPI().result_AvatarDeck.response);

        ShowC13Modal(SelectType.sell, null, sellavatars, fp);
    }

	/// <summary>
	/// Builds a new picker for baseAvatar. Owned avatars become toggles; each change reruns
	/// UpdateC12Modal with the current selection, and OK hands that selection and the last cost to
	/// ShowC13Modal. In evolution mode only required materials are listed, the needed copies are
	/// preselected, and missing copies show as disabled "x N" tiles.
	/// </summary>
	private IEnumerator ShowC12Modal(AvatarAPI.UserAvatar baseAvatar, AvatarAPI.ResponseAvatarDeckAPI deck, bool isEvolution){
		C12 = Object.Instantiate(prefab_C12).GetComponent<Modal.ModalController>().transform;
        // The tab strip is hidden for evolution, where every material goes to the first page.
        C12.transform.Find("Modal/Tab/Tabs").gameObject.SetActive(!isEvolution);

        Transform[] contents = new Transform[]{
            C12.transform.Find("Modal/Tab/Content").GetChild(0).Find("Viewport/Content"),
            C12.transform.Find("Modal/Tab/Content").GetChild(1).Find("Viewport/Content")
        };

        Modal.ModalController modalctrl = C12.GetComponent<Modal.ModalController>();
        modalctrl.Initialize(isEvolution ? "スキル進化選択" : "スキル強化選択", "OK", "キャンセル", () =>{
            List<AvatarAPI.UserAvatar> selectedAvatars = GetSelectingUserElements(contents);
            ShowC13Modal(isEvolution ? SelectType.evolution : SelectType.enhance, baseAvatar, selectedAvatars, -heartcost);
        }, null, true);
        modalctrl.leaveModalWhenClose = false;

        Image c12icon = C12.transform.Find("Modal/Status/Thumbnail").GetComponent<Image>();
        // A downloaded icon is cached on the shared avatar model, so later views reuse it.
        if(baseAvatar.avatar.sprite == null){
            DownloadManager.GetManager().GetTexture(c12icon, "AvatarIcon", baseAvatar.avatar.file_id_icon + "", "", () => {
                baseAvatar.avatar.sprite = c12icon.sprite;
            });
        }else{
            c12icon.sprite = baseAvatar.avatar.sprite;
        }

        // Cleared so the first preview shows no requirement text left from an earlier picker.
        evoText = "";
		// First preview with no selection, so level and cost come from baseAvatar alone.
		UpdateC12Modal(C12.transform, baseAvatar, null, isEvolution);
        C12.transform.Find("Modal/Status/Name/Text").GetComponent<Text>().text = baseAvatar.avatar.name + "\n" + AvatarAPI.GetAttributeName(baseAvatar.avatar.avatar_attribute_id);

		C12.transform.Find("Modal/Status/Status/Level/Old").GetComponent<Text>().text = baseAvatar.level.ToString().PadLeft(3, ' ');


        foreach (Transform content in contents) {
            content.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
            foreach (Transform child in content) {
                Destroy(child.gameObject);
            }
        }

        // Both maps start at each material's required quantity.
        if(isEvolution) {
            evocounts = new Dictionary<int, int>();
            counts = new Dictionary<int, int>();
            foreach(AvatarAPI.Evolution evo in baseAvatar.avatar.evolution) {
                evocounts[evo.avatar_id_material] = evo.quantity;
                counts[evo.avatar_id_material] = evo.quantity;
            }
        }
        List<AvatarAPI.UserAvatar> avatars = new List<AvatarAPI.UserAvatar>();
        // Orders owned avatars for evolution: for a material id, type-1 copies go to the front,
        // further copies go right after them while the remaining need is zero or more, and surplus
        // copies go last. Example: need 2, owning three non-type-1 copies: the first two are
        // inserted at the type-1 boundary, the second ahead of the first, and the third is
        // appended.
        if(isEvolution) {
            int blankcount = 0;
            for(int i = 0; i < deck.user_avatar.Length; i++) {
                AvatarAPI.UserAvatar useravatar = deck.user_avatar[i];
                if(counts.ContainsKey(useravatar.avatar_id)) {
                    counts[useravatar.avatar_id]--;
                    if(useravatar.avatar.avatar_type_id == 1) {
                        blankcount++;
                        avatars.Insert(0, useravatar);
                    } else if(0 <= counts[useravatar.avatar_id]) {
                        avatars.Insert(blankcount, useravatar);
                    } else {
                        avatars.Add(useravatar);
                    }
                } else {
                    avatars.Add(useravatar);
                }
            }
        }else{
            avatars.AddRange(deck.user_avatar);
        }

		foreach(AvatarAPI.UserAvatar useravatar in avatars){
            // Skips entries IsNotIconCreateable rejects with the category check off (-1), the base
            // avatar itself, rank 0, category 6 and, in enhance mode, type 4.
            if(IsNotIconCreateable(useravatar, -1) || baseAvatar.id == useravatar.id || 
               useravatar.avatar.avatar_rank_id == 0 || useravatar.avatar.avatar_category_id == 6 || 
				    (!isEvolution && useravatar.avatar.avatar_type_id == 4)){
                continue;
            }
            // Evolution lists only avatars whose id is a required material.
            if(isEvolution && !evocounts.ContainsKey(useravatar.avatar_id)){
                continue;
            }

			// In enhance mode types 3 and 4 go to the second page and all others to the first;
			// type 4 was already skipped above, so the second page holds type 3.
			Transform content = 
                isEvolution ? (evocounts.ContainsKey(useravatar.avatar_id) ? contents[0] : null) :
				useravatar.avatar.avatar_type_id == 3 || useravatar.avatar.avatar_type_id == 4 ? contents[1] : contents[0];

			if (content == null) {
				yield break;
			}
			GameObject element = Instantiate(AvatarToggleElement);
			element.transform.SetParent(content);
			element.transform.localScale = new Vector3(1, 1, 1);
			element.transform.localPosition = Vector2.zero;
            Toggle toggle = element.transform.GetComponent<Toggle>();
            toggle.interactable = useravatar.lock_flag == 0 && useravatar.equip_flag == 0;
            SEController.AttachSEEmitter(toggle.transform);


			toggle.onValueChanged.RemoveAllListeners();
			// The listener is attached before isOn is set below, so each preselection also
			// refreshes the preview.
			toggle.onValueChanged.AddListener((bool isOn) => {
                List<AvatarAPI.UserAvatar> selectedAvatars = GetSelectingUserElements(contents);
                UpdateC12Modal(C12.transform, baseAvatar, selectedAvatars, isEvolution);
			});

            UserAvatarElement elementcomp = element.AddComponent<UserAvatarElement>();
            elementcomp.userAvatar = useravatar;
            elementcomp.UpdateIconElement();

            // Preselects up to the required quantity per material, taking selectable copies in
            // list order, so the ordering above decides which copies are picked.
            if (isEvolution && evocounts.ContainsKey(useravatar.avatar_id) && 0 < evocounts[useravatar.avatar_id] 
                && toggle.interactable) {
                evocounts[useravatar.avatar_id]--;
                toggle.isOn = true;
            }

			yield return null;
		}

        // For each material the user owns fewer copies of than needed, a disabled tile shows the
        // shortfall; need 3 and own 1 gives "x2". These tiles carry no UserAvatarElement, so the
        // selection helpers ignore them.
        if(isEvolution){
            foreach(AvatarAPI.Evolution evo in baseAvatar.avatar.evolution){
                Transform content = contents[0];

                if (content == null) {
                    yield break;
                }
                AvatarAPI.Avatar evoAvatar = AvatarAPI.GetAPI().GetAvatarByAvatarID(evo.avatar_id_material, deck.avatar);
                int userAvatarCount = 0;
                foreach(AvatarAPI.UserAvatar ur in deck.user_avatar){
                    if(ur.avatar_id == evo.avatar_id_material){
                        userAvatarCount++;
                    }
                }
                if(0 < evo.quantity - userAvatarCount){
                    GameObject element = Instantiate(AvatarToggleElement);
                    element.transform.Find("Level").GetComponent<Text>().text = "<size=48>x</size><b>" + (evo.quantity - userAvatarCount) + "</b>";
                    element.transform.SetParent(content);
                    element.transform.localScale = new Vector3(1, 1, 1);
                    element.transform.localPosition = Vector2.zero;
                    element.name = evoAvatar != null ? evoAvatar.name : "unknown";
                    Image image = element.transform.GetComponent<Image>();
                    if(evoAvatar == null) {
                        DownloadManager.GetManager().GetTexture(image, "AvatarIcon", evo.file_id_icon + "", "");
                    } else if(evoAvatar.sprite == null) {
                        DownloadManager.GetManager().GetTexture(image, "AvatarIcon", evoAvatar.file_id_icon + "", "", () => {
                            evoAvatar.sprite = image.sprite;
                        });
                    } else {
                        image.sprite = evoAvatar.sprite;
                    }
                    Toggle toggle = element.transform.GetComponent<Toggle>();
                    toggle.interactable = false;
                    SEController.AttachSEEmitter(toggle.transform);

                    yield return null;
                }
            }
            // Each UpdateC12Modal run rebuilds evoText from scratch, so this trim lasts only until
            // the next toggle.
            evoText = evoText.Trim();
        }
	}

    /// <summary>
    /// True means the entry gets no icon: null or deleted entries, missing avatar data, a category
    /// other than categoryID when categoryID is 0 or more, and types 0 and 2. Passing -1 turns the
    /// category check off.
    /// </summary>
    private bool IsNotIconCreateable(AvatarAPI.UserAvatar useravatar, int categoryID){
        if(useravatar == null || useravatar.isDeleted || useravatar.avatar == null) {
            return true;
        }
        if(0 <= categoryID && useravatar.avatar.avatar_category_id != categoryID) {
            return true;
        }
        return useravatar.avatar.avatar_type_id == 2 || useravatar.avatar.avatar_type_id == 0;
    }

	/// <summary>
	/// Recomputes the picker preview for the current selection and enables OK only when every check
	/// passes. Evolution needs each material selected in exactly its required quantity and writes a
	/// "selected / needed / owned" line per material to evoText; enhance needs at least one
	/// selection. Both need enough hearts, and each skill line shows its old value and its value at
	/// the predicted level.
	/// </summary>
	private void UpdateC12Modal(Transform C12, AvatarAPI.UserAvatar baseAvatar, List<AvatarAPI.UserAvatar> selectedAvatars, bool isEvolution){
        AvatarAPI.ResponseAvatarDeckAPI deck = AvatarAPI.GetAPI().result_AvatarDeck.response;

        Transform content = C12.transform.Find("Modal/Scroll View/Viewport/Content");
        bool canAccept = true;

        string newcost = "";
        if(isEvolution){
            bool evoavatar_ok = true;
            evoText = "";
            // A base avatar without evolution entries can never be accepted in evolution mode.
            if(baseAvatar.avatar.evolution != null && baseAvatar.avatar.evolution.Length != 0) {
                foreach (AvatarAPI.Evolution child in baseAvatar.avatar.evolution) {
                    int selectedCount = 0;
                    if (selectedAvatars != null) {
                        foreach (AvatarAPI.UserAvatar user in selectedAvatars) {
                            if (user.avatar.id == child.avatar_id_material) {
                                selectedCount++;
                            }
                        }
                    }
                    // An exact match is required, so selecting more copies than needed also blocks
                    // OK.
                    if (child.quantity != selectedCount) {
                        evoavatar_ok = false;
                    }
                    AvatarAPI.Avatar evo = AvatarAPI.GetAPI().GetAvatarByAvatarID(child.avatar_id_material, deck.avatar);
                    int userAvatarCount = 0;
                    foreach (AvatarAPI.UserAvatar ur in deck.user_avatar) {
                        if (ur.avatar_id == child.avatar_id_material) {
                            userAvatarCount++;
                        }
                    }
                    string evoAvatarName;
                    if(evo != null) {
                        evoAvatarName = evo.name;
                    } else {
                        evoAvatarName = child.name;
                    }
                    // Names are padded with full-width spaces to 13 characters so the columns line
                    // up; counts are right-aligned to two characters and shown in orange when
                    // selected differs from needed or owned is short.
                    evoText += "・" + evoAvatarName.PadRight(13, '　') + "  ";
                    if (child.quantity != selectedCount) {
                        evoText += "<color=orange>";
                    }
                    evoText += selectedCount.ToString().PadLeft(2, ' ');
                    if (child.quantity != selectedCount) {
                        evoText += "</color>";
                    }
                    evoText += " /";
                    evoText += child.quantity.ToString().PadLeft(2, ' ');
                    evoText += " /";
                    if (userAvatarCount < child.quantity) {
                        evoText += "<color=orange>";
                    }
                    evoText += userAvatarCount.ToString().PadLeft(2, ' ');
                    if (userAvatarCount < child.quantity) {
                        evoText += "</color>";
                    }
                    evoText += "\n";
                }
            } else {
                evoavatar_ok = false;
            }
            canAccept &= evoavatar_ok;
        }

		int newLevel = 1;
		int exp = baseAvatar.exp;

		int oldEXP = AvatarAPI.GetAvatarEXPBaseByLevel(baseAvatar, baseAvatar.level, deck);
		int newEXP = AvatarAPI.GetAvatarEXPBaseByLevel(baseAvatar, baseAvatar.level + 1, deck);

        float getExp = 0;
        float cost = 0f;
        AvatarAPI.Avatar newAvatarModel = baseAvatar.avatar;
        if(isEvolution) {
            // The new model is the avatar_id_evolution target, and the loop stops at the first
            // level whose next-level threshold exceeds the base's current exp. If the target isn't
            // in the deck's avatar list, the preview keeps the current model and level.
            newAvatarModel = AvatarAPI.GetAPI().GetAvatarByAvatarID(baseAvatar.avatar.avatar_id_evolution, result_AvatarDeck.response.avatar);
            if(newAvatarModel != null) {
                newLevel = 1;
                for(; newLevel <= newAvatarModel.max_level; newLevel++) {
                    newEXP = AvatarAPI.GetAvatarEXPBaseByLevel(newAvatarModel, newLevel + 1, result_AvatarDeck.response);
                    if(baseAvatar.exp < newEXP) {
                        break;
                    }
                }
            } else {
                newAvatarModel = baseAvatar.avatar;
                newLevel = baseAvatar.level;
                Debug.LogWarning("No Evolution Avatar: baseAvatarID = " + baseAvatar.avatar_id + ", evoavatarid = " + baseAvatar.avatar.avatar_id_evolution);
            }
            // Evolution cost is the base avatar's fixed evolution_heart, independent of the
            // selection.
            cost = baseAvatar.avatar.evolution_heart;
        } else {
            int oldmax = AvatarAPI.GetAvatarEXPBaseByLevel(baseAvatar, baseAvatar.avatar.max_level, deck);
            int baseexp = baseAvatar.exp;
            if(selectedAvatars != null){
                // With a non-null selection at least one material is needed; the first preview
                // passes null and skips this check.
                canAccept &= 1 <= selectedAvatars.Count;
                foreach(AvatarAPI.UserAvatar ur in selectedAvatars){
                    float getForAvatar = AvatarAPI.GetEXPOnEnhance(baseAvatar, ur, deck);
                    getExp += getForAvatar;
                }

                int max = AvatarAPI.GetAvatarEXPBaseByLevel(baseAvatar, baseAvatar.avatar.max_level, deck);
                // Gained exp is clamped to what reaches max level. Example: exp 900, max-level
                // threshold 1000, materials worth 300: 900 + 300 - 1000 = 200 > 0, so getExp
                // becomes 100.
                getExp = baseAvatar.exp + getExp - max > 0 ? max - baseAvatar.exp : getExp;

                cost = AvatarAPI.GetFPCostOfEnhance(baseAvatar, getExp, baseAvatar.level, deck);
                // No exp gained means no cost.
                if(getExp == 0) {
                    cost = 0;
                }
            }

            exp += (int)getExp;

            // Walks up from the current level while the new total reaches the next threshold,
            // stopping at max_level. Example: level 5, total 1200, level-6 threshold 1100, level-7
            // threshold 1300 gives level 6.
            newLevel = baseAvatar.level;
            for(; newLevel < baseAvatar.avatar.max_level; newLevel++){
                newEXP = AvatarAPI.GetAvatarEXPBaseByLevel(baseAvatar, newLevel + 1, deck);
                if(exp < newEXP) {
                    break;
                }
            }
            int nrexp = AvatarAPI.GetAvatarEXPBaseByLevel(baseAvatar, newLevel, deck);
        }


        // Stored for the picker's OK handler; a negative remainder disables OK and is shown in
        // red.
        heartcost = (int)cost;
        int aftercount = HeaderController.me.heart - heartcost;
        canAccept &= 0 <= aftercount;
        
        newcost = string.IsNullOrEmpty(evoText) ? "" : "進化には以下のスキルが必要です。(選択数/必要数/所持数)\n" + evoText + "\n";
        // Example: 500 hearts and cost 120 show "500 ▶ 380 (-120)"; a cost of 0 leaves out the
        // bracket.
        newcost += "ハートPtを消費します。\n　" + HeaderController.me.heart + " ▶ " + (0 <= aftercount ? "" + aftercount : "<color=#FF5D70>" + aftercount + "</color>") + (0 < heartcost ? " (-" + heartcost + ")" : "");

        //ステータスUI更新
        C12.transform.Find("Modal/Cost/Text").GetComponent<Text>().text = newcost;
        C12.transform.Find("Modal/Buttons/Button_Accept").GetComponent<Button>().interactable = canAccept;

        var skillString = "";
        List<AvatarAPI.AvatarSkill> baseavatarskills = new List<AvatarAPI.AvatarSkill>();
        baseavatarskills = baseAvatar.avatar.GetSkillDatas(baseAvatar.level, deck);
        List<float> oldvalues = new List<float>();
        foreach(AvatarAPI.AvatarSkill skill in baseavatarskills){
            oldvalues.Add(skill.value);
        }

        List<AvatarAPI.AvatarSkill> newavatarskills = new List<AvatarAPI.AvatarSkill>();
        newavatarskills = newAvatarModel.GetSkillDatas(newLevel, deck);
        // newavatarskills is read at the same index as the current list, so it must have at least
        // as many entries.
        for(int i = 0; i < baseavatarskills.Count; i++) {
            skillString += "<color=#60DADA>" + baseavatarskills[i].name + "</color>\n" + 
        		baseavatarskills[i].description.Replace("{value}", 
                oldvalues[i].ToString(baseavatarskills[i].format) + " → " + newavatarskills[i].value.ToString(newavatarskills[i].format)) + "\n\n";
        }

        UpdateStatusUI(C12.transform.Find("Modal/Status"), baseAvatar, baseAvatar.level, newLevel, baseAvatar.exp, (int)getExp, 
        	skillString.Trim(), deck);
    }

    /// <summary>
    /// Fills a status panel. Panels with an Old label show old and new level with the max, others
    /// show new/max; the gauge shows progress inside the new level.
    /// </summary>
    private void UpdateStatusUI(Transform statusTransform, AvatarAPI.UserAvatar userAvatar, int oldLevel, int newLevel, int exp, int getEXP, string status, AvatarAPI.ResponseAvatarDeckAPI result){
        statusTransform.Find("Thumbnail").GetComponent<Image>().sprite = userAvatar.avatar.sprite;
        statusTransform.Find("Name/Text").GetComponent<Text>().text = userAvatar.avatar.name + "\n" + AvatarAPI.GetAttributeName(userAvatar.avatar.avatar_attribute_id);
        if(statusTransform.Find("Status/Level/Old") != null){
            statusTransform.Find("Status/Level/Old").GetComponent<Text>().text = oldLevel.ToString().PadLeft(3, ' ');
            statusTransform.Find("Status/Level/New").GetComponent<Text>().text = "<color=#FF5D70>" + newLevel.ToString().PadLeft(3, ' ') + "</color><size=30> / "+ userAvatar.avatar.max_level +"</size>";
        }else{
            statusTransform.Find("Status/Level/New").GetComponent<Text>().text = newLevel + "/<size=40>" + userAvatar.avatar.max_level + "</size>";
        }
        statusTransform.Find("Status/Image/Scroll View/Viewport/Content/Value").GetComponent<Text>().text = status;

        // Example: exp 400 and gain 150 give "獲得EXP: " then "550 (+150)" right-aligned to 14
        // characters; with no gain only the total follows "EXP: ".
        string expString = (0 < getEXP ? "獲得EXP: " : "EXP: ") + ((exp + getEXP) + (0 < getEXP ? " (+" + getEXP + ")" : "")).ToString().PadLeft(14, ' ');
        statusTransform.Find("Status/EXP/Text").GetComponent<Text>().text = expString;

        int start = AvatarAPI.GetAvatarEXPBaseByLevel(userAvatar, newLevel, result);
        int end = AvatarAPI.GetAvatarEXPBaseByLevel(userAvatar, newLevel + 1, result);

        float ratio;
        if(newLevel < userAvatar.avatar.max_level){
            // Example: the new level starts at 500, the next at 700, total 600, so the gauge is
            // 0.5; at max level it is full.
            ratio = (exp + getEXP - start) / (float)(end - start);
        }else{
            ratio = 1;
        }
        statusTransform.Find("Status/EXP/Gauge/Background/Fill").GetComponent<Image>().fillAmount = ratio;
    }

    /// <summary>
    /// Recomputes the sale total across all five lists; Sell is enabled only with at least one
    /// selection.
    /// </summary>
    private void UpdateSellUI(){
        List<AvatarAPI.UserAvatar> sellavatars = new List<AvatarAPI.UserAvatar>();
        for(int i = 1; i <= 5; i++){
            Transform root = C11.Find("Tab/Content").GetChild(i - 1).Find("Scroll View/Viewport/Content");
            sellavatars.AddRange(GetSelectingUserElements(root));
        }
        int fp = GetFPValue(sellavatars, AvatarAPI.GetAPI().result_AvatarDeck.response);
        C11.Find("Tab/Inner/SellFP/Text").GetComponent<Text>().text = "+ " + fp;
        C11.Find("Button_Sell").GetComponent<Button>().interactable = 1 <= sellavatars.Count;
    }

    /// <summary>
    /// Refills the shared confirmation modal with one plain Image per selected avatar, a title,
    /// message and heart label by mode, and the absolute fp value. Accept runs the matching
    /// operation, asking once more for enhance or sale when any selected avatar is SR or SSR;
    /// evolution never asks.
    /// </summary>
    private void ShowC13Modal(SelectType type, AvatarAPI.UserAvatar baseAvatar, List<AvatarAPI.UserAvatar> selectedAvatars, int fp){
        C13.Find("Modal/Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        foreach(Transform child in C13.Find("Modal/Scroll View/Viewport/Content").transform){
            Destroy(child.gameObject);
        }
        foreach(AvatarAPI.UserAvatar useravatar in selectedAvatars){
            GameObject resultElement = new GameObject(useravatar.avatar.name);
            resultElement.transform.SetParent(C13.Find("Modal/Scroll View/Viewport/Content").transform);
            resultElement.transform.localScale = new Vector3(1, 1, 1);
            Vector3 scale = resultElement.transform.localScale;
            scale.z = 0;
            resultElement.transform.localScale = scale;
            Image image = resultElement.AddComponent<Image>();

            if(useravatar.avatar.sprite == null){
                DownloadManager.GetManager().GetTexture(image, "AvatarIcon", useravatar.avatar.file_id_icon + "", "", () => {
                    useravatar.avatar.sprite = image.sprite;
                });
            }else{
                image.sprite = useravatar.avatar.sprite;
            }
        }

        Text t = C13.Find("Modal/Title").GetComponent<Text>();
        Text m = C13.Find("Modal/Text").GetComponent<Text>();
        Text mc = C13.Find("Modal/Result/Heart/Text").GetComponent<Text>();

        switch(type){
        case SelectType.enhance:
            mc.text = "消費";
            t.text = "強化選択確認";
            m.text = "以下のスキルと" + Mathf.Abs(fp) + "ハートPt消費して強化します。\n※選択したスキルはなくなります。";
            break;
        case SelectType.evolution:
            mc.text = "消費";
            t.text = "進化選択確認";
            m.text = "以下のスキルと" + Mathf.Abs(fp) + "ハートPtを消費して進化します。\n※選択したスキルはなくなります。";
            break;
        case SelectType.sell:
            mc.text = "獲得";
            t.text = "売却内容確認";
            m.text = "以下のスキルを" + Mathf.Abs(fp) + "ハートPtで売却します。\n※選択したスキルはなくなります。";
            break;
        }
        C13.Find("Modal/Result/Text").GetComponent<Text>().text = "選択スキル <color=#ff5d70>" + "  " + selectedAvatars.Count + "</color> 個";
        C13.Find("Modal/Result/Heart/Value").GetComponent<Text>().text = "" + Mathf.Abs(fp);
        // The modal is reused, so old accept listeners are cleared before Initialize installs the
        // new action.
        C13.Find("Modal/Buttons/Button_Accept").GetComponent<Button>().onClick.RemoveAllListeners();

        bool isIncludeRare = false;
        foreach(AvatarAPI.UserAvatar ur in selectedAvatars){
            if(ur.avatar.IsRareSR() || ur.avatar.IsRareSSR()){
                isIncludeRare = true;
                break;
            }
        }

        C13.GetComponent<Modal.ModalController>().Initialize(null, "OK", "キャンセル", () => {
            switch(type){
            case SelectType.enhance:
                if(isIncludeRare){
                    Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y01a")).GetComponent<Modal.ModalController>().Initialize("消費するスキルの中にレア度の高いアバターが含まれています。本当に使用してもよろしいですか？", null, null, () => {
                        EnhanceAvatar(baseAvatar, selectedAvatars);
                    });
                }else{
                    EnhanceAvatar(baseAvatar, selectedAvatars);
                }
                break;
            case SelectType.evolution:
                EvolutionAvatar(baseAvatar, selectedAvatars);
                break;
            case SelectType.sell:
                if(isIncludeRare){
                    Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y01a")).GetComponent<Modal.ModalController>().Initialize("消費するスキルの中にレア度の高いアバターが含まれています。本当に売却してもよろしいですか？", null, null, () => {
                        SellAvatar(selectedAvatars);
                    });
                }else{
                    SellAvatar(selectedAvatars);
                }
                break;
            }
        });
    }

    private void EnhanceAvatar(AvatarAPI.UserAvatar baseAvatar, List<AvatarAPI.UserAvatar> userAvatars){
        StartCoroutine(IEnhanceAvatar(baseAvatar, userAvatars));
    }

    /// <summary>
    /// Sends the base id first, then each material id, and the retry callback reruns the whole
    /// operation. On success the base entry takes the server's exp and level, header and list
    /// refresh, and a full-canvas staging plays: mask in, modals hidden, mask out, result modal,
    /// and a banner only if the level rose.
    /// </summary>
    private IEnumerator IEnhanceAvatar(AvatarAPI.UserAvatar baseAvatar, List<AvatarAPI.UserAvatar> userAvatars){
        List<int> userAvatarIds = new List<int>();
        userAvatarIds.Add(baseAvatar.id);
        foreach(AvatarAPI.UserAvatar useravatar in userAvatars){
            userAvatarIds.Add(useravatar.id);
        }
        IEnumerator col = AvatarAPI.GetAPI().IAvatarGrow(userAvatarIds, () => {
            EnhanceAvatar(baseAvatar, userAvatars);
        });
        yield return StartCoroutine(col);

        // The outcome is read from a static field set by the API call, not from the coroutine's
        // value.
        if (AvatarAPI.result_avatargrow != null && AvatarAPI.result_avatargrow.status == (int)APIResponseStatus.Success) {
            AvatarAPI.ResponseAvatarGrow giveResults = AvatarAPI.result_avatargrow.response;
            //新しいアバターを取得して置き換える
            AvatarAPI.UserAvatar newAvatar = baseAvatar;
            // Kept from before the update so the banner check can compare levels.
            int beforeLevel = baseAvatar.level;
            newAvatar.exp = giveResults.exp_after;
            newAvatar.level = giveResults.level_after;
            baseAvatar = newAvatar;

            HeaderController.UpdateValues(giveResults.me);
            DeleteUserAvatarIcons(userAvatars);
            StartCoroutine(InitializeAvatarSelect(SelectType.enhance, true));
            GameObject stagingObj = Instantiate(prefab_EnhanceStaging);
            RectTransform stagingRect = stagingObj.GetComponent<RectTransform>();
            // Stretched over the whole canvas and placed last so it covers the page during the
            // fades.
            stagingRect.transform.SetParent(GameObject.Find("Canvas").transform);
            stagingRect.transform.localScale = new Vector3(1, 1, 1);
            stagingRect.offsetMax = Vector2.zero;
            stagingRect.offsetMin = Vector2.zero;
            stagingRect.transform.SetAsLastSibling();

            GameObject userAvatarObj = GetUserAvatarObjectById(baseAvatar);
            userAvatarObj.transform.Find("Level").GetComponent<Text>().text = AvatarAPI.GetAvatarLevelText(newAvatar.level, newAvatar.avatar.max_level);
            // The list button stays tappable only below max level.
            userAvatarObj.GetComponent<Button>().interactable = newAvatar.level < baseAvatar.avatar.max_level;

            Image maskimg = stagingObj.transform.Find("Mask").GetComponent<Image>();
            maskimg.color = new Color(1, 1, 1, 0);

            // Timeline: 0.5 s wait, 0.5 s fade to opaque, both modals hidden, 0.5 s wait, 0.5 s
            // fade out, then the result modal.
            maskimg.DOFade(1f, 0.5f).SetDelay(0.5f).OnComplete(() => {
                C12.GetComponent<Modal.ModalController>().HideModal();
                C13.GetComponent<Modal.ModalController>().HideModal();
                maskimg.DOFade(0f, 0.5f).SetDelay(0.5f).OnComplete(() => {
                    ShowResult(baseAvatar, newAvatar, false);
                    maskimg.raycastTarget = false;
                    stagingRect.transform.SetAsLastSibling();
                    Debug.Log(beforeLevel + " => " + newAvatar.level);
                    if (beforeLevel < newAvatar.level) {
                        RectTransform bannerRect = stagingObj.transform.Find("Banner").GetComponent<RectTransform>();
                        // The banner starts two canvas widths to the left, slides to centre in 0.5
                        // s, waits 1 s, slides two widths right in 0.5 s, and then the overlay is
                        // destroyed.
                        float x = GameObject.Find("Canvas").GetComponent<RectTransform>().rect.width * 2;
                        bannerRect.DOAnchorPosX(-x, 0);
                        bannerRect.gameObject.SetActive(true);
                        bannerRect.DOAnchorPosX(0, 0.5f).SetEase(Ease.OutSine).OnComplete(() => {
                            bannerRect.DOAnchorPosX(x, 0.5f).SetEase(Ease.InSine).SetDelay(1.0f).OnComplete(() => {
                                Destroy(stagingObj);
                            });
                        });
                    } else {
                        Destroy(stagingObj);
                    }
                });
            });

            Debug.Log("<color=orange>ReproTracked:スキル強化完了</color>");
            Repro.Track("スキル_【タップ】強化_スキル強化");
            Repro.SetIntUserProfile("経験有無_強化", 1);

        }
    }

    private void EvolutionAvatar(AvatarAPI.UserAvatar baseAvatar, List<AvatarAPI.UserAvatar> userAvatars) {
        StartCoroutine(IEvolutionAvatar(baseAvatar, userAvatars));
    }

    /// <summary>
    /// Same id order as enhance, after one frame's wait. On success the modals hide, touch input is
    /// blocked until the animation ends, the list icon switches to the evolved avatar, both
    /// textures download, and C14 plays the attribute's animation whose end event runs
    /// EvoStaging_End.
    /// </summary>
    private IEnumerator IEvolutionAvatar(AvatarAPI.UserAvatar baseAvatar, List<AvatarAPI.UserAvatar> userAvatars){
        List<int> userAvatarIds = new List<int>();
        userAvatarIds.Add(baseAvatar.id);
        foreach(AvatarAPI.UserAvatar useravatar in userAvatars){
            userAvatarIds.Add(useravatar.id);
        }
        yield return null;

        var col = AvatarAPI.GetAPI().IAvatarEvolution(userAvatarIds, () => {
            EvolutionAvatar(baseAvatar, userAvatars);
        });
        yield return StartCoroutine(col);
        // Unlike enhance and sell, the evolution outcome is taken from the coroutine's final
        // value.
        result = (AvatarAPI.AvatarEvolution)col.Current;

        if (result != null && result.status == (int)APIResponseStatus.Success) {
            C12.GetComponent<Modal.ModalController>().HideModal();
            C13.GetComponent<Modal.ModalController>().HideModal();
            // Blocks touches through the scene object TouchBlockMask; EvoStaging_End releases it.
            GameObject.Find("TouchBlockMask").GetComponent<Image>().raycastTarget = true;
            AvatarAPI.UserAvatar beforeAvatar = baseAvatar;

            AvatarAPI.UserAvatar newAvatar = result.response.user_avatar_evolution.GetUserAvatarData();
            // Prefers the cached model from the deck list and falls back to the one in the
            // response.
            AvatarAPI.Avatar avatarSettings = AvatarAPI.GetAPI().GetAvatarByAvatarID(newAvatar.avatar_id, AvatarAPI.GetAPI().result_AvatarDeck.response.avatar);
            if(avatarSettings == null){
                avatarSettings = result.response.user_avatar_evolution.GetAvatarData();
            }
            newAvatar.avatar = avatarSettings;

            GameObject userAvatarObj = GetUserAvatarObjectById(beforeAvatar);
            Debug.Log(beforeAvatar.avatar_id + ", " + newAvatar.avatar_id);
            UserAvatarElement userAvatarComp = userAvatarObj.GetComponent<UserAvatarElement>();
            userAvatarComp.userAvatar = newAvatar;
            userAvatarComp.GetComponent<Button>().interactable = false;
            DownloadManager.GetManager().GetTexture(userAvatarComp.GetComponent<Button>().image, "AvatarIcon", newAvatar.avatar.file_id_icon + "", "");
            userAvatarComp.UpdateIconElement();

            this.baseAvatar = beforeAvatar;
            this.newAvatar = newAvatar;
            // The evolved entry keeps the original user id, so later id lookups still find its
            // list icon.
            newAvatar.id = beforeAvatar.id; //usercardのIDは保持する

            string folder;
            string cardpath;
            string nextpath;
            // With a card file the still images are used for before and after; otherwise the
            // icons.
            if(beforeAvatar.avatar.file_id_card != 0){
                folder = "Still";
                cardpath = beforeAvatar.avatar.file_id_card + "";
                nextpath = newAvatar.avatar.file_id_card + "";
            }else{
                folder = "AvatarIcon";
                cardpath = beforeAvatar.avatar.file_id_icon + "";
                nextpath = newAvatar.avatar.file_id_icon + "";
            }
            IEnumerator col_before = DownloadManager.GetManager().IGetTexture(null, folder, cardpath, "", false, null);
            yield return StartCoroutine(col_before);
            Texture2D beforetex = (Texture2D)col_before.Current;
            IEnumerator col_next = DownloadManager.GetManager().IGetTexture(null, folder, nextpath, "", false, null);
            yield return StartCoroutine(col_next);
            Texture2D nexttex = (Texture2D)col_next.Current;

            // Every material starts blank, and only the still pair gets textures, only when a card
            // exists.
            evoBeforeIconMaterial.mainTexture = alphazeroTexture;
            evoBeforeStillMaterial.mainTexture = alphazeroTexture;
            evoAfterIconMaterial.mainTexture = alphazeroTexture;
            evoAfterStillMaterial.mainTexture = alphazeroTexture;

            if (beforeAvatar.avatar.file_id_card != 0) {
                evoBeforeStillMaterial.mainTexture = beforetex;
                evoAfterStillMaterial.mainTexture = nexttex;
            } else {
                evoBeforeStillMaterial.mainTexture = alphazeroTexture;
                evoAfterStillMaterial.mainTexture = alphazeroTexture;
            }

            C14.gameObject.SetActive(true);
			SpriteRenderer whitemask = C14.transform.Find("Overray").GetComponent<SpriteRenderer>();
            SpriteRenderer background = C14.transform.Find("Background").GetComponent<SpriteRenderer>();

            whitemask.color = new Color(1,1,1,0);
            background.color = new Color(1,1,1,0);
            // The background fades in over 1 s, then list rebuild and header update happen behind
            // it. The white mask is already at 0, so its 1 s fade acts as a delay before the
            // animation spawns.
            background.DOFade(1f, 1f).OnComplete(() => {
				DeleteUserAvatarIcons(userAvatars);
                StartCoroutine(InitializeAvatarSelect(SelectType.evolution, true));
                HeaderController.UpdateValues(result.response.me);

				whitemask.DOFade(0f, 1f).OnComplete(() => {
					evoanimobj = Instantiate(prefabEvoAnimObjs[baseAvatar.avatar.avatar_attribute_id]);
					evoanimobj.transform.SetParent(C14.transform);
					evoanimobj.GetComponent<Script_SpriteStudio6_Root>().FunctionPlayEnd += EvoStaging_End;
				});
            });

            Debug.Log("<color=orange>ReproTracked:スキル進化完了</color>");
            Repro.Track("スキル_【タップ】進化_スキル進化");
            Repro.SetIntUserProfile("経験有無_進化", 1);
        }
    }

	/// <summary>
	/// Runs when the animation ends: a 0.5 s white flash, then the result modal, the icon and
	/// baseAvatar field move to the evolved entry, staging hides, touches are released, and the
	/// flash fades out before the animation object is destroyed.
	/// </summary>
	public bool EvoStaging_End(Script_SpriteStudio6_Root InstanceRoot, GameObject ObjectControl) {
        SpriteRenderer whitemask = C14.transform.Find("Overray").GetComponent<SpriteRenderer>();
        whitemask.DOFade(1f, 0.5f).OnComplete(() => {
            ShowResult(baseAvatar, newAvatar, true);
            GetUserAvatarObjectById(baseAvatar).transform.GetComponent<UserAvatarElement>().userAvatar = newAvatar;
            baseAvatar = newAvatar;

            C14.gameObject.SetActive(false);
            GameObject.Find("TouchBlockMask").GetComponent<Image>().raycastTarget = false;
            C14.gameObject.SetActive(false);

            whitemask.DOFade(0f, 1f).OnComplete(() => {
                Destroy(evoanimobj);
            });
        });

        return true;
    }

    private void SellAvatar(List<AvatarAPI.UserAvatar> userAvatars){
        StartCoroutine(ISellAvatar(userAvatars));
    }

    /// <summary>
    /// On success the modal hides, a dialog shows the hearts gained, header and footer reset, sold
    /// icons are removed and the sell list is rebuilt in reload mode.
    /// </summary>
    private IEnumerator ISellAvatar(List<AvatarAPI.UserAvatar> userAvatars){
        List<int> useravatarids = new List<int>();
        foreach (AvatarAPI.UserAvatar useravatar in userAvatars) {
            useravatarids.Add(useravatar.id);
        }
        IEnumerator col = AvatarAPI.GetAPI().IAvatarSell(useravatarids, () => {
            SellAvatar(userAvatars);
        });
        yield return StartCoroutine(col);
        if (AvatarAPI.result_avatarsell != null && AvatarAPI.result_avatarsell.status == (int)APIResponseStatus.Success) {
            C13.GetComponent<Modal.ModalController>().HideModal();
            AvatarAPI.ResponseAvatarSell result = AvatarAPI.result_avatarsell.response;
            Modal.ParameterCheckDialog modal = Instantiate(Resources.Load("Common/Prefabs/Modal/Y02bc") as GameObject).GetComponent<Modal.ParameterCheckDialog>();
            modal.Initialize("スキルの売却が完了しました。", "獲得ハートPt " + result.heart, null, null);
            HeaderController.UpdateValues(result.me);
            C11.Find("Tab/Inner/SellFP/Text").GetComponent<Text>().text = "+ " + 0;
            DeleteUserAvatarIcons(userAvatars);
            StartCoroutine(InitializeAvatarSelect(SelectType.sell, true));
		}
    }

    /// <summary>
    /// Marks each entry deleted; the entries are shared, so the flag also hides them from counts,
    /// selection and later rebuilds. Matching icons are destroyed in all five lists, then the
    /// counter is recomputed; the id string is only logged.
    /// </summary>
    private void DeleteUserAvatarIcons(List<AvatarAPI.UserAvatar> deleteUserAvatars){
        string deletedIds = "";

        foreach(AvatarAPI.UserAvatar useravatar in deleteUserAvatars){
            useravatar.isDeleted = true;
            for(int i = 1; i <= 5; i++){
                Transform root = C11.Find("Tab/Content").GetChild(i - 1).Find("Scroll View/Viewport/Content");
                foreach(Transform child in root){
                    if (child.GetComponent<UserAvatarElement>() != null && child.GetComponent<UserAvatarElement>().userAvatar.id == useravatar.id) {
                        deletedIds += useravatar.id + ", ";
                        Destroy(child.gameObject);
                    }
                }
            }
        }
        Debug.Log("DeleteUserAvatarIcons: " + deletedIds);
        C11.Find("Tab/Inner/Count/Value/Text").GetComponent<Text>().text = GetAvatarCount(AvatarAPI.GetAPI().result_AvatarDeck.response.user_avatar) + "/" + AvatarAPI.GetAPI().result_AvatarDeck.response.me.avatar_capacity;
    }

    /// <summary>
    /// Returns the first icon, in category order, whose element holds the same user id, or null
    /// when none does.
    /// </summary>
    private GameObject GetUserAvatarObjectById(AvatarAPI.UserAvatar userAvatar){
        string foundIds = "";
        for (int i = 1; i <= 5; i++) {
            Transform root = C11.Find("Tab/Content").GetChild(i - 1).Find("Scroll View/Viewport/Content");
            foreach (Transform child in root) {
                if (child.GetComponent<UserAvatarElement>() != null && child.GetComponent<UserAvatarElement>().userAvatar.id == userAvatar.id) {
                    foundIds += userAvatar.id + ", ";
                    return child.gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Sum of per-avatar sale values; an empty list gives 0.
    /// </summary>
    private int GetFPValue(List<AvatarAPI.UserAvatar> useravatars, AvatarAPI.ResponseAvatarDeckAPI result){
        int total = 0;
        foreach (AvatarAPI.UserAvatar ur in useravatars){
            total += AvatarAPI.GetFPValueBySellAvatar(ur, result);
        }
        return total;
    }

    /// <summary>
    /// Counts live entries of type 1 in categories 1 to 5; a type-1 avatar in category 6, or a
    /// deleted one, is not counted.
    /// </summary>
    public int GetAvatarCount(AvatarAPI.UserAvatar[] userAvatars){
        int count = 0;
        foreach(AvatarAPI.UserAvatar useravatar in userAvatars){
            if(useravatar.avatar.avatar_type_id == 1 && 1 <= useravatar.avatar.avatar_category_id && useravatar.avatar.avatar_category_id <= 5 && !useravatar.isDeleted){
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Concatenates the selections of each content in array order.
    /// </summary>
    private List<AvatarAPI.UserAvatar> GetSelectingUserElements(Transform[] contents){
        List<AvatarAPI.UserAvatar> avatars = new List<AvatarAPI.UserAvatar>();
        foreach(Transform content in contents){
            avatars.AddRange(GetSelectingUserElements(content));
        }
        return avatars;
    }

    /// <summary>
    /// Only toggled-on children with a live UserAvatarElement count, so "x N" tiles and plain
    /// button icons are skipped.
    /// </summary>
    private List<AvatarAPI.UserAvatar> GetSelectingUserElements(Transform contents){
        List<AvatarAPI.UserAvatar> avatars = new List<AvatarAPI.UserAvatar>();
        foreach(Transform child in contents){
            if(child.GetComponent<UserAvatarElement>() != null && child.GetComponent<UserAvatarElement>().userAvatar != null && 
               !child.GetComponent<UserAvatarElement>().userAvatar.isDeleted &&
               child.GetComponent<Toggle>() != null && child.GetComponent<Toggle>().isOn){
                avatars.Add(child.GetComponent<UserAvatarElement>().userAvatar);
            }
        }
        return avatars;
    }

    /// <summary>
    /// Opens the detail modal for the new state. Its accept button returns to the menu and opens
    /// coordination; after an evolution, cancel returns and reopens the evolution list.
    /// </summary>
    public void ShowResult(AvatarAPI.UserAvatar oldAvatar, AvatarAPI.UserAvatar newAvatar, bool isEvolution){
        Modal.CardDetailController cardDetail = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y11ab")).GetComponent<Modal.CardDetailController>();
        cardDetail.acceptText = "着替える";
        cardDetail.acceptAction = () => {
            OnClickTop();
            OnClickC01Coodinate();
        };
        if(isEvolution){
            cardDetail.cancelAction = () => {
                OnClickTop();
                OnClickC01Evolution();
            };
        }
        cardDetail.Initialize(newAvatar.avatar, newAvatar, AvatarAPI.GetAPI().result_AvatarDeck.response);
    }

    /// <summary>
    /// Step 0 points at the coordinate button and opens coordination; step 1 points at the first
    /// set, moves to 2 at once and opens the category-1 picker; step 3 comes when that picker
    /// closes and points at save; step 4 follows the save and ends by sending the player home with
    /// the tutorial at the puzzle step. Step 2 shows nothing.
    /// </summary>
    private void ShowTutorial() {
        if(!TutorialManager.IsPlaying) {
            return;
        }
        switch(TutorialIndex) {
        case 0:
            TutorialView.Show("Button_Coordinate", "ここでセットすることができるんですね！", () => {
                OnClickC01Coodinate();
                TutorialIndex = 1;
            }, positionX: -1.5f, canvasname: "Canvas");
            break;
        case 1:
            TutorialView.Show("Card_C03ab", "一緒に出かける相手も選べますね", () => {
                OnClickC03CoordinateButton(1);
            }, positionX: 1.5f, canvasname: "Canvas");
            TutorialIndex = 2;
            break;
        case 3:
            TutorialView.Show("Button_Save_C03ab", positionX: 0f, canvasname: "Canvas", onNext: () => {
                OnClickC03SaveCoordinate();
                TutorialIndex = 4;
            });
            break;
        case 4:

            TutorialView.Show("", "忘れずに保存、ですね！", () => {
                TutorialView.Show("Button_Back", canvasname: "Canvas", onNext: () => {
                    TutorialManager.CurrentStep = TutorialManager.PuzzleStart;
                    SceneDirector.ShowHomeScene();
                });
            }, positionX: 0f, canvasname: "Canvas");

            break;
        }

    }


	/// <summary>
	/// Evolution requirement lines built by UpdateC12Modal for the cost text.
	/// </summary>
	private string evoText = "";

    // ========================  UserAvatarElement  ========================
    public class UserAvatarElement : MonoBehaviour{
		/// <summary>
		/// Set by the creator before UpdateIconElement; the selection helpers read it back, and
		/// icons without this component are never selected.
		/// </summary>
		public AvatarAPI.UserAvatar userAvatar;

		// Use this for initialization
		void Start () {
			// Start runs on a later frame than AddComponent, so userAvatar is already assigned
			// when the image loads.
			UpdateImage();
		}

        /// <summary>
        /// Names the object after the avatar, writes the level text, and shows the lock and equip
        /// badges when their flags equal 1.
        /// </summary>
        public void UpdateIconElement(){
            if (userAvatar.avatar != null) {
                name = userAvatar.avatar.name;
            } else {
                name = "unknown avatar";
            }
            transform.Find("Level").GetComponent<Text>().text = AvatarAPI.GetAvatarLevelText(userAvatar.level, userAvatar.avatar.max_level);
            transform.Find("Lock").gameObject.SetActive(userAvatar.lock_flag == 1);
            transform.Find("Equip").gameObject.SetActive(userAvatar.equip_flag == 1);
        }

        /// <summary>
        /// No avatar data means no image; a downloaded sprite is cached on the shared model for
        /// other icons of the same avatar.
        /// </summary>
        private void UpdateImage(){
            Image image = GetComponent<Image>();
            if(userAvatar.avatar == null)
                return;
            if(userAvatar.avatar.sprite == null){
                StartCoroutine(DownloadManager.GetManager().IGetTexture(image, "AvatarIcon", userAvatar.avatar.file_id_icon+"", "", () => {
                    userAvatar.avatar.sprite = image.sprite;
                }));
            }else{
                image.sprite = userAvatar.avatar.sprite;
            }
        }
	}
}
