/*
 * Runs a screen with two pages, XD02a and XD02b, and two panels, XD03a and XD03b, and sends
 * navigation through SceneDirector's fades. A page change fades out, moves the outgoing page off
 * to the right, puts the incoming page at the origin, and then fades back in. Both sort buttons
 * create a new sort modal from Resources and fill it with five placeholder items under one
 * category. Its confirm callback does nothing. The element buttons reuse panels that already sit
 * in the scene and do not instantiate new ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AvatrerListController : MonoBehaviour
{
    [SerializeField] private RectTransform XD01;
    [SerializeField] private RectTransform XD02a;
    [SerializeField] private RectTransform XD02b;
    [SerializeField] private RectTransform XD03a;
    [SerializeField] private RectTransform XD03b;

	// Start is called before the first frame update
	void Start()
    {
        SceneDirector.FadeIn();
	}

    // Update is called once per frame
    void Update()
    {

    }

    public void ShowSeries()
    {
        // The page that is passed first is moved away, so this shows XD02a and hides XD02b.
        ChangePage(XD02b, XD02a);
    }

    public void ShowAvatar()
    {
        ChangePage(XD02a, XD02b);
    }

    public void ChangePage(RectTransform from,RectTransform to)
    {
        // The swap runs inside the fade-out callback, so the page jumps happen while the screen is
        // faded.
        SceneDirector.FadeOut(() =>
        {
            // Moves the outgoing page five screen widths to the right, for example to x 5400 on a
            // 1080-pixel-wide screen. This takes it out of view without deactivating it.
            from.anchoredPosition = new Vector2(Screen.width * 5, 0);
            to.anchoredPosition = new Vector2(0, 0);
            SceneDirector.FadeIn();
        }, true);
    }

    public void OnClickTop()
    {
        // The scene switch and the fade-in run only after the fade-out completes.
        SceneDirector.FadeOut(() =>
        {
            SceneDirector.ShowAvatarSelectScene();
            SceneDirector.FadeIn();
        });
    }

    public void OnClickBack()
    {
        // Unlike the other navigation handlers, this one goes home without its own fade.
        SceneDirector.ShowHomeScene();
    }

    public void OnClickXD02aSort()
    {
        // Each click instantiates a fresh Y07ab modal. The same element list is passed both as the
        // flat list and as the contents of the single category.
        var sortModal = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y07ab"))).GetComponent<Modal.SortModalController>();

        List<Modal.SortModalController.CategoryElement> categoryElements = new List<Modal.SortModalController.CategoryElement>();
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目1", false));
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目2", false));
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目3", false));
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目4", false));
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目5", false));

        List<Modal.SortModalController.Category> categories = new List<Modal.SortModalController.Category>();
        categories.Add(new Modal.SortModalController.Category("条件カテゴリ1", categoryElements));

        // The OK callback is empty and the cancel callback is null, so choosing an option here
        // does not reorder anything.
        sortModal.Initialize("並び替える基準・条件を指定", "OK", "キャンセル",() =>
        {
        }, null, categoryElements, categories);
    }

    public void OnClickXD02aChangeOrder()
    {
        // Each click turns the arrow by 180 degrees, so it alternates between two orientations.
        // The only record of the current order is this rotation.
        var arrow = XD02a.transform.Find("Button_ChangeOrder/Image").GetComponent<Image>().transform;
        arrow.Rotate(new Vector3(0, 0, 180));
    }

    public void OnClickCardElement()
    {
        var modal=XD03a.GetComponent<Modal.ModalController>();
        // The panel is part of the scene and is not instantiated, so the flag is set again before
        // every Initialize.
        modal.leaveModalWhenClose = true;
        // The callback that is passed in opens the avatar select scene.
        modal.Initialize(null, "アバター編成", "戻る", () =>
        {
            SceneDirector.ShowAvatarSelectScene();
        }, null);
    }

    public void OnClickAvatarElement()
    {
        // Works like OnClickCardElement, but uses the XD03b panel.
        var modal = XD03b.GetComponent<Modal.ModalController>();
        modal.leaveModalWhenClose = true;
        modal.Initialize(null, "アバター編成", "戻る", () =>
        {
            SceneDirector.ShowAvatarSelectScene();
        }, null);
    }

    public void OnClickXD02bSort()
    {
        // Same as OnClickXD02aSort, with the same five placeholder items and the same empty OK
        // callback.
        var sortModal = ((GameObject)Instantiate(Resources.Load("Common/Prefabs/Modal/Y07ab"))).GetComponent<Modal.SortModalController>();

        List<Modal.SortModalController.CategoryElement> categoryElements = new List<Modal.SortModalController.CategoryElement>();
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目1", false));
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目2", false));
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目3", false));
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目4", false));
        categoryElements.Add(new Modal.SortModalController.CategoryElement("ソート項目5", false));

        List<Modal.SortModalController.Category> categories = new List<Modal.SortModalController.Category>();
        categories.Add(new Modal.SortModalController.Category("条件カテゴリ1", categoryElements));

        sortModal.Initialize("並び替える基準・条件を指定", "OK", "キャンセル", () =>
        {
        }, null, categoryElements, categories);
    }
}
