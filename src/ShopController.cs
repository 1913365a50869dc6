/*
 * Shop scene controller that fades in on Start, swaps between the XB01 and XB04 panels behind a
 * fade, and opens modal prefabs for jewel purchase, item categories, balance display and legal
 * notices. Back buttons return to the previous scene or home.
 */
using Modal;
using UnityEngine;
using UnityEngine.UI;

public class ShopController : MonoBehaviour
{
    [SerializeField] RectTransform XB01;
    [SerializeField] RectTransform XB04;
    [SerializeField] RectTransform XB02;
    [SerializeField] RectTransform XB03;

    public TextAsset Shikin;
    public TextAsset Tokushou;

    // Start is called before the first frame update
    void Start()
    {
        SceneDirector.FadeIn();
    }

    // Update is called once per frame
    void Update()
    {

    }


    public void OnClickBackButton()
    {
        // Goes through LoadPrevScene, so the history swap and the unsaved-data check both apply.
        SceneDirector.LoadPrevScene();
    }

    /// <summary>
    /// Once the screen is black, moves from five screen widths to the right and puts to at the
    /// origin, then starts FadeIn. FadeIn's opaque image already exists when this fade-out mask is
    /// destroyed, so the panel swap is never visible.
    /// </summary>
    public void ChangePage(RectTransform from, RectTransform to)
    {
        SceneDirector.FadeOut(
            () => {
                from.anchoredPosition = new Vector2(Screen.width * 5, 0);
                to.anchoredPosition = new Vector2(0, 0);
                SceneDirector.FadeIn();
            }
            ,true
            );
    }


    public void OnClickXB01BuyJewel()
    {

        ShowBuyJewelModal();

    }

    private void ShowBuyJewelModal()
    {
        GameObject obj_Modal = GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y05")) as GameObject;
        ShopModal new_shop = obj_Modal.GetComponent<ShopModal>();
        new_shop.Initialize();
    }

    public void OnClickXB01CheckJewel()
    {
        // XB03 is a panel already in the scene and is kept after closing via leaveModalWhenClose;
        // balances show 0 when no header instance exists.
        ModalController cont = XB03.GetComponent<ModalController>();
        cont.leaveModalWhenClose = true;
        cont.Initialize();
        int total = 0, purchase = 0, present = 0;
        if (HeaderController.me != null)
        {
            total = HeaderController.me.diamond;
            purchase = HeaderController.me.premium_diamond;
            present = HeaderController.me.free_diamond;
        }
        XB03.transform.Find("Modal/Inputs/TotalDiamond/Value").GetComponent<Text>().text = total.ToString() + "個" ;
        XB03.transform.Find("Modal/Inputs/PremiumDiamond/Value").GetComponent<Text>().text = purchase.ToString() + "個";
        XB03.transform.Find("Modal/Inputs/FreeDiamond/Value").GetComponent<Text>().text = present.ToString() + "個";
    }

    public void OnClickXB01ShowHistory()
    {
        ChangePage(XB01, XB04);
        // The log starts loading right away, while the page change is still fading.
        XB04.GetComponent<DiamongLogController>().Show();
    }

    public void OnClickXB01HealAP()
    {
        ItemShopModal new_shop = (Instantiate(Resources.Load("Common/Prefabs/Modal/ItemShop") as GameObject)).GetComponent<ItemShopModal>();
        new_shop.ItemCategoryId = 1;
        new_shop.Initialize();
    }

    public void OnClickXB01HealBP()
    {
        ItemShopModal new_shop = (Instantiate(Resources.Load("Common/Prefabs/Modal/ItemShop") as GameObject)).GetComponent<ItemShopModal>();
        new_shop.ItemCategoryId = 2;
        new_shop.Initialize();
    }

    public void OnClickXB01ExpandCloset()
    {
        ItemShopModal new_shop = (Instantiate(Resources.Load("Common/Prefabs/Modal/ItemShop") as GameObject)).GetComponent<ItemShopModal>();
        new_shop.ItemCategoryId = 3;
        new_shop.Initialize();
    }

    public void OnClickXB01Back()
    {
        SceneDirector.ShowHomeScene();
    }

    public void OnClickXB01BuyBackground()
    {
    }

    public void OnClickXB04Back()
    {
        ChangePage(XB04, XB01);
    }

    public void OnClickShikin()
    {
        // Shows the text of the assigned TextAsset in the Y02bcs dialog under a fixed heading.
        ParameterCheckDialog modal = (Instantiate(Resources.Load("Common/Prefabs/Modal/Y02bcs") as GameObject)).GetComponent<ParameterCheckDialog>();
        modal.Initialize("資金決済法に基づく表示", Shikin.text, null, null);
    }

    public void OnClickTokushou()
    {
        ParameterCheckDialog modal = (Instantiate(Resources.Load("Common/Prefabs/Modal/Y02bcs") as GameObject)).GetComponent<ParameterCheckDialog>();
        modal.Initialize("特定商取引法に基づく表示", Tokushou.text, null, null);
    }


}
