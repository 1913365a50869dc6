/*
 * Closet-expansion modal opened with no texts. OK opens a completion dialog whose button hides
 * this modal, and the shop button opens a list modal set up for buying 魔法石 with a "閉じる" button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Modal
{
    public class ExpandClosetController : ModalController
    {
        public override void InitializePath()
        {
            base.InitializePath();
        }

        public void Initialize()
        {
            this.Initialize(null, null, null);
        }

        public void OnClickOK()
        {
            GameObject modalObject = Instantiate(Resources.Load("Common/Prefabs/Modal/Y02bc")as GameObject);
            ParameterCheckDialog dialog = modalObject.GetComponent<ParameterCheckDialog>();
            // The dialog's callback hides this closet modal, so closing the completion dialog also
            // closes the modal beneath it.
            dialog.Initialize("クローゼット拡張完了", "paramtext", "OK", () => this.HideModal());
            
        }

        //ショップ画面へ変更
        public void OnClickShop()
        {
            GameObject modalObject = Instantiate(Resources.Load("Common/Prefabs/Modal/Y05")as GameObject);
            ListModal listmodal = modalObject.GetComponent<ListModal>();
            listmodal.InitializeJewel("魔法石を購入", "閉じる", null);
        }

        public void OnClickCancel()
        {

        }

    }
}
