/*
 * Drives the gift screen, which has two panels: B04a lists gifts that can be received and B04b
 * shows the gift history. Each panel loads lazily: its load coroutine calls the API, leaves the
 * parsed reply in result_Gift or result_GiftLog, then builds the rows over several frames, and a
 * flag marks a successful load so switching back does not fetch again. Both panels take their tabs
 * from the gift list's categories, so the history also needs result_Gift. Receiving one gift or
 * all gifts posts to the server and reports through dialogs; receive-all may offer to raise the
 * holding limit and then reloads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Modal;

public class PresentController : MonoBehaviour
{
	[SerializeField] private RectTransform B04a;
	[SerializeField] private RectTransform B04b;

	[SerializeField] private GameObject presentElement;
	[SerializeField] private GameObject logElement;

	/// <summary>
	/// Set only after a load succeeds, so a failed load is tried again the next time its panel is
	/// shown.
	/// </summary>
	private bool isLoadB04a = false;
	private bool isLoadB04b = false;

	private Coroutine col_ICreateGiftObject = null;
	private Coroutine col_ICreateGiftLogObject = null;

	/// <summary>
	/// Last parsed replies; each is null after a network or parse failure, and the row builders
	/// read them.
	/// </summary>
	public GiftAPI result_Gift;
	public GiftLogAPI result_GiftLog;

	void Start (){
		SceneDirector.Mask ();
		StartCoroutine (IStart ());
	}

	IEnumerator IStart (){
		// 初期化
		B04a.anchoredPosition = Vector2.zero;
		B04b.anchoredPosition = Vector2.zero;

		// Subcode "a" opens on the history panel. That load starts without waiting, so the fade-in
		// follows at once, while the list branch fades in only after its fetch has finished and
		// row building has started.
		if (SceneDirector.GetCurrentScene ().subcode == "a") {
			B04a.gameObject.SetActive (false);
			B04b.gameObject.SetActive(true);
			StartCoroutine (ILoadGiftLog ());
		} 
		else {
			B04a.gameObject.SetActive (true);
			B04b.gameObject.SetActive(false);
			yield return StartCoroutine (ILoadGiftList ());
		}

		SceneDirector.FadeIn ();
	}

	void Update (){
	}

	public void OnClickBackButton ()
	{
		SceneDirector.ShowHomeScene ();
	}

	public void ShowB04a (){
		// The panel swap runs inside the fade-out callback, so it happens while the screen is
		// covered, and IShowB04a delays the fade-in until a first load has finished.
		SceneDirector.FadeOut (()=>{
			SceneDirector.Mask ();
			StartCoroutine(IShowB04a());

			B04a.gameObject.SetActive (true);
			B04b.gameObject.SetActive (false);
		}, true);
	}
	IEnumerator IShowB04a (){
		// A panel that already loaded is shown as it is, without a new request.
		if(!this.isLoadB04a){
			yield return StartCoroutine (ILoadGiftList ());
		}
		SceneDirector.FadeIn ();
	}

	public void ShowB04b (){
		SceneDirector.FadeOut (()=>{
			SceneDirector.Mask ();
			StartCoroutine(IShowB04b());

			B04a.gameObject.SetActive (false);
			B04b.gameObject.SetActive (true);
		}, true);
	}
	IEnumerator IShowB04b (){
		if(!this.isLoadB04b){
			yield return StartCoroutine (ILoadGiftLog ());
		}
		SceneDirector.FadeIn ();
	}

	/// <summary>
	/// 贈り物リスト情報と画像の読み込みコルーチン
	/// </summary>
	/// <returns></returns>
	IEnumerator ILoadGiftList (){
		// IGetGift leaves its result in result_Gift instead of handing it back, so the field is
		// checked after the wait.
		var col = IGetGift ();
		yield return StartCoroutine (col);

		// パラメータの生成
		if (result_Gift != null && (int)APIResponseStatus.Success == result_Gift.status) {
			// 中身を生成
			col_ICreateGiftObject = StartCoroutine (ICreateGiftObject (result_Gift.response.gift));

			this.isLoadB04a = true;
		}
	}

	/// <summary>
	/// リストに使用するオブジェクトを生成する
	/// </summary>
	IEnumerator ICreateGiftObject (Present[] presents){
		PresentCategory[] categories = result_Gift.response.gift_category;

		var loadImages = new List<string> ();

		yield return null;

		// 子要素を削除する
		for (int i = 0; i < categories.Length; i++) {
			var categorydata = categories [i];
			var content = this.B04a.transform.Find ("Tab/Content").GetChild (i).Find ("Scroll View/Viewport/Content").transform;
			foreach (Transform child in content.transform) {
				GameObject.Destroy (child.gameObject);
				yield return null;
			}
		}


		for (int i = 0; i < categories.Length; i++) {
			var categorydata = categories [i];

			var content = this.B04a.transform.Find ("Tab/Content").GetChild (i).Find ("Scroll View/Viewport/Content").transform;

			// 生成
			foreach (var present in presents) {
				var element = GameObject.Instantiate (this.presentElement);
				//SEEmitter
				SEController.AttachSEEmitter (element.transform);

				// Links the data to the row created last for it, so a successful receive can
				// destroy that row.
				present.elemObject = element;
				element.transform.SetParent (content);
				element.transform.localScale = new Vector3 (1.000f, 1.000f, 1.000f);
				// The quantity badge is hidden when quantity is 0; otherwise it reads, for
				// example, "x3".
				element.transform.Find ("Icon/Quantity").gameObject.SetActive (present.quantity != 0);
				element.transform.Find ("Icon/Quantity/Text").GetComponent<Text>().text = "x" + present.quantity;
				element.transform.Find ("Title").GetComponent<Text> ().text = present.name;
				element.transform.Find ("Text").GetComponent<Text> ().text = present.date + "\n\n" + present.description;
				// The icon texture is fetched from the present's file id and applied to the row's
				// Icon image.
				DownloadManager.GetManager ().GetTexture (element.transform.Find ("Icon").GetComponent<Image> (), "AvatarIcon", present.file_id_icon.ToString (), "");
				element.transform.Find ("Button_Recieve").GetComponent<Button> ().onClick.AddListener (() => {
					StartCoroutine (IGetGiftRecieve (present));
				});
				yield return null;
			}
		}
	}

	/// <summary>
	/// 贈り物履歴情報と画像の読み込みコルーチン
	/// </summary>
	/// <returns></returns>
	IEnumerator ILoadGiftLog (){
		// The log's tabs are the gift list's categories, so the list is fetched first when the
		// screen opens on the log.
		if (!this.isLoadB04a) {
			yield return StartCoroutine (IGetGift ());
		}
		var col = IGetGiftLog ();
		yield return StartCoroutine (col);

		// パラメータの生成
		if (result_GiftLog != null && (int)APIResponseStatus.Success == result_GiftLog.status && result_Gift != null) {
			// 中身を生成
			col_ICreateGiftLogObject =  StartCoroutine (ICreateGiftLogObject ());

			this.isLoadB04b = true;
		}
	}
	/// <summary>
	/// リストに使用するオブジェクトを生成する
	/// </summary>
	IEnumerator ICreateGiftLogObject (){
		// Refreshes the header from the history reply before any rows are built.
		HeaderController.UpdateValues (result_GiftLog.response.me);

		var presents = result_GiftLog.response.gift;
		// Category tabs come from result_Gift, which ILoadGiftLog has loaded.
		PresentCategory[] categories = result_Gift.response.gift_category;

		var loadImages = new List<string> ();

		yield return null;

		// 子要素を削除する
		for (int i = 0; i < categories.Length; i++) {
			var categorydata = categories [i];
			var content = this.B04b.transform.Find ("Tab/Content").GetChild (i).Find ("Scroll View/Viewport/Content").transform;
			foreach (Transform child in content.transform) {
				GameObject.Destroy (child.gameObject);
				yield return null;
			}
		}


		for (int i = 0; i < categories.Length; i++) {
			var content = this.B04b.transform.Find ("Tab/Content").GetChild (i).Find ("Scroll View/Viewport/Content").transform;
			
			// 生成
			foreach (var present in presents) {
				var element = GameObject.Instantiate (this.logElement);
				//SEEmitter
				SEController.AttachSEEmitter (element.transform);
				present.elemObject = element;
				element.transform.SetParent (content);
				element.transform.Find ("Icon/Quantity").gameObject.SetActive (present.quantity != 0);
				element.transform.Find ("Icon/Quantity/Text").GetComponent<Text>().text = "x" + present.quantity;
				element.transform.localScale = new Vector3 (1.000f, 1.000f, 1.000f);
				element.transform.Find ("Title").GetComponent<Text> ().text = present.name;
				// History rows put the description before the date, the opposite order to the list
				// rows.
				element.transform.Find ("Text").GetComponent<Text> ().text = present.description + "\n\n" +  present.date;
				DownloadManager.GetManager ().GetTexture (element.transform.Find ("Icon").GetComponent<Image> (), "AvatarIcon", present.file_id_icon.ToString (), "");
				yield return null;
			}
		}
	}



	/// <summary>
	/// 贈り物リストの取得1
	/// </summary>
	public void GetGift()
	{
		StartCoroutine (IGetGift ());
	}
	/// <summary>
	/// 贈り物リストの取得2
	/// </summary>
	public IEnumerator IGetGift()
	{
		// Requests gift.php with the device id. The retry action given to GetData restarts the
		// fetch through GetGift.
		var method = "gift.php";
		var form = new WWWForm ();
		var parameters = new Dictionary<string, string> {
			{"d", APIManager.GetDeviceID()},
			{"gift_category_id", "0"},
		};
		var col = APIManager.GetAPIManager ().GetData (method, parameters, null, () => {
			GetGift();
		});

		yield return StartCoroutine (col);

		// The reply text is the last value the GetData coroutine yielded, read through Current. A
		// null value means no reply. Text that does not parse shows the JSON error modal. In both
		// cases result_Gift ends up null.
		if (col.Current != null) 
		{
			try {
				Debug.Log (col.Current);

				result_Gift = JsonUtility.FromJson<GiftAPI> ((string)col.Current);
				HeaderController.UpdateValues (result_Gift.response.me);
			} catch {
				// エラー受信時の処理
				APIManager.ShowJsonErrorModal();
				result_Gift = null;
			}
		}
		else {
			result_Gift = null;
		}

		// Yields the result last so a caller can read it from this coroutine's Current as well as
		// from the field.
		yield return result_Gift;
	}


	/// <summary>
	/// プレゼントを受け取るボタンを押された時の処理
	/// </summary>
	public void GetGiftRecieve(Present present)
	{
		StartCoroutine (IGetGiftRecieve (present));
	}

	public IEnumerator IGetGiftRecieve(Present present)
	{
		var method = "gift_receive.php";
		var form = new WWWForm ();
		var parameters = new Dictionary<string, string> {
			{"d", APIManager.GetDeviceID()},
			{"id", "" + present.id},
		};
		// Sends the present's id to gift_receive.php; a retry runs the whole receive again for the
		// same present.
		var col = APIManager.GetAPIManager ().GetData (method, parameters, null, () => {
			this.GetGiftRecieve(present);
		});


		yield return StartCoroutine (col);

		if (col.Current != null) 
		{
			try {
				var result = JsonUtility.FromJson<APIManager.ResponseBase> ((string)col.Current);
				// Only a success status opens the dialog, and other statuses show nothing here.
				// Closing the dialog destroys the present's row, so the list shrinks without a
				// reload.
				if((int)APIResponseStatus.Success == result.status){
					var modal = ((GameObject)Instantiate (Resources.Load ("Common/Prefabs/Modal/Y02bc"))).GetComponent<ParameterCheckDialog>();
					var message = "プレゼントを受け取りました。";
					var bonus = present.name;
					modal.Initialize (message, bonus, null, () => {
						Destroy(present.elemObject);
					});
				}
			} catch {
				// エラー受信時の処理
				APIManager.ShowJsonErrorModal();
				yield break;
			}
		}
	}

	public void GetGiftRecieveAll()
	{
		StartCoroutine (IGetGiftRecieveAll());
	}

	public IEnumerator IGetGiftRecieveAll()
	{
		var method = "gift_receive_all.php";
		var form = new WWWForm ();
		var parameters = new Dictionary<string, string> {
			{"d", APIManager.GetDeviceID()},
		};

		var col = APIManager.GetAPIManager ().GetData (method, parameters, null, () => {
			this.GetGiftRecieveAll();
		});


		yield return StartCoroutine (col);

		if (col.Current != null) 
		{
			try {
				// The reply lists the gifts granted in received and, in overflow, how many could
				// not be granted because of the holding limit.
				var result = JsonUtility.FromJson<GiftReceiveAll> ((string)col.Current);
				if((int)APIResponseStatus.Success == result.status){
					HeaderController.UpdateValues (result.response.me);

					var modal = ((GameObject)Instantiate (Resources.Load ("Common/Prefabs/Modal/Y02bcs"))).GetComponent<ParameterCheckDialog>();
					var message = "以下のプレゼントを受け取りました。";
					var bonus = "";
					// Joins the names one per line; Trim then drops the final newline, so gifts A
					// and B give "A\nB".
					foreach (Present present in result.response.received) {
						bonus += (present.name + "\n");
					}
					// When nothing was received, a positive overflow shows the overflow dialog
					// instead of the result dialog; otherwise a nothing-to-receive message appears
					// and the scene is not reloaded.
					if (0 == result.response.received.Length) {
						if (0 < result.response.overflow) { // 所持上限超過時
							this.ShowOverflowModal (result);
							yield break;
						} 
						else {							
							modal.Initialize ("受け取れるプレゼントはありませんでした。", bonus.Trim(), null, null);
							yield break;
						}
					}

					// After the result dialog is closed, the overflow dialog or a reload follows,
					// so the lists are rebuilt from fresh data either way.
					modal.Initialize (message, bonus.Trim(), null, () => {
						if (0 < result.response.overflow) { // 所持上限超過時
							this.ShowOverflowModal (result);
						} 
						else {
							this.ReloadScene();
						}
					});
				}
			} catch {
				APIManager.ShowJsonErrorModal();
			}
		}
	}

	/// <summary>
	/// 所持上限を超えた時の処理
	/// </summary>
	/// <param name="result">Result.</param>
	private void ShowOverflowModal(GiftReceiveAll result)
	{
		var modal_message = ((GameObject)Instantiate (Resources.Load ("Common/Prefabs/Modal/Y01a"))).GetComponent<ModalController> ();
		// The message puts the overflow count into the text. Confirming opens the item shop on
		// category 3 and reloads the scene when the shop closes; declining reloads at once.
		modal_message.Initialize ("スキルの容量が一杯で、" + result.response.overflow + "個受け取れませんでした。" + "\n所持上限を拡大しますか？", "拡大する", "もどる", () => {
			var itemShop = ((GameObject)Instantiate (Resources.Load ("Common/Prefabs/Modal/ItemShop"))).GetComponent<ItemShopModal>();
			itemShop.ItemCategoryId = 3;
			itemShop.Initialize (null, null, ()=>{
				this.ReloadScene();
			});
		}, () => {
			this.ReloadScene();
		});
	}
	/// <summary>
	/// シーン更新
	/// </summary>
	private void ReloadScene()
	{
		// Loads B-04 again with forceLoad set, so this screen starts over and fetches fresh lists.
		SceneDirector.LoadScene(new SceneDirector.Scene("B-04"){forceLoad = true});
	}


	/// <summary>
	/// 贈り物履歴の取得1
	/// </summary>
	public void GetGiftLog()
	{
		StartCoroutine (IGetGiftLog ());
	}
	/// <summary>
	/// 贈り物履歴の取得2
	/// </summary>
	public IEnumerator IGetGiftLog()
	{
		// Follows the same request, parse and null-on-failure pattern as IGetGift, against
		// gift_log.php.
		var method = "gift_log.php";
		var form = new WWWForm ();
		var parameters = new Dictionary<string, string> {
			{"d", APIManager.GetDeviceID()},
		};
		var col = APIManager.GetAPIManager ().GetData (method, parameters, null, () => {
			this.GetGiftLog();
		});

		yield return StartCoroutine (col);

		if (col.Current != null) 
		{
			try {
				Debug.Log (col.Current);

				result_GiftLog = JsonUtility.FromJson<GiftLogAPI> ((string)col.Current);
				HeaderController.UpdateValues (result_GiftLog.response.me);
			} catch {
				// エラー受信時の処理
				APIManager.ShowJsonErrorModal();
				result_GiftLog = null;
			}
		}
		else {
			result_GiftLog = null;
		}

		yield return result_GiftLog;
	}

	/// <summary>
	/// Serializable shapes for JsonUtility; field names must match the keys in the server's reply.
	/// </summary>
	[System.Serializable]
	public class GiftAPI:APIManager.ResponseBase {
		public ResponseGiftAPI response;
	}
	[System.Serializable]
	public class ResponseGiftAPI {
		public APIManager.Me me;
		// 贈り物一覧
		public Present[] gift;
		// 贈り物のカテゴリ一覧
		public PresentCategory[] gift_category;
	}
	/// <summary>
	/// One gift entry, used by both the list and the history replies. elemObject is NonSerialized,
	/// so parsing leaves it out, and it is set only when rows are built.
	/// </summary>
	[System.Serializable]
	public class Present {
		public int id;
		// 画像ファイル
		public int file_id_icon;
		// 名前
		public string name;
		// 説明文
		public string description;
		// 個数
		public int quantity;
		// 受領可能期限
		public string date;

		/// <summary>
		/// 表示用オブジェクト
		/// </summary>
		[System.NonSerialized]
		public GameObject elemObject;
	}
	[System.Serializable]
	public class PresentCategory{
		public int id; 
		public int name;
	}
	[System.Serializable]
	public class GiftReceiveAll:APIManager.ResponseBase {
		public ResponseGiftReceiveAll response;
	}
	[System.Serializable]
	public class ResponseGiftReceiveAll {
		public APIManager.Me me;
		public string excuse;
		public Present[] received;
		public int overflow;
	}
	[System.Serializable]
	public class GiftLogAPI:APIManager.ResponseBase {
		public ResponseGiftLog response;
	}
	[System.Serializable]
	public class ResponseGiftLog {
		public APIManager.Me me;
		// 贈り物一覧
		public Present[] gift;
	}
}
