/*
 * Fills a news modal with entries built from a ResponseNews and slides between a list pane and a
 * detail pane that shows a topic's body in a UniWebView. Initialize hands the base class a close
 * callback that hides the web view, takes the UniWebView from the detail pane, starts the
 * coroutine that empties the four tab lists and refills them, and parks the detail pane off to the
 * right. Each topic gets one entry in its own category tab and another in tab 0, which collects
 * all notices. Clicking an entry fills the detail header and tags, slides the detail pane in, and
 * only when that slide ends sizes the web view and loads the body; the web view is shown once a
 * page starts loading. The back button slides the list back and hides the web view.
 */
using static NewsAPI;
using API = NewsAPI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Modal;
using UnityEngine.Events;
using DG.Tweening;

/// <summary>
/// 新機能・お知らせボタンの制御を行うクラス
/// </summary>
public class InformationController : ModalController
{
    /// <summary>
    /// キャンバスRect
    /// </summary>
    Rect canvasrect;
    /// <summary>
    /// ウィンドウRect
    /// </summary>
    public RectTransform windowrect;
    /// <summary>
    /// リストウィンドウRect
    /// </summary>
    public RectTransform listrect;
    /// <summary>
    /// 詳細ウィンドウRect
    /// </summary>
    public RectTransform detailrect;
    /// <summary>
    /// 情報要素のプレハブ
    /// </summary>
    [SerializeField]
    private GameObject InfoPrefabs;

    /// <summary>
    /// Set in Initialize and used by ShowList, the close callback and the click handlers, so those
    /// expect Initialize to have run and the detail pane to hold a UniWebView child.
    /// </summary>
    UniWebView webView;

    public void Initialize(ResponseNews result)
    {
        // The callback reads the webView field only when it runs, so the lookup on the next line
        // is in place by then.
        base.Initialize(null, null, null, null, delegate { webView.Hide(); });
        
        webView = detailrect.GetComponentInChildren<UniWebView>();

        // The coroutine adds one topic per frame, so the lists keep filling for a few frames after
        // Initialize returns.
        StartCoroutine(ISetParameters(result));
        
        // A zero duration moves the detail pane at once to one window width right of its shown
        // place, so the list is what shows first.
        detailrect.DOAnchorPosX(windowrect.rect.width, 0.0f);
    }

    /// <summary>
    /// 戻るボタン押下
    /// </summary>
    public void OnClickBackButton()
    {
        ShowList();
    }

    /// <summary>
    /// リスト表示
    /// </summary>
    public void ShowList()
    {
        // Both panes move by the same width over the same time, so they slide as one strip; with a
        // 720-wide window the list goes to 0 and the detail pane to 720.
        listrect.DOAnchorPosX(0.0f, time);
        detailrect.DOAnchorPosX(windowrect.rect.width, time);
        // The web view's frame is set apart from the pane's tween, so it is hidden here rather
        // than sliding out with the pane.
        webView.Hide();
    }

    /// <summary>
    /// 詳細表示
    /// </summary>
    public void ShowDetail(UnityAction completeAction)
    {
        listrect.DOAnchorPosX(-windowrect.rect.width, time);
        // completeAction runs only after the slide finishes, and may be null.
        detailrect.DOAnchorPosX(0f, time).OnComplete(() => completeAction?.Invoke());

        // Header and tags were just changed by InitializeDetailContent, so the detail layout is
        // marked to be rebuilt.
        LayoutRebuilder.MarkLayoutForRebuild(detailrect);
    }

    /// <summary>
    /// 情報コンボの初期化を行う
    /// </summary>  
    public void InitializeContents()
    {
        // The tab count is fixed, so List/Content needs at least four children, and every
        // topic_category_id must be a valid child index there.
        var categorycnt = 4;
        for (var i = 0; i < categorycnt; ++i)
        {
            var childrens = transform.Find("Modal/Contents/List/Content").GetChild(i).Find("Scroll View/Viewport/Content");
            foreach (Transform children in childrens)
            {
                // Destroy takes effect at the end of the frame, so the old entries are still
                // children at this point.
                Destroy(children.gameObject);
            }
            // Unparenting them now leaves Content empty before new entries are added in this same
            // frame.
            childrens.DetachChildren();
        }
    }

    /// <summary>
    /// 情報コンボのパラメータを読み込み
    /// </summary>
    /// <param name="result"></param>
    /// <returns></returns>
    public IEnumerator ISetParameters(ResponseNews result)
    {
        InitializeContents();

        // A topic in category 2 appears in tab 2 and again in tab 0.
        foreach (NewsTopic topic in result.response.topic)
        {
            CreateTopicObject(topic, topic.topic_category_id);
            // すべてのお知らせ
            CreateTopicObject(topic, 0);
            // Yielding after each topic spreads the instantiation over frames.
            yield return null;
        }
    }

