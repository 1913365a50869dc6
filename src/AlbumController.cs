/*
 * Drives an album screen whose panels are switched by sliding them: a panel at x 0 is in view, and
 * a panel at x equal to the canvas width sits just past the right edge. Each switch is wrapped in
 * SceneDirector.FadeOut, and the callback fades back in. The illustration and card grids are
 * filled on first open with thumbnails cloned from a template child, using randomly picked dummy
 * sprites. Their buttons and the karte list button open modals through Modal.ModalController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AlbumController : MonoBehaviour
{
    [SerializeField] RectTransform XE01;    //画面数n、単持、
    [SerializeField] RectTransform XE02;    //画面数1、図鑑
    [SerializeField] RectTransform XE03;    //スチル用モーダル
    [SerializeField] RectTransform XE04;    //画面数1、カルテ
    [SerializeField] RectTransform XE05a;   //StoryMap
    [SerializeField] RectTransform XE05b;   //xE05用モーダル
    [SerializeField] RectTransform XE07;    //カード図鑑
    [SerializeField] Transform XE02_MainContent;
    [SerializeField] Transform XE02_EventContent;   
    [SerializeField] Transform XE02_EtcContent;
    [SerializeField] Transform XE07_Content1;
    [SerializeField] Transform XE07_Content2;
    [SerializeField] Transform XE07_Content3;
    [SerializeField] Transform XE07_Content4;
    /// <summary>
    /// Random.Range with int bounds excludes the top value, so indices stay within 0..Length-1, but
    /// an empty array makes the indexing throw.
    /// </summary>
    [SerializeField] Sprite[] dammysprites;

    /// <summary>
    /// Filled one frame late by InitializeCanvasRect. Until then it is the default zero rect, so
    /// any panel move that runs earlier uses a width of 0.
    /// </summary>
    Rect canvasrect;

    /// <summary>
    /// The thumbnails are built on the first visit only: the template is destroyed once cloned.
    /// </summary>
    bool illustLoaded = false;
    /// <summary>
    /// Same one-shot guard as illustLoaded, for the card grid.
    /// </summary>
    bool cardLoaded = false;


    // Use this for initialization
    void Start()
    {
        SceneDirector.FadeIn();

        // Puts XE01 in view and every other sliding panel off to the side, so the screen opens on
        // the top list.
        OnClickGoToTop();

        StartCoroutine(InitializeCanvasRect());
    }

    IEnumerator InitializeCanvasRect()
    {
        // Reading the rect after the end of the frame means it reflects this frame's layout.
        yield return new WaitForEndOfFrame();
        canvasrect = GameObject.Find("Canvas").GetComponent<RectTransform>().rect;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnClickIllustAlbum()
    {
        // The grid is built before the fade starts, so it is ready when XE02 slides in.
        InitializeIllustAlbum();

        SceneDirector.FadeOut(() =>
        {
            XE01.anchoredPosition = new Vector2(canvasrect.width, 0);
            XE02.anchoredPosition = new Vector2(0, 0);

            SceneDirector.FadeIn();
        });
    }

    public void OnClickKarteAlbum()
    {
        SceneDirector.FadeOut(() =>
        {
            XE01.anchoredPosition = new Vector2(canvasrect.width, 0);
            XE04.anchoredPosition = new Vector2(0, 0);

            SceneDirector.FadeIn();
        });
    }

    public void OnClickCardAlbum()
    {
        InitializeCardAlbum();

        SceneDirector.FadeOut(() =>
        {
            XE01.anchoredPosition = new Vector2(canvasrect.width, 0);
            XE07.anchoredPosition = new Vector2(0, 0);

            SceneDirector.FadeIn();
        });
    }

    /// <summary>
    /// ホーム画面へ移行
    /// </summary>
    public void OnClickGoToHome()
    {
        SceneDirector.ShowHomeScene();
    }

    /// <summary>
    /// 単持データを表示
    /// </summary>
    public void OnClickGoToTop()
    {
        SceneDirector.FadeOut(() =>
        {
            XE01.anchoredPosition = new Vector2(0, 0);
            XE02.anchoredPosition = new Vector2(canvasrect.width, 0);
            XE04.anchoredPosition = new Vector2(canvasrect.width, 0);
            XE05a.anchoredPosition = new Vector2(canvasrect.width, 0);
            XE07.anchoredPosition = new Vector2(canvasrect.width, 0);

            SceneDirector.FadeIn();
        });
    }

    /// <summary>
    /// 図鑑の初期化
    /// </summary>
    void InitializeIllustAlbum()
    {
        if (illustLoaded) return;
        illustLoaded = true;
        // The first child of the main content is the template; all three grids are cloned from it.
        var original = XE02_MainContent.GetChild(0).gameObject;

        //ダミーデータの生成
        List<Sprite> sprites = new List<Sprite>();
        // One list of 40 random sprites is shared by the three grids, so they all show the same
        // sequence.
        for (int i = 0; i < 40; i++)
        {
            sprites.Add(dammysprites[Random.Range(0, dammysprites.Length)]);
        }

        CreateThumbnailContent(original, XE02_MainContent, sprites, () =>
        {
            ShowStill();
        });

        CreateThumbnailContent(original, XE02_EventContent, sprites, () =>
        {
            ShowStill();
        });

        CreateThumbnailContent(original, XE02_EtcContent, sprites, () =>
        {
            ShowStill();
        });

        // Destroy is deferred to the end of the frame, so the template stays usable across the
        // three clone calls above even though each of them also destroys it.
        Destroy(original.gameObject);
    }

    /// <summary>
    /// 図鑑のサムネイルを生成する
    /// </summary>
    /// <param name="original"></param>
    /// <param name="content"></param>
    /// <param name="sprites"></param>
    void CreateThumbnailContent(GameObject original, Transform content, List<Sprite> sprites, UnityAction action)
    {
        for (int i = 0; i < sprites.Count; i++)
        {
            // Cloned without a parent and then reparented. SetParent keeps the world scale by
            // default, so local scale is set back to 1 afterwards.
            var thumb = Instantiate(original);
            thumb.gameObject.SetActive(true);
            thumb.transform.SetParent(content);
            thumb.transform.localScale = new Vector3(1, 1, 1);
            var button = thumb.GetComponent<Button>();
            button.onClick.AddListener(action);
            button.transform.Find("Mask").GetComponent<Mask>().enabled = true;
            button.transform.Find("Mask").GetComponent<Image>().enabled = true;
            var img = thumb.transform.Find("Mask/Image").GetComponent<Image>();
            // Raycasts are turned off on the mask and picture so clicks land on the Button's own
            // Image.
            thumb.transform.Find("Mask").GetComponent<Image>().raycastTarget = false;
            img.raycastTarget = false;
            img.sprite = sprites[i];
            button.enabled = true;
            button.GetComponent<Image>().enabled = true;
            img.enabled = true;
        }

        Destroy(original);
    }

    void ShowStill()
    {
        var modal = XE03.GetComponent<Modal.ModalController>();
        // Set before Initialize; the modal in OnClickShowKarteList is opened the same way.
        modal.leaveModalWhenClose = true;
        modal.Initialize(null, null, null);
    }

    public void OnClickKarteAlbumButton(string target)
    {
        Debug.Log("onClickKarteAlbumButton: target=" + target);
        // target is only logged, so every karte button leads to the same story map.
        ShowStoryMap();
    }

    void ShowStoryMap()
    {
        SceneDirector.FadeOut(() =>
        {
            XE04.anchoredPosition = new Vector2(canvasrect.width, 0);
            XE05a.anchoredPosition = new Vector2(0, 0);

            SceneDirector.FadeIn();
        });
    }

    public void OnClickShowKarteList()
    {
        var modal = XE05b.GetComponent<Modal.ModalController>();
        modal.leaveModalWhenClose = true;
        modal.Initialize(null, null, null);
    }

    void InitializeCardAlbum()
    {
        if (cardLoaded) return;
        cardLoaded = true;
        // The template comes from the first card grid and is cloned into all four grids, each with
        // the same 20 random sprites.
        var original = XE07_Content1.GetChild(0).gameObject;

        //ダミーデータの生成
        List<Sprite> sprites = new List<Sprite>();
        for (int i = 0; i < 20; i++)
        {
            sprites.Add(dammysprites[Random.Range(0, dammysprites.Length)]);
        }

        CreateThumbnailContent(original, XE07_Content1, sprites, () =>
        {
            ShowCardDetailModal();
        });

        CreateThumbnailContent(original, XE07_Content2, sprites, () =>
        {
            ShowCardDetailModal();
        });

        CreateThumbnailContent(original, XE07_Content3, sprites, () =>
        {
            ShowCardDetailModal();
        });

        CreateThumbnailContent(original, XE07_Content4, sprites, () =>
        {
            ShowCardDetailModal();
        });

        Destroy(original.gameObject);

    }

    void ShowCardDetailModal()
    {

    }
}
