/*
 * Builds a tabbed modal from a list of sprite and text pairs. Each entry adds a tab button, an
 * image page and a text page; then the tab controller is set up and the modal is shown. The three
 * objects made for each entry are appended in the same order under their parents, so the entries
 * keep their list order in all three.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Modal
{
    public class TextAndImageTabModal : ModalController
    {
        /// <summary>Content要素for instantiate</summary>
        public GameObject prefabPageImage;
        public GameObject prefabPageText;

        public void Initialize(List<ModalContent> contents)
        {
            Initialize(contents, null);
        }

        /// <summary>モーダルを初期化して表示</summary>
        public void Initialize(List<ModalContent> contents, UnityAction action)
        {
            Transform cImage = transform.Find("Modal/Tab/Content/Content_Image");
            Transform cText = transform.Find("Modal/Tab/Content_Text");

            TabController tabController = transform.Find("Modal/Tab").GetComponent<TabController>();

            // A null list throws here; an empty one adds nothing but still sets up the tabs and
            // shows the modal.
            foreach (ModalContent content in contents)
            {
                // Tabs are built from a new GameObject given an Image and a Button, not from a
                // prefab.
                Image newTab = new UnityEngine.GameObject().AddComponent<Image>();
                newTab.gameObject.AddComponent<Button>();
                newTab.transform.SetParent(transform.Find("Modal/Tab/Tabs"));
                newTab.transform.localScale = Vector3.one;

                Image pageImage = Instantiate(prefabPageImage).GetComponent<Image>();
                pageImage.sprite = content.sprite;
                pageImage.transform.SetParent(cImage);
                pageImage.transform.localScale = Vector3.one;

                Text pageText = Instantiate(prefabPageText).GetComponent<Text>();
                pageText.text = content.text;
                pageText.transform.SetParent(cText.Find("Viewport"));

                pageText.transform.localScale = Vector3.one;

                // Insets the text 40 units from its anchors on every side, keeping it clear of the
                // viewport edges.
                pageText.rectTransform.offsetMin = new Vector2(40, 40);
                pageText.rectTransform.offsetMax = new Vector2(-40, -40);
            }

            // Runs after the loop so the controller sees every tab and page.
            tabController.InitializeTab();
            Initialize(null, null, action);
        }

        /// <summary>テキスト＆イメージタッバーモーダル要素のコンストラクタ</summary>
        [System.Serializable]
        public class ModalContent
        {
            /// <summary>可変ページビュー：イメージ情報</summary>
            public Sprite sprite;
            /// <summary>可変ページビュー：テキスト情報</summary>
            [Multiline]
            public string text;

            public ModalContent(Sprite sprite, string text)
            {
                this.sprite = sprite;
                this.text = text;
            }
        }
    }
}
