/*
 * Fetches the puzzle map list from puzzle_list.php and fills a scroll view with one button per
 * map, styled by its puzzle type. Initialize runs the request coroutine, which stores the parsed
 * reply in the static result_PuzzleList. If that is null or its status is not success, the modal
 * is hidden. Otherwise the first child of the scroll content is cloned once for each map and then
 * hidden. Clicking a button stores the map id in PuzzleDataController and loads scene D-01, and
 * the nested Serializable classes mirror the JSON reply for JsonUtility.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// パズル選択画面（凱旋）
/// </summary>
public class PuzzleSelectModal : Modal.ModalController
{
    /// <summary>
    /// ボタンの種類
    /// </summary>
    [SerializeField] private List<ButtonType> buttonTypes;

    /// <summary>
    /// ボタンを生成する親オブジェクト
    /// </summary>
    private Transform content;

    /// <summary>
    /// ボタンを作るときのオリジナルオブジェクト
    /// </summary>
    private GameObject originalObj;
	
	/// <summary>
	/// PuzzleListAPIの結果
	/// </summary>
	public static PuzzleList result_PuzzleList;

    /// <summary>
    /// モーダル内のオブジェクトを参照します。
    /// </summary>
    public override void InitializePath()
    {
		base.InitializePath();
        // content is assigned only here, and IInitialize dereferences it to find the template and
        // parent the clones, so this must run before Initialize.
        content = modalRect.transform.Find("Scroll View/Viewport/Content");
    }

    public void Initialize()
    {
		StartCoroutine(IInitialize());
    }

	private IEnumerator IInitialize(){
		yield return StartCoroutine( IPuzzleListAPI() );
		// result_PuzzleList is set to null when the request fails or the JSON cannot be parsed;
		// the modal closes then too.
		if(result_PuzzleList == null || result_PuzzleList.status!=(int)APIResponseStatus.Success){
			HideModal();
			yield break;
		}
		base.Initialize(null, null, null);

        // The first child of Content is the template; clones are appended after it, so GetChild(0)
        // stays the template while the loop runs.
        originalObj = content.GetChild(0).gameObject;

		// An empty map array leaves only the template, which is then hidden.
		foreach(PuzzleSelectModal.Map map in result_PuzzleList.response.map)
        {
			CreateListButton(map);
        }

        // The template is hidden only after the loop, so every clone is copied from an active
        // object and starts active.
        originalObj.SetActive(false);
    }

    private void CreateListButton(Map map)
    {
        GameObject go = Instantiate(originalObj);
        go.transform.SetParent(content);
        // SetParent keeps the world transform by default, which can change the local scale under a
        // scaled parent; resetting it to 1 keeps each clone at its authored size.
        go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // puzzle_type_id indexes buttonTypes directly, so the serialized list needs an entry for
        // every type id the server sends; type 2 uses the third entry.
        go.GetComponent<Image>().sprite = buttonTypes[map.puzzle_type_id].buttonSprite;

        Text text = go.transform.Find("Text").GetComponent<Text>();
        text.text = map.name;
        text.color = buttonTypes[map.puzzle_type_id].textColor;
        text.GetComponent<Outline>().effectColor = buttonTypes[map.puzzle_type_id].outlineColor;

        Button btn = go.GetComponent<Button>();
        btn.onClick.RemoveAllListeners();
        // map is this method's parameter, so each listener captures its own map rather than a
        // shared loop variable.
        btn.onClick.AddListener(() =>
        {
            PuzzleDataController.puzzleID = map.id;
			SceneDirector.LoadScene( new SceneDirector.Scene("D-01"){forceLoad=true} );
        });
    }
	
	
	
	public void PuzzleListAPI(){
		StartCoroutine( IPuzzleListAPI() );
	}
	
	public IEnumerator IPuzzleListAPI(){
        string url = "puzzle_list.php";
        // ヘッダー情報を作る場合はここで。基本決められたやつだけ使う
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("d", APIManager.GetDeviceID());
		
        // 通信開始
        IEnumerator col = APIManager.GetAPIManager().GetData(url, header, null, () =>
		{ PuzzleListAPI(); },null );
        // コルーチンが終わるまで待機
        yield return StartCoroutine(col);
        
        // col.Current is the last value GetData yielded; a non-string value or malformed JSON
        // throws inside the try, and the bare catch turns any exception into the JSON error modal.
        if (col.Current != null)
        {
			try
			{
				Debug.Log((string)col.Current);
				result_PuzzleList = JsonUtility.FromJson<PuzzleList>((string)col.Current);
			}
			catch
			{
				APIManager.ShowJsonErrorModal();
				result_PuzzleList = null;
			}
        }
        else
        {
            result_PuzzleList = null;
        }
        // Every branch above assigns the static field, so a list from an earlier call never
        // survives a failed one; the final yield exposes the result as Current, though IInitialize
        // reads the field instead.
        yield return result_PuzzleList;
    }
	
	
	
	

	/// <summary>
	/// ボタンの種類
	/// </summary>
	[System.Serializable]
	public class ButtonType
	{
		public Sprite buttonSprite;// ボタンの画像
		public Color textColor;// テキストの文字色
		public Color outlineColor;// テキストのアウトラインの色
	}
	
	
	
	
	/// <summary>
	/// PuzzleListAPIレスポンス
	/// </summary>
	[System.Serializable]
	public class PuzzleList : APIManager.ResponseBase
	{
		public ResponsePuzzleList response;
	}
	
	/// <summary>
	/// PuzzleListAPIレスポンス：response
	/// </summary>
	[System.Serializable]
	public class ResponsePuzzleList
	{
		public APIManager.Me me;
		public Map[] map;
		/// <summary>
		/// The @ lets the field be named lock, a C# keyword, so it matches a JSON key of that name.
		/// </summary>
		public Lock[] @lock;
		public string bonus_text;		// クリアボーナステキスト
		public int bonus_remain;		// クリアボーナスの残り回数
		public int bonus_puzzle_id;			// クリアボーナスのパズルID
	}
	
	/// <summary>
	/// PuzzleListResponse : map：マップ
	/// </summary>
	[System.Serializable]
	public class Map
	{
		public int id;
		public int enable_flag;
		public string name;
		public int order;
		public string file_id_bg;
		public int puzzle_type_id;
		public Cell[] cell;
		
		/// <summary>
		/// APIでは受け取らない。ソートを行った後のインデックスを表します。
		/// </summary>
		[System.NonSerialized]
		public int typeorder;
	}

	/// <summary>
	/// PuzzleListResponse : [map] : cell セル
	/// </summary>
	[System.Serializable]
	public class Cell
	{
		public string name;
		public int puzzle_id;
		public int file_id;
		public float x;
		public float y;
		public int ap;		// 体力
		public CondText[] cond_text;
		public MissionController.Mission[] mission;
		public PuzzleDataController.Treasure[] revenue;
		public PuzzleDataController.Treasure[] treasure;
		
		/// <summary>
		/// APIでは受け取らない。クリアボーナスのパズルかどうかを判断して格納される。
		/// </summary>
		[System.NonSerialized]
		public bool isBonus;
		
		public override string ToString()
		{
			string val = "";
			val += "name: "+name+"\n";
			val += "puzzle_id: "+puzzle_id+"\n";
			val += "file_id: "+file_id+"\n";
			val += "(x,y): ("+x+","+y+")\n";
			val += "ap: "+ap+"\n";
			val += "name: "+name+"\n";
			return val;
		}
	}
	
	/// <summary>
	/// PuzzleListResponse : [map] : [cell] : cond_text : [] ステージの入場条件
	/// </summary>
	[System.Serializable]
	public class CondText
	{
		public int puzzle_cond_icon_id;	// アイコン画像
		public string text;				// 条件テキスト
	}
	
	/// <summary>
	/// PuzzleListResponse : lock : [] マップ解放条件
	/// </summary>
	[System.Serializable]
	public class Lock
	{
		public int id;		// 解放条件のID
		public int @lock;	// 0:未解放 1:解放済み
	}
}
