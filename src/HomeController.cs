/*
 * Builds the home screen. IHomeInitialize fetches home data through IGetHome into the static
 * result_Home, then uses it to pick the character image, fill the notification badges, the bonus
 * panel and the banners, and open the force-information and login-bonus modals before fading in.
 * InitializeUIPosition parks the panels off the canvas and records their positions, and
 * DoAnimation slides them back to those positions, so the first must run before the second. Update
 * refreshes the bonus and peep timers every frame from HeaderController values. DoNextTutorial
 * chains tutorial dialogs when a tutorial is playing.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class HomeController : MonoBehaviour
{
    [SerializeField] private GameObject PresentButton;
    [SerializeField] private GameObject PresentNotifyBoxImage;
    [SerializeField] private GameObject PresentNotifyText;
    [SerializeField] private GameObject A06ForceInformation;

    public RectTransform bonusRect;
    public RectTransform peepRect;

    private int bannerpage = 0;

    private int bannerIndex = 0;
    public SlideBannerController slidebannerctrl;

    public RectTransform FooterBannerRect;
    public RectTransform BannersRect;

    public Image image_ForceInfo;

    [SerializeField] private RectTransform UpperRightButtons;
    [SerializeField] private RectTransform BottomButtons;
    [SerializeField] private  RectTransform HukidashiRect;
    /// <summary>
    /// Duration in seconds of every slide and scale tween in DoAnimation.
    /// </summary>
    private float animtime = 0.5f;
    [SerializeField] private RectTransform MinigameRect;
    [SerializeField] private RectTransform ExamRect;
    /// <summary>
    /// Whether the UI groups toggled by OnClickBackground are visible; starts visible.
    /// </summary>
    private bool isShowUI = true;

    [SerializeField] private AudioClip SE_default;

    /// <summary>
    /// Speech lines taken from the home response; UpdateSerif picks one at random.
    /// </summary>
    private List<string> characterSerifs;
    /// <summary>
    /// Compared every frame in Update against HeaderController.dSecond: bonusTime decides whether
    /// the bonus panel shows, and peepTime is the base of the peep countdown.
    /// </summary>
    private float bonusTime;
    private float peepTime;

    /// <summary>
    /// Anchored positions recorded by InitializeUIPosition before the panels are moved off the
    /// canvas; DoAnimation tweens the panels back to them.
    /// </summary>
    private Vector2 upperrighttarget;
    private Vector2 bottomtarget;
    private Vector2 hukidashitarget;
    private Vector2 bannertarget;
    private Vector2 footerbannertarget;
    private Vector2 examtarget;
    /// <summary>
    /// Typing tween of the speech bubble, killed before a new line starts so two lines never type
    /// into the same Text.
    /// </summary>
    private Tween serifTween;

    #region Serialize
    /// <summary>
    /// JSON shapes of the home.php response, read with JsonUtility, so field names must match the
    /// response keys exactly.
    /// </summary>
    [Serializable]
    public class GetHomeAPI : APIManager.ResponseBase
    {
        public ResponseGetHome response;
    }

    [Serializable]
    public class ResponseGetHome
    {
        public APIManager.Me me;
        public HomeContent home;
    }

    [Serializable]
    public class HomeContent
    {
        public string bonus_text;
        public int bonus_remain;
        public int bonus_puzzle_id;

        public int notice_present;
        public int notice_mission;
        public int notice_friend;
        public int notice_topic;
        public int avatar_attribute_id;

        public Message[] message;
        public Banner[] banner;

        public float peep_remain;

        public LoginBonus[] login_bonuses;
    }

    [Serializable]
    public class Message
    {
        public string body;
    }

    [Serializable]
    public class Event
    {
        public int image;
        public string scene;
        public string param;
    }

    [Serializable]
    public class LoginBonus
    {
        public Result result;
        public Reward[] rewards;
        public Category category;
    }

    [Serializable]
    public class Result
    {
        public int last_step;
        public int last_flag;
        public Item @object;
    }

    [Serializable]
    public class Item
    {
        public int id;
        public string name;
        public string file_id_icon;
    }

    [Serializable]
    public class Reward
    {
        public int step;
        public string name;
        public int file_id_icon;
        public string description = "";
    }

    [Serializable]
    public class Category
    {
        public string id;
        public string name;
        public string period_flag;
        public string period_begin;
        public string period_end;
        public string created;
        public string updated;
    }

    [Serializable]
    public class Banner
    {
        public int file_id;
        public string link;
    }
    #endregion

    /// <summary>
    /// Last parsed home response, shared statically; set to null when the request or the parse
    /// fails, which IHomeInitialize checks before doing anything else.
    /// </summary>
    public static GetHomeAPI result_Home;

    void Start()
    {
        // The mask goes up before loading starts; IHomeInitialize ends with SceneDirector.FadeIn
        // once the screen is built.
        SceneDirector.Mask();
        StartCoroutine(IHomeInitialize());
    }

    /// <summary>
    /// Shows login bonus modals one at a time: each modal's close callback opens the next index, so
    /// with three bonuses i runs 0, 1, 2, and the call with i = 3 shows nothing.
    /// </summary>
    private void ShowLoginBonusModal(LoginBonus[] loginbonuses, int i)
    {
        //最後まで表示する
        if (i < loginbonuses.Length)
        {
            GameObject loginbonus = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/LoginBonusModal"));
            loginbonus.GetComponent<Modal.LoginBonusModal>().Initialize(loginbonuses[i], () =>
            {
                if (i < loginbonuses.Length)
                {
                    ShowLoginBonusModal(loginbonuses, i + 1);
                }
            });
        }
    }

    private IEnumerator IHomeInitialize()
    {
        //HomeAPIを取得する。
        yield return StartCoroutine(IGetHome());

        //通信に失敗したら処理を終了
        if (result_Home == null)
        {
            yield break;
        }

        //取得に必要な要素があれば取得
        Transform charaImages = GameObject.Find("Canvas/CharacterImage").transform;//キャラクター画像
        yield return null;

        //ロードUI表示
        LoadScreenController load = LoadScreenController.Show(charaImages.childCount + result_Home.response.home.banner.Length);//ロードUI表示
        yield return null;

        //入手してきたHome情報で処理
        HomeContent home = result_Home.response.home;//ホーム情報

        //ExamDataの参照。パネル描画に必要な情報
        Transform Exam_Panel = GameObject.Find("Canvas/Contents/Exam").transform;//メインパネル

        // The bonus panel text and click handler are set only when time remains and a puzzle is
        // attached; otherwise bonusTime keeps its default of 0.
        if (0 < home.bonus_remain && 0 != home.bonus_puzzle_id)
        {
            Exam_Panel.transform.Find("Text").GetComponent<Text>().text = home.bonus_text;
            bonusTime = home.bonus_remain;
            Exam_Panel.transform.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Sets the static puzzle id before switching scenes so the ready scene opens that
                // puzzle.
                PuzzleDataController.puzzleID = home.bonus_puzzle_id;
                SceneDirector.ShowPuzzleReadyScene();
            });
        }

        peepTime = home.peep_remain;

        //通知系UI表示
        GameObject notify_mission = GameObject.Find("Canvas/Contents/UpperRightButtons/MissionButton/NotifyBoxImage");
        // Badges are shown only for non-zero counts; the count is written into the text either
        // way.
        notify_mission.gameObject.SetActive(0 != home.notice_mission);
        notify_mission.transform.Find("NotifyText").GetComponent<Text>().text = home.notice_mission + "";

        GameObject notify_present = GameObject.Find("Canvas/Contents/UpperRightButtons/PresentButton/NotifyBoxImage");
        notify_present.gameObject.SetActive(0 != home.notice_present);
        notify_present.transform.Find("NotifyText").GetComponent<Text>().text = home.notice_present + "";


        // 表示セリフ
        characterSerifs = new List<string>();
        foreach (Message message in home.message)
        {
            characterSerifs.Add(message.body);
        }

        int attributeId = home.avatar_attribute_id;
        //attributeIdをセリフ間違い対策で情報を対象のキャラ画像に更新。
        if (attributeId <= 0 || 5 <= attributeId)
        {
            attributeId = 1;
        }

        Debug.Log("<color=orange>ReproTracked:ホーム設定キャラID</color>");
        Repro.SetIntUserProfile("ホーム設定キャラID", attributeId);
        // Child i is active only when attributeId equals i + 1, so at most one image shows; a
        // frame is yielded per child so the load bar can redraw.
        for (int i = 0; i < charaImages.childCount; i++)
        {
            charaImages.GetChild(i).gameObject.SetActive(attributeId == i + 1);
            load.AddProgress();
            yield return null;
        }

        int footerBannerCount = 0;
        // 注目コンテンツの設定
        for (int i = 1; i < home.banner.Length; i++)
        {
            if (home.banner[i].file_id != 0)
            {
                // Copy of the loop index, so each click handler opens its own banner's link rather
                // than the loop's final value.
                int id = i;
                if (home.banner[i].file_id != 0)
                {
                    if (4 <= i)
                    {
                        //下部バナーに表示
                        var imageBanner = FooterBannerRect.Find("Content").transform.GetChild(footerBannerCount).GetComponent<Image>();
                        imageBanner.gameObject.SetActive(true);
                        DownloadManager.GetManager().GetTexture(imageBanner, "Banner", home.banner[i].file_id + "");
                        imageBanner.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            SceneDirector.JumpLink(home.banner[id].link);
                        });
                        footerBannerCount++;
                    }
                    else
                    {
                        //トップバナーに表示
                        slidebannerctrl.AddContent(home.banner[i].file_id + "", home.banner[i].link);
                    }
                }

            }

            load.AddProgress();
        }

        // Seconds since the Unix epoch, compared with the time saved when the player ticked the
        // hide toggle.
        int unixTimestamp = (int)((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds();
        int forceInformationTime = PlayerPrefs.GetInt("ForceInformationTime", 0);

        //ここからアニメーションやModal表示関係
        {
            // Started before either branch, so the panels are parked and their targets recorded
            // before DoAnimation reads those targets.
            StartCoroutine(InitializeUIPosition());
            load.AddProgress();

            // The big banner modal opens when banner 0 has an image and either more than 259200
            // seconds (72 hours) have passed since it was hidden or its file id differs from the
            // one stored on the last visit; in that case the speech line and the slide-in wait
            // until the modal closes.
            if (0 != home.banner[0].file_id && (259200 < unixTimestamp - forceInformationTime || home.banner[0].file_id != PlayerPrefs.GetInt("BigBanner", -1)))
            {
                DownloadManager.GetManager().GetTexture(image_ForceInfo, "BigBanner", home.banner[0].file_id + "");
                A06ForceInformation.GetComponent<Modal.ForceInformationModal>().Initialize(() =>
                {
                    // The hide time is saved only if the toggle is on, which keeps the modal away
                    // for the same banner until the interval has passed.
                    if (A06ForceInformation.transform.Find("Modal/Toggle").GetComponent<Toggle>().isOn)
                    {
                        long unixTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                        PlayerPrefs.SetInt("ForceInformationTime", (int)unixTime);
                        Debug.Log("Hide ForceInfomation: time=" + unixTime);
                    }
                    
                    UpdateSerif();
                    // The footer slides in only if at least one footer slot was filled above.
                    StartCoroutine(DoAnimation(1 <= footerBannerCount));
                });
            }
            else
            {
                UpdateSerif();
                StartCoroutine(DoAnimation(1 <= footerBannerCount));
            }
        }

        // Stored for the comparison above on the next visit, after that check has already run.
        PlayerPrefs.SetInt("BigBanner", home.banner[0] != null ? home.banner[0].file_id : 0);

        // Login bonus modals are opened in the same pass as the force-information modal.
        ShowLoginBonusModal(home.login_bonuses, 0);

        // Waits for the frame to finish before hiding the load screen.
        yield return new WaitForEndOfFrame();
        load.Hide();
        SceneDirector.FadeIn(() =>
        {

        });

        // During a tutorial, the current step's dialogs run instead of tracking and in-app
        // messages.
        if (TutorialManager.IsPlaying)
        {
            DoNextTutorial();
        }
        else
        {
            Debug.Log("<color=orange>ReproTracked:ホーム</color>");
            Repro.Track("ホーム_【画面】TOP");
            Repro.ShowInAppMessage();
            // The first home visit outside the tutorial sends the event once, guarded by the
            // TutorialEnd flag.
            if (0 == PlayerPrefs.GetInt("TutorialEnd", 0))
            {
                PlayerPrefs.SetInt("TutorialEnd", 1);
                AdjustController.SendEvent("mfdfbt");
            }
        }
    }
    private void Update()
    {
        // Runs every frame: once HeaderController.dSecond reaches bonusTime the bonus panel
        // shrinks horizontally and is deactivated; otherwise it is scaled back and shown.
        if (bonusTime <= HeaderController.dSecond)
        {
            bonusRect.DOScaleX(0, 0.5f).OnComplete(() =>
            {
                bonusRect.gameObject.SetActive(false);
            });
        }
        else
        {
            bonusRect.DOScaleX(1, 0.5f);
            bonusRect.gameObject.SetActive(true);
        }

        // When bp is at or above bp_max, the peep timer hides and the sibling Notify object shows;
        // otherwise the remaining time is displayed.
        if (null != HeaderController.me && HeaderController.me.bp_max <= HeaderController.me.bp)
        {
            peepRect.DOScaleX(0, 0.5f).OnComplete(() =>
            {
                peepRect.gameObject.SetActive(false);
            });
            peepRect.transform.Find("../Notify").gameObject.SetActive(true);
        }
        else
        {
            peepRect.DOScaleX(1, 0.5f);
            peepRect.gameObject.SetActive(true);
            peepRect.transform.Find("../Notify").gameObject.SetActive(false);
            // Remaining seconds split into hh:mm:ss; for example 3725 gives 1 hour, 2 minutes and
            // 5 seconds, shown as 01:02:05. Hours are not wrapped, so 100 hours shows as 100.
            float dSecond = peepTime - HeaderController.dSecond;
            int hour = (int)(dSecond / 3600f);
            int minutes = (int)(dSecond / 60 % 60);
            int second = (int)(dSecond % 60);

            peepRect.transform.Find("Text").GetComponent<Text>().text = hour.ToString().PadLeft(2, '0') + ":" + minutes.ToString().PadLeft(2, '0') + ":" + second.ToString().PadLeft(2, '0');
        }
    }

    private IEnumerator InitializeUIPosition()
    {
        // Waits one frame before reading the panel positions.
        yield return null;

        RectTransform canvasRect = GameObject.Find("Canvas").GetComponent<RectTransform>();
        upperrighttarget = UpperRightButtons.anchoredPosition;
        // Zero-duration relative tweens shift each panel by a full canvas width or height, off to
        // the right, below or left; the speech bubble is instead collapsed to zero height.
        UpperRightButtons.DOAnchorPosX(canvasRect.sizeDelta.x, 0, false).SetRelative(true);

        bottomtarget = BottomButtons.anchoredPosition;
        BottomButtons.DOAnchorPosY(-canvasRect.sizeDelta.y, 0, false).SetRelative(true);

        bannertarget = BannersRect.anchoredPosition;
        BannersRect.DOAnchorPosX(canvasRect.sizeDelta.x, 0, false).SetRelative(true);

        hukidashitarget = HukidashiRect.anchoredPosition;

        footerbannertarget = FooterBannerRect.anchoredPosition;
        FooterBannerRect.DOAnchorPosY(-canvasRect.sizeDelta.y, 0, false).SetRelative(true);

        examtarget = ExamRect.GetComponent<RectTransform>().anchoredPosition;
        ExamRect.GetComponent<RectTransform>().DOAnchorPosX(-canvasRect.sizeDelta.x, 0, false).SetRelative(true); ;

        HukidashiRect.DOScaleY(0, 0);
    }
    private IEnumerator DoAnimation(bool showFooterBanner)
    {
        yield return null;

        // With a footer banner, the bottom buttons and the speech bubble end 230 units above their
        // stored positions to leave room for it.
        float footertarget = showFooterBanner ? 230 : 0;
        UpperRightButtons.DOAnchorPosX(upperrighttarget.x, animtime, false);
        BottomButtons.DOAnchorPosY(bottomtarget.y + footertarget, animtime, false);
        HukidashiRect.DOScaleY(1, animtime);
        HukidashiRect.DOAnchorPosY(hukidashitarget.y + footertarget, animtime, false);
        BannersRect.DOAnchorPosX(bannertarget.x, animtime, false);
        ExamRect.DOAnchorPosX(examtarget.x, animtime, false);

        if (showFooterBanner)
        {
            FooterBannerRect.DOAnchorPosY(footerbannertarget.y, animtime, false);
        }
        else
        {
            // Without a footer banner, the footer slides down to y = -400 and its object is
            // destroyed when the tween ends.
            FooterBannerRect.DOAnchorPosY(-400, animtime, false).OnComplete(() =>
             {
                 Destroy(FooterBannerRect.gameObject);
             });
        }
    }

    public void OnClickCloseFooterBanner()
    {
        // Moves the bottom buttons and the speech bubble back down to their stored positions and
        // removes the footer object.
        StartCoroutine(DoAnimation(false));
    }

    public void UpdateSerif()
    {
        // With no messages, the bubble keeps its current text.
        if (characterSerifs.Count == 0)
        {
            return;
        }
        string serif = characterSerifs[UnityEngine.Random.Range(0, characterSerifs.Count)];
        Text serifText;
        serifText = HukidashiRect.Find("Text").GetComponent<Text>();
        serifText.text = "";
        // Each character takes 0.1 s, so a 20-character line types out over 2 seconds at a linear
        // pace.
        float kanaDuration = 0.1f;
        serifTween.Kill();
        serifTween = serifText.DOText(serif, kanaDuration * serif.Length, true, ScrambleMode.None, null).SetEase(Ease.Linear).OnStart(
        () =>
        {

            // The next indicator is hidden while the line types and shown again when it completes.
            HukidashiRect.transform.Find("NextIndicator").GetComponent<Image>().enabled = false;
        }
        ).OnComplete(
        () =>
        {
            HukidashiRect.transform.Find("NextIndicator").GetComponent<Image>().enabled = true;
        }
        );
    }

    public void Show() { }

    public void Hide(System.Action onHide) { }

    private void UpdateUI() { }

    public void OnClickPresentButton() { SceneDirector.ShowPresentScene(); }

    public void OnClickMissionButton() { SceneDirector.ShowMissionScene(); }

    public void OnClickFriendButton() { SceneDirector.ShowFriendScene(); }

    public void OnClickAvatarButton() { SceneDirector.ShowAvatarSelectScene(); }

    public void OnClickKarteButton() { SceneDirector.ShowScenarioScene(); }

    public void OnClickClinicButton() { SceneDirector.ShowPuzzleModeSelectModal(); }

    public void OnClickMiniGameButton() { SceneDirector.ShowMiniGameReadyScene(); }

    public void OnClickMiniGameStageSelectButton()
    {
        // Sets the static debug flag before switching, so it is already set when the mini game
        // ready scene loads.
        MiniGameReadyController.isDebugMode = true;
        SceneDirector.ShowMiniGameReadyScene();
    }

    public void OnClickEvent() { SceneDirector.ShowEventScene(); }

    public void OnClickBackground()
    {
        // Each click flips visibility: alpha 0 or 1 together with raycast blocking, so hidden
        // groups also stop taking input.
        isShowUI = !isShowUI;
        int alpha = isShowUI ? 1 : 0;
        GameObject.Find("Canvas/Contents").GetComponent<CanvasGroup>().alpha = alpha;
        GameObject.Find("Canvas/Y09_GrandMenu").GetComponent<CanvasGroup>().alpha = alpha;
        GameObject.Find("Canvas/Header").GetComponent<CanvasGroup>().alpha = alpha;

        GameObject.Find("Canvas/Contents").GetComponent<CanvasGroup>().blocksRaycasts = isShowUI;
        GameObject.Find("Canvas/Y09_GrandMenu").GetComponent<CanvasGroup>().blocksRaycasts = isShowUI;
        GameObject.Find("Canvas/Header").GetComponent<CanvasGroup>().blocksRaycasts = isShowUI;
    }

    public void GetHome()
    {
        StartCoroutine(IGetHome());
    }


    #region コルーチンC# メソッド

    public IEnumerator IGetHome()
    {
        string path = "home.php";

        WWWForm form = new WWWForm();
        // Device id and stored FCM token go into the query; the token defaults to an empty string.
        Dictionary<string, string> queryDic = new Dictionary<string, string>();
        queryDic.Add("d", APIManager.GetDeviceID());
        queryDic.Add("fcm_token", PlayerPrefs.GetString("fcmToken", ""));

        // GetHome is passed as a callback that starts a new request; the coroutine's last yielded
        // value is the response text, or null on failure.
        var col = APIManager.GetAPIManager().GetData(path, queryDic, null, () => GetHome(), null);
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                // A parse error or a missing response member sends control to the catch, which
                // shows the JSON error modal and clears result_Home.
                result_Home = JsonUtility.FromJson<GetHomeAPI>((string)col.Current);
                HeaderController.UpdateValues(result_Home.response.me);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_Home = null;
            }
        }
        else
        {
            result_Home = null;
        }
        // Yields the result so callers that run this enumerator directly can read it from Current.
        yield return result_Home;
    }
    #endregion


    public void DoNextTutorial()
    {
        // Each listed tutorial step chains dialogs through their close callbacks and ends by
        // opening the next scene; steps that are not listed do nothing.
        switch (TutorialManager.CurrentStep)
        {
            case TutorialManager.Gacha:
                TutorialView.Show("", "ここは夢の中、でしょうか？\nあのもちみたいなものは一体…", () =>
                {
                    TutorialView.Show("", "俺にいろいろ教えてくれるんですか？", () =>
                    {
                        TutorialView.Show("", "……そうみたいですね", () =>
                        {
                            TutorialView.Show("", "あっ、待って！", () =>
                            {
                                //ガチャシーンへの誘導
                                TutorialView.Show("Button_Gacha", "「ガチャを回すんですか？」", () =>
                                {
                                    SceneDirector.ShowGachaScene();
                                });
                            }, 0, 0, 0, 0, 0);
                        });
                    });
                });
                break;
            case TutorialManager.Skill:
                TutorialView.Show("Button_Avater", "スキルに行けばいいんですか？", () =>
                {
                    SceneDirector.ShowAvatarSelectScene();
                });

                break; 
            case TutorialManager.PuzzleStart:
                TutorialView.Show("", "これで準備万端！\n出かけられますね", () =>
                {
                    TutorialView.Show("", "もしかしてこの夢の中、\nどこかに出かけることも\nできるんですか？", () =>
                    {
                        TutorialView.Show("PuzzleButton", "パズル・・・？", () =>
                        {
                            SceneDirector.ShowPuzzleModeSelectModal();
                        });
                    });
                });
                break;
            case TutorialManager.Scenario002:
            // Both scenario steps share the same dialogs.
            case TutorialManager.Scenario003:
                TutorialView.Show("", "ストーリーポイントを使って、次のお話を読むことができるんですね", () =>
                {
                    TutorialView.Show("StroyButton", "", () =>
                    {
                        SceneDirector.ShowScenarioScene();
                    });
                });
                break;
            case TutorialManager.Last:
                TutorialView.Show("", "ここにあるLPを使って、パズルにチャレンジしていけばいいんですね", () =>
                {
                    TutorialView.Show("", "黒瀬くんと一緒なら、俺、頑張れそうです", () =>
                    {
                        TutorialView.Show("", "スキルを強化させたり、進化させると、もっと簡単にパズルがクリアできそうです！", () =>
                        {
                            TutorialView.Show("Menu", "わからないことがあったら、メニュー→ヘルプを確認、ですね", () =>
                            {
                                TutorialView.Show("MinigameButton", "……って！\nこのノゾキミって何ですか！？\nあとでのお楽しみ……！？", () =>
                                {
                                    TutorialView.Show("MissionButton", "", () =>
                                    {
                                        // The tutorial is marked finished before leaving for the
                                        // mission scene.
                                        TutorialManager.IsPlaying = false;
                                        SceneDirector.ShowMissionScene();
                                    });
                                });

                            });
                        });
                    });
                });
                break;
        }
    }
}
