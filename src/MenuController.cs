/*
 * Slide-in side menu. Each time the object is enabled, it looks up its parts, fades a background
 * mask up to 0.61 alpha, and uses DOTween to slide the content panel in from the left over 0.3
 * seconds. Closing reverses this: the title, back button and mask fade out, the panel slides back
 * off, and the object is destroyed when the mask fade completes. The other buttons pass control to
 * SceneDirector or create modal prefabs. News is fetched first and only opens its modal on a
 * successful response.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MenuController : MonoBehaviour
{
    /// <summary>
    /// Duration in seconds shared by every open and close tween.
    /// </summary>
    private float time = 0.3f;
    /// <summary>
    /// Alpha the background mask fades up to.
    /// </summary>
    private float fadeval = 0.61f;

    Image maskimg;
    Image backbutton;
    Rect canvasrect;
    RectTransform windowrect;
    Text title;

    void Start()
    {
        SEController.AttachSEEmitter(transform);
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        // The lookups run before ShowMenuWindow because it uses these fields, and OnEnable runs
        // before Start.
        InitializePath();
        ShowMenuWindow();
    }

    void InitializePath()
    {
        maskimg = transform.Find("Background").GetComponent<Image>();
        canvasrect = GameObject.Find("Canvas").GetComponent<RectTransform>().rect;
        windowrect = transform.Find("Scroll View/Viewport/Content").GetComponent<RectTransform>();
        title = transform.Find("Text").GetComponent<Text>();
        backbutton = transform.Find("Button_Back").GetComponent<Image>();

    }

    public void ShowMenuWindow()
    {
        // A zero-length fade to 0 sets the starting point for the timed fade-in that follows.
        maskimg.DOFade(0, 0);
        maskimg.gameObject.SetActive(true);
        maskimg.DOFade(fadeval, time).SetEase(Ease.OutExpo);
        transform.GetComponent<RectTransform>().DOLocalMoveZ(-100, 0);
        // Starts the panel one panel width to the left. For example, a width of 600 starts at x
        // -600 and eases to -5.
        windowrect.anchoredPosition = new Vector2(-windowrect.rect.width, 0);
        windowrect.DOAnchorPosX(-5, time).SetEase(Ease.OutExpo);
        // Needs HeaderController.me to be set before the menu opens. The badge shows when there is
        // at least one friend request.
        transform.Find("Scroll View/Viewport/Content/Button_Friend/Notify").GetComponent<Image>().enabled = 0 < HeaderController.me.friend_request_count;
    }

    public void OnClickCloseButton()
    {
        title.DOFade(0, time).SetEase(Ease.InExpo);
        backbutton.DOFade(0, time).SetEase(Ease.InExpo);
        // Slides the panel out by its own width, back to where it started.
        windowrect.DOAnchorPosX(-windowrect.rect.width, time).SetEase(Ease.InExpo);
        // All four tweens share the same duration, so destroying the menu when the mask fade
        // completes waits for the others to finish too.
        maskimg.DOFade(0, time).SetEase(Ease.InExpo).OnComplete(() =>
        {
            maskimg.gameObject.SetActive(false);
            Destroy(gameObject);
        });
    }

    public void OnClickProfile()
    {
        SceneDirector.ShowProfileScene();
    }

    public void OnClickShop()
    {
        SceneDirector.ShowShopScene();
    }

    public void OnClickItemBox()
    {
        SceneDirector.ShowItemBoxScene();
    }

    public void OnClickAvatarList()
    {
        SceneDirector.ShowAvatarList();
    }

    public void OnClickAlbum()
    {
        SceneDirector.ShowAlbumScene();
    }

    public void OnClickOption()
    {
        // The modal is placed under the Canvas and its local scale reset to 1, because reparenting
        // keeps the world transform and can change the local scale.
        var menu = (GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/XF01"));
        menu.transform.SetParent(GameObject.Find("Canvas").transform);
        menu.transform.localScale = new Vector3(1, 1, 1);
        menu.GetComponent<Modal.OptionTopController>().Initialize();
    }

    public void OnClickHelp()
    {
        var menu = (GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/XG01"));
        menu.transform.SetParent(GameObject.Find("Canvas").transform);
        menu.transform.localScale = new Vector3(1, 1, 1);
        menu.GetComponent<Modal.HelpController>().Initialize();
    }

    public void OnClickContact()
    {
        // Unlike the option and help modals, the contact modal is not placed under the Canvas
        // here.
        var contact = (GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/XH01"));
        contact.GetComponent<ContactController>().Initialize();
    }

    public void OnClickBackgroundSetting()
    {
        SceneDirector.ShowBackgroundSelectScene();
    }

    public void OnClickNewsButton()
    {
        StartCoroutine(SetNewsParameters());
    }

    IEnumerator SetNewsParameters()
    {
        NewsAPI newsapi = NewsAPI.GetAPI();
        // The callback passed to GetData restarts this whole handler when it is invoked.
        yield return newsapi.GetData(() => OnClickNewsButton());
        // The information modal opens only when a result exists and its status is Success.
        if (newsapi.result != null && newsapi.result.status == (int)APIResponseStatus.Success)
        {
            Instantiate((GameObject)Resources.Load("Common/Prefabs/Modal/B02")).GetComponent<InformationController>().Initialize(newsapi.result);
        }
    }

    public void OnClickFriend()
    {
        SceneDirector.ShowFriendScene();
    }
}
