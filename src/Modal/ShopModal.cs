/*
 * Lists purchasable products by combining the server's product list with what the in-app purchase
 * store reports. Initialize hides the Modal child, reparents the dialog and starts IInitialize,
 * which awaits IProductListAPI. On success it passes every product identifier to
 * IapPurchase.InitializeIAP. In that callback it shows the dialog through the base Initialize and
 * clones one row per product the store returned. Pressing a row shows the blocker overlay and
 * starts the purchase. The parsed list lives in a static field shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Modal
{
    public class ShopModal : ModalController
    {

        private Transform content;

        private GameObject originalObj;
        /// <summary>
        /// Overlay that covers the list during a purchase; InitializePath hides it and OnClickBuy
        /// shows it.
        /// </summary>
        private GameObject blocker;

        #region Variable

        [Serializable]
        public class ProductList : APIManager.ResponseBase
        {
            public ResponseProductList response;
        }

        [Serializable]
        public class ResponseProductList
        {
            public APIManager.Me me;
            public ResponseProduct[] iap_product;
        }

        [Serializable]
        public class ResponseProduct
        {
            public int id;
            public int file_id_icon;

            public string name;
            public string identifier;
        }

        /// <summary>
        /// Static, so it holds the last list fetched by any ShopModal and outlives the dialog.
        /// </summary>
        public static ProductList result_ProductList;
        #endregion

        public void OnClickItem()
        {

        }

        public override void InitializePath()
        {
            base.InitializePath();

            content = modalRect.transform.Find("Scroll View/Viewport/Content");

            // content and blocker are found here, during base.Initialize inside the store
            // callback, before the rows are built.
            blocker = this.transform.Find("Blocker").gameObject;
            ShowBlocker(false);
        }

        public void Initialize()
        {
            Initialize(null, null, null);
        }

        /// <summary>
        /// Hides ModalController's overload with the same signature, so Initialize() lands here
        /// rather than showing the dialog right away.
        /// </summary>
        public void Initialize(string modaltext, string accepttext, UnityAction accept)
        {
            //初期化時は表示しない
            transform.Find("Modal").gameObject.SetActive(false);

            // Only the reparenting runs now; the rest of the base setup waits for the store
            // callback.
            InitializePosition();
            StartCoroutine(IInitialize(modaltext, accepttext, accept));
        }

        public void ShowBlocker(bool show)
        {
            blocker.SetActive(show);
        }

        IEnumerator IInitialize(string modaltext, string accepttext, UnityAction accept)
        {
            yield return StartCoroutine(IProductListAPI());

            // A missing reply, a parse failure or a non-zero status closes the dialog without
            // building rows.
            if (result_ProductList == null || result_ProductList.status != 0)
            {
                HideModal();
                yield break;
            }

            yield return null;

            //プロダクトIDリストを作成（ストア側にリクエストするため）
            List<string> products = new List<string>();
            foreach (ResponseProduct product in result_ProductList.response.iap_product)
            {
                products.Add(product.identifier);
            }


            // The callback's dictionary maps identifiers to store products. The base Initialize
            // inside it runs this class's InitializePath and then ShowModal.
            GetComponent<IapPurchase>().InitializeIAP(products, productDic =>
             {
                 base.Initialize(modaltext, accepttext, accept);

                 //アクション設定時にはモーダル表示する
                 transform.Find("Modal").gameObject.SetActive(true);

                 var pos = GetComponent<RectTransform>().localPosition;

                 // Replaces the -200 z that the base Initialize has just set.
                 pos.z = -20;

                 GetComponent<RectTransform>().localPosition = pos;

                 // The first content child is the row template. Clones are appended after it, and
                 // the template is hidden, not destroyed, once the rows exist.
                 originalObj = content.GetChild(0).gameObject;

                 //リストとストアの情報をマージして有効なもののみ表示する
                 foreach (ResponseProduct product in result_ProductList.response.iap_product)
                 {
                     Product iapProduct;
                     // Products the store did not return are skipped, so only items known to both
                     // the server and the store get a row.
                     if (productDic.TryGetValue(product.identifier, out iapProduct))
                     {
                         CreateListButton(product, iapProduct);
                     }
                 }
                 originalObj.SetActive(false);
             });
        }

        private void CreateListButton(ResponseProduct product, Product iapProduct)
        {
            GameObject obj = Instantiate(originalObj);

            obj.transform.SetParent(content);
            obj.transform.localScale = new Vector3(1f, 1f, 1f);

            obj.transform.Find("Text").GetComponent<Text>().text = product.name;
            var icon = obj.transform.Find("Icon").GetComponent<Image>();
            DownloadManager.GetManager().GetTexture(icon, "AvatarIcon", product.file_id_icon.ToString());
            // The price text comes from the store's localized price string, not from the server
            // list.
            obj.transform.Find("Button/Text").GetComponent<Text>().text = iapProduct.metadata.localizedPriceString;
            Button button = obj.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            // product is this call's parameter, so each button buys its own item.
            button.onClick.AddListener(() => OnClickBuy(product));
        }

        public void OnClickBuy(ResponseProduct product)
        {
            Debug.Log(product.identifier);
            // The blocker stops further taps while the purchase runs.
            blocker.SetActive(true);
            GetComponent<IapPurchase>().PurchaseButtonClick(product.identifier);
        }

        public void ProductListAPI()
        {
            StartCoroutine(IProductListAPI());
        }

        public IEnumerator IProductListAPI()
        {
            string path = "iap_product_list.php";

            var param = new Dictionary<string, string>
            {
                {"d", APIManager.GetDeviceID()},
            };

            // The retry action restarts the fetch through ProductListAPI as a separate coroutine.
            var col = APIManager.GetAPIManager().GetData(path, param, null, () => ProductListAPI());
            yield return StartCoroutine(col);

            if (col.Current != null)
            {
                try
                {
                    Debug.Log((string)col.Current);
                    result_ProductList = JsonUtility.FromJson<ProductList>((string)col.Current);

                    // The header update sits inside the try, so an exception there also shows the
                    // JSON error modal and clears the list.
                    HeaderController.UpdateValues(result_ProductList.response.me);
                }
                catch
                {
                    APIManager.ShowJsonErrorModal();
                    result_ProductList = null;
                }
            }
            else
            {
                result_ProductList = null;
            }

            // Yielding the result last makes it the coroutine's final Current value for callers
            // that read it.
            yield return result_ProductList;
        }
    }
}
