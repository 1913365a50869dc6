/*
 * Builds an item list modal from the item_list.php response, placing one row per item under AP or
 * BP content; each row either uses its item through item_use.php or buys one through item_buy.php
 * after a confirmation modal. Each request coroutine stores its parsed result in a static field,
 * yields it as its last value and pushes the returned me data to HeaderController. The inner Modal
 * object stays hidden until the list request succeeds. Rows keep a link to their item so a later
 * use can update or hide them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using Modal;
using Battle;

namespace Modal
{
    public class CureModal : ModalController
    {
        public GameObject APContent;
        public GameObject APPrototype;

        public GameObject BPContent;
        public GameObject BPPrototype;

        public GameObject ShopPrototype;

        public GameObject Tab;

        /// <summary>
        /// Envelope for the item list response; the use and buy envelopes below carry only the
        /// updated me data.
        /// </summary>
        [System.Serializable]
        public class ItemList : APIManager.ResponseBase
        {
            public ResponseItemList response;
        }
        [System.Serializable]
        public class ResponseItemList
        {
            public APIManager.Me me;
            public ResponseItem[] item;
            public string category_name;
        }
        [System.Serializable]
        public class ResponseItem
        {
            public int id;
            public int file_id_icon;
            public string name;
            public string description;
            public int quantity;
            public int item_category_id;
            public int diamond = 0;
            /// <summary>
            /// Set by CreateListButton so a later successful use can update this item's quantity
            /// text or hide its row; stays null for categories that get no row.
            /// </summary>
            public GameObject row;
        }

        [System.Serializable]
        public class ItemUse : APIManager.ResponseBase
        {
            public ResponseItemUse response;
        }

        [System.Serializable]
        public class ResponseItemUse
        {
            public APIManager.Me me;
        }

        [System.Serializable]
        public class ItemBuy : APIManager.ResponseBase
        {
            public ResponseItemBuy response;
        }

        [System.Serializable]
        public class ResponseItemBuy
        {
            public APIManager.Me me;
        }

        /// <summary>
        /// Shared by all instances; each holds the outcome of the latest request of its kind, or
        /// null after a missing or unparsable response.
        /// </summary>
        public static ItemList result_ItemList;
        public static ItemUse result_ItemUse;
        public static ItemBuy result_ItemBuy;

        public void Initialize()
        {
            Initialize(null, null, null);
        }

        public void Initialize(string modaltext, string accepttext, UnityAction accept)
        {
            // Hidden until the list request succeeds; on any failure it is never shown.
            transform.Find("Modal").gameObject.SetActive(false);
            InitializePosition();
            StartCoroutine(IInitialize(modaltext, accepttext, accept));
        }

        private IEnumerator IInitialize(string modaltext, string accepttext, UnityAction accept)
        {
            // Waits for the list request to finish; result_ItemList is static, so it holds
            // whatever the last request in any instance left there.
            // A retry from the error dialog runs this initializer again, so the list it fetches is
            // shown; a cancel there hides the modal.
            yield return StartCoroutine(IItemListAPI(()=>{StartCoroutine(IInitialize(modaltext, accepttext, accept));}, ()=>{HideModal();}));

            // A null result covers both no response and a parse failure; a non-zero status is a
            // server-side refusal. A system error (status 1) leaves the modal to its error dialog's
            // retry or cancel.
            if(result_ItemList == null || result_ItemList.status != (int)APIResponseStatus.Success)
            {
                if(result_ItemList == null || result_ItemList.status != 1)
                {
                    HideModal();
                }
                yield break;
            }

            base.Initialize(modaltext, accepttext, accept);
            transform.Find("Modal").gameObject.SetActive(true);

            // Only z changes; x and y keep their laid-out values.
            var pos = GetComponent<RectTransform>().localPosition;
            pos.z = -20;
            GetComponent<RectTransform>().localPosition = pos;

            // Rows are cloned while the prototypes are still active, so the clones come out
            // active; the prototypes are hidden only afterwards.
            foreach(ResponseItem item in result_ItemList.response.item)
            {
                CreateListButton(item);
            }

            APPrototype.SetActive(false);
            BPPrototype.SetActive(false);
            ShopPrototype.SetActive(false);
        }

        private void CreateListButton(ResponseItem item)
        {
            GameObject row;
            // Category mapping: 1 clones the AP row into AP content, 2 the BP row into BP content,
            // 4 and 5 clone the shop row into AP and BP content; any other id gets no row and
            // item.row stays null.
            if(item.item_category_id == 1)
            {
                row = Instantiate(APPrototype);
                row.transform.SetParent(APContent.transform);
            }
            else if(item.item_category_id == 2)
            {
                row = Instantiate(BPPrototype);
                row.transform.SetParent(BPContent.transform);
            }
            else if(item.item_category_id == 4)
            {
                row = Instantiate(ShopPrototype);
                row.transform.SetParent(APContent.transform);
            }
            else if(item.item_category_id == 5)
            {
                row = Instantiate(ShopPrototype);
                row.transform.SetParent(BPContent.transform);
            }else
            {
                return;
            }
            // SetParent keeps the world transform by default, which can change local scale, so the
            // clone's local scale is reset to 1.
            row.transform.localScale = new Vector3(1,1,1);

            row.transform.Find("Title").GetComponent<Text>().text = item.name;

            // QuantityText, DescText and Button/Text are optional: Find returns null when a
            // prototype lacks one and that field is skipped, while Icon must exist.
            var qty = row.transform.Find("QuantityText");
            if(qty != null)
            {
                qty.GetComponent<Text>().text = "所持数：" + item.quantity;
            }

            var desc = row.transform.Find("DescText");
            if(desc != null)
            {
                desc.GetComponent<Text>().text = item.description;
            }

            var dm = row.transform.Find("Button/Text");
            if(dm != null)
            {
                dm.GetComponent<Text>().text = item.diamond+"";

            }

            var icon = row.transform.Find("Icon").GetComponent<Image>();

            DownloadManager.GetManager().GetTexture(icon, "AvatarIcon", ""+item.file_id_icon, null);

            var button = row.GetComponent<Button>();
            // Clearing listeners copied with the prototype leaves this row's item as the only
            // target.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(()=>{
                // Categories 1 and 2 are used at once; 4 and 5 go through a purchase confirmation.
                if(item.item_category_id == 1 || item.item_category_id == 2)
                {
                    OnClickUse(item);
                }else
                {
                    OnClickBuy(item);
                }
            });
            item.row = row;

        }

        public void OnClickUse(ResponseItem item)
        {
            Debug.Log(item.id);
            ItemUseAPI(item);
        }

        public void OnClickBuy(ResponseItem item)
        {
            // The confirmation modal runs the buy request only on accept; its cancel action is
            // null.
            ModalController so = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y01a").GetComponent<ModalController>());
            so.Initialize(item.name + "を購入しますか？\nダイヤ" + item.diamond + "個を消費します。", "購入する", "もどる", ()=>{
                ItemBuyAPI(item);
            }, null);
        }

        public void SetTab(int index)
        {
            Tab.GetComponent<TabController>().OnClickTab(index);
        }

        public void ItemListAPI()
		{
			StartCoroutine(IItemListAPI());
		}

		public IEnumerator IItemListAPI(UnityAction retryAction = null, UnityAction cancelAction = null)
		{
			// The request carries only the device id under key d.
			string path = "item_list.php";
			Dictionary<string,string> param = new Dictionary<string, string>();
			param.Add("d",APIManager.GetDeviceID());
			// Passes a callback that restarts the whole request (or the caller's own retry), which
			// the API manager can call to retry.
			IEnumerator col = APIManager.GetAPIManager().GetData(path, param, null, retryAction ?? (()=>{ItemListAPI();}), cancelAction);
			yield return StartCoroutine(col);
			// Current is the inner coroutine's last yielded value, read as the response string;
			// null means no response arrived.
			if(col.Current != null)
            {
                // Any exception in this block, including one from UpdateValues on a response
                // without me data, is reported as a JSON error and clears the result.
                try{
				    Debug.Log((string)col.Current);
				    result_ItemList = JsonUtility.FromJson<ItemList> ((string)col.Current);
				    HeaderController.UpdateValues(result_ItemList.response.me);
                }catch{
                    APIManager.ShowJsonErrorModal();
                    result_ItemList = null;
                }
			}else
            {
                result_ItemList = null;
            }
			// The final yield makes the result this coroutine's Current value for callers that
			// read it, while IInitialize reads the static field instead.
			yield return result_ItemList;
		}

        public void ItemUseAPI(ResponseItem item)
		{
			StartCoroutine(IItemUseAPI(item));
		}

		public IEnumerator IItemUseAPI(ResponseItem item)
		{
			string path = "item_use.php";
			Dictionary<string,string> param = new Dictionary<string, string>();
			param.Add("d",APIManager.GetDeviceID());
			param.Add("id", item.id+"");
			// Retry reruns the use request for the same item.
			IEnumerator col = APIManager.GetAPIManager().GetData(path, param, null, ()=>{ItemUseAPI(item);}, null);
			yield return StartCoroutine(col);
			if(col.Current != null)
            {
                try{
				    Debug.Log((string)col.Current);
				    result_ItemUse = JsonUtility.FromJson<ItemUse> ((string)col.Current);
				    // A non-success status leaves quantity and row untouched and shows nothing
				    // here.
				    if(result_ItemUse.status == (int)APIResponseStatus.Success)
                    {
                        HeaderController.UpdateValues(result_ItemUse.response.me);
                        ShowUseSuccess(item);

                        // The local count is decreased instead of refetched: quantity 3 becomes 2
                        // and the text updates, while quantity 1 becomes 0 and the row is hidden.
                        item.quantity--;

                        if(item.quantity > 0)
                        {
                            item.row.transform.Find("QuantityText").GetComponent<Text>().text = "所持数：" + item.quantity;
                        }else
                        {
                            item.row.SetActive(false);
                        }
                    }
                }catch{
                    APIManager.ShowJsonErrorModal();
                    result_ItemUse = null;
                }
			}else
            {
                result_ItemUse = null;
            }
			yield return result_ItemUse;
		}

        public void ShowUseSuccess(ResponseItem item)
        {
            GameObject prefab = Resources.Load("Common/Prefabs/Modal/Y02a") as GameObject;
            GameObject obj = GameObject.Instantiate(prefab);

            ModalController modal = obj.GetComponent<ModalController>();
            modal.Initialize(item.name + "を使用しました。", null, null);
        }

        public void ItemBuyAPI(ResponseItem item)
        {
            StartCoroutine(IItemBuyAPI(item));
        }

        public IEnumerator IItemBuyAPI(ResponseItem item)
        {
            string path = "item_buy.php";
			WWWForm www = new WWWForm();
			Dictionary<string,string> param = new Dictionary<string, string>();
			param.Add("d",APIManager.GetDeviceID());
			param.Add("id", item.id+"");
			IEnumerator col = APIManager.GetAPIManager().GetData(path, param, null, ()=>{ItemBuyAPI(item);}, null);
			yield return StartCoroutine(col);
			if(col.Current != null)
            {
                try{
				    Debug.Log((string)col.Current);
				    result_ItemBuy = JsonUtility.FromJson<ItemBuy> ((string)col.Current);
				    // The header is updated for any parsed response, before the status is checked.
				    HeaderController.UpdateValues(result_ItemBuy.response.me);
                }catch{
                    APIManager.ShowJsonErrorModal();
                    result_ItemBuy = null;
                }
			}else
            {
                result_ItemBuy = null;
            }

            // Status 0 counts as success here; a purchase changes neither item.quantity nor the
            // row.
            if(result_ItemBuy != null && result_ItemBuy.status == 0)
            {
                ShowBuySuccess(item);
            }

			yield return result_ItemBuy;
        }

        public void ShowBuySuccess(ResponseItem item)
        {
            GameObject prefab = Resources.Load("Common/Prefabs/Modal/Y02a") as GameObject;
            GameObject obj = GameObject.Instantiate(prefab);

            ModalController modal = obj.GetComponent<ModalController>();
            modal.Initialize("ダイヤ" + item.diamond + "個で" + item.name + "を購入しました。", null, null);
        }
    }
}
