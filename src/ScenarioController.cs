/*
 * Loads the player's map list from map_list.php and builds the scenario map screen from it. Start
 * masks the screen and runs ILoadMap, which sends the device id, parses the reply into result and
 * passes the me block to the header. ILoadMap then fades in and runs IInitializeMap. That
 * coroutine shows the completion count and creates one button per map, one per frame, inside the
 * content holder for the map's type, setting lock, progress, NEW and clear state. It then starts
 * the banner downloads in the background and opens the tutorial if one is playing; clicking a map
 * stores its id for ScenarioSelectController and opens that scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioController : MonoBehaviour {

    static string url = "map_list.php";

    

	[System.Serializable]
	public class MapListResponseBase : APIManager.ResponseBase
	{
		public MapListResponse response;
	}
	
	[System.Serializable]
	public class MapListResponse
	{
		public APIManager.Me me;
		
		public Map[] map;// マップ一覧
		
		public int comp_max;// クリアできるステージ数
		public int comp_current;// クリアしたステージ数

		public UserMapData[] user_map_data;
		public int[] map_unlock;// 入場できるステージ

		public int[] map_complete;// クリアしたステージ
		public int[] map_new;// NEW!が付いているステージ
	}
	
	[System.Serializable]
	public class Map
	{
		public int id;                  // ID
        public string name;             // マップ名
        public int file_id_banner;      // マップ画像ID
        public int map_type_id;         // モード
        public int comp_total;          // コンプ総数
        /*
         マップタイプID
         1：ストーリー
         2：イベント
         3：指名手配
         4：魔王軍襲撃
        */
	}

    [System.Serializable]
    public class UserMapData{
        public int id;
        public int new_flag;
        public int comp_count;
    }

    public ScenarioController.MapListResponseBase result;

    public GameObject prefab_ElementObject;
    public Transform[] contents;

	public Color[] maskcolors;
    public Color[] gaugecolors;
    public Sprite[] buttonimgs;
    public Sprite[] clearimgs;

    void Start()
    {
        StartLoadMap();

        Debug.Log("<color=orange>ReproTracked:ストーリー一覧</color>");
        Repro.Track("ストーリー_【画面】ストーリー一覧");
    }

	/// <summary>
	/// 初期化処理開始
	/// </summary>
    private void StartLoadMap()
    {
        // The lambda passed to GetData calls this method, so that path masks the screen again and
        // reruns ILoadMap from the start.
        SceneDirector.Mask();
        StartCoroutine(ILoadMap());
    }

    /// <summary>
    /// 通信処理
    /// </summary>
    /// <returns></returns>
    private IEnumerator ILoadMap()
    {
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("d", APIManager.GetDeviceID());

        // 通信開始
        IEnumerator col = APIManager.GetAPIManager().GetData(url, header, null, () =>
        { StartLoadMap(); }, null);

        // コルーチンが終わるまで待機
        yield return StartCoroutine(col);

        // ローディングキャラクター消すために１フレーム待つ
        yield return null;

        if (col.Current != null)
        {
        	try
			{
            	// JSONパース
            	result = JsonUtility.FromJson<MapListResponseBase>((string)col.Current);
				// Kept inside the try so that a reply without a response block, which throws on
				// this member access, also ends in the error modal with result cleared.
				HeaderController.UpdateValues(result.response.me);
			}
			catch
			{
				APIManager.ShowJsonErrorModal();
				result = null;
			}
        }
        else
        {
            // 取得出来なかったときの処理
            result = null;
        }

        // Fades in whether or not the request worked; IInitializeMap checks result itself.
        SceneDirector.FadeIn();
        // 表示初期化
        yield return StartCoroutine(IInitializeMap());

        yield return result;
    }

    /// <summary>
    /// マップ初期化
    /// </summary>
	public IEnumerator IInitializeMap()
    {
        // The completion label is filled only on a success status; Canvas/Content/E01 must exist,
        // or Find returns null and the transform access throws.
        if (result != null && result.status == (int)APIResponseStatus.Success)
        {
            Text compRateText = GameObject.Find("Canvas/Content/E01").transform.Find("CompRate/Value/Text").GetComponent<Text>();
            compRateText.text = result.response.comp_current + " / " + result.response.comp_max;
        }

		yield return null;

        // A null result ends the coroutine here; otherwise buttons are built from result.response.
        if (result == null)
            yield break;

        List<DownloadManager.DataInfo> downloadinfo = new List<DownloadManager.DataInfo>();
        foreach (var map in result.response.map)
        {
            UserMapData data = null;
            // Linear search: the first user_map_data entry with the same id is used, and a map
            // with no entry keeps data null and shows zero progress.
            foreach(var md in result.response.user_map_data)
            {
                if (md.id == map.id)
                {
                    data = md;
                    Debug.Log("<color=orange>ReproTracked:マップ進行状況</color>");
                    Repro.SetIntUserProfile("ユーザ情報_マップ進行状況", map.id);
                    break;
                }
            }
            
            GameObject go = Instantiate(prefab_ElementObject);
			SEController.AttachSEEmitter( go.transform );

            // Maps map_type_id to a tab: 0 or less and 3 go to tab 1, 4 goes to tab 3, and any
            // other value is kept, so type 2 lands in contents[1] and type 4 in contents[2].
            // contents is indexed with idx-1, but buttonimgs, clearimgs, gaugecolors and
            // maskcolors use idx itself, so those arrays need one more slot than there are tabs.
            int idx = map.map_type_id;
            if (idx <= 0 || idx == 3)
                idx = 1;
            else if (idx == 4)
                idx = 3;
            go.transform.SetParent(contents[idx-1]);
            go.transform.localScale = new Vector3(1f,1f,1f);
            go.transform.localPosition = Vector3.zero;

            go.transform.Find("Text").GetComponent<Text>().text = map.name;
            go.transform.Find("Mask/Clear/Text").GetComponent<Text>().text = map.name;

            var btn = go.GetComponent<Button>();

            btn.onClick.RemoveAllListeners();
            // The MapButtonController is looked up at click time, so adding it two lines later
            // still works.
            btn.onClick.AddListener(() => { ShowScenarioView(btn.GetComponent<MapButtonController>()); });

            MapButtonController mmc = go.AddComponent<MapButtonController>();
            mmc.id = map.id;
            mmc.mapname = map.name;
            // Setting name on a component renames its GameObject, so the button object takes the
            // map name.
            mmc.name = map.name;

			var image = go.transform.Find("Mask/ImageBox/Image").GetComponent<Image>();
			downloadinfo.Add( new DownloadManager.DataInfo(image, "map/file_id_banner", "" + map.file_id_banner) );
			
            var lockimg = go.transform.Find("Lock").GetComponent<Image>();
            // isUnlocked is true when the map id is in map_unlock, meaning the map is enterable. The
            // lock image shows only when it is false.
            bool isUnlocked = 0 <= System.Array.IndexOf(result.response.map_unlock, map.id);
            lockimg.gameObject.SetActive(!isUnlocked);
			// Only tab 1 hides locked maps completely; other tabs keep them visible, with the lock
			// image shown and the button disabled.
			if(idx==1){ go.SetActive(isUnlocked); }

            btn.interactable = isUnlocked;

            // マップ進行データ
            float gauge = 0;
            int count = 0;
            bool newFlag = false;
            bool isClear = false;
            if (data != null)
            {
                // With 3 cleared out of 12, the fill is 0.25 and the label reads 3/12. If
                // comp_total is 0, any progress entry makes isClear true, and the gauge is then
                // hidden.
                gauge = data.comp_count / (float)map.comp_total;
                count = data.comp_count;
                newFlag = data.new_flag == 1;
                isClear = map.comp_total <= data.comp_count;
            }

            // ゲーム開始済み
            go.transform.Find("Gauge/Fill").GetComponent<Image>().fillAmount = gauge;
            go.transform.Find("Gauge/Text").GetComponent<Text>().text = count + "/" + map.comp_total;
            go.transform.Find("New").gameObject.SetActive(newFlag);
            go.transform.Find("Mask/Clear").gameObject.SetActive(isClear);
            go.transform.Find("Gauge").gameObject.SetActive(!isClear);
            go.transform.Find("Text").gameObject.SetActive(!isClear);

            go.GetComponent<Image>().sprite = buttonimgs[idx];
            go.transform.Find("Mask/Clear/Clear").GetComponent<Image>().sprite = clearimgs[idx];
            go.transform.Find("Gauge/Fill").GetComponent<Image>().color = gaugecolors[idx];
            go.transform.Find("Mask/Clear").GetComponent<Image>().color = maskcolors[idx];

            // Creating one button per frame spreads the instantiation cost over several frames.
            yield return null;
        }
		
		// Not awaited: the banners load in the background while the tutorial check runs, and
		// IDownloadImages fetches them one at a time in list order.
		StartCoroutine( IDownloadImages(downloadinfo) );
        
		if (TutorialManager.IsPlaying)
		{
			ShowTutorial();
		}
    }
	
	
	
	private IEnumerator IDownloadImages(List<DownloadManager.DataInfo> infos)
    {
        foreach (DownloadManager.DataInfo info in infos)
        {
            IEnumerator col = DownloadManager.GetManager().IGetTexture(info.image, info.filename, info.id, "");
            yield return StartCoroutine(col);
        }
    }

	// Update is called once per frame
	void Update () {
		
	}
	
	
	// View
	
	public void ShowScenarioView(MapButtonController ctrl)
	{
		ScenarioSelectController.mapID = ctrl.id.ToString();
		SceneDirector.ShowScenarioSelectScene();
	}

    public void OnClickBackButton()
    {
        SceneDirector.ShowHomeScene();
    }

	
	
	
	void ShowTutorial()
    {
		TutorialView.Show("チュートリアル", "", ()=>{ 
			// When the tutorial view's callback fires, map 1 is opened, just as clicking that
			// map's button would do.
			ScenarioSelectController.mapID = "1";
			SceneDirector.ShowScenarioSelectScene();
		});
    }
	
	
	
	/// <summary>
	/// MapButton.
	/// </summary>
	public class MapButtonController : MonoBehaviour
	{
		public string mapname;
		public int id = 0;
	}
}
