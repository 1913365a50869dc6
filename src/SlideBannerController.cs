/*
 * Auto-advancing banner carousel. AddContent places each new banner one page width to the right,
 * adds a matching indicator dot and jumps back to page 0. Update advances one page every
 * tabChangeTime seconds. All moves go through OnClickBannerMoveAbsolute, which wraps the page
 * index, lights the matching dot, tweens the content strip and resets the shared timer. The arrow
 * buttons stay invisible until the first banner is added.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class SlideBannerController : MonoBehaviour
{
    [SerializeField] public int bannerpage = 0;
    [SerializeField] public Button Indicator_L = null;
    [SerializeField] public Button Indicator_R = null;
    [SerializeField] public RectTransform transfromIndicators = null;
    [SerializeField] public RectTransform transformContent = null;
    [SerializeField] public Sprite indicator_On = null;
    [SerializeField] public Sprite indicator_Off = null;
    [SerializeField] public GameObject prefab_Content = null;
    [SerializeField] public GameObject prefab_Indicator = null;
    /// <summary>
    /// Seconds since the last page move; every move resets it to zero.
    /// </summary>
    float tabChangeTimer = 0;
    float tabChangeTime = 5.0f;
    // Start is called before the first frame update
    void Start()
    {
        //左右に巻くボタンを見えなくする
        Indicator_L.image.color = new UnityEngine.Color(1, 1, 1, 0);
        Indicator_R.image.color = new UnityEngine.Color(1, 1, 1, 0);
    }

    // Update is called once per frame
    void Update()
    {
        tabChangeTimer += Time.deltaTime;
        // With no banners there is nothing to move to, so the timer keeps running without paging.
        if (transformContent.childCount != 0 && tabChangeTime <= tabChangeTimer)
        {
            tabChangeTimer = 0;
            OnClickBannerMoveRelative(1);
        }

    }

    //画像を張り付ける
    public void AddContent(string imageid, string link)
    {
        Indicator_L.image.color = new UnityEngine.Color(1, 1, 1, 1);
        Indicator_R.image.color = new UnityEngine.Color(1, 1, 1, 1);

        GameObject content = Instantiate(prefab_Content);
        content.transform.SetParent(transformContent.transform);
        content.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        //画像をロードして表示するオブジェクト
        Image img = content.GetComponent<Image>();
        img.preserveAspect = true;

        //ロード
        DownloadManager.GetManager().GetTexture(img, "Banner", imageid, "");
       // The lambda captures this banner's own link, so each button opens its own target.
       content.GetComponent<Button>().onClick.AddListener(() => { SceneDirector.JumpLink(link); });


        //BannerContentの位置を調節
        content.GetComponent<RectTransform>().sizeDelta = transformContent.sizeDelta;
        // After SetParent the new banner is the last child, so childCount - 1 is its index; with a
        // width of 800 the third banner sits at x = 1600.
        content.GetComponent<RectTransform>().anchoredPosition = new Vector2(transformContent.sizeDelta.x * (transformContent.childCount - 1), 0);


        //points
        GameObject points = Instantiate(prefab_Indicator);
        points.transform.SetParent(transfromIndicators);
        points.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        points.GetComponent<Image>().SetNativeSize();


        OnClickBannerMoveAbsolute(0);
    }

    //相対座標で移動する
    public void OnClickBannerMoveRelative(int value)
    {
        int newvalue = bannerpage + value;
        OnClickBannerMoveAbsolute(newvalue);
    }

    //絶対座標で移動する
    public void OnClickBannerMoveAbsolute(int value)
    {
        //valueのはじめ
        if (value < 0)
        {
            // Moving left from the first page wraps to the last: with 3 banners, -1 becomes 2.
            value = transformContent.childCount - 1;
        }
        //valueのおわり
        else if (transformContent.childCount <= value)
        {
            // Moving past the last page wraps to the first: with 3 banners, 3 becomes 0.
            value = 0;
        }

        //pointsのonとoff
        for (int i = 0; i < transfromIndicators.childCount; i++)
        {
            transfromIndicators.transform.GetChild(i).GetComponent<Image>().sprite = (i == value) ? indicator_On : indicator_Off;
        }

        //位置を変更
        transformContent.DOAnchorPosX(-transformContent.sizeDelta.x * value, 0.5f);
        bannerpage = value;

        // Manual moves restart the countdown, so auto-advance waits a full interval after any
        // click.
        tabChangeTimer = 0;
    }
}
