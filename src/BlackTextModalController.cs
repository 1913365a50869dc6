/*
 * Shows a short-lived black modal loaded from Resources, with text only or with an icon that is
 * either downloaded or passed in as a sprite. Each Show builds its view, and Initialize parents it
 * to the top canvas and fades the inner "Modal" group in over 0.5 s. After that it waits
 * autohidetime seconds before Hide fades the group out over 0.5 s and destroys the view, so a
 * modal stays about autohidetime + 1 s.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BlackTextModalController : Modal.ModalController {

    /// <summary>
    /// Read when a modal's fade-in completes, so a change also affects modals already fading in.
    /// </summary>
    public static float autohidetime = 3f;

    public static void Show (string text)
    {
        GameObject view = Instantiate(Resources.Load("Common/Prefabs/Modal/BlackModal")) as GameObject;
        Initialize(view);
        view.transform.Find("Modal/Text").GetComponent<Text>().text = text;
    }

    public static void Show(string text, string id)
    {
        GameObject view = Instantiate(Resources.Load("Common/Prefabs/Modal/BlackItemModal")) as GameObject;
        RectTransform rt = view.GetComponent<RectTransform>();

        rt.Find("Modal/Text").GetComponent<Text>().text = text;

        Image img = rt.Find("Modal/Icon").GetComponent<Image>();
        // Sets no sprite directly; the icon image is passed to DownloadManager with the
        // "AvatarIcon" category and this id.
        DownloadManager.GetManager().GetTexture(img, "AvatarIcon", id, "");

        Initialize(view);
    }

    public static void Show(string text, Sprite sprite) {
        GameObject view = Instantiate(Resources.Load("Common/Prefabs/Modal/BlackItemModal")) as GameObject;
        RectTransform rt = view.GetComponent<RectTransform>();

        rt.Find("Modal/Text").GetComponent<Text>().text = text;

        Image img = rt.Find("Modal/Icon").GetComponent<Image>();
        img.sprite = sprite;

        Initialize(view);
    }

    private static void Initialize(GameObject modalobj)
    {
        RectTransform rt = modalobj.GetComponent<RectTransform>();

        modalobj.transform.SetParent(SceneDirector.GetTopCanvas().transform);
        modalobj.transform.localScale = new Vector3(1, 1, 1);
        // Zero offsets make the rect match its anchor area in the top canvas.
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        CanvasGroup cg = rt.Find("Modal").GetComponent<CanvasGroup>();
        cg.alpha = 0;
        cg.DOFade(1, 0.5f)
            .OnComplete(() =>
            {
                DOVirtual.DelayedCall(autohidetime, () =>
                {
                    Hide(modalobj);
                });
            });
    }

    private static void Hide(GameObject modalobj)
    {
        CanvasGroup cg = modalobj.GetComponent<RectTransform>().Find("Modal").GetComponent<CanvasGroup>();
        cg.DOFade(0, 0.5f)
           .OnComplete(() =>
           {
               // Runs only after the fade-out tween completes.
               Destroy(modalobj.gameObject);
           });
    }
}
