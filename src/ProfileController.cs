/*
 * Shows the player's profile: it fetches user_profile.php, copies the reply into the screen's
 * texts, animates the experience bar and the comment, and builds the first deck's avatar image.
 * The component can also sit on a modal; then Start does nothing and a later fetch skips the
 * screen update. Editing the name or comment changes the displayed label first, and the save
 * request then sends both labels. The fetch's retry action is supplied by the caller, and the
 * scene fades in when the fetch finishes, whether it succeeded or not.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Modal;

public class ProfileController : MonoBehaviour {

	/// <summary>
	/// ユーザ名。
	/// </summary>
	public Text TextUserName;
	/// <summary>
	/// ユーザID。
	/// </summary>
	public Text TextUserID;
	/// <summary>
	/// コメント
	/// </summary>
	public Text TextComment;
	/// <summary>
	/// レベル
	/// </summary>
	public Text TextLevel;
	/// <summary>
	/// EXP。
	/// </summary>
	public Text TextEXP;
	public Image ExpFill;
	/// <summary>
	/// ストーリー進捗（シナリオ名）。
	/// </summary>
	public Text TextStoryProgress;
	/// <summary>
	/// ミニゲーム進捗（項目なし）。
	/// </summary>
	public Text TextMinigameProgress;
	/// <summary>
	/// パズルスコア（今週で最高記録）。
	/// </summary>
	public Text TextPuzzleScoreOfWeek;
	/// <summary>
	/// パズルスコア（最高記録）。
	/// </summary>
	public Text TextPuzzleScoreMax;
	/// <summary>
	/// スキル枠（スキル所持総数）。
	/// </summary>
	public Text TextSkillCount;
	/// <summary>
	/// カード枠（カード所持総数）。
	/// </summary>
	public Text TextCardCount;

	public Text TextDay;

	/// <summary>
	/// 背景を表示する親Transform。
	/// </summary>
	public Transform AvatarParent;

	public Image backgroundImage;

	/// <summary>
	/// 一度処理済みフラグ
	/// </summary>
	private bool loaded = false;

	/// <summary>
	/// Last parsed profile reply; null after a failed or unparsable fetch.
	/// </summary>
	public UserProfile result_userprofile;

	void Start ()
	{
		// モーダルとして使われている場合は何もしない
		if (this.transform.GetComponent<Modal.ModalController> () != null) {
			return;
		}

		// 画面マスク
		SceneDirector.Mask ();
			
		StartCoroutine (IStart());
	}

	IEnumerator IStart ()
	{
		// The retry given to the request runs IStart again, which starts a whole new fetch.
		yield return StartCoroutine (IGetUserProfile(() => {
			StartCoroutine (this.IStart());
		}));
	}

	void Update ()
	{
	}

	/// <summary>
	/// ユーザ情報の更新
	/// </summary>
	void UpdateParams ()
	{
		TextUserName.text = result_userprofile.response.profile.nickname  ?? "";
		TextUserID.text = result_userprofile.response.profile.friend_code  ?? "";
		TextComment.text = result_userprofile.response.profile.introduction  ?? "";
		TextLevel.text = "" + result_userprofile.response.me.level;
		// Shows progress within the current level: exp 150, exp_base 100 and exp_next 200 give "50
		// / 100".
		TextEXP.text = "経験値　" + (float)(result_userprofile.response.me.exp - result_userprofile.response.me.exp_base) + " / " + (float)(result_userprofile.response.me.exp_next - result_userprofile.response.me.exp_base);
		DownloadManager.GetManager().GetTexture(this.backgroundImage,"Background", result_userprofile.response.avatar_bg,"");

		// Resets the bar to empty so it grows from zero. The tween lasts as many seconds as the
		// ratio, so 0.5 fills in half a second.
		this.ExpFill.fillAmount = 0.000f;
		// The fill uses HeaderController.me, which the fetch just updated, so it matches the text.
		// When exp_next equals exp_base (for example at the maximum level) the bar is full.
		float expRatio = HeaderController.me.exp_next == HeaderController.me.exp_base ? 1f : (float)(HeaderController.me.exp - HeaderController.me.exp_base) / (float)(HeaderController.me.exp_next - HeaderController.me.exp_base);
		this.ExpFill.DOFillAmount(expRatio,expRatio*1.000f).SetEase(Ease.Linear);

		string text = result_userprofile.response.profile.introduction ?? "";
		float duration = 0.100f;
		// Types the comment at 0.1 s a character, for example 40 chars in 4 s. It overwrites the
		// text set above; a null introduction types nothing.
		TextComment.DOText(text,duration*text.Length,true,ScrambleMode.None,null).SetEase(Ease.Linear);

		// Only the first deck is drawn, and nothing is drawn when the player has no deck.
		if (1 <= result_userprofile.response.user_deck.Length) {
			StartCoroutine (AvatarImageCreator.GetManager ().CreateAvatarsImage (this.AvatarParent,
				result_userprofile.response.user_deck[0],
				result_userprofile.response.user_avatar,
				result_userprofile.response.avatar,
				result_userprofile.response.avatar_layer,
				null,
				new Vector2(1,1)
				));
		}
		TextStoryProgress.text = result_userprofile.response.scenario_name;
		TextPuzzleScoreOfWeek.text = "" + result_userprofile.response.weekly_score;
		// The best score and the play days come from the mission data; of its fields, only these
		// two are read in this class.
		TextPuzzleScoreMax.text = "" + result_userprofile.response.user_mission_data.puzzle_score_max;
		TextSkillCount.text = "" + result_userprofile.response.avatar_total;
		TextCardCount.text = "" + result_userprofile.response.card_total;

		TextDay.text = "" + result_userprofile.response.user_mission_data.playing_days; 
	}

	/// <summary>
	/// ユーザ名の変更
	/// </summary>
	public void OnClickChangeUserName ()
	{
		var modal = ((GameObject)Instantiate (Resources.Load ("Common/Prefabs/Modal/Y03ab"))).GetComponent<InputDialog> ();
		modal.Initialize ("ユーザ名の変更","ユーザ名を変更します。(10字まで)" , "OK", "キャンセル", () => {
			// Saves only when the entered name differs from the shown one. The label is set before
			// the save because the save reads its values from the labels.
			if(this.TextUserName.text != modal.inputfield.text){
				this.TextUserName.text = modal.inputfield.text;
				StartCoroutine(IGetUserProfileSave());
			}
		},null,TextUserName.text,INPUT_TYPE.Default,1,10);
	}

	/// <summary>
	/// ユーザIDのコピー
	/// </summary>
	public void OnClickCopyUserID ()
	{
		var modal = ((GameObject)Instantiate (Resources.Load ("Common/Prefabs/Modal/Y02a"))).GetComponent<ModalController>();
		// Puts the displayed ID text on the system clipboard before the confirmation appears.
		GUIUtility.systemCopyBuffer = TextUserID.text;
		modal.Initialize ("ユーザIDをコピーしました。","OK", null);
	}
	/// <summary>
	/// コメントの変更
	/// </summary>
	public void OnClickEditComment ()
	{
		var modal = ((GameObject)Instantiate (Resources.Load ("Common/Prefabs/Modal/Y03ab"))).GetComponent<InputDialog> ();
		modal.Initialize ("コメントの変更","コメントを変更します。(50字まで)" , "OK", "キャンセル", () => {
			// Follows the same change-then-save pattern as the name, with the input dialog in
			// multi-line mode.
			if(this.TextComment.text != modal.inputfield.text){
				this.TextComment.text = modal.inputfield.text;
				StartCoroutine(IGetUserProfileSave());
			}
		},null,TextComment.text,INPUT_TYPE.MultiLine,-1,50);
	}

	/// <summary>
	/// BACK ボタンタップ時の処理
	/// </summary>
	public void OnClickBack ()
	{
		SceneDirector.LoadPrevScene ();
	}


	/// <summary>
	/// ユーザ情報の読み込みの関数1
	/// </summary>
	public void GetUserProfile()
	{
		StartCoroutine (IGetUserProfile(()=>{
			this.GetUserProfile();
		}));
	}
	/// <summary>
	/// ユーザ情報の読み込みの関数2
	/// </summary>
	public IEnumerator IGetUserProfile (UnityEngine.Events.UnityAction retryAction)
	{
		var method = "user_profile.php";
		var parameters = new Dictionary<string, string> {
			{"d", APIManager.GetDeviceID()},
		};
		// The caller decides what a retry does: IStart restarts itself and GetUserProfile calls
		// itself again.
		var col = APIManager.GetAPIManager ().GetData (method, parameters, null, retryAction);

		yield return StartCoroutine (col);
			
		// Reads the reply text from the request's last yielded value. A missing reply or a parse
		// failure leaves result_userprofile null; the parse failure also shows the JSON error
		// modal.
		if (col.Current != null) 
		{
			try {
				this.result_userprofile = JsonUtility.FromJson<UserProfile> ((string)col.Current);
				HeaderController.UpdateValues (result_userprofile.response.me);
			} catch {
				// エラー受信時の処理
				APIManager.ShowJsonErrorModal();
				this.result_userprofile = null;
			}
		}
		else {
			this.result_userprofile = null;
		}

		// パラメータの生成とロードマスクを解除
		if (result_userprofile != null && result_userprofile.status == (int)APIResponseStatus.Success) {
			var LoadScreen = LoadScreenController.Show();
			if (transform.GetComponent<ModalController> () == null) {
				UpdateParams ();
			}
			LoadScreen.Hide ();
		}
		// Yields the result last so a caller can read it from Current.
		yield return result_userprofile;

		// Runs after success and failure alike, so the fade-in happens either way.
		SceneDirector.FadeIn ();
	}


	/// <summary>
	/// ユーザ情報の保存の関数1
	/// </summary>
	public void GetUserProfileSave()
	{
		StartCoroutine (IGetUserProfileSave ());
	}
	/// <summary>
	/// ユーザ情報の保存の関数2
	/// </summary>
	private IEnumerator IGetUserProfileSave ()
	{
		var method = "user_profile_save.php";
		// Both fields are sent every time, taken from the labels, so changing one resends the
		// other as it is.
		var parameters = new Dictionary<string, string> {
			{"d", APIManager.GetDeviceID()},
			{"nickname",TextUserName.text},
			{"introduction",TextComment.text},
		};
		var col = APIManager.GetAPIManager ().GetData (method, parameters, null, () => {
			this.GetUserProfileSave();
		});

		yield return StartCoroutine (col);

		if (col.Current != null) {
			try {
				var response = JsonUtility.FromJson<APIManager.ResponseBase> ((string)col.Current);
			} catch {
			}
		}
	}

#region 通信データ退避用バッファ

	/// <summary>
	/// Serializable shapes for JsonUtility, whose field names must match the reply's keys.
	/// </summary>
	[System.Serializable]
	public class UserProfile:APIManager.ResponseBase
	{
		public ResponseUserProfile response;
	}
	[System.Serializable]
	public class ResponseUserProfile {
		public APIManager.Me me;
		public Profile profile;
		public AvatarAPI.Avatar[] avatar;
		public AvatarAPI.UserAvatar[] user_avatar;
		public AvatarAPI.UserDeck[] user_deck;
		public AvatarAPI.AvatarLayer[] avatar_layer;
		public MissionData user_mission_data;
		//　ストーリー進捗（シナリオ名）
		public string scenario_name;
		//パズルスコア（今週で最高記録）
		public int weekly_score;
		//スキル枠（スキル所持総数）
		public int avatar_total;
		//カード枠（カード所持総数）
		public int card_total;
		public string avatar_bg;
	}
	[System.Serializable]
	public class Profile {
		public string nickname;
		public string pin;
		public string friend_code;
		public string introduction;
		public int level;
	}
	[System.Serializable]
	public class MissionData {
		public int user_id;
		public int friend_request;
		public int profile;
		public int deck;
		public int puzzle_clear;
		public int puzzle_rank3;
		public int puzzle_avatar;
		public int puzzle_treasure;
		public int puzzle_skill;
		public int puzzle_chain;
		public int puzzle_cell;
		public int puzzle_score_max;
		public int puzzle_score_total;
		public int peep_clear;
		public int scenario;
		public int avatar_grow;
		public int avatar_evolution;
		public int avatar_sell;
		public int heart_max;
		public int gift;
		public int scenario_comp;
		public int gacha_count;
		public int user_level;
		public int login_count;
		public int playing_days;
		public int puzzle_cell_1;
		public int puzzle_cell_2;
		public int puzzle_cell_3;
		public int puzzle_cell_4;
		public int puzzle_cell_5;
		public int puzzle_cell_6;
	}
#endregion
}
