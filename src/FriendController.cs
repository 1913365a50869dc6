/*
 * Drives the friend screen. On start it picks the first tab from the scene subcode, then fetches
 * the friend list, sent requests, received requests and recommendations one after another, and
 * fades the screen in. Each server reply is parsed with JsonUtility into the nested response
 * classes. Each listed user becomes a prefab row built by AddUserElement, placed under the tab
 * whose index equals its ElementContentType value. Rows carry a FriendElement that holds the user
 * and a back reference to this controller; their buttons open confirmation modals whose callbacks
 * start the controller's request coroutines, which then move, disable or destroy rows. Every
 * frame, Update recomputes the empty-list messages and the pending-request badge from the rows'
 * child counts, and the static friendDetail holds the detail modal shared by both classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using DG.Tweening;

/// <summary>
/// MonoBehaviour for the friend scene; most members reach the UI through tabctrl, so they need
/// Start to have run first.
/// </summary>
public class FriendController : MonoBehaviour
{
    #region 変数

    /// <summary>
    /// Found in Start. Its Content children are indexed by ElementContentType, and its
    /// currentTabIndex is set from the scene subcode.
    /// </summary>
    private TabController tabctrl;
    /// <summary>
    /// Size of the root Canvas, captured once in Start.
    /// </summary>
    private Rect canvasrect;

    public static float time = 0.3f;

    // Prefab
    public GameObject friendElement;    // フレンド項目
    public GameObject requestingElement;// フレンド申請中項目
    public GameObject requestWaitElement;// フレンド申請待ち項目
    public GameObject searchElement;    // フレンド項目（検索）
    /// <summary>
    /// Static so that FriendElement rows can create the detail modal and the controller can fill
    /// and close it; it always refers to the most recently created detail modal.
    /// </summary>
    public static GameObject friendDetail;    // フレンド詳細
    public GameObject prefab_fpImage;   // FP画像引用prefab

    public UnityEngine.UI.Text FriendSearchHeaderText;
    /// <summary>
    /// Shows the friend count as rows/maximum, written by UpdateFriendCount.
    /// </summary>
    public UnityEngine.UI.Text text_FriendCount;

    int requestCount;   // フレンド申請待ち用のもの

    // コンテンツ
    ResponseFriend result_friend;
    /// <summary>
    /// Icon shown next to the friend point gain message.
    /// </summary>
    public Sprite FPIconSprite;
    /// <summary>
    /// Last parsed friend_request.php reply. The sent and received fetches both write it, so it
    /// holds whichever ran last.
    /// </summary>
    ResponseFriendRequest result_friend_request;
    public ResponseFriendRequestAdd response_friendrequestadd;
    public ResponseFriendRequestAllow result_requestallow;
    /// <summary>
    /// Also read every frame by UpdateNoElementMessages to choose the search tab's empty-list text.
    /// </summary>
    private ResponseFriendSearch result_search;
    public FriendView result_friendview;
    FriendRecommend result_recommend;

    #endregion

    #region Unityイベント

    /// <summary>
    /// 起動時に行うこと
    /// </summary>
    void Start()
    {
        // シーン名が異なっていたら何もしない
        if (!SceneManager.GetActiveScene().name.Equals("B06Friend")) return;

        // マスクかける
        SceneDirector.Mask ();

        // タブコントローラを獲得しておく
        tabctrl = GameObject.Find("Canvas/Mypage/Tab").GetComponent<TabController>();
        // キャンバスのサイズを獲得しておく
        canvasrect = GameObject.Find ("Canvas").GetComponent<RectTransform> ().rect;

        // 通常プロセス開始
        InitializeStartPage();
        // Writes nothing until result_friend exists, so on first start this has no effect;
        // IGetFriend calls it again once the list arrives.
        UpdateFriendCount();
        // The mask is applied before this call, and the fade-in happens at the end of
        // IGetFriendData, after all four requests have finished.
        GetFriendData();     // APIから値を取得する
    }

    /// <summary>
    /// Runs every frame in the friend scene, so the empty messages and the request badge follow
    /// rows as they are added or destroyed, including Destroy calls that only take effect at the
    /// end of a frame.
    /// </summary>
    void Update()
    {
        if (SceneManager.GetActiveScene().name == "B06Friend")
        {
            UpdateNoElementMessages();
            UpdateRequestCount();
        }
    }

    #endregion

    #region 初期化

    /// <summary>
    /// 初期化
    /// </summary>
    void InitializeStartPage()
    {
        // サブコードに応じて開くタブを切り替える
        switch (SceneDirector.GetCurrentScene().subcode)
        {
            // Subcodes b to e open tabs 1 to 4; any other subcode opens tab 0, the friend list.
            case "b":
                tabctrl.currentTabIndex = 1;
                break;
            case "c":
                tabctrl.currentTabIndex = 2;
                break;
            case "d":
                tabctrl.currentTabIndex = 3;
                break;
            case "e":
                tabctrl.currentTabIndex = 4;
                break;
            default:
                tabctrl.currentTabIndex = 0;
                break;
        }
    }

    #endregion

    /// <summary>
    /// 全員に挨拶ボタン
    /// </summary>
    public void OnClickAisatsuAll() {
		// Loads a yes/no modal prefab. Only the yes callback starts the hello-to-all request, so
		// choosing no sends nothing.
		Modal.ModalController modalctrl = (
            (GameObject)Instantiate (
                Resources.Load ("Common/Prefabs/Modal/Y01a"))
        ).GetComponent<Modal.ModalController> ();
		modalctrl.Initialize ("全員に挨拶を送ります。よろしいですか？", "はい", "いいえ", delegate() {
			StartCoroutine (IFriendHelloAll ());
		});
	}

    #region ボタンイベント

    /// <summary>
    /// 戻るボタンを押したとき
    /// </summary>
    public void OnClickBackButton()
    {
        SceneDirector.ShowHomeScene();
    }

    /// <summary>
    /// フレンドトーク
    /// </summary>
    public void OnClickFriendTalk()
    {
        SceneDirector.ShowFriendTalkScene();
    }

    #endregion

    #region フレンドリストへの追加

    /// <summary>
    /// フレンドリストに要素を追加する
    /// </summary>
    /// <param name="user"></param>
    public void AddUserElement(User user, FriendElement.ElementContentType type) {

		// ユーザがnullなら抜ける
		if (user == null) {
			// A null user adds no row, so a request-add without a User leaves the requesting list
			// unchanged.
			return;
		}

        // Resolved from the enum value; for example, waitrequest (2) puts the row under the third
        // tab's scroll content.
        Transform content = GetContent(type);       // エレメントの追加先

        GameObject userelem;
        // Each list type has its own row prefab, carrying the child buttons that the second switch
        // wires up.
        switch (type) {
            default:          userelem = null; break;
            case FriendElement.ElementContentType.aisatstu: userelem = Instantiate(friendElement); break;// フレンド
            case FriendElement.ElementContentType.requesting: userelem = Instantiate(requestingElement); break;    // フレンド申請
            case FriendElement.ElementContentType.waitrequest: userelem = Instantiate(requestWaitElement); break;   // 承認待ち
            case FriendElement.ElementContentType.search: userelem = Instantiate(searchElement); break; // 検索
        }

        // フレンド要素を追加
        userelem.transform.SetParent(content);
		// SetParent keeps the world transform by default, so local scale and position are reset to
		// one and zero for the row to sit normally in the list.
		userelem.transform.localScale = new Vector3 (1, 1, 1);
		userelem.transform.localPosition = new Vector3 (0, 0, 0);

		// ユーザー情報の反映
		userelem.transform.Find ("Title").GetComponent<Text> ().text = user.nickname;
		userelem.transform.Find ("Introduction").GetComponent<Text> ().text = user.introduction;
		userelem.transform.Find ("Level").GetComponent<Text> ().text = "Lv." + user.level;
        // The last-active text from the server is shown as it arrives.
        userelem.transform.Find ("Icon/Login/Text").GetComponent<Text> ().text = user.last_active;
		SEController.AttachSEEmitter (userelem.transform);

		// フレンド要素スクリプトで、ユーザ情報を持っておく
		FriendElement friendelem = userelem.AddComponent<FriendElement> ();
		friendelem.friendctrl = this;
		friendelem.user = user;
		// This back reference lets IFriendHello, IFriendDelete, IRequestDelete and
		// IFriendRequestAllow find, change or remove the row from the User alone.
		user.friendelem = friendelem;	// ユーザ情報の中に、フレンド要素へのポインタを代入しておく

		// タップすると、フレンド詳細を見られるようにしておく
		userelem.GetComponent<Button> ().onClick.AddListener (delegate() {
			friendelem.OnClickShowFriendDetail (user, type == FriendElement.ElementContentType.aisatstu);
		});

		// フレンドごとのイベントを登録する
		switch (type) {
            // Friend rows get a single hello button, and the friend count is refreshed each time
            // one is added.
            case FriendElement.ElementContentType.aisatstu:
                Button btn_aisatsu = userelem.transform.Find("Button").GetComponent<Button>();
				// Enabled only when the server reports can_hello as 1.
				btn_aisatsu.interactable = user.can_hello == 1;
				btn_aisatsu.onClick.AddListener (delegate() {
					friendelem.OnClickAisatsu (user);
				});

                // フレンド数を更新する
                UpdateFriendCount();

                break;
            // Sent-request rows have one button, which asks before cancelling the request.
            case FriendElement.ElementContentType.requesting:

                // フレンド申請中の用のイベント受信
                userelem.transform.Find ("Button").GetComponent<Button> ().onClick.AddListener (delegate() {
                    friendelem.OnClickFriendRequestCancel(user);
				});

				break;
		
			// Received-request rows have separate accept and deny buttons; each asks for
			// confirmation before IFriendRequestAllow runs.
			case FriendElement.ElementContentType.waitrequest:

				userelem.transform.Find ("Button_Accept").GetComponent<Button> ().onClick.AddListener (delegate() {
					friendelem.OnClickRequestFriendAllow (user);
				});
				userelem.transform.Find ("Button_Deny").GetComponent<Button> ().onClick.AddListener (delegate() {
					friendelem.OnClickFriendRequestDeny (user);
				});

				break;
			
			// Search and recommendation rows share one list, and their button asks before sending
			// a friend request.
			case FriendElement.ElementContentType.search:

				userelem.transform.Find ("Button").GetComponent<Button> ().onClick.AddListener (delegate() {
					friendelem.OnClickFriendRequest (user);
				});
				break;
		}

		// 全員に挨拶ボタンの制御
		UpdateAisatsuAllButton();
	}

    /// <summary>
    /// 種類を受け取って、表示する場所を特定する
    /// </summary>
    /// <returns></returns>
    private Transform GetContent(FriendElement.ElementContentType type) {
        // Relies on the Content children being ordered like the enum: aisatstu 0, requesting 1,
        // waitrequest 2, search 3.
        int index = (int)type;
        return tabctrl.transform.Find("Content").GetChild(index).Find("Scroll View/Viewport/Content");
	}

	/// <summary>
	/// 全員挨拶ボタンを更新する
	/// 全員に挨拶ボタンを押せるかどうかを判定する
	/// </summary>
	void UpdateAisatsuAllButton() {
		// Disabled first and re-enabled only if some friend row has can_hello 1, so an empty list
		// leaves the button off.
		Button btn = tabctrl.transform.Find ("Content").GetChild (0).Find ("Button_AllAisatsu").GetComponent<Button> ();
		btn.interactable = false;
		// Walks the same container GetContent returns for the friend list; rows queued by Destroy
		// in this frame are still visited.
		foreach (Transform elem in tabctrl.transform.Find("Content").GetChild(0).Find("Scroll View/Viewport/Content")) {
			if (elem.GetComponent<FriendElement>().user.can_hello == 1) {
				btn.interactable = true;
				break;
			}
		}
	}

	// フレンド申請待ちのカウント
	void UpdateRequestCount() {
		// Counts received-request rows. For example, 3 rows show the badge with the text 3, and 0
		// rows hide it.
		int count = GetContent (FriendElement.ElementContentType.waitrequest).childCount;
		GameObject badge = tabctrl.transform.Find ("Tabs/Add/NotificationCount").gameObject;
		badge.SetActive(0 < count);
		badge.transform.Find ("NotifyText").GetComponent<Text> ().text = count + "";
	}

	/// <summary>
	/// Each tab's NoElement object is shown only while that tab's list has no rows.
	/// </summary>
	void UpdateNoElementMessages() {
		tabctrl.transform.Find ("Content").GetChild (0).Find ("NoElement").gameObject.SetActive (GetContent (FriendElement.ElementContentType.aisatstu).transform.childCount == 0);
		tabctrl.transform.Find ("Content").GetChild (1).Find ("NoElement").gameObject.SetActive (GetContent (FriendElement.ElementContentType.requesting).transform.childCount == 0);
		tabctrl.transform.Find ("Content").GetChild (2).Find ("NoElement").gameObject.SetActive (GetContent (FriendElement.ElementContentType.waitrequest).transform.childCount == 0);
		tabctrl.transform.Find ("Content").GetChild (3).Find ("NoElement").gameObject.SetActive (GetContent (FriendElement.ElementContentType.search).transform.childCount == 0);
		// A successful search with zero users gets the not-found text. Every other state,
		// including no search yet or a failed one, gets the no-recommendations text.
		if (result_search != null && result_search.status == (int)APIResponseStatus.Success && result_search.response.user.Length == 0) {
			tabctrl.transform.Find ("Content").GetChild (3).Find ("NoElement/Text").GetComponent<Text> ().text = "検索結果が見つかりませんでした。";
		} else {
			tabctrl.transform.Find ("Content").GetChild (3).Find ("NoElement/Text").GetComponent<Text> ().text = "おすすめユーザが見つかりませんでした";
		}
	}

	/// <summary>
	/// Writes rows/maximum; for example, 12 rows and friend_max 50 give 12/50. The maximum comes
	/// from result_friend, so nothing is written before the first list arrives.
	/// </summary>
	void UpdateFriendCount() {
		if (result_friend != null) {
            // 数を反映
            text_FriendCount.text = GetContent(FriendElement.ElementContentType.aisatstu).childCount +
                "/" + result_friend.response.friend_max;
        }
    }

    #endregion

    #region フレンドの取得

    /// <summary>
    /// フレンド取得を行う
    /// </summary>
    public void GetFriendData() {
		// The retry action calls GetFriendData again, so a retry restarts the whole sequence from
		// the friend list.
		StartCoroutine (
            IGetFriendData (
                delegate () {
                    GetFriendData();
                }
            )
        );
	}
	/// <summary>
	/// Runs the four list requests one after another, waiting a frame between them, and fades in
	/// only after the last. A failed step leaves its list as it was and the sequence moves on.
	/// </summary>
	public IEnumerator IGetFriendData(UnityAction retryAction) {

		yield return StartCoroutine(IGetFriend(retryAction));
		yield return null;
		yield return StartCoroutine(IGetFriendRequest(true, retryAction));
		yield return null;
		yield return StartCoroutine(IGetFriendRequest(false, retryAction));
		yield return null;
		yield return StartCoroutine(IGetFriendRecommend (retryAction));

		SceneDirector.FadeIn ();
	}

    public IEnumerator IGetFriend(UnityAction retryAction) {

        string url = "friend.php";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        // Every request identifies the player by the device ID under key d.
        parameters.Add("d", APIManager.GetDeviceID());

        // The request coroutine is run with StartCoroutine and then read through Current, the last
        // value it yielded. A non-null value is treated as the response JSON text.
        IEnumerator col = APIManager.GetAPIManager().GetData(url, parameters, null, retryAction, null);
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                // A parse failure shows the shared JSON error modal and leaves the field null, so
                // the rebuild below is skipped.
                result_friend = JsonUtility.FromJson<ResponseFriend>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_friend = null;
            }
        }
        else
        {
            result_friend = null;
        }

        // Only a successful status rebuilds the list; on failure the old rows stay.
        if (result_friend != null && result_friend.status == (int)APIResponseStatus.Success)
        {
            // ヘッダーの更新
            HeaderController.UpdateValues(result_friend.response.me);
            // Called before the rows are rebuilt; AddUserElement refreshes the count again for
            // each added row.
            UpdateFriendCount();

            // 今のものを消す
            foreach (Transform t in GetContent(FriendElement.ElementContentType.aisatstu))
            {
                // Destroy only takes effect at the end of the frame, so the old rows are still
                // children while the new ones are added below.
                Destroy(t.gameObject);
            }

            // 要素にユーザを追加する
            foreach (User user in result_friend.response.friend)
            {
                AddUserElement(user, FriendElement.ElementContentType.aisatstu);
            }
        }
    }

	/// <summary>
	/// Public starter; the request's retry callback comes back here to run the whole hello again.
	/// </summary>
	public void FriendHello(int id, string nickname, User user) {
		StartCoroutine (IFriendHello (id, nickname, user));
	}
	public IEnumerator IFriendHello(int id, string nickname, User user) {
		string url = "friend_hello.php";

		// FPの差分を取るために、使用前FPを保存しておく
		int oldfp = HeaderController.me.fp;

		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());
		form.Add ("id", id + "");

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, delegate() {
				FriendHello(id, nickname, user);
			}, null);
        yield return StartCoroutine(col);

        ResponseFriendHello res = null;
        if (col.Current != null)
        {
            try
            {
                res = JsonUtility.FromJson<ResponseFriendHello>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                res = null;
            }
        }
        else
        {
            res = null;
        }

        if (res != null && res.status == (int)APIResponseStatus.Success)
        {
            // affected 1 means the hello was sent; any other value shows the failure modal with
            // the nickname. With a null user, a success changes nothing on screen, not even the
            // header.
            if (res.response.affected == 1)
            {
                // ユーザがnullではないなら実行
                if (user != null)
                {
                    // ボタンを押せなくする
                    user.friendelem.gameObject.transform.Find("Button").GetComponent<Button>().interactable = false;

                    // フレンド詳細が開いていれば、挨拶ボタンを無効にする
                    if (friendDetail != null)
                    {
                        // The detail modal may never have been opened, hence the null check before
                        // its hello button is disabled.
                        friendDetail.transform.Find("Window/Buttons/Button_Aisatsu").GetComponent<Button>().interactable = false;
                    }

                    // FP加算文字を表示する
                    ShowAisatsuEffect(res.response.me.fp - oldfp);

                    // ヘッダー適用
                    HeaderController.UpdateValues(res.response.me);
                }
            }
            else
            {
                // あいさつできなかった
                Modal.ModalController modalctrl = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a"))).GetComponent<Modal.ModalController>();
                modalctrl.Initialize(nickname + "さんへのあいさつに失敗しました。");
            }
        }
    }

    /// <summary>
    /// あいさつエフェクトを表示する
    /// </summary>
    void ShowAisatsuEffect(int value) {
        // Shows the gain next to FPIconSprite; for example, 30 gives フレンドPt 30Pt.
        BlackTextModalController.Show(
            "フレンドPt " + value + "Pt",
            FPIconSprite);
	}

	public void FriendHelloAll() {
		StartCoroutine (IFriendHelloAll ());
	}
	/// <summary>
	/// Greets every friend in one request and uses the same FP difference as IFriendHello for the
	/// gain message.
	/// </summary>
	public IEnumerator IFriendHelloAll() {
		string url = "friend_hello_all.php";

		// FPの差分を取るために、使用前FPを保存しておく
		int oldfp = HeaderController.me.fp;

		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, delegate() {
			FriendHelloAll ();
		}, null);
        yield return StartCoroutine(col);

        ResponseFriendHello res = null;
        if (col.Current != null)
        {
            try
            {
                res = JsonUtility.FromJson<ResponseFriendHello>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                res = null;
            }
        }
        else
        {
            res = null;
        }

        if (res != null && res.status == (int)APIResponseStatus.Success)
        {
            // Any nonzero affected count counts as success for the whole list; only zero shows the
            // failure modal.
            if (res.response.affected != 0)
            {
                // Reaches the same tab content through a scene path instead of through tabctrl.
                GameObject tab = GameObject.Find("Mypage/Tab/Content");

                // 全員に挨拶ボタンを押せなくする
                tab.transform.GetChild(0).Find("Button_AllAisatsu").GetComponent<Button>().interactable = false;

                // フレンドを取得して、全員にボタンを押せなくする
                foreach (Transform t in GetContent(FriendElement.ElementContentType.aisatstu))
                {
                    // can_hello is also cleared on each user, so UpdateAisatsuAllButton and any
                    // detail modal opened later treat them as already greeted.
                    FriendElement friendelem = t.GetComponent<FriendElement>();
                    friendelem.user.can_hello = 0;
                    t.Find("Button").GetComponent<Button>().interactable = false;
                }

                // FP加算文字を表示する
                ShowAisatsuEffect(res.response.me.fp - oldfp);

                // ヘッダー適用
                HeaderController.UpdateValues(res.response.me);
            }
            else
            {
                // あいさつに失敗した
                Modal.ModalController modalctrl = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a"))).GetComponent<Modal.ModalController>();
                modalctrl.Initialize("全員にあいさつを送れませんでした。");
            }
        }
    }

    /// <summary>
    /// isSent picks both the server's type value, sent or received, and the target list: sent
    /// requests go to the requesting tab and received ones to the waitrequest tab.
    /// </summary>
    private IEnumerator IGetFriendRequest(bool isSent, UnityAction retryAction) {
		string url = "friend_request.php";
		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());
		form.Add ("type", isSent ? "sent" : "received");

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, retryAction, null);
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                result_friend_request = JsonUtility.FromJson<ResponseFriendRequest>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_friend_request = null;
            }
        }
        else
        {
            result_friend_request = null;
        }

        if (result_friend_request != null && result_friend_request.status == (int)APIResponseStatus.Success)
        {
            // ヘッダーの更新
            HeaderController.UpdateValues(result_friend_request.response.me);

            // 今のものを消す
            foreach (Transform t in GetContent(isSent ? FriendElement.ElementContentType.requesting : FriendElement.ElementContentType.waitrequest))
            {
                Destroy(t.gameObject);
            }

            // 要素にユーザを追加する
            foreach (User user in result_friend_request.response.friend)
            {
                AddUserElement(user, isSent ? FriendElement.ElementContentType.requesting : FriendElement.ElementContentType.waitrequest);
            }
            yield return null;
        }
    }

    #endregion

    #region フレンドの削除

    /// <summary>
    /// フレンドを削除する
    /// </summary>
    /// <param name="user"></param>
    public void FriendDelete(User user) {
		StartCoroutine (IFriendDelete (user));
	}
	/// <summary>
	/// Runs after the confirmation in OnClickFriendDelete; its retry goes back through
	/// FriendDelete.
	/// </summary>
	public IEnumerator IFriendDelete(User user) {
		string url = "friend_delete.php";
		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());
		// The id form value is the user's numeric id as text.
		form.Add ("id", user.id + "");

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, delegate () {
			FriendDelete (user);
		}, null);
        yield return StartCoroutine(col);

        ResponseFriendDelete res = null;
        if (col.Current != null)
        {
            try
            {
                res = JsonUtility.FromJson<ResponseFriendDelete>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                res = null;
            }
        }
        else
        {
            res = null;
        }

        // With affected 1, the detail modal is closed and the row is removed with
        // DestroyImmediate, so the UpdateFriendCount that follows already sees one fewer child;
        // then the confirmation is shown.
        if (res != null && res.status == (int)APIResponseStatus.Success)
        {
            // One message modal is created and filled with either the success or the failure text.
            Modal.ModalController message = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a"))).GetComponent<Modal.ModalController>();
            // 成功
            if (res.response.affected == 1)
            {
                // 開いている場合は消す
                friendDetail.GetComponent<Modal.ModalController>().HideModal();

                // フレンドを削除する
                DestroyImmediate(user.friendelem.gameObject);

                // 人数を更新する
                UpdateFriendCount();

                // フレンド解除メッセージ
                message.Initialize(user.nickname + "さんをフレンドから解除しました。");
            }
            // 失敗
            else
            {
                // Any affected value other than 1 keeps the row and only reports the failure.
                message.Initialize(user.nickname + "さんのフレンド解除に失敗しました。");
            }
        }
    }

    #endregion

    #region フレンド申請を送る

    public void FriendRequestAdd(int id, string nickname, User user) {
		StartCoroutine (IFriendRequestAdd (id, nickname, user));
	}
	/// <summary>
	/// user defaults to null for callers that know only the id and nickname; then no search row is
	/// removed and AddUserElement adds no requesting row.
	/// </summary>
	public IEnumerator IFriendRequestAdd(int id, string nickname, User user = null) {
		string url = "friend_request_add.php";
		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());
		form.Add ("id", id + "");

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, delegate () {
			FriendRequestAdd (id, nickname, user);
		}, null);
        yield return StartCoroutine(col);

        // Cleared before the reply is read, so a failed call leaves the public field null.
        response_friendrequestadd = null;
        if (col.Current != null)
        {
            try
            {
                response_friendrequestadd = JsonUtility.FromJson<ResponseFriendRequestAdd>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                response_friendrequestadd = null;
            }
        }
        else
        {
            response_friendrequestadd = null;
        }

        // On any successful status the row moves from the search list to the requesting list,
        // whether or not affected is 1; only the message differs.
        if (response_friendrequestadd != null && response_friendrequestadd.status == (int)APIResponseStatus.Success)
        {
            Modal.ModalController message = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a"))).GetComponent<Modal.ModalController>();
            // ユーザがnullではないなら実行
            if (user != null)
            {
                // 検索の一覧からユーザを削除する
                Destroy(user.friendelem.gameObject);
            }

            // フレンド申請中のリストに追加する
            AddUserElement(user, FriendElement.ElementContentType.requesting);

            // 申請状況を表示する
            if (response_friendrequestadd.response.affected == 1)
            {
                // リクエストに成功した
                message.Initialize("フレンド申請を" + nickname + "さんに送りました。");

                // リプロにフレンド申請イベント送信
                Debug.Log("<color=orange>ReproTracked:フレンド申請完了</color>");
                // The tracking event and the integer profile value are recorded only when affected
                // is 1.
                Repro.Track("フレンド_【タップ】フレンド申請");
                Repro.SetIntUserProfile("経験有無_フレンド", 1);
            }
            else
            {
                message.Initialize("存在しないリクエストです。");
            }
        }
    }

    #endregion

    #region フレンド申請を受けて操作する

    /// <summary>
    ///  フレンドの申請を受けて許可する
    /// </summary>
    public void FriendRequestAllow(User user, bool isAllow) {
		StartCoroutine (IFriendRequestAllow (user, isAllow));
	}
	/// <summary>
	/// isAllow sends type allow or deny for the same request id. affected here is a bool, true when
	/// the request existed.
	/// </summary>
	public IEnumerator IFriendRequestAllow(User user, bool isAllow) {
		string url = "friend_request_allow.php";
		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());
		form.Add ("id", user.id + "");
		form.Add ("type", isAllow ? "allow" : "deny");

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, delegate () {
			FriendRequestAllow (user, isAllow);
		}, null);
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                result_requestallow = JsonUtility.FromJson<ResponseFriendRequestAllow>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_requestallow = null;
            }
        }
        else
        {
            result_requestallow = null;
        }

        if (result_requestallow != null && result_requestallow.status == (int)APIResponseStatus.Success)
        {
            // リクエストが存在する場合
            if (result_requestallow.response.affected)
            {
                // 当該フレンドのを削除する
                Destroy(user.friendelem.gameObject);

                // 承認した場合、フレンド要素に追加する
                if (isAllow)
                {
                    // Set to 1 before the row is built so its hello button starts enabled. The
                    // received-request row was queued for Destroy just above, and
                    // UpdateRequestCount lowers the badge on a later frame.
                    user.can_hello = 1;
                    AddUserElement(user, FriendElement.ElementContentType.aisatstu);

                    // 承認したメッセージを表示する
                    BlackTextModalController.Show(user.nickname + "さんからのフレンド申請を承認しました。");
                }
                else
                {
                    // 拒否したメッセージを表示する
                    BlackTextModalController.Show(user.nickname + "さんからのフレンド申請を拒否しました。");
                }
            }
            else
            {
                // リクエストが存在しない場合
                BlackTextModalController.Show("リクエストの存在が確認できませんでした。");
            }
        }
        yield return null;
    }

    public void RequestDelete(User user) {
		StartCoroutine (IRequestDelete (user));
	}
	/// <summary>
	/// Cancels a sent request. On a successful status the requesting row is removed without
	/// checking affected.
	/// </summary>
	IEnumerator IRequestDelete(User user) {
		string url = "friend_request_delete.php";
		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());
		form.Add ("id", user.id + "");

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, delegate () {
			RequestDelete (user);
		}, null);
        yield return StartCoroutine(col);

        ResponseFriendRequestDelete res = null;
        if (col.Current != null)
        {
            try
            {
                res = JsonUtility.FromJson<ResponseFriendRequestDelete>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                res = null;
            }
        }
        else
        {
            res = null;
        }

        if (res != null && res.status == (int)APIResponseStatus.Success)
        {
            Modal.ModalController message = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a"))).GetComponent<Modal.ModalController>();

            // フレンド申請を取り消したので、要素を削除する
            Destroy(user.friendelem.gameObject);
            message.Initialize(user.nickname + "さんへのフレンド申請を取り消しました。");
        }
    }

    #endregion

    #region フレンド検索

    /// <summary>
    /// フレンドIDを使って、フレンドを検索する
    /// </summary>
    /// <param name="id"></param>
    public void SearchFriend(string id) {
		StartCoroutine (
            ISearchFriend (
                id,
                delegate () {
                    SearchFriend (id);
                }
            )
        );
	}
	/// <summary>
	/// The entered search text is sent as friend_code.
	/// </summary>
	IEnumerator ISearchFriend(string id, UnityAction retryAction) {
		string url = "friend_search.php";
		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());
		form.Add ("friend_code", id);

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, retryAction, null);
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                result_search = JsonUtility.FromJson<ResponseFriendSearch>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_search = null;
            }
        }
        else
        {
            result_search = null;
        }

        if (result_search != null && result_search.status == (int)APIResponseStatus.Success)
        {
            // The header switches to the search-results label, and the results replace the
            // recommendations in the shared search tab.
            FriendSearchHeaderText.text = "検索結果";
            // 今のものを消す
            foreach (Transform t in GetContent(FriendElement.ElementContentType.search))
            {
                Destroy(t.gameObject);
            }

            // 要素にユーザを追加する
            foreach (User user in result_search.response.user)
            {
                AddUserElement(user, FriendElement.ElementContentType.search);
            }
        }
    }

    #endregion

    #region フレンド詳細

    public void GetFriendView(User user) {
		StartCoroutine (IGetFriendView (user));
	}
	/// <summary>
	/// Fills the static friendDetail modal that OnClickShowFriendDetail creates. That method starts
	/// this coroutine before assigning friendDetail, and the yields here let a frame pass before
	/// friendDetail is read.
	/// </summary>
	public IEnumerator IGetFriendView(User user) {
		string url = "friend_view.php";
		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());
		form.Add ("id", user.id + "");

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, delegate () {
			GetFriendView (user);
		}, null);
        yield return StartCoroutine(col);
        // Waits one more frame before the load screen appears and the detail is filled.
        yield return null;

        // The loading screen appears only after the API call has returned; it is hidden at the
        // end of either path.
        LoadScreenController load = LoadScreenController.Show();// 画面出現
        yield return null;

        if (col.Current != null)
        {
            try
            {
                result_friendview = JsonUtility.FromJson<FriendView>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_friendview = null;
            }
        }
        else
        {
            result_friendview = null;
        }

        if (result_friendview != null && result_friendview.status == (int)APIResponseStatus.Success)
        {
            // フレンド詳細ウインドウに反映する
            Transform detailWindow = friendDetail.transform.Find("Window").transform;
            // A null nickname or introduction becomes an empty string, and the level line also
            // shows the top puzzle score.
            detailWindow.transform.Find("Content/Name").GetComponent<Text>().text = result_friendview.response.profile.nickname ?? "";
            detailWindow.transform.Find("Content/Level").GetComponent<Text>().text = "Rank: " + result_friendview.response.profile.level + "     最高スコア: " + result_friendview.response.user_mission_data.puzzle_score_max;
            detailWindow.transform.Find("Content/Introduction").GetComponent<Text>().text = result_friendview.response.profile.introduction ?? "";
            detailWindow.transform.Find("Content/Icon/Login/Text").GetComponent<Text>().text = result_friendview.response.last_active;
            Image image_CharaBack = detailWindow.transform.Find("CharaImage/Mask/Background").GetComponent<Image>();
            // DOFade with duration 0 sets alpha to 0 at once, so the background starts transparent
            // before its texture is requested.
            image_CharaBack.DOFade(0, 0);
            DownloadManager.GetManager().GetTexture(image_CharaBack, "AvatarIcon", result_friendview.response.avatar_bg ?? "", "");

            // Slot 1 is the card image and slots 2 to 5 map to AvatarParts children 0 to 3; for
            // example, slot 3 fills child 1.
            for (int i = 1; i <= 5; ++i)    // 全アバターパーツの画像をとりに行く
            {
                // Only the first deck entry, user_deck[0], supplies the avatar IDs.
                string targetPartsUserAvatarId = result_friendview.response.user_deck[0].GetUserAvatarID(i);    // デッキから取ってくるID
                AvatarAPI.Avatar targetPartsAvatar =
                    AvatarAPI.GetAPI().GetAvatarByUserAvatarId(
                        targetPartsUserAvatarId,
                        result_friendview.response.user_avatar,
                        result_friendview.response.avatar);    // 必要なアバター情報を取得

                string partsFileId = "";
                Image image_parts;
                // プロテクター
                if (i == 1)
                {
                    image_parts = detailWindow.transform.Find("CharaImage/Card").GetComponent<Image>();

                    // ファイルIDを拝借
                    if (targetPartsAvatar != null) partsFileId = targetPartsAvatar.file_id_icon.ToString();
                }
                else
                {
                    image_parts = detailWindow.transform.Find("AvatarParts").GetChild(i - 2).GetComponent<Image>();

                    if (targetPartsAvatar != null)
                    {
                        // ファイルIDを拝借
                        partsFileId = targetPartsAvatar.file_id_icon.ToString();
                    }
                }
                // Each part starts transparent; when no avatar matches, it stays that way and only
                // a warning is logged.
                image_parts.DOFade(0, 0);
                if (targetPartsAvatar != null) DownloadManager.GetManager().GetTexture(image_parts, "AvatarIcon", partsFileId, "");
                else Debug.LogWarning("Can't find Avatar Image");

                // Yields a frame after each slot, spreading the five lookups over frames.
                yield return null;
            }

            // 画面表示
            Modal.ModalController modalctrl = friendDetail.GetComponent<Modal.ModalController>();

            // Builds the layered avatar under CharaImage/Root and waits for it before the modal is
            // initialized and the load screen hidden.
            yield return StartCoroutine(AvatarImageCreator.GetManager().CreateAvatarsImage(
                friendDetail.transform.Find("Window/CharaImage/Root").transform,
                result_friendview.response.user_deck[0],
                result_friendview.response.user_avatar,
                result_friendview.response.avatar,
                result_friendview.response.avatar_layer,
                null,
                new Vector2(1, 1)));
            modalctrl.Initialize();

            // ロード画面消える
            load.Hide();// ロード消し
        }
        else
        {
            load.Hide();
        }
    }

    #endregion

    #region フレンドおすすめ

    /// <summary>
    /// フレンドのおすすめ
    /// </summary>
    public void GetFriendRecommend(UnityAction retryAction) {
		StartCoroutine (IGetFriendRecommend (retryAction));
    }

    /// <summary>
    /// Recommendations fill the same search list that a friend search uses and replace its rows;
    /// this runs last in IGetFriendData.
    /// </summary>
    IEnumerator IGetFriendRecommend(UnityAction retryAction) {
		string url = "friend_recommend.php";
		Dictionary<string, string> form = new Dictionary<string, string> ();
		form.Add ("d", APIManager.GetDeviceID ());

        IEnumerator col = APIManager.GetAPIManager().GetData(url, form, null, retryAction, null);
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                result_recommend = JsonUtility.FromJson<FriendRecommend>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_recommend = null;
            }
        }
        else
        {
            result_recommend = null;
        }

        if (result_recommend != null && result_recommend.status == (int)APIResponseStatus.Success)
        {
            // 今のものを消す
            foreach (Transform t in GetContent(FriendElement.ElementContentType.search))
            {
                Destroy(t.gameObject);
            }

            // 要素にユーザを追加する
            foreach (User user in result_recommend.response.friend)
            {
                AddUserElement(user, FriendElement.ElementContentType.search);
            }
        }
    }

	#endregion

    public static string GetTimeText(string d) {
        return "";
    }

	#region フレンド要素

	/// <summary>
	/// フレンド要素の詳細
	/// </summary>
	public class FriendElement : MonoBehaviour {
		#region 列挙型

		/// <summary>
		/// The values double as tab indices in GetContent, so their order must match the order of
		/// the tab content children.
		/// </summary>
		public enum ElementContentType {
			aisatstu,
			requesting,
			waitrequest,
			search,
			talk
		}

		#endregion

		#region フレンド情報
		// フレンドのタイプ
		public ElementContentType type;
		// 元となるフレンドコントローラ
		public FriendController friendctrl;
		// フレンド要素を追加したユーザ
		public User user;
		#endregion

		#region イベント制御

		/// <summary>
		/// プロフィールを表示させるボタン
		/// </summary>
		public void OnClickShowFriendDetail(User user, bool isFriend) {

			// The detail request starts before the modal exists; IGetFriendView waits frames
			// before it reads friendDetail.
			StartCoroutine (friendctrl.IGetFriendView (user));

			// フレンド詳細モーダルを表示する
			friendDetail = Instantiate(Resources.Load<GameObject> ("Common/Prefabs/Modal/FriendDetail"));
			Transform detail = friendDetail.transform;
			detail.GetComponent<Modal.ModalController> ();

			// ボタンを設定する
			detail.Find("Window/Buttons/Button_Aisatsu").GetComponent<Button>().interactable = user.can_hello == 1;

			// The detail hello button greets directly through FriendHello, without the
			// confirmation modal that the row's hello button shows.
			detail.Find ("Window/Buttons/Button_Aisatsu").GetComponent<Button> ().onClick.RemoveAllListeners ();
			detail.Find ("Window/Buttons/Button_Aisatsu").GetComponent<Button> ().onClick.AddListener (delegate() {
				friendctrl.FriendHello (user.id, user.nickname, user);
			});
			// Remove is enabled only when isFriend is true, which AddUserElement passes for
			// friend-list rows; it asks for confirmation before FriendDelete runs.
			detail.Find ("Window/Buttons/Button_Remove").GetComponent<Button> ().interactable = isFriend;
			detail.Find ("Window/Buttons/Button_Remove").GetComponent<Button> ().onClick.RemoveAllListeners ();
			detail.Find ("Window/Buttons/Button_Remove").GetComponent<Button> ().onClick.AddListener (delegate() {
				OnClickFriendDelete(user);
			});
		}

		/// <summary>
		/// Row hello button: confirmation first, then the hello coroutine runs on this row's
		/// component.
		/// </summary>
		public void OnClickAisatsu(User user) {
			Modal.ModalController modalctrl = (Instantiate (Resources.Load ("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<Modal.ModalController> ();
			modalctrl.Initialize (user.nickname + "さんに挨拶を送ります。よろしいですか？", "はい", "いいえ", delegate() {
				StartCoroutine (friendctrl.IFriendHello(user.id, user.nickname, user));
			});
		}

		/// <summary>
		/// Cancel confirmation for a sent request; the yes callback runs IRequestDelete on this
		/// row's component.
		/// </summary>
		public void OnClickFriendRequestCancel(User user) {
            Modal.ModalController modalctrl = (Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<Modal.ModalController>();
            string msg = user.nickname + "さんへのフレンド申請を取り消します。よろしいですか？";
            modalctrl.Initialize(
                msg, 
                "はい", "いいえ", 
                delegate () {
                    StartCoroutine(friendctrl.IRequestDelete(user));
                });
        }

		/// <summary>
		/// The accept and deny handlers both call IFriendRequestAllow, differing only in the flag.
		/// </summary>
		public void OnClickRequestFriendAllow(User user) {
            Modal.ModalController modalctrl = (
                Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject)
                .GetComponent<Modal.ModalController>();
            string msg = user.nickname + "さんのフレンド申請を承認します。よろしいですか？";
            modalctrl.Initialize(
                msg, 
                "はい", "いいえ", 
                delegate () {
                    // The coroutine runs on this row's component, and IFriendRequestAllow destroys
                    // this row. Destroy waits until the end of the frame, so the steps before its
                    // final yield still run.
                    StartCoroutine(friendctrl.IFriendRequestAllow(user, true));
                });
        }

		public void OnClickFriendRequestDeny(User user) {
            Modal.ModalController modalctrl = (Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<Modal.ModalController>();
            string msg = user.nickname + "さんのフレンド申請を拒否します。よろしいですか？";
            modalctrl.Initialize(
                msg,
                "はい", "いいえ",
                delegate () {
                    StartCoroutine(friendctrl.IFriendRequestAllow(user, false));
                });
        }

		/// <summary>
		/// Search-row request confirmation. IFriendRequestAdd destroys this row after its network
		/// wait, with no yield after that, so the rest of the coroutine still finishes.
		/// </summary>
		public void OnClickFriendRequest(User user) {
            Modal.ModalController modalctrl = (Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<Modal.ModalController>();
            string msg = user.nickname + "さんにフレンド申請を送ります。よろしいですか？";
            modalctrl.Initialize(
                msg, "はい", "いいえ",
                delegate () {
                    StartCoroutine(friendctrl.IFriendRequestAdd(user.id, user.nickname, user));
                }
            );
		}

        /// <summary>
        /// Starts the delete through friendctrl.FriendDelete, so the coroutine belongs to the
        /// controller and continues after this row is removed with DestroyImmediate.
        /// </summary>
        public void OnClickFriendDelete(User user) {
            Modal.ModalController modalctrl = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a"))).GetComponent<Modal.ModalController>();
            string msg = user.nickname + "さんをフレンドから解除します。よろしいですか？";
            modalctrl.Initialize(
                msg, 
                "はい", "いいえ",
                delegate () {
                    friendctrl.FriendDelete(user);
                });
        }

        public void OnClickReport()
        {
            // Shows a report form with four category labels. The submit callback logs the chosen
            // category and the typed text, then shows a thank-you modal.
            Modal.ReportModal modal = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y03d"))).GetComponent<Modal.ReportModal>();
            modal.Initialize(
                "このユーザを通報します。通報理由についてご記入下さい。",
                "通報理由",
                new List<string>() {
                    "通報カテゴリ1",
                    "通報カテゴリ2",
                    "通報カテゴリ3",
                    "通報カテゴリ4"
                }, 
                "送信",
                "キャンセル",
                delegate() {
                    Debug.Log("通報処理: category=" + modal.GetSelectedCategoryName() + "\n" + modal.inputfield.text);
                    Modal.ModalController message = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a"))).GetComponent<Modal.ModalController>();
                    message.Initialize(
                        "通報を行いました。ありがとうございます。\n※通報した結果に関するお問い合わせにはお答えできませんのでご了承下さい。",
                        "OK");
                },
                null, "", 3);
            
        }

        #endregion
    }

    #endregion

    #region フレンド取得のレスポンス

    /// <summary>
    /// These classes mirror the server JSON for JsonUtility, which fills public fields by name, so
    /// each field name has to match the server key.
    /// </summary>
    [Serializable]
	public class ResponseFriend :APIManager.ResponseBase{
		public Response_ResponseFriend response;
	}

	[Serializable]
	public class Response_ResponseFriend {
		public APIManager.Me me;
		public User[] friend;
		public int friend_count;
		/// <summary>
		/// Upper bound shown after the slash by UpdateFriendCount.
		/// </summary>
		public int friend_max;
	}

	[Serializable]
	public class User {
		public int id;
		public int level;
		public string nickname;
		public string introduction;
		public string last_active;
		/// <summary>
		/// 1 means a hello can be sent; the code treats every other value as not allowed.
		/// </summary>
		public int can_hello;
		/// <summary>
		/// Left out of JSON; AddUserElement sets it to the row that shows this user.
		/// </summary>
		[NonSerialized]
		public FriendElement friendelem;
		/// <summary>
		/// Joins id, level, nickname, introduction and last_active with newlines, leaving out
		/// can_hello.
		/// </summary>
		public override string ToString () {
			string text = "";
			text += id + "\n";
			text += level + "\n";
			text += nickname + "\n";
			text += introduction + "\n";
			text += last_active;
			return text;
		}
	}

	[Serializable]
	public class ResponseFriendHello :APIManager.ResponseBase{
		public Response_ResponseFriendHello response;
	}

	[Serializable]
	public class Response_ResponseFriendHello {
		public APIManager.Me me;
		/// <summary>
		/// A single hello succeeds only with 1, while the hello-to-all request accepts any nonzero
		/// count.
		/// </summary>
		public int affected;
	}


	#endregion

	#region フレンド申請一覧のレスポンス

	[Serializable]
	public class ResponseFriendRequest : APIManager.ResponseBase{
		public Response_ResponseFriendRequest response;
	}

	[Serializable]
	public class Response_ResponseFriendRequest : APIManager.ResponseBase{
		public APIManager.Me me;
		public User[] friend;
	}

	#endregion

	#region フレンド削除のレスポンス

	[Serializable]
	public class ResponseFriendDelete :APIManager.ResponseBase{
		public Response_ResponseFriendDelete response;
	}

	[Serializable]
	public class Response_ResponseFriendDelete {
		public APIManager.Me me;
		public int affected;
	}

	#endregion

	#region フレンド申請時のレスポンス

	[Serializable]
	public class ResponseFriendRequestAdd : APIManager.ResponseBase{
		public Response_ResponseFriendRequestAdd response;
	}

	[Serializable]
	public class Response_ResponseFriendRequestAdd {
		public int affected;
	}

	#endregion

	#region フレンド申請中の承認時のレスポンス

	[Serializable]
	public class ResponseFriendRequestAllow : APIManager.ResponseBase{
		public Response_ResponseFriendRequestAllow response;
	}

	[Serializable]
	public class Response_ResponseFriendRequestAllow {
		/// <summary>
		/// A bool here, unlike the integer affected fields of the other responses.
		/// </summary>
		public bool affected;
	}

	[Serializable]
	public class ResponseFriendRequestDelete : APIManager.ResponseBase{
		public Response_ResponseFriendRequestDelete response;
	}

	[Serializable]
	public class Response_ResponseFriendRequestDelete {
		public int affected;
	}

	#endregion

	#region フレンド検索のレスポンス

	[Serializable]
	public class ResponseFriendSearch : APIManager.ResponseBase{
		public Response_ResponseFriendSearch response;
	}

	[Serializable]
	public class Response_ResponseFriendSearch {
		/// <summary>
		/// An empty array after a successful search switches the search tab's empty-list text to
		/// the not-found message.
		/// </summary>
		public User[] user;
	}

	#endregion

	#region フレンド詳細

	/// <summary>
	/// フレンド詳細のレスポンス
	/// </summary>
	[Serializable]
	public class FriendView : APIManager.ResponseBase {
		public ResponseFriendView response;
	}

	[Serializable]
	public class ResponseFriendView {
		public APIManager.Me me;
		public ProfileController.Profile profile;
		public ProfileController.MissionData user_mission_data;
		public string last_active;
		public AvatarAPI.Avatar[] avatar;
		public AvatarAPI.UserAvatar[] user_avatar;
		public AvatarAPI.AvatarLayer[] avatar_layer;
		/// <summary>
		/// IGetFriendView reads only the first deck.
		/// </summary>
		public AvatarAPI.UserDeck[] user_deck;
		/// <summary>
		/// File id for the detail background; a null value is requested as an empty string.
		/// </summary>
		public string avatar_bg;
	}

	#endregion

	#region フレンドおすすめ

	/// <summary>
	/// フレンドおすすめのレスポンス
	/// </summary>
	[Serializable]
	public class FriendRecommend : APIManager.ResponseBase {
		public ResponseFriendRecommend response;
	}

	[Serializable]
	public class ResponseFriendRecommend {
		/// <summary>
		/// Shown as rows in the search tab, replacing whatever was there.
		/// </summary>
		public User[] friend;
	}

	#endregion

}
