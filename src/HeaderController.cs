/*
 * Top header that shows a player's AP, BP, level, hearts and diamonds from a static APIManager.Me
 * record. Between server updates it regenerates AP and BP locally. The static UpdateValues stores
 * the record, resets BaseTime and the base values, and fills the labels found under
 * "Canvas/Header". On every frame, Update recomputes AP and BP as the base value plus elapsed
 * seconds times the speed, then redraws the AP text and bars. Start applies the stored record one
 * frame later.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HeaderController : MonoBehaviour
{
    /// <summary>
    /// Static, so every header instance shares it. It stays null until UpdateValues gets a record,
    /// and Update skips all work until then.
    /// </summary>
    public static APIManager.Me me;

    public Text Text_APValue;
    public Text Text_APHealValue;
    public Image Image_APFill;
    public Image Image_APFill2;
    GameObject menuprefab;

    /// <summary>
    /// Regeneration time is measured from this moment, which UpdateValues resets.
    /// </summary>
    private static DateTime BaseTime;

    private static float baseap;
    private static float basebp;

    /// <summary>
    /// Seconds elapsed since the last UpdateValues, recomputed each frame.
    /// </summary>
    public static float dSecond;

    void Start()
    {
        menuprefab = (GameObject)Resources.Load("Common/Prefabs/B11_Menu");
        StartCoroutine(StartInit());
    }

    IEnumerator StartInit()
    {
        // Waits one frame, so the stored record is applied on the next frame rather than inside
        // Start.
        yield return null;
        UpdateValues(me);
    }
    
    void Update()
    {
        if (me == null)
        {
            return;
        }

        dSecond = (float)(DateTime.UtcNow - BaseTime).TotalSeconds;
        // Regeneration fills up to the max and no further; a value already above the max (from
        // the server) is left as it is.
        if (me.ap <= me.ap_max)
        {
            me.ap = Mathf.Min(baseap + (dSecond * me.ap_speed), me.ap_max);
        }
        if (me.bp <= me.bp_max)
        {
            me.bp = Mathf.Min(basebp + (dSecond * me.bp_speed), me.bp_max);
        }

        float apFill = me.ap / me.ap_max;
        // Seconds until the next whole AP. For example, ap 3.25 at a speed of 0.01 per second
        // gives (1 - 0.25) / 0.01 = 75 seconds.
        float nextAP = ((1.0f - (me.ap % 1.0f))) / me.ap_speed;
        string apHealStr = "";
        if (me.ap < me.ap_max)
        {
            // Formats the wait as minutes and seconds. For example, 75 seconds becomes "01:15".
            // Nothing is shown at the maximum.
            apHealStr = "回復まで" + ((int)(nextAP / 60.0f)).ToString().PadLeft(2, '0') + ":" + ((int)(nextAP % 60.0f)).ToString().PadLeft(2, '0');
        }

        Text_APValue.text = ((int)me.ap).ToString() + "/" + me.ap_max;
        Text_APHealValue.text = apHealStr;
        Image_APFill.fillAmount = apFill;
        // Overflow bar. For example, ap 120 with a max of 100 gives 0.2. Below the max the value
        // is negative, and Image clamps fillAmount to 0.
        Image_APFill2.fillAmount = (me.ap - me.ap_max) / me.ap_max;
    }

    public void OnClickGoToMyPage()
    {
        SceneDirector.ShowProfileScene();
    }

    public void OnClickHealAP()
    {
        var modal = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y04ab"))).GetComponent<Modal.CureModal>();
        modal.Initialize();
    }

    public void OnClickHealBP()
    {
        var modal = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y04ab"))).GetComponent<Modal.CureModal>();
        modal.Initialize();
        // Opens the same cure modal as AP, switched to tab index 1.
        modal.SetTab(1);
    }

    public void OnClickBuyJewel()
    {
        SceneDirector.ShowShopScene();
    }

    public static void UpdateValues(APIManager.Me me)
    {
        var header = GameObject.Find("Canvas/Header");
        // BaseTime is reset even when the record or the header is missing.
        BaseTime = DateTime.UtcNow;
        if (me != null && header != null)
        {
            HeaderController.me = me;
            if (header == null)
            {
                Debug.LogError("Header object not found");
            }

            var Text_Level = header.transform.Find("Level/Value").GetComponent<Text>();
            var Image_LevelFill = header.transform.Find("Level/Slider/Background/Fill").GetComponent<Image>();
            var Text_Heart = header.transform.Find("Heart/Value").GetComponent<Text>();
            var Text_Diamond = header.transform.Find("Diamond/Value").GetComponent<Text>();
            var notifyImage = header.transform.Find("Menu/Image/Notify").GetComponent<Image>();

            Text_Level.text = me.level.ToString();
            // Progress within the current level. For example, exp 150, base 100 and next 200 give
            // 0.5. When next equals base (for example at the maximum level) the bar is full.
            Image_LevelFill.fillAmount = me.exp_next == me.exp_base ? 1f : (float)(me.exp - me.exp_base) / (float)(me.exp_next - me.exp_base);
            Text_Heart.text = me.heart.ToString();
            Text_Diamond.text = me.diamond.ToString();

            Debug.Log("<color=orange>ReproTracked:ランク&ハート&ダイヤ保有数</color>");
            // Sends level, hearts and diamonds to the Repro user profile on every header refresh.
            Repro.SetIntUserProfile("ユーザ情報_ランク", me.level);
            Repro.SetIntUserProfile("HP_ハート保有数", me.heart);
            Repro.SetIntUserProfile("HP_ダイヤ保有数", me.diamond);
            notifyImage.enabled = 0 < me.friend_request_count;
            // The server values become the new starting point for local regeneration.
            baseap = me.ap;
            basebp = me.bp;
            Debug.Log("UpdateHeader");
        }
    }

    public void OnClickHome()
    {
        SceneDirector.ShowHomeScene();
    }

    public void OnClickMenu()
    {
        var menu = Instantiate(menuprefab);
        // Adds the menu under the Canvas, then resets its scale. With zero offsets it fills the
        // canvas when the prefab's anchors stretch.
        menu.transform.SetParent(GameObject.Find("Canvas").transform);
        var menurect = menu.GetComponent<RectTransform>();
        menurect.localScale = new Vector3(1, 1, 1);
        menurect.offsetMax = Vector2.zero;
        menurect.offsetMin = Vector2.zero;
    }
}