    /// <summary>
    /// 情報コンボの情報オブジェクトを作成
    /// </summary>
    private void CreateTopicObject(NewsTopic topic, int category_id)
    {
        var content = transform.Find("Modal/Contents/List/Content").GetChild(category_id).Find("Scroll View/Viewport/Content");
        var modalBody = Instantiate(InfoPrefabs, Vector3.zero, Quaternion.Euler(0, 0, 0), content);
        Button button = modalBody.GetComponent<Button>();
        // Hyphens in the date become slashes, so "a-b-c" shows as "a/b/c".
        modalBody.transform.Find("Date").GetComponent<Text>().text = topic.date.Replace('-', '/');
        modalBody.transform.Find("Title").GetComponent<Text>().text = topic.title;

        // ボタンアクションの登録
        button.onClick.RemoveAllListeners();
        button.gameObject.AddComponent<SEEmitter>().SEType = SEController.SEType.CommonButtonAccept1;


        // The lambda captures this topic, so each button opens its own entry.
        button.onClick.AddListener(() =>
        {
            InitializeDetailContent(topic);

            ShowDetail(()=>
            {
                // The frame covers the whole screen in pixels and is set before loading.
                webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
                webView.Hide();
                // A well-formed absolute URI is loaded as a page; anything else is rendered as
                // HTML markup.
                if (System.Uri.IsWellFormedUriString(topic.body, System.UriKind.Absolute))
                {
                    webView.Load(topic.body);
                }
                else
                {
                    webView.LoadHTMLString(topic.body, null);
                }

                // The view stays hidden until a load begins, then it is shown.
                webView.OnPageStarted += (view, d) =>
                {                   
                    webView.Show();
                    Debug.Log("OnPageStarted\n" + d);
                };
            });
        });

        Transform Tags = modalBody.transform.Find("Tags");
        // The first child of Tags is a template that is copied for each tag and then hidden.
        GameObject tagSample = Tags.GetChild(0).gameObject;
        foreach (var id in topic.topic_tags)
        {
            // Tag ids that the lookup does not find are skipped.
            var data = API.GetAPI().GetTopicTagByID(id);
            if (data == null)
                continue;
            GameObject tagObject = Instantiate(tagSample, Vector3.zero, Quaternion.Euler(0, 0, 0), Tags);
            tagObject.transform.Find("Text").GetComponent<Text>().text = data.name;

            Color color;
            // data.color is hex without a leading '#'; if it does not parse, the tag is gray.
            if(ColorUtility.TryParseHtmlString("#" + data.color, out color)){
                tagObject.GetComponent<Image>().color = color;
            }else{
                tagObject.GetComponent<Image>().color = Color.gray;
            }
        }
        // Hiding the template only after cloning leaves every copy active.
        tagSample.SetActive(false);
    }

    /// <summary>
    /// 情報コンボ内容欄の初期化を行う
    /// </summary>
    private void InitializeDetailContent(NewsTopic topic)
    {
        Transform Content = transform.Find("Modal/Contents/Detail/Content");
        Content.transform.Find("Header/Date").GetComponent<Text>().text = topic.date.Replace('-', '/');
        Content.transform.Find("Title").GetComponent<Text>().text = topic.title;

        Transform Tags = Content.transform.Find("Header/Tags");

        // Starting at 1 keeps the template at index 0 and removes the previous topic's tags; new
        // tags are appended after it.
        for (int i = 1; i < Tags.childCount; i++)
            Destroy(Tags.GetChild(i).gameObject);
        GameObject tagSample = Tags.GetChild(0).gameObject;
        foreach (var id in topic.topic_tags)
        {
            var data = API.GetAPI().GetTopicTagByID(id);
            if (data == null)
                continue;
            GameObject tagObject = Instantiate(tagSample, Vector3.zero, Quaternion.Euler(0, 0, 0), Tags);
            // An earlier call may have hidden the template, so each copy is activated.
            tagObject.SetActive(true);
            tagObject.transform.Find("Text").GetComponent<Text>().text = data.name;
            Color color;
            if (ColorUtility.TryParseHtmlString("#" + data.color, out color))
            {
                tagObject.GetComponent<Image>().color = color;
            }
            else
            {
                tagObject.GetComponent<Image>().color = Color.gray;
            }
        }
        tagSample.SetActive(false);
    }
}
