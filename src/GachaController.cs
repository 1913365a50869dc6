/*
 * Builds the gacha screen from a server list of gacha pages, then runs a paid draw and its staged
 * reveal animation. Start fetches the list through IGetGachaList into result_gachaList, and IStart
 * turns each page into a banner tab with four buttons. Clicking a button goes through DoGacha's
 * confirmation to IGetGachaExecute, which downloads each drawn avatar's textures and hands them to
 * GachaStaging1. The reveal then runs as a chain of SpriteStudio animation end callbacks that
 * share the avatars, info, step and isGachaStaging fields. WhiteOut fades a full-screen mask and
 * swaps screens while it is opaque.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Linq;
using DG.Tweening;
using UnityEngine.Events;

/// <summary>
/// MonoBehaviour for the gacha scene. F01 holds the "GachaBanner" tab view, F02 holds the result
/// icons and copied buttons, and F03 holds the animation layers "Naderu", "Sleep", "Start", "Loop",
/// "Bring" and "End".
/// </summary>
public class GachaController : MonoBehaviour
{
    // -------------------------------------

    [SerializeField]
    private RectTransform F01;
    [SerializeField]
    private RectTransform F02;
    [SerializeField]
    private RectTransform F03;
    [SerializeField]
    private RectTransform F04;
    [SerializeField]
    private RectTransform F05;

    /// <summary>
    /// Serialized in the scene; no method here reads it.
    /// </summary>
    [SerializeField]
    private Button    detailbutton;

    /// <summary>
    /// Instantiated once per gacha page and parented under the tab view's "Contents"; it must
    /// contain "Banner/Image", "Buttons", "Remain" and "Remain/Text".
    /// </summary>
    public GameObject Prefab_GachaPage;
    /// <summary>
    /// Used for every slot whose gacha_button_type_id is not 1, including empty slots. Its clone
    /// name "GachaButton1(Clone)" is also the target the tutorial highlights.
    /// </summary>
    public GameObject Prefab_GachaButton1;
    /// <summary>
    /// Used only for slots whose gacha_button_type_id is 1.
    /// </summary>
    public GameObject Prefab_GachaButton2;
    public GameObject Prefab_Indicator;

    /// <summary>
    /// Indexed directly by gacha_button_type_id, so it needs an entry for every type id the server
    /// can send.
    /// </summary>
    public Sprite[] buttonImages;
   
    // Use this for initialization
    void Start()
    {
        // if we have mask controller, start sequence
        SceneDirector.Mask();
        // Scene setup is asynchronous: the mask goes up first, and IStart removes it with
        // SceneDirector.FadeIn only after all pages are built.
        StartCoroutine(IStart());

        // Tutorial Start
        TutorialManager.CurrentStep = TutorialManager.Gacha;
    }
 
    /// <summary>
    /// Coroutine that fetches the gacha list and builds one tab page plus one indicator per gacha
    /// page. It yields a frame per button slot so the loading bar can redraw. It finishes by
    /// refreshing the remaining-count labels, initializing the tabs and, in the tutorial, starting
    /// the next step.
    /// </summary>
    private IEnumerator IStart()
    {
        LoadScreenController load = null;

        {
            // On a network failure, APIManager calls this retry action, which runs Start again and
            // so starts a fresh IStart.
            IEnumerator col = IGetGachaList(() =>
            {
                Start();
            });
            yield return StartCoroutine(col);
        }
        // A null result means the fetch or JSON parse failed. A non-success status also lands
        // here, and both cases restart the whole coroutine from the fetch.
        if (result_gachaList == null || result_gachaList.status != (int)APIResponseStatus.Success)
        {
            StartCoroutine(IStart());
            yield break;
        }

        // The loading bar's total is sized at four units per page, matching the four button slots.
        load = LoadScreenController.Show(result_gachaList.response.gacha_page.Length * 4);

        // Updates the shared header values (HeaderController.me) from the list response. DoGacha
        // later reads these values for its balance checks.
        HeaderController.UpdateValues(result_gachaList.response.me);

        TabController tabctrl = F01.transform.Find("GachaBanner").GetComponent<TabController>();

        // Pages are appended in array order, so the child index under "Contents" equals the index
        // into gacha_page. UpdateGachaPageLimit and the detail/probability handlers rely on this.
        for (int i = 0; i < result_gachaList.response.gacha_page.Length; i++)
        {
            GachaPage page = result_gachaList.response.gacha_page[i];

            GameObject pageObj = Instantiate(Prefab_GachaPage);
            // The page object is named after the server page id. Other code in this class finds
            // pages by child index, not by name.
            pageObj.name = "" + page.id;
            pageObj.transform.SetParent(tabctrl.transform.Find("Contents"));
            pageObj.transform.localScale = new Vector3(1, 1, 1);

            GameObject indicatorObj = Instantiate(Prefab_Indicator);
            indicatorObj.transform.SetParent(tabctrl.transform.Find("Tabs").transform);
            indicatorObj.transform.localScale = new Vector3(1, 1, 1);
            indicatorObj.GetComponent<Image>().SetNativeSize();
            Vector3 indicatorPos = indicatorObj.GetComponent<RectTransform>().localPosition;
            // Resets z after reparenting so the indicator sits on the canvas plane.
            indicatorPos.z = 0;
            indicatorObj.GetComponent<RectTransform>().localPosition = indicatorPos;
            
            RectTransform rt = pageObj.GetComponent<RectTransform>();
            // Zero offsets stretch the page to fill its parent's anchors.
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            Image bannerImg = pageObj.transform.Find("Banner/Image").GetComponent<Image>();
            // Fetches the banner texture by file id into bannerImg through DownloadManager,
            // without waiting on it.
            DownloadManager.GetManager().GetTexture(bannerImg, "GachaBanner", "" + page.file_id, "");

            Transform buttons = pageObj.transform.Find("Buttons").transform;
            // Always creates exactly four buttons, one for each position 0 to 3, whether or not
            // the server defined a gacha for that position.
            for (int pos = 0; pos < 4; pos++)
            {
                load.AddProgress();
                yield return null;

                // Takes the first entry in page.gacha whose position equals the slot. Entries with
                // positions outside 0 to 3 are never shown, and duplicates after the first are
                // ignored.
                GachaInfo gachainfo = null;
                foreach (GachaInfo e in page.gacha)
                {
                    if (e.position == pos)
                    {
                        gachainfo = e;
                        break;
                    }
                }
                Button gachaButton;
                if (gachainfo != null && gachainfo.gacha_button_type_id == 1)
                {
                    // 10連ガチャボタン配置
                    gachaButton = Instantiate(Prefab_GachaButton2).GetComponent<Button>();
                }
                else
                {
                    // ２種類以上の1回ガチャボタン配置
                    gachaButton = Instantiate(Prefab_GachaButton1).GetComponent<Button>();
                }

                gachaButton.transform.SetParent(buttons);
                gachaButton.transform.localScale = new Vector3(1, 1, 1);

                if (gachainfo != null)
                {
                    // Stores the owning page id on the info object so GachaStaging1 can find the
                    // page whose play_count to increase after a draw.
                    gachainfo.GachaPageID = page.id;

                    // Names the button "pageId_gachaId", for example "12_305".
                    gachaButton.name = "" + gachainfo.GachaPageID + "_" + gachainfo.id;

                    // Button art is picked by type id, e.g. type 1 uses buttonImages[1].
                    gachaButton.GetComponent<Image>().sprite = this.buttonImages[gachainfo.gacha_button_type_id];

                    // The checks run in order ticket, diamond, premium diamond, FP, story points,
                    // and each match overwrites the previous text. If a gacha had both diamond 50
                    // and fp 200, the label would read as the FP cost.
                    string costtext = "";
                    if (0 < gachainfo.ticket)
                        costtext = "チケット " + gachainfo.ticket + "枚";
                    if (0 < gachainfo.diamond)
                        costtext = "ダイヤ " + gachainfo.diamond + "個";
                    if (0 < gachainfo.premium_diamond)
                        costtext = "有償ダイヤ " + gachainfo.premium_diamond + "個";
                    if (0 < gachainfo.fp)
                        costtext = gachainfo.fp + "FP";
                    if (0 < gachainfo.sp)
                        costtext = gachainfo.sp + "ストーリーPt";

                    gachaButton.transform.Find("Name").GetComponent<Text>().text = gachainfo.name;
                    gachaButton.transform.Find("Cost").GetComponent<Text>().text = costtext;

                    // The lambda captures this slot's gachainfo, a fresh local on every loop pass,
                    // so each button opens its own gacha.
                    gachaButton.onClick.AddListener(() =>
                    {
                        DoGacha(gachainfo);
                    });
                    
                }
                else
                {
                    // An empty slot keeps a placeholder button so the four-slot layout stays
                    // intact. It is made invisible and gets no click listener.
                    gachaButton.GetComponent<CanvasGroup>().alpha = 0;
                }
            }

            // add button se emitter
            SEController.AttachSEEmitter(buttons.transform);

            // One extra progress unit per finished page.
            load.AddProgress();
            yield return null;
        }

        // Must run after all pages exist, because it walks the "Contents" children by index.
        UpdateGachaPageLimit();

        // Called only after all pages and indicators are created, so the tab controller sees the
        // full set.
        tabctrl.InitializeTab();

        if (load != null)
        {
            load.Hide();
        }

        // display main UI
        SceneDirector.FadeIn();

        // チュートリアルの場合は次のステップを呼び出す
        if (TutorialManager.IsPlaying)
        {
            // Starts the tutorial's first gacha prompt once the screen is ready.
            DoNextTutorial();
        }
    }
    
    /// <summary>
    /// Refreshes each page's "Remain" label from result_gachaList. It is called after the build and
    /// again after every draw.
    /// </summary>
    private void UpdateGachaPageLimit()
    {
        // Children are matched to gacha_page by index, so the child count must not exceed the
        // array length.
        Transform contents = F01.transform.Find("GachaBanner/Contents");
        for (int i = 0; i < contents.transform.childCount; i++)
        {
            GachaPage page = result_gachaList.response.gacha_page[i];
            print(page.id + ", " + page.play_count + "/" + page.play_count_limit);
            // A play_count_limit of 0 means unlimited and hides the label.
            contents.GetChild(i).transform.Find("Remain").gameObject.SetActive(page.play_count_limit == 0 ? false : true);
            // Remaining plays are the limit minus the count, floored at 0. For example, limit 10
            // and count 12 give -2, which is shown as 0.
            int n = page.play_count_limit - page.play_count;
            if (n < 0)
            {
                n = 0;
            }
            contents.GetChild(i).transform.Find("Remain/Text").GetComponent<Text>().text = "あと " + n + "回";
        }
    }

    private void Update()
    {
    }

    // 表示ページの切り替えをおこないます
    /// <summary>
    /// ページ切り替え
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    public void ChangePage(RectTransform from, RectTransform to)
    {
        // Two-argument form; forwards with no after-fade action.
        ChangePage(from, to, null);
    }

    /// <summary>
    /// フィールド切り替えのメソッド
    /// </summary>
    /// <param name="from">切り替え前のフィールドを指定</param>
    /// <param name="to">切り替え後のフィールドを指定</param>
    /// <param name="afterFadeInAction">フェードイン直後に行いたい処理</param>
    public void ChangePage(RectTransform from, RectTransform to, UnityAction afterFadeInAction)
    {
    }

    /// <summary>
    /// Opens the description URL of the page on the currently selected tab in a web view modal. The
    /// tab index is used directly as the gacha_page index.
    /// </summary>
    public void OnClickGachaDetail()
    {
        int selectindex = F01.transform.Find("GachaBanner").gameObject.GetComponent<TabController>().currentTabIndex;
        string url = result_gachaList.response.gacha_page[selectindex].description;

        GameObject webViewModal = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/WebViewModal"));
        webViewModal.GetComponent<Modal.WebViewModalController>().Initialize(url);
    }
    
    /// <summary>
    /// Starts the history coroutine, which fetches the list again before showing it.
    /// </summary>
    public void OnClickGachaHistory()
    {
        StartCoroutine(IOnClickGachaHistory());
    }
    
    /// <summary>
    /// Builds the probability page URL from the selected page's server id and opens it in the same
    /// web view modal.
    /// </summary>
    public void OnClickGachaProbability()
    {
        int selectindex = F01.transform.Find("GachaBanner").gameObject.GetComponent<TabController>().currentTabIndex;
        int selectid = result_gachaList.response.gacha_page[selectindex].id;
        string url = "https://app.gacha-game.example/web/gacha_prob/?id=" + selectid;

        GameObject webViewModal = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/WebViewModal"));
        webViewModal.GetComponent<Modal.WebViewModalController>().Initialize(url);
    }
    
    /// <summary>
    /// Fetches a fresh gacha list and shows its log_gacha_text in a dialog. The fetch's retry
    /// action re-enters OnClickGachaHistory.
    /// </summary>
    public IEnumerator IOnClickGachaHistory()
    {
        IEnumerator col = IGetGachaList(() =>
        {
            OnClickGachaHistory();
        });
        // Yielding the enumerator runs IGetGachaList as a nested coroutine, so result_gachaList is
        // set before the check below.
        yield return col;
        // A failed fetch leaves the history to the retry, which starts its own flow.
        if (result_gachaList == null || result_gachaList.status != (int)APIResponseStatus.Success) yield break;
        
        // Overwrites result_gachaList as a side effect, so later page lookups use this newer list.
        Modal.ParameterCheckDialog dialog = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y02bcs")).GetComponent<Modal.ParameterCheckDialog>();
        dialog.Initialize("ガチャ履歴", result_gachaList.response.log_gacha_text, null, null);
    }

    // ------------------------------------------------


    [System.Serializable]
    public class GachaList : APIManager.ResponseBase
    {
        /// <summary>
        /// JSON-mapped response wrapper; status comes from APIManager.ResponseBase.
        /// </summary>
        public ResponseGachaList response;
    }

    [System.Serializable]
    public class ResponseGachaList
    {
        public APIManager.Me me;
        public GachaPage[] gacha_page;
        /// <summary>
        /// Preformatted history text shown as-is by IOnClickGachaHistory.
        /// </summary>
        public string log_gacha_text;
    }

    [System.Serializable]
    public class GachaPage
    {
        public int id;
        public int file_id;
        public string description;
        /// <summary>
        /// 0 means no limit, as read by UpdateGachaPageLimit.
        /// </summary>
        public int play_count_limit;
        /// <summary>
        /// Server count of plays. GachaStaging1 increases it locally after each draw until the next
        /// list fetch.
        /// </summary>
        public int play_count;
        /// <summary>
        /// Up to four entries are shown, matched to buttons by position.
        /// </summary>
        public GachaInfo[] gacha;
    }

    [System.Serializable]
    public class GachaInfo
    {
        public int id;

        public string name;
        /// <summary>
        /// Slot index 0 to 3 within its page.
        /// </summary>
        public int position;
        /// <summary>
        /// Chooses both the button prefab (1 uses the second prefab) and the index into
        /// buttonImages.
        /// </summary>
        public int gacha_button_type_id;
        public int fp;
        public int diamond;
        public int premium_diamond;
        public int ticket;
        public int sp;

        /// <summary>
        /// Filled on the client in IStart and excluded from JSON, so it is 0 right after parsing.
        /// </summary>
        [NonSerialized]
        public int GachaPageID;

        /// <summary>
        /// Debug text of the main fields, one per line; sp and GachaPageID are not included.
        /// </summary>
        public override string ToString()
        {
            string ret = "";
            ret += "id: " + id + "\n";
            ret += "name: " + name + "\n";
            ret += "position: " + position + "\n";
            ret += "gacha_button_type_id: " + gacha_button_type_id + "\n";
            ret += "fp: " + fp + "\n";
            ret += "diamond: " + diamond + "\n";
            ret += "premium_diamond: " + premium_diamond + "\n";
            ret += "ticket: " + ticket;

            return ret;
        }
    }

    /// <summary>
    /// Latest parsed list, shared by page building, detail links, draw bookkeeping and the
    /// tutorial. IGetGachaList sets it to null on failure.
    /// </summary>
    public GachaList result_gachaList;
    /// <summary>
    /// True only while a reveal is running. GachaStagingLoop and GachaStagingEnd check it so that a
    /// skip stops the chain and the end runs only once.
    /// </summary>
    private bool isGachaStaging;

    /// <summary>
    /// Shows either a confirmation dialog or a shortage notice for a gacha, based on the header's
    /// current balances. Confirming starts IGetGachaExecute.
    /// </summary>
    private void DoGacha(GachaInfo info)
    {
        bool pre_gacha_check = true;
        string description = "";
        string gachaCostDescription = "";

        // The preview uses the first positive cost in the order diamond, premium diamond, FP,
        // ticket, story points. For example, diamond 50 with a balance of 120 shows "120 → 70".
        if (0 < info.diamond)
        {
            description = "ダイヤ　" + HeaderController.me.diamond + " → " + (HeaderController.me.diamond - info.diamond);
            gachaCostDescription = "ダイヤ" + info.diamond + "個";
        }
        else if (0 < info.premium_diamond)
        {
            description = "有償ダイヤ　" + HeaderController.me.premium_diamond + " → " + (HeaderController.me.premium_diamond - info.premium_diamond);
            gachaCostDescription = "有償ダイヤ" + info.premium_diamond + "個";
        }
        else if (0 < info.fp)
        {
            description = "FP　" + HeaderController.me.fp + " → " + (HeaderController.me.fp - info.fp);
            gachaCostDescription = info.fp + "FP";
        }
        else if (0 < info.ticket)
        {
            description = "チケット　" + HeaderController.me.ticket + " → " + (HeaderController.me.ticket - info.ticket);
            gachaCostDescription = "チケット" + info.ticket + "枚";
        }
        else if (0 < info.sp)
        {
            description = "ストーリーPt　" + HeaderController.me.sp + " → " + (HeaderController.me.sp - info.sp);
            gachaCostDescription = info.sp + "ストーリーPt";
        }
        else
        {
            // A gacha with no positive cost still gets a confirmation, with a no-cost message and
            // an error log.
            description = "消費するポイント等はありません。";
            Debug.LogError("no costs!");
        }

        // Each positive cost overwrites the flag, so the last positive currency in this order
        // decides alone. With diamond 50 and sp 10, only the sp balance is checked.
        if (0 < info.diamond)
            pre_gacha_check = info.diamond <= HeaderController.me.diamond;
        if (0 < info.premium_diamond)
            pre_gacha_check = info.premium_diamond <= HeaderController.me.premium_diamond;
        if (0 < info.fp)
            pre_gacha_check = info.fp <= HeaderController.me.fp;
        if (0 < info.ticket)
            pre_gacha_check = info.ticket <= HeaderController.me.ticket;
        if (0 < info.sp)
            pre_gacha_check = info.sp <= HeaderController.me.sp;

        if (pre_gacha_check)
        {
            Modal.ParameterCheckDialog dialog = (Instantiate(Resources.Load("Common/Prefabs/Modal/Y01b")) as GameObject).GetComponent<Modal.ParameterCheckDialog>();
            string gachaInfoDescription;
            // An empty cost string means the no-cost branch above, so a generic question is used
            // instead.
            if (gachaCostDescription == "")
            {
                gachaInfoDescription = "ガチャを行います。よろしいですか？";
            }
            else
            {
                gachaInfoDescription = gachaCostDescription + "を使用しガチャを行います。よろしいですか？";
            }
            dialog.Initialize(
                gachaInfoDescription,
                description, "OK", "キャンセル", () =>
                {
                    // The API call happens only on OK; cancelling does nothing.
                    StartCoroutine(IGetGachaExecute(info));
                }, null);
        }
        else
        {
            // Each positive cost overwrites the message in the same order as the check above.
            // Insufficient currencies leave their shortage text, and sufficient ones set it to
            // empty.
            string description2 = "";
            if (0 < info.diamond)
            {
                description2 = info.diamond <= HeaderController.me.diamond ? "" : "ダイヤが足りません。\nガチャをするためには" + gachaCostDescription + "が必要です。\n\n現在所持数: " + HeaderController.me.diamond + "個";
            }

            if (0 < info.premium_diamond)
            {
                description2 = info.premium_diamond <= HeaderController.me.premium_diamond ? "" : "有償ダイヤが足りません。\nガチャをするためには" + gachaCostDescription + "が必要です。\n\n現在所持数: " + HeaderController.me.premium_diamond + "個";
            }

            if (0 < info.fp)
            {
                description2 = info.fp <= HeaderController.me.fp ? "" : "FPが足りません。\nガチャをするためには" + gachaCostDescription + "が必要です。\n\n現在所持ポイント: " + HeaderController.me.fp + "Pt";
            }

            if (0 < info.ticket)
            {
                description2 = info.ticket <= HeaderController.me.ticket ? "" : "チケットが足りません。\nガチャをするためには" + gachaCostDescription + "が必要です。\n\n現在所持チケット: " + HeaderController.me.ticket + "枚";
            }

            if (0 < info.sp)
            {
                description2 = info.sp <= HeaderController.me.sp ? "" : "ストーリーPtが足りません。\nガチャをするためには" + gachaCostDescription + "が必要です。\n\n現在所持ポイント: " + HeaderController.me.sp;
            }

            (Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject).GetComponent<Modal.ModalController>().Initialize(
                description2, "OK", null);
        }
    }

    /// <summary>
    /// Opens a detail modal with fixed text strings and no avatar.
    /// </summary>
    public void OnClickF02Avater()
    {
        (Instantiate(Resources.Load("Common/Prefabs/Modal/Y11ab")) as GameObject).GetComponent<Modal.AvatarDetailController>().Initialize(null, "detailText", "statusText", "リザルト", "もどる", "もどる", null, null);
    }

    public void OnClickF02Series()
    {
        (Instantiate(Resources.Load("Common/Prefabs/Modal/XD03a")) as GameObject).GetComponent<Modal.ModalController>().Initialize(null, "もどる", null);
    }

    /// <summary>
    /// Returns from the result screen to the banner screen. The swap happens while the mask is
    /// fully white.
    /// </summary>
    public void OnClickF02Back()
    {
        WhiteOut(() =>
        {
            F01.gameObject.SetActive(true);
            F02.gameObject.SetActive(false);
        });
    }

    // Itemリストを表示
    public void OnClickF05ShowItemDetail()
    {
        // Shows a required-items dialog whose item list is a fixed string.
        Modal.ParameterCheckDialog dialog = (Instantiate(Resources.Load("Common/Prefabs/Modal/Y02bc")) as GameObject).GetComponent<Modal.ParameterCheckDialog>();
        string description = "アイテム名　x000" + "\n" + "アイテム名　x000" + "\n" + "アイテム名　x000";  // 仮です！！！！！
        dialog.Initialize("交換に必要なアイテムです。", description, "OK", null);
    }

    // アイテムの交換処理、通信は未実装
    public void OnClickF05DoExchange()
    {
        // The confirm action only shows a success modal; no request is sent from here.
        Modal.ParameterCheckDialog dialog = (Instantiate(Resources.Load("Common/Prefabs/Modal/Y01b")) as GameObject).GetComponent<Modal.ParameterCheckDialog>();
        string description = "アイテム名　x000" + "\n" + "アイテム名　x000" + "\n" + "アイテム名　x000";  // 仮です！！！！！
        dialog.Initialize("以下のアイテムを使用し新しいアイテムに交換します。よろしいですか？", description, "はい", "いいえ", () =>
        {
            (Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject).GetComponent<Modal.ModalController>().Initialize("アイテムを交換しました。", "OK", null);
        }, null);
    }

    public void OnClickF05Back()
    {
        // Forwards to ChangePage with the F05 and F01 panels.
        ChangePage(F05, F01);
    }



    /// <summary>
    /// ガチャページのリストを得る
    /// </summary>
    public IEnumerator IGetGachaList(UnityAction retryAction)
    {
        // Posts the device id to the list endpoint. The raw JSON comes back as the nested
        // coroutine's last yielded value.
        string url = "gacha_list.php";
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("d", APIManager.GetDeviceID());
        // The retry action is handed to APIManager and runs on its retry path, so each caller
        // restarts its own flow.
        IEnumerator col = APIManager.GetAPIManager().GetData(url, param, null, () =>
        {
            retryAction();
        }, null);
        yield return StartCoroutine(col);

        // GetData's last yielded value is the response text. A null there is treated like a failed
        // fetch.
        if (col.Current != null)
        {
            try
            {
                result_gachaList = JsonUtility.FromJson<GachaList>((string)col.Current);
            }
            catch
            {
                // Any parse exception shows the shared JSON error modal and clears the result.
                APIManager.ShowJsonErrorModal();
                result_gachaList = null;
            }
        }
        else
        {
            result_gachaList = null;
        }
        // Yields the parsed result as the last value. Callers also read it through the
        // result_gachaList field.
        yield return result_gachaList;
    }

    // --------------------- ガチャ演出制御 ---------------------

    public void GetGachaExecute(GachaInfo info)
    {
        // Entry point for the retry action of IGetGachaExecute, restarting the same draw.
        StartCoroutine(IGetGachaExecute(info));
    }

    [System.Serializable]
    public class GachaExecute : APIManager.ResponseBase
    {
        public ResponseGachaExecute response;
    }

    [System.Serializable]
    public class ResponseGachaExecute
    {
        public APIManager.Me me;
        public AvatarAPI.Avatar[] avatars;
        /// <summary>
        /// GachaStagingEnd reads 0 as a full inventory and then offers the capacity shop.
        /// </summary>
        public int has_avatar_capacity;
        public AvatarAPI.AvatarRank[] avatar_rank;   // アヴァターのランクアップに必要な経験値
        public AvatarAPI.AvatarSkill[] avatar_skill; // アヴァターのスキルに関するパラメータ群
        public AvatarAPI.AvatarCurve[] avatar_curve; // アヴァターの成長曲線を指定するものか
        public AvatarAPI.AvatarCurveParam[] avatar_curve_param; // アヴァターの経験値の増加パラメータ
    }

    /// <summary>
    /// Holds the latest draw. The result icon click handlers read it later to build the detail
    /// modal's response.
    /// </summary>
    public GachaExecute result_gachaExecute;

    /// <summary>
    /// Sends the draw request for one gacha, then downloads each drawn avatar's icon and card
    /// textures, and starts the reveal.
    /// </summary>
    public IEnumerator IGetGachaExecute(GachaInfo info)
    {
        string url = "gacha_execute.php";
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("d", APIManager.GetDeviceID());
        // The server draw is identified only by the gacha id, e.g. "305".
        param.Add("id", "" + info.id);

        IEnumerator col = APIManager.GetAPIManager().GetData(url, param, null, () =>
        {
            GetGachaExecute(info);
        }, null);
        yield return StartCoroutine(col);

        if (col.Current != null)
        {
            try
            {
                result_gachaExecute = JsonUtility.FromJson<GachaExecute>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_gachaExecute = null;
            }
        }
        else
        {
            result_gachaExecute = null;
        }

        if(result_gachaExecute != null)
        {
            if (result_gachaExecute.status == (int)APIResponseStatus.Success)
        {
            // On success the same response text is parsed again into result_gachaExecute before it
            // is used.
            string gachaExecuteJson = (string)col.Current;
            result_gachaExecute = JsonUtility.FromJson<GachaExecute>(gachaExecuteJson);

            yield return null;

            // Updates header balances from the draw response, so the next DoGacha check sees the
            // spent currency.
            HeaderController.UpdateValues(result_gachaExecute.response.me);
            // Loading bar total is one unit per drawn avatar.
            LoadScreenController load = LoadScreenController.Show(result_gachaExecute.response.avatars.Length);

            for (int i = 0; i < result_gachaExecute.response.avatars.Length; i++)
            {
                int iconID = result_gachaExecute.response.avatars[i].file_id_icon;
                int stillID = result_gachaExecute.response.avatars[i].file_id_card;
                // A file id of 0 means there is no icon, so the download is skipped and
                // iconTexture stays unset.
                if (iconID != 0)
                {
                    // Each download is awaited before the loop moves on. The callback stores the
                    // texture on avatars[i] and wraps it in a sprite covering the whole texture,
                    // pivoted at the center.
                    IEnumerator col_icon = DownloadManager.GetManager().IGetTexture(null, "AvatarIcon", "" + iconID, "", (Texture tex) =>
                    {
                        Texture2D t = (Texture2D)tex;
                        result_gachaExecute.response.avatars[i].iconTexture = t;
                        result_gachaExecute.response.avatars[i].sprite = Sprite.Create(t, new Rect(0.0f, 0.0f, (float)tex.width, (float)tex.height), new Vector2(0.5f, 0.5f));
                    });
                    yield return StartCoroutine(col_icon);
                }
                // A still of id 0 is skipped. GachaStagingLoop then falls back to the icon texture
                // for that avatar.
                if (stillID != 0)
                {
                    IEnumerator col_still = DownloadManager.GetManager().IGetTexture(null, "Still", "" + stillID, "", (Texture tex) =>
                    {
                        result_gachaExecute.response.avatars[i].stillTexture = (Texture2D)tex;
                    });
                    yield return StartCoroutine(col_still);
                }

                load.AddProgress();
                yield return null;
            }

            load.Hide();

            // Reveal starts only after every texture download has finished.
            GachaStaging1(info, result_gachaExecute.response.avatars);
        }
        else
        {
            result_gachaExecute = null;
        }
        }
    }
    


    /// <summary>
    /// Under the white mask, switches from the result panel to the staging panel, resets textures
    /// and old results, counts the draw, builds the result icons and button copies, then starts the
    /// first animation.
    /// </summary>
    private void GachaStaging1(GachaInfo info, AvatarAPI.Avatar[] avatars)
    {
        WhiteOut(() =>
        {
            BGMController.GetController().PlayBGM(BGMController.BGMType.Gacha);
            F03.gameObject.SetActive(true);
            F02.gameObject.SetActive(false);

            // Scales the animation layers to cover screens that are not 9:16. For example,
            // 1080x2340 gives 0.4615/0.5625 ≈ 0.82, inverted to 1.22, while 1080x1920 stays 1.
            float aspect = (float)Screen.width / (float)Screen.height;
            aspect = aspect / (9f / 16f);
            if (aspect < 1f)
            {
                aspect = 1f / aspect;
            }
            Vector3 localScale = new Vector3(aspect, aspect, 1);
            F03.Find("Naderu").transform.localScale = localScale;
            F03.Find("Start").transform.localScale = localScale;
            F03.Find("Loop").transform.localScale = localScale;
            F03.Find("Bring").transform.localScale = localScale;
            F03.Find("End").transform.localScale = localScale;
            

            // Clear Texture
            iconMaterial.mainTexture = null;
            // Clearing both materials stops the previous draw's card or icon from showing before
            // the first loop step.
            stillMaterial.mainTexture = null;

            // Clear Old Result
            Transform resultContents = F02.transform.Find("Results/Content").transform;
            // Destroy takes effect at the end of the frame, so enumerating the children while
            // destroying them does not skip items.
            foreach (Transform item in resultContents.transform)
            {
                Destroy(item.gameObject);
            }

            // ガチャのカウント数を減らす
            foreach (GachaPage page in result_gachaList.response.gacha_page)
            {
                // Finds the page by the id stored in IStart and adds the number drawn, so a
                // 10-draw adds 10.
                if (page.id == info.GachaPageID)
                {
                    page.play_count += avatars.Length;
                    Debug.Log("Decrease Gacha Count: id=" + page.id + "remain=" + page.play_count);
                    break;
                }
            }

            // ガチャのあと～回を再表示する
            UpdateGachaPageLimit();


            // Removes any animation instances left over from the previous reveal before new ones
            // are created.
            DeleteChild(F03.Find("Naderu"));
            DeleteChild(F03.Find("Sleep"));
            DeleteChild(F03.Find("Start"));
            DeleteChild(F03.Find("Loop"));
            DeleteChild(F03.Find("Bring"));
            DeleteChild(F03.Find("End"));

            // Show Avater List
            foreach (AvatarAPI.Avatar avatar in avatars)
            {
                // Each result icon is a new bare GameObject named after the avatar, holding an
                // Image and a Button.
                GameObject resultIcon = new GameObject(avatar.name);
                resultIcon.transform.SetParent(resultContents);
                resultIcon.transform.localScale = new Vector3(1, 1, 1);

                // アイコン画像
                Image resultImg = resultIcon.AddComponent<Image>();
                // Uses the sprite made during download. Otherwise it fetches the icon into the
                // Image and caches the resulting sprite on the avatar.
                if (avatar.sprite != null)
                {
                    resultImg.sprite = avatar.sprite;
                }
                else
                {
                    DownloadManager.GetManager().GetTexture(resultImg, "AvatarIcon", "" + avatar.file_id_icon, "", () =>
                    {
                        avatar.sprite = resultImg.sprite;
                    });
                }

                // タップリスナー追加
                Button button = resultIcon.AddComponent<Button>();
                // The detail modal gets the whole draw's avatars plus the rank, skill and curve
                // tables, wrapped in a deck-style response.
                button.onClick.AddListener(() =>
                {
                    GameObject detailPrefab = Resources.Load<GameObject>("Common/Prefabs/Modal/Y11ab");
                    Modal.CardDetailController mc = Instantiate(detailPrefab).GetComponent<Modal.CardDetailController>();

                    AvatarAPI.ResponseAvatarDeckAPI response = new AvatarAPI.ResponseAvatarDeckAPI();
                    response.avatar = result_gachaExecute.response.avatars;
                    response.avatar_skill = result_gachaExecute.response.avatar_skill;
                    response.avatar_rank = result_gachaExecute.response.avatar_rank;
                    response.avatar_curve = result_gachaExecute.response.avatar_curve;
                    response.avatar_curve_param = result_gachaExecute.response.avatar_curve_param;

                    // Level 2's base experience is passed on as startExp.
                    int startExp = AvatarAPI.GetAvatarEXPBaseByLevel(avatar, 2, response);
                    mc.Initialize(avatar, 1, 0, 0, startExp, response);
                });
            }

            // Copies the buttons of the page currently shown in the banner, so the result screen
            // can draw again with the same gacha.
            int selectidx = F01.Find("GachaBanner").GetComponent<TabController>().currentTabIndex;
            Transform src = F01.transform.Find("GachaBanner/Contents").GetChild(selectidx).transform.Find("Buttons");
            Transform dst = F02.transform.Find("Buttons");
            foreach (Transform item in dst)
            {
                Destroy(item.gameObject);
            }

            // Clone Buttons From F01 to F02
            foreach (Transform original in src)
            {
                GameObject copy = Instantiate(original.gameObject);
                copy.transform.SetParent(dst);
                copy.transform.localScale = new Vector3(1, 1, 1);
                // Instantiate does not carry listeners added at runtime, so the original button's
                // event object is assigned to the copy. The copy then calls DoGacha for the same
                // slot.
                copy.GetComponent<Button>().onClick = original.GetComponent<Button>().onClick;
            }

            // Called inside the whiteout action, so the first animation starts while the screen is
            // fully white.
            GachaStagingNaderu(info, avatars);
        });
    }

    /// <summary>
    /// Destroys every child of the given layer and logs each name.
    /// </summary>
    void DeleteChild(Transform parent)
    {
        foreach (Transform item in parent)
        {
            Debug.Log(parent.name + "/" + item.name);
            Destroy(item.gameObject);
        }
    }

    // ----------------- なでて演出 -----------------

    private void GachaStagingNaderu(GachaInfo info, AvatarAPI.Avatar[] avatars)
    {
        // Arms the tap handler, so a tap does nothing until this animation is showing.
        waitNaderu = true;
        isGachaStaging = true;

        this.info = info;
        this.avatars = avatars;

        // GachaStagingLoop increments step before using it, so -1 makes the first loop show
        // avatars[0].
        step = -1;

        // Spawned under the "Naderu" layer; the z of 1 is applied after spawning.
        anim_naderu = Instantiate(this.prefab_naderu, new Vector3(0f, 0f, 0f), Quaternion.Euler(Vector3.zero), this.F03.transform.Find("Naderu")).GetComponent<Script_SpriteStudio6_Root>();
        anim_naderu.AnimationPlay();
        anim_naderu.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 1);
    }


    bool waitNaderu = false;

    /// <summary>
    /// Tap handler for the first animation. It runs the sleep stage once per draw because the flag
    /// is cleared on entry.
    /// </summary>
    public void OnClickNaderu()
    {
        if (waitNaderu)
        {
            waitNaderu = false;
            GachaStagingSleep();
        }
    }

    // Common
    AvatarAPI.Avatar[] avatars;
    GachaInfo info;
    
    /// <summary>
    /// Index of the avatar currently being revealed, or -1 before the first loop.
    /// </summary>
    int step = 0;
    Script_SpriteStudio6_Root anim_naderu;
    Script_SpriteStudio6_Root anim_sleep;
    Script_SpriteStudio6_Root anim_start;
    Script_SpriteStudio6_Root anim_loop;
    Script_SpriteStudio6_Root anim_bring;
    Script_SpriteStudio6_Root anim_end;
    
    // ----------------- ねむり演出 -----------------

    private void GachaStagingSleep()
    {
        anim_naderu.AnimationStop();

        anim_sleep = Instantiate(this.prefab_sleep, new Vector3(0f, 0f, 0f), Quaternion.Euler(Vector3.zero), this.F03.transform.Find("Naderu")).GetComponent<Script_SpriteStudio6_Root>();
        anim_sleep.AnimationPlay();
        anim_sleep.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 1);
        // When the sleep animation ends, SpriteStudio calls this, which moves on to the start
        // stage.
        anim_sleep.FunctionPlayEnd = GachaStagingSleep_End;

        Transform iconParent = anim_sleep.transform.Find("huki+maru/Icons");
        // The loop runs from 0 to avatars.Length - 1, so every avatar gets one shine, colored by
        // its rarity from 0 to 3.
        for (int i = 0; i < avatars.Length; i++)
        {
            if (i < avatars.Length)
            {
                StartCoroutine(ICreateShineEffect(iconParent, avatars[i].GetRareRank0To3()));
            }
        }
        // Flashes white after 5 seconds with no action. GachaStagingEnd kills it if it is still
        // playing.
        tween_whiteout = DOVirtual.DelayedCall(5f, () =>
        {
            WhiteOut(null, 1f);
        });

    }

    /// <summary>
    /// Handle for the delayed flash, so skipping can cancel it.
    /// </summary>
    Tween tween_whiteout;

    /// <summary>
    /// Indexed by rarity 0 to 3, so each array needs at least four entries.
    /// </summary>
    public Sprite[] circleimg;
    public Color[] iconcolor;
    public GameObject prefab_Shine;

    /// <summary>
    /// Timeline for one avatar's shine at 30 fps, starting after a 1-second wait. It fades in over
    /// 0.37s and spins, spins again at 2.9s while tinting to the rarity color, then pulses at 3.1s,
    /// 4.3s and 5.5s.
    /// </summary>
    IEnumerator ICreateShineEffect(Transform iconparent, int rare)
    {
        GameObject shine = GameObject.Instantiate(prefab_Shine);
        shine.transform.SetParent(iconparent);
        shine.transform.localScale = new Vector3(1, 1, 1);

        Image blur = shine.transform.Find("Blur").GetComponent<Image>();
        Image solid = shine.transform.Find("Solid").GetComponent<Image>();
        Image circle = shine.transform.Find("Circle").GetComponent<Image>();
        Image spread = shine.transform.Find("Spread").GetComponent<Image>();
        Image icon = shine.transform.Find("Icon").GetComponent<Image>();
        // Every icon starts in the rarity-0 color and turns to iconcolor[rare] during the second
        // spin.
        Color color = iconcolor[0];
        icon.color = color;
        circle.sprite = circleimg[rare];


        yield return new WaitForSeconds(1);
        
        icon.GetComponent<CanvasGroup>().DOFade(1f, FrameToTime(11)).SetEase(Ease.OutExpo);
        icon.transform.DORotate(new Vector3(0, 0, 360), FrameToTime(16), RotateMode.WorldAxisAdd).SetDelay(FrameToTime(11));
        
        float spin2time = FrameToTime(16);
        icon.transform.DORotate(new Vector3(0, 0, 360), spin2time, RotateMode.WorldAxisAdd).SetDelay(FrameToTime(87)).OnStart(()=> 
        {
            icon.DOColor(iconcolor[rare], spin2time);
        });
        
        float growtime = FrameToTime(30);
        // Integer division gives 45, so each pulse turns the spread one eighth of a turn.
        float angle = 360/8;
        // Each pulse rotates the spread by 45 degrees over 1 second (30 frames) and restarts two
        // rings from zero scale.
        spread.transform.DORotate(new Vector3(0, 0, angle), growtime, RotateMode.WorldAxisAdd).SetDelay(FrameToTime(93)).OnStart(() =>
        {
            ExpandAndFade(solid, growtime);
            ExpandAndFade(circle, growtime);
        });
        spread.transform.DORotate(new Vector3(0, 0, angle), growtime, RotateMode.WorldAxisAdd).SetDelay(FrameToTime(129)).OnStart(() =>
        {
            ExpandAndFade(blur, growtime);
            ExpandAndFade(circle, growtime);
        });
        spread.transform.DORotate(new Vector3(0, 0, angle), growtime, RotateMode.WorldAxisAdd).SetDelay(FrameToTime(165)).OnStart(() =>
        {
            ExpandAndFade(solid, growtime);
            ExpandAndFade(circle, growtime);
        });
    }

    /// <summary>
    /// Converts animation frames to seconds at 30 fps. For example, 87 frames become 2.9 seconds.
    /// </summary>
    float FrameToTime(int framecount)
    {
        float rate = 30;
        return (float)framecount / rate;
    }

    /// <summary>
    /// Resets the image to zero scale and opaque white, then grows it to full size while fading it
    /// out over the same time.
    /// </summary>
    void ExpandAndFade(Image image, float time)
    {
        image.transform.localScale = Vector3.zero;
        image.color = new Color(1, 1, 1, 1);
        image.transform.DOScale(1, time).SetEase(Ease.OutExpo);
        image.DOFade(0f, time).SetEase(Ease.InExpo);
    }

    /// <summary>
    /// SpriteStudio end callback for the sleep animation. It returns false, unlike the other end
    /// callbacks.
    /// </summary>
    bool GachaStagingSleep_End(Script_SpriteStudio6_Root InstanceRoot, GameObject ObjectControl)
    {
        GachaStagingStart();
        return false;
    }

    // ------------------- スタート演出を行います -------------------

    private void GachaStagingStart()
    {
        anim_start = Instantiate(this.prefab_start, new Vector3(0f, 0f, 0f), Quaternion.Euler(Vector3.zero), this.F03.transform.Find("Start")).GetComponent<Script_SpriteStudio6_Root>();
        anim_start.AnimationPlay();
        anim_start.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 1);
        anim_start.FunctionPlayEnd = GachaStagingStart_End;
    }

    private bool GachaStagingStart_End(Script_SpriteStudio6_Root InstanceRoot, GameObject ObjectControl)
    {
        GachaStagingLoop();
        return true;
    }

    // ------------------- ループ演出を行います -------------------

    /// <summary>
    /// ループをステップごとに進める
    /// </summary>
    private void GachaStagingLoop()
    {
        // After a skip has cleared the flag, any pending end callbacks stop here.
        if(!isGachaStaging)
        {
            return;
        }

        step++;

        // With 3 avatars, steps 0, 1 and 2 play, and step 3 ends the reveal.
        if (avatars.Length <= step)
        {
            GachaStagingEnd();
            return;
        }

        // The previous step's instances are destroyed before the new ones are spawned.
        if (anim_bring != null)
        {
            Destroy(anim_bring.gameObject);
        }
        if (anim_loop != null)
        {
            Destroy(anim_loop.gameObject);
        }

        AvatarAPI.Avatar avatar = avatars[step];

        GameObject loopPrefab = null;
        GameObject bringPrefab = null;

        Debug.Log("step = " + step + "/" + (avatars.Length - 1) + "　" + avatar.ToString());

        // Avatars with a card use the card loop prefab of their rarity; the others use the icon
        // loop prefab.
        if (avatar.file_id_card != 0)
        {
            loopPrefab = this.prefab_loop_card[avatar.GetRareRank0To3()];
        }
        else
        {
            loopPrefab = this.prefab_loop_icon[avatar.GetRareRank0To3()];
        }

        // Attribute ids 1 to 4 choose a bring prefab set. Any other id falls back to the set for
        // id 1 and logs a warning.
        switch (avatar.avatar_attribute_id)
        {
            case 1:
                bringPrefab = this.prefab_bring_kurose[avatar.GetRareRank0To3()];
                break;
            case 2:
                bringPrefab = this.prefab_bring_shirotani[avatar.GetRareRank0To3()];
                break;
            case 3:
                bringPrefab = this.prefab_bring_huwa[avatar.GetRareRank0To3()];
                break;
            case 4:
                bringPrefab = this.prefab_bring_natsuya[avatar.GetRareRank0To3()];
                break;
            default:
                bringPrefab = this.prefab_bring_kurose[avatar.GetRareRank0To3()];
                Debug.LogWarning("Unknown atteributeID");
                break;
        }

        anim_loop = Instantiate(loopPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero), this.F03.transform.Find("Loop")).GetComponent<Script_SpriteStudio6_Root>();
        anim_bring = Instantiate(bringPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero), this.F03.transform.Find("Bring")).GetComponent<Script_SpriteStudio6_Root>();
        // Only the loop animation's end advances the reveal; the bring animation has no end
        // callback.
        anim_loop.FunctionPlayEnd = GachaStagingLoop_End;

        anim_loop.AnimationPlay();
        anim_bring.AnimationPlay();

        // Negative z places the bring animation in front of the loop.
        anim_bring.transform.localPosition = new Vector3(0, 0, -1);

        // Exactly one material shows a texture. The other gets the transparent alphazeroTexture,
        // so a card still hides the icon and the icon shows when there is no still.
        if(avatar.stillTexture != null)
        {
            stillMaterial.mainTexture = avatar.stillTexture;
            iconMaterial.mainTexture = alphazeroTexture;
        } else
        {
            stillMaterial.mainTexture = alphazeroTexture;
            iconMaterial.mainTexture = avatar.iconTexture;
        }
    }
    
    /// <summary>
    /// ループ画像の再生が終了した場合のCallback
    /// </summary>
    /// <param name="InstanceRoot"></param>
    /// <param name="ObjectControl"></param>
    /// <returns></returns>
    private bool GachaStagingLoop_End(Script_SpriteStudio6_Root InstanceRoot, GameObject ObjectControl)
    {
        Debug.Log("GachaStagingLoop_End");

        // 次がラストであればループは終わり
        if (avatars.Length == step + 1)
        {
            WhiteOut(() =>
            {
                DeleteChild(F03.transform.Find("Loop"));
                DeleteChild(F03.transform.Find("Bring"));
                DeleteChild(F03.transform.Find("Start"));
                GachaStagingEndAnimation();
            });
        } else
        {
            // Between avatars the whiteout lasts 0.5 seconds each way instead of 1.
            WhiteOut(() =>
            {
                DeleteChild(F03.transform.Find("Loop"));
                DeleteChild(F03.transform.Find("Bring"));
                GachaStagingLoop();
            }, 0.5f);
        }
            
        return true;
    }
    
    // ------------------- 終了演出を行います -------------------
    
    /// <summary>
    /// 終了演出を再生し終える
    /// </summary>
    /// <param name="InstanceRoot"></param>
    /// <param name="ObjectControl"></param>
    /// <returns></returns>
    bool GachaStagingEndAnimation_End(Script_SpriteStudio6_Root InstanceRoot, GameObject ObjectControl)
    {
        GachaStagingEnd();
        return true;
    }

    /// <summary>
    /// 終了演出を再生する
    /// </summary>
    private void GachaStagingEndAnimation()
    {
        anim_end = Instantiate(this.prefab_end, new Vector3(0f, 0f, 0f), Quaternion.Euler(Vector3.zero), this.F03.transform.Find("Start")).GetComponent<Script_SpriteStudio6_Root>();
        anim_end.AnimationPlay();
        anim_end.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 1);
        anim_end.FunctionPlayEnd = GachaStagingEndAnimation_End;
    }


    /// <summary>
    /// ガチャ演出を終了する
    /// </summary>
    private void GachaStagingEnd()
    {
        // Guarded, so a skip followed by the natural end, or the reverse, runs only once.
        if(!isGachaStaging)
        {
            return;
        }
        isGachaStaging = false;

        if(tween_whiteout != null && tween_whiteout.IsPlaying())
        {
            tween_whiteout.Kill(); // あってもなくてもここで消す
        }
        
        WhiteOut(() =>
        {
            BGMController.GetController().PlayBGM(BGMController.BGMType.MainTheme);
            F02.gameObject.SetActive(true);
            F03.gameObject.SetActive(false);

            // A has_avatar_capacity of 0 opens a modal whose confirm action opens the item shop at
            // category 3.
            if (result_gachaExecute.response.has_avatar_capacity == 0)
            {
                (Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<Modal.ModalController>().Initialize("スキルの所持数が一杯です。所持上限を拡大しますか？\n※所持上限を拡大しなくても、この場で受け取れなかったスキルはプレゼントボックスから受け取ることができます。", "拡大する", "拡大しない", () =>
                {
                    Modal.ItemShopModal controller = (Instantiate(Resources.Load("Common/Prefabs/Modal/ItemShop")) as GameObject).GetComponent<Modal.ItemShopModal>();
                    controller.ItemCategoryId = 3;
                    controller.Initialize(null, null, null);
                }, null);
            }
            // チュートリアルであれば次のステップへ進める
            if (TutorialManager.IsPlaying)
            {
                DoNextTutorial();
            }
            else
            {
                Debug.Log("<color=orange>ReproTracked:ガチャ実行完了</color>");
                Repro.Track("ガチャ_【タップ】ガチャ実行");
                Repro.SetIntUserProfile("経験有無_ガチャ", 1);
            }
        });
    }

    /// <summary>
    /// Hides the result panel under the white mask.
    /// </summary>
    private void CloseF02()
    {
        WhiteOut(() =>
        {
            F02.gameObject.SetActive(false);
        });
    }

    
    // --------------------

    private void WhiteOut(UnityAction intervalAction)
    {
        WhiteOut(intervalAction, 1f);
    }

    /// <summary>
    /// Fades the mask to opaque over time and runs the action while the screen is fully covered,
    /// then fades back over the same time, 2 × time in total. raycastTarget blocks taps only during
    /// the fade in.
    /// </summary>
    private void WhiteOut(UnityAction intervalAction, float time)
    {
        maskImage.raycastTarget = true;
        maskImage.DOFade(1f, time)
                .OnComplete(() =>
                {
                    if (intervalAction != null)
                    {
                        intervalAction.Invoke();
                    }

                    maskImage.raycastTarget = false;
                    maskImage.DOFade(0f, time);
                });
    }

    // --------------------
    public Image maskImage;
    /// <summary>
    /// Transparent texture assigned to whichever of the card or icon material is not in use for the
    /// current avatar.
    /// </summary>
    public Texture2D alphazeroTexture;
    public Material iconMaterial;
    public Material stillMaterial;

    public GameObject prefab_naderu;
    public GameObject prefab_sleep;
    public GameObject prefab_start;
    /// <summary>
    /// The loop and bring prefab arrays are indexed by GetRareRank0To3, so each needs four entries.
    /// </summary>
    public GameObject[] prefab_loop_card;
    public GameObject[] prefab_loop_icon;
    public GameObject[] prefab_bring_kurose;
    public GameObject[] prefab_bring_shirotani;
    public GameObject[] prefab_bring_huwa;
    public GameObject[] prefab_bring_natsuya;
    public GameObject prefab_end;

    /// <summary>
    /// Skip button: ends the reveal at once. Later animation end callbacks are stopped by the
    /// isGachaStaging guards.
    /// </summary>
    public void OnClickSkipStaging()
    {
        GachaStagingEnd();
    }

    /// <summary>
    /// Runs the social share coroutine from the shared connector.
    /// </summary>
    public void OnClickShare()
    {
        StartCoroutine(SocialConnectorController.GetSocialConnectorController().IShare(true));
    }

    // チュートリアル用追加処理
    int TutorialIndex = 0;
    /// <summary>
    /// Advances the tutorial according to TutorialManager.CurrentStep. It is called after the list
    /// screen is built and after each reveal ends.
    /// </summary>
    public void DoNextTutorial()
    {
        switch (TutorialManager.CurrentStep)
        {
            // Highlights the first single-draw button. On tap it draws the first gacha of the
            // first page and moves the tutorial to the skill step, so the next reveal end lands in
            // the case below.
            case TutorialManager.Gacha: // チュートリアル2回ガチャ中
                TutorialView.Show("GachaButton1(Clone)", "",
                    () =>
                    {
                        // ２回目のガチャを実行する
                        GachaInfo info2 = result_gachaList.response.gacha_page[0].gacha[0];
                        StartCoroutine(IGetGachaExecute(info2));

                        // チュートリアル2回ガチャ完了・チュートリアルスキル画面待ち
                        TutorialManager.CurrentStep = TutorialManager.Skill;

                    },0, 0, 0, 0, TutorialView.TutorialTextType.NoText);
                break;
            // Chains five messages, each shown when the previous one is dismissed. The last one
            // points at the avatar button and switches to the avatar select scene.
            case TutorialManager.Skill:
                TutorialView.Show("", "すごいです！\nいっぱい手に入っちゃいました",
                            () =>
                            {
                                TutorialView.Show("", "ここで手に入れた服を着て、\nいろいろな場所に行けるように\nなったらいいのに……",
                                () =>
                                {
                                    TutorialView.Show("", "はっ！\nもしかして夢の中ならそれも\n叶うんでしょうか",
                                    () =>
                                    {
                                        TutorialView.Show("", "でも着替えるには\nどうしたら……",
                                            () =>
                                            {
                                                TutorialView.Show("Button_Avater", "スキルに行けばいいんですか？",
                                                () =>
                                                {
                                                    // 次の画面に遷移する

                                                    SceneDirector.ShowAvatarSelectScene();
                                                    
                                                },0,0,0,0,TutorialView.TutorialTextType.GoNext);
                                            }, 0, 0, 0, 0, TutorialView.TutorialTextType.GoNext);
                                    }, 0, 0, 0, 0, TutorialView.TutorialTextType.GoNext);
                                },0,0,0,0, TutorialView.TutorialTextType.GoNext);
                            },0,0,0,0, TutorialView.TutorialTextType.GoNext);
                break;
        }
    }
}
