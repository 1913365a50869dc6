/*
 * Displays a two-pane help modal: a category list fetched from the server on the left, and an
 * article view on the right, which slide past each other. Initialize places the panes. IInitialize
 * then awaits IGetHelpList, which stores the parsed reply in result_helplist, and builds one
 * button and one hidden sub-panel per category, with a button per article. Clicking a category
 * toggles its sub-panel. Clicking an article calls ShowDetail, which slides the panes and runs
 * IGetHelpView to fill the title and body from result_helpview. InitializePath must run before
 * Initialize so that the pane and text fields are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Modal
{
    public class HelpController : ModalController
    {

        /// <summary>
        /// Content要素for instantiate
        /// </summary>
        public GameObject prefab_MainCategory;
        public GameObject prefab_SubCategory;
        public GameObject prefab_ButtonElement;

        /// <summary>
        /// Parent of the list: main category buttons and their sub-panels are added here in
        /// alternating order.
        /// </summary>
        private RectTransform content;
        private RectTransform XG01;
        private RectTransform XG02;
        private Text viewBody;
        private Text viewTitle;

        /*
         * Listビュー : XG01 (左)
         * 詳細ビュー : XG02 (右)
         */

        //モーダルを初期化して表示
        public void Initialize()
        {
            Initialize(null, null, null);

            // XG02 starts one modal width to the right, outside the visible area. For example, a
            // 600-wide modal puts it at x = 600 while the list sits at 0.
            XG01.anchoredPosition = new Vector2(0, 0);
            XG02.anchoredPosition = new Vector2(modalRect.rect.width, 0);

            StartCoroutine(IInitialize());
        }

        override public void InitializePath()
        {
            base.InitializePath();

            content = transform.Find("Modal/Mask/XG01/Scroll View/Viewport/Content").GetComponent<RectTransform>();
            XG01 = modalRect.transform.Find("Mask/XG01").GetComponent<RectTransform>();
            XG02 = modalRect.transform.Find("Mask/XG02").GetComponent<RectTransform>();
            viewTitle = XG02.transform.Find("Scroll View/Viewport/Content/Title").GetComponent<Text>();
            viewBody = XG02.transform.Find("Scroll View/Viewport/Content/Text").GetComponent<Text>();
            // Assigns the inherited cancel button field from this layout's own path.
            cancelButton = modalRect.transform.Find("Button_Cancel").GetComponent<Button>();
        }

        IEnumerator IInitialize()
        {
            //リスト取得
            yield return StartCoroutine(IGetHelpList());

            // A failed or refused request builds nothing; a retry from its error dialog runs this again.
            if (result_helplist == null || result_helplist.status != (int)APIManager.ErrorCodes.ERROR_NONE)
            {
                yield break;
            }

            //マニュアル記事へのボタンを作成
            for (int i = 0; i < result_helplist.response.help.Length; i++)
            {
                /// 大カテゴリ

                //ボタン作成
                Button button_category = Instantiate(prefab_MainCategory).GetComponent<Button>();
                // SetParent keeps the world transform by default, so under a scaled canvas the
                // local scale would change; setting it back to 1 keeps the prefab size.
                button_category.transform.SetParent(content.transform);
                button_category.transform.localScale = new Vector3(1, 1, 1);

                //大分類 タイトルの取得
                HelpController.HelpCategory helpCtgry = result_helplist.response.help[i];

                //Listener をセット
                int siblingIndex = button_category.transform.GetSiblingIndex();
                // The index is read right after parenting, so it is this button's position among
                // Content's children. OpenCategory adds one to reach the sub-panel created just
                // after it, so index 4 opens child 5. The local copy keeps each lambda bound to
                // its own value.
                button_category.onClick.AddListener(() => OpenCategory(siblingIndex));

                button_category.transform.Find("Text").GetComponent<Text>().text = helpCtgry.category_name;
                SEController.AttachSEEmitter(button_category.transform);

                /// 小カテゴリ

                GameObject subCategoryObj = Instantiate(prefab_SubCategory);
                subCategoryObj.transform.SetParent(content.transform);
                subCategoryObj.transform.localScale = new Vector3(1, 1, 1);
                // Sub-panels start hidden and are shown only by a click on their category button.
                subCategoryObj.SetActive(false);

                SEController.AttachSEEmitter(subCategoryObj.transform);

                /// 小カテゴリ内の詳細項目

                foreach (var help in helpCtgry.help)
                {
                    //ボタン作成
                    Button button = Instantiate(prefab_ButtonElement).GetComponent<Button>();
                    // Article buttons go inside the sub-panel, so they show and hide with it.
                    button.transform.SetParent(subCategoryObj.transform);
                    button.transform.localScale = new Vector3(1, 1, 1);

                    //ボタンにタイトルを設定
                    button.transform.Find("Text").GetComponent<Text>().text = help.title;

                    // Listener
                    button.onClick.AddListener(() => ShowDetail(help.id));

                    SEController.AttachSEEmitter(button.transform);

                    // Yield
                    yield return null;
                }
                // Yielding after each article and each category spreads the instantiation over
                // frames instead of building the whole list in one.
                yield return null;
            }
        }

        public void OpenCategory(int i)
        {
            // Relies on Content holding only button and sub-panel pairs in creation order; any
            // other child under Content would shift the indices.
            GameObject currentView = content.transform.GetChild(i + 1).gameObject;
            currentView.SetActive(!currentView.activeSelf);
        }

        public void ShowList()
        {
            // time is the inherited animation duration; this reverses the slide in ShowDetail.
            XG01.DOAnchorPosX(0, time);
            XG02.DOAnchorPosX(modalRect.rect.width, time);
        }

        public void ShowDetail(int id)
        {
            Debug.Log("ShowDetail: id = " + id);
            // The list moves one modal width to the left while the detail pane moves into view.
            XG01.DOAnchorPosX(-modalRect.rect.width, time);
            XG02.DOAnchorPosX(0, time);

            // Clearing first keeps the previous article's text from showing while the new one
            // loads; if the request fails, the fields stay empty.
            viewTitle.GetComponent<Text>().text = "";
            viewBody.GetComponent<Text>().text = "";
            StartCoroutine(IGetHelpView(id));
        }

        /// Network 
        [Serializable]
        public class HelpList : APIManager.ResponseBase
        {
            /// <summary>
            /// JsonUtility maps fields by name, so these field names must match the keys in the
            /// server's JSON.
            /// </summary>
            public ResponseHelpList response;
        }

        [Serializable]
        public class ResponseHelpList : APIManager.ResponseBase
        {
            public APIManager.Me me;
            public HelpCategory[] help;
        }

        [Serializable]
        public class HelpCategory
        {
            public string category_name;
            /// <summary>
            /// Each category carries its own article array, and IInitialize makes one button per
            /// entry.
            /// </summary>
            public Help[] help;
        }

        [Serializable]
        public class Help
        {
            public int id;
            public string title;
        }
        private void GetHelpList()
        {
            // Passed to GetData as a callback; each call fetches the list again and builds it.
            StartCoroutine(IInitialize());
        }

        private IEnumerator IGetHelpList()
        {

            string action = "help_list.php";
            var param = new Dictionary<string, string>();
            {
                param.Add("d", APIManager.GetDeviceID());
            }
            var col = APIManager.GetAPIManager().GetData(action, param, null, () => GetHelpList(), null);
            // After the nested coroutine finishes, Current holds its last yielded value, which is
            // read below as the JSON reply string.
            yield return StartCoroutine(col);

            //JSONで返ってきているレスポンスをresultにセット
            if (col.Current != null)
            {
                try
                {
                    // A reply that is not valid JSON lands in the catch, which shows the JSON
                    // error modal and leaves the result null.
                    result_helplist = JsonUtility.FromJson<HelpList>((string)col.Current);
                }
                catch
                {
                    APIManager.ShowJsonErrorModal();
                    result_helplist = null;
                }
            }
            else
            {
                result_helplist = null;
            }

            // Only a parsed reply whose status is ERROR_NONE updates the header from its me block;
            // IInitialize checks the same condition before building.
            if (result_helplist != null && result_helplist.status == (int)APIManager.ErrorCodes.ERROR_NONE)
            {
                HeaderController.UpdateValues(result_helplist.response.me);
            }
        }

        [System.Serializable]
        public class HelpView : APIManager.ResponseBase
        {
            public ResponseHelpView response;
        }

        [System.Serializable]
        public class ResponseHelpView
        {
            public APIManager.Me me;
            public ResponseHelpViewElement help;
        }

        [System.Serializable]
        public class ResponseHelpViewElement
        {
            public string title;
            public string date;
            public string body;
        }

        private void GetHelpView(int id)
        {
            StartCoroutine(IGetHelpView(id));
        }

        private IEnumerator IGetHelpView(int id)
        {

            string action = "help_view.php";
            var param = new Dictionary<string, string>();
            {
                param.Add("d", APIManager.GetDeviceID());
                // id + "" turns the number into its decimal string, so 12 becomes "12".
                param.Add("id", id + "");
            }
            // The retry callback passes the same id, so a retry reloads the article that was asked
            // for.
            var col = APIManager.GetAPIManager().GetData(action, param, null, () => GetHelpView(id), null);
            yield return StartCoroutine(col);

            //JSONで返ってきているレスポンスをresultにセット
            if (col.Current != null)
            {
                try
                {
                    result_helpview = JsonUtility.FromJson<HelpView>((string)col.Current);
                }
                catch
                {
                    APIManager.ShowJsonErrorModal();
                    result_helpview = null;
                }
            }
            else
            {
                result_helpview = null;
            }

            // Title and body are filled only on success, so a failed request leaves the fields as
            // ShowDetail cleared them.
            if (result_helpview != null && result_helpview.status == (int)APIManager.ErrorCodes.ERROR_NONE)
            {
                HeaderController.UpdateValues(result_helpview.response.me);
                viewTitle.text = result_helpview.response.help.title;
                viewBody.text = result_helpview.response.help.body;
            }
        }

        /// <summary>
        /// Set by the fetch coroutines and read after each one finishes; a new fetch overwrites the
        /// previous value.
        /// </summary>
        HelpList result_helplist;
        HelpView result_helpview;
    }
}
