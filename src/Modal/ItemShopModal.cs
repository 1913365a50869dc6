/*
 * Item shop modal that fetches the item list for ItemCategoryId from item_shop.php and turns it
 * into buttons cloned from the content's first child. Clicking a button opens a confirmation
 * modal, whose accept calls OnClickBuy. OnClickBuy shows the blocker and sends item_buy.php, and a
 * success status opens a notice. The blocker is hidden once the purchase request finishes. Parsed
 * responses are kept in static fields shared by every instance, and each response's "me" data
 * refreshes the header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Modal
{
    public class ItemShopModal : ModalController
    {
        /// <summary>
        /// Parent of the item buttons; its first child is the template cloned for each item.
        /// </summary>
        private Transform content;
        private GameObject originalObj;
        /// <summary>
        /// Covers the modal while a purchase request is in progress; hidden in InitializePath.
        /// </summary>
        private GameObject blocker;
        /// <summary>
        /// Sent as the "id" query of the list request.
        /// </summary>
        public int ItemCategoryId;

        public override void InitializePath()
        {
            base.InitializePath();
            this.content = this.modalRect.transform.Find("Scroll View/Viewport/Content");
            this.blocker = base.transform.Find("Blocker").gameObject;
            this.ShowBlocker(false);
        }

        public void Initialize()
        {
            Initialize(null, null, null);
        }

        public void Initialize(string modaltext, string accepttext, UnityAction accept)
        {
            this.StartCoroutine(this.IInitialize(modaltext, accepttext, accept));
        }

        public void ShowBlocker(bool show)
        {
            blocker.SetActive(show);
        }

        private IEnumerator IInitialize(string modaltext, string accepttext, UnityAction accept)
        {
            // The list is fetched before the dialog is set up; on failure or a non-zero status the
            // dialog closes, but on a system error (status 1) it waits for the error dialog: its
            // retry runs this initializer again, its cancel closes the dialog.
            yield return StartCoroutine(this.IItemShopAPI(() => this.StartCoroutine(this.IInitialize(modaltext, accepttext, accept)), () => HideModal()));
            if (result_ItemShop == null || result_ItemShop.status != (int)APIResponseStatus.Success)
            {
                if (result_ItemShop == null || result_ItemShop.status != 1)
                {
                    HideModal();
                }
                yield break;
            }

            base.Initialize(modaltext, accepttext, accept);

            //Viewポイントをレベル画像と重ならないように調整
            Vector3 p = this.GetComponent<RectTransform>().localPosition;
            p.z = -20;
            this.GetComponent<RectTransform>().localPosition = p;

            // The template is cloned while still active and hidden only after the loop, so the
            // clones stay visible.
            originalObj = content.GetChild(0).gameObject;

            foreach (var item in result_ItemShop.response.item)
            {
                CreateListButton(item);
            }

            originalObj.SetActive(false);
            
        }

        /// <summary>
        /// Clones the template, reparents it with a unit scale, and fills in the name, icon and
        /// diamond price. Listeners added at runtime are cleared before this item's click handler
        /// is attached.
        /// </summary>
        private void CreateListButton(ResponseItem item)
        {
            //オリジナルを複製
            GameObject element = Instantiate(originalObj);
            //複製したオブジェクトを親に登録&スケールを変更
            element.transform.SetParent(content);
            element.transform.localScale = new Vector3(1f, 1f, 1f);

            element.transform.Find("Text").GetComponent<Text>().text = item.name;
            Image image = element.transform.Find("Icon").GetComponent<Image>();
            DownloadManager.GetManager().GetTexture(image, "AvatarIcon", "" + item.file_id_icon,null);

            element.transform.Find("Button/Text").GetComponent<Text>().text = item.diamond + "";

            //ボタンをクリックしたときのスクリプトを追加
            Button button = element.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // The confirmation names the item and its diamond cost; only its accept button
                // starts the purchase, and canceling does nothing here.
                Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y01a").GetComponent<ModalController>()).Initialize(item.name + "を購入しますか？\nダイヤ" + item.diamond + "個を消費します。", "購入する", "もどる",() => this.OnClickBuy(item), null);
            });
        }

        /// <summary>
        /// The blocker shown here is hidden at the end of IItemBuyAPI, whatever the outcome.
        /// </summary>
        public void OnClickBuy(ResponseItem item)
        {
            Debug.Log(item.id);

            //リクエスト中は課金ボタンを操作させないため、ブロッカーを表示する
            blocker.SetActive(true);

            //決済処理
            this.ItemBuyAPI(item);

        }

        //アイテム一覧のAPIリクエスト開始
        public void ItemShopAPI()
        {
            this.StartCoroutine(this.IItemShopAPI());
        }

        /// <summary>
        /// Static, so it is shared by all instances; it holds the last parsed list, or null after a
        /// failed request or parse.
        /// </summary>
        public static ItemShop result_ItemShop;

        //アイテム一覧情報を受け取る
        public IEnumerator IItemShopAPI(UnityAction retryAction = null, UnityAction cancelAction = null)
        {
            string url = "item_shop.php";
            Dictionary<string, string> queries = new Dictionary<string, string>();
            queries.Add("d", APIManager.GetDeviceID());
            queries.Add("id", this.ItemCategoryId.ToString());

            //通信を開始
            IEnumerator col = APIManager.GetAPIManager().GetData(
                url,
                queries,
                null,
                retryAction ?? (() => this.ItemShopAPI()),
                cancelAction
            );
            yield return StartCoroutine(col);

            //応答確認
            if (col.Current != null)
            {
                //Json解析
                try
                {
                    Debug.Log((string)col.Current);
                    result_ItemShop = JsonUtility.FromJson<ItemShop>((string)col.Current);
                    HeaderController.UpdateValues(result_ItemShop.response.me);
                }
                catch
                {
                    APIManager.ShowJsonErrorModal();
                    result_ItemShop = null;
                }
            }
            else
            {
                result_ItemShop = null;
            }

            //戻り値の設定
            yield return result_ItemShop;
        }

        //アイテム購入情報のAPIリクエスト開始
        public void ItemBuyAPI(ResponseItem item)
        {
            this.StartCoroutine(this.IItemBuyAPI(item));
        }

        /// <summary>
        /// Static like result_ItemShop; it holds the last parsed purchase response or null.
        /// </summary>
        public static ItemBuy result_ItemBuy;

        //購入情報の送受信
        public IEnumerator IItemBuyAPI(ResponseItem item)
        {
            string url = "item_buy.php";
            WWWForm form = new WWWForm();
            Dictionary<string, string> queries = new Dictionary<string, string>();
            queries.Add("d", APIManager.GetDeviceID());
            queries.Add("id", item.id + "");

            //通信を開始
            IEnumerator col = APIManager.GetAPIManager().GetData(
                url,
                queries,
                null,
                () => this.ItemBuyAPI(item),
                null
            );
            yield return StartCoroutine(col);

            //応答確認
            if (col.Current != null)
            {
                //Json解析
                try
                {
                    Debug.Log((string)col.Current);
                    result_ItemBuy = JsonUtility.FromJson<ItemBuy>((string)col.Current);
                    HeaderController.UpdateValues(result_ItemBuy.response.me);
                }
                catch
                {
                    APIManager.ShowJsonErrorModal();
                    result_ItemBuy = null;
                }
            }
            else
            {
                result_ItemBuy = null;
            }

            //購入が成功していたら
            if (result_ItemBuy != null && result_ItemBuy.status == 0)
            {
                ShowBuySuccess(item);
            }

            // The blocker is hidden after every request, whether or not it succeeded, so the
            // buttons become usable again.
            this.ShowBlocker(false);

            //戻り値の設定
            yield return result_ItemBuy;
        }

        //購入が完了した際に出すモーダル
        public void ShowBuySuccess(ResponseItem item)
        {

            //お知らせモーダルを表示
            GameObject prefab = Instantiate((Resources.Load("Common/Prefabs/Modal/Y02a") as GameObject));
            ModalController modal = prefab.GetComponent<ModalController>();
            // Null button texts are passed, so the notice uses the base modal's button setup.
            modal.Initialize("ダイヤ" + item.diamond + "個で" + item.name + "を購入しました。", null, null);
        }

        /// <summary>
        /// These classes are JSON shapes for JsonUtility, which matches fields to keys by name.
        /// ItemShop adds the response body to the base fields that hold status.
        /// </summary>
        [Serializable]
        public class ItemShop : APIManager.ResponseBase
        {
            public ResponseItemShop response;
        }

        [Serializable]
        public class ResponseItemShop
        {
            public APIManager.Me me;
            public ResponseItem[] item;
            public string category_name;
        }

        [Serializable]
        public class ResponseItem
        {
            public int id;
            public int file_id_icon;
            public string name;
            /// <summary>
            /// Diamond price, shown on the item button, in the confirmation and in the success
            /// notice.
            /// </summary>
            public int diamond;
        }

        [Serializable]
        public class ItemBuy : APIManager.ResponseBase
        {
            public ResponseItemBuy response;
        }

        [Serializable]
        public class ResponseItemBuy
        {
            public APIManager.Me me;
        }
    }
}
