/*
 * Fetches diamond history from diamond_log.php and splits it into two lists. Rows with a positive
 * param_value go under GetContent, and zero or negative ones go under UseContent. Show starts the
 * refresh. IGetDiamondLog posts the device ID, parses the JSON into result_DiamongLog and updates
 * the header values, and a null result stops the refresh. Otherwise every child of each content
 * except the first is destroyed, new rows are cloned from the prototypes, and each NoElement label
 * is shown when its side has no entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DiamongLogController : MonoBehaviour
{
    /// <summary>
    /// These serializable classes mirror the JSON shape JsonUtility parses: a response holding me
    /// and a log array.
    /// </summary>
    [System.Serializable]
    public class GetDiamondLogAPI : APIManager.ResponseBase
    {
        public ResponseGetDiamondLog response;
    }
    [System.Serializable]
    public class ResponseGetDiamondLog
    {
        public APIManager.Me me;
        public DiamondLogContent[] log;
    }
    [System.Serializable]
    public class DiamondLogContent
    {
        public string param_name;
        public int param_value;
        public string cause;
        public string created;
    }
    public GameObject GetPrototype, GetContent; // ログインスタンシエイト先
    public GameObject UsePrototype, UseContent; // ログインスタンシエイト先
    public GetDiamondLogAPI result_DiamongLog;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
    
    public void Show ()
    {
        StartCoroutine(IDiamondLogInitialize());
    }
    
    IEnumerator IDiamondLogInitialize()
    {
        // ダイヤモンド取得履歴取得
        yield return StartCoroutine(IGetDiamondLog());
        // On failure the old rows are left untouched.
        if (result_DiamongLog == null) yield break;

        // コントロール初期化
        for (int i = 1; i < GetContent.transform.childCount; i++)
        {
            Destroy(GetContent.transform.GetChild(i).gameObject);
        }
        for (int i = 1; i < UseContent.transform.childCount; i++)
        {
            Destroy(UseContent.transform.GetChild(i).gameObject);
        }
        foreach (var log in result_DiamongLog.response.log)
        {
            // A value of 0 lands in the use list and is shown as "0個".
            if (log.param_value > 0)
            {
                // 増えた
                CreateGetLog(log);
            }
            else
            {
                // 減った
                CreateUseLog(log);
            }
        }
        // Old rows are destroyed only at the end of the frame, so the entries are counted from the log.
        transform.Find("Tab/Content/GetHistory/NoElement").gameObject.SetActive(!System.Array.Exists(result_DiamongLog.response.log, log => log.param_value > 0));
        transform.Find("Tab/Content/UseHistory/NoElement").gameObject.SetActive(!System.Array.Exists(result_DiamongLog.response.log, log => log.param_value <= 0));
        // Each clone is activated on its own, so hiding the prototypes afterwards does not affect
        // the rows.
        GetPrototype.SetActive(false);
        UsePrototype.SetActive(false);
    }

    void CreateGetLog(DiamondLogContent log)
    {
        GameObject getobj = Instantiate(GetPrototype);
        getobj.transform.SetParent(GetContent.transform);
        getobj.transform.localScale = new Vector3(1, 1, 1);
        
        getobj.transform.Find("Date").GetComponent<Text>().text = log.created;
        getobj.transform.Find("Cause").GetComponent<Text>().text = log.cause;
        getobj.transform.Find("Diamond").GetComponent<Text>().text = (log.param_value) + "個";
        getobj.SetActive(true);
    }

    void CreateUseLog(DiamondLogContent log)
    {
        GameObject useobj = Instantiate(UsePrototype);
        useobj.transform.SetParent(UseContent.transform);
        useobj.transform.localScale = new Vector3(1, 1, 1);
        useobj.transform.Find("Date").GetComponent<Text>().text = log.created;
        useobj.transform.Find("Cause").GetComponent<Text>().text = log.cause;
        // Negated so spent amounts read as positive: -30 is shown as "30個".
        useobj.transform.Find("Diamond").GetComponent<Text>().text = (-log.param_value) + "個";
        useobj.SetActive(true);
    }

    #region MissionAPI
    /// <summary>
    /// Api通信
    /// ダイヤモンド取得履歴取得
    /// </summary>
    public void GetDiamondLog()
    {
        StartCoroutine(IGetDiamondLog());
    }
    public IEnumerator IGetDiamondLog()
    {
        // APIパラメータをセット
        string apiName = "diamond_log.php";
        WWWForm form = new WWWForm();

        Dictionary<string, string> form_dict = new Dictionary<string, string>();
        form_dict.Add("d", APIManager.GetDeviceID());
        // The fourth argument is a delegate that calls GetDiamondLog, which starts a new fetch
        // coroutine.
        var getapi = APIManager.GetAPIManager().GetData(apiName, form_dict, null, delegate { GetDiamondLog(); }, null);
        yield return StartCoroutine(getapi);
        // Current holds the last value GetData yielded, and null counts as a failed request.
        if (getapi.Current != null)
        {
            try
            {
                // Any exception here, from parsing or from reading response.me, shows the JSON
                // error modal and clears the result.
                result_DiamongLog = JsonUtility.FromJson<GetDiamondLogAPI>((string)getapi.Current);
                HeaderController.UpdateValues(result_DiamongLog.response.me);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_DiamongLog = null;
            }
        }
        else {
            result_DiamongLog = null;
        }
        // Yielded so a caller stepping this enumerator can read the result from Current;
        // IDiamondLogInitialize reads the field instead.
        yield return result_DiamongLog;
    }
    #endregion
}
