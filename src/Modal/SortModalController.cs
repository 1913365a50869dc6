/*
 * Builds a two-tab selection dialog from lists supplied by the caller and tracks which entries are
 * selected. Initialize clones a template button for each entry on the first tab. On the second tab
 * it clones a template category per group and fills it with an All button followed by one button
 * per entry. Each click flips an entry's isSelected flag and recolours its button, yellow when
 * selected and white otherwise. The caller's objects are updated in place with index, category,
 * button and row links.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Modal
{
    public class SortModalController : ModalController
    {
        /// <summary>
        /// Groups a heading with its entries; gameObject is set by Initialize to the cloned
        /// category row.
        /// </summary>
        public class Category
        {
            public string categoryname;
            public List<CategoryElement> elements;
            public GameObject gameObject;

            public Category(string categoryname, List<CategoryElement> elements)
            {
                this.categoryname = categoryname;
                this.elements = elements;
            }
        }
        /// <summary>
        /// One selectable entry; Initialize fills in index, category and button, and the click
        /// handlers toggle isSelected.
        /// </summary>
        public class CategoryElement
        {
            public Category category;
            public string elementname;
            public int index;
            public bool isSelected;
            public UnityEngine.UI.Button button;
            public CategoryElement(string elementname, bool isSelected)
            {
                this.elementname = elementname;
            }
        }

        Transform Y07aContent;
        Transform Y07bContent;
        GameObject Y07aOriginalButton;
        GameObject Y07bOriginalCategory;
        GameObject Y07bOriginalButton;

        public override void InitializePath()
        {
            base.InitializePath();
            Y07aContent = modalRect.transform.Find("Tab/Content/Y07a/Scroll View/Viewport/Content");
            Y07aOriginalButton = Y07aContent.Find("Button").gameObject;

            Y07bContent = modalRect.transform.Find("Tab/Content/Y07b/Scroll View/Viewport/Content");
            Y07bOriginalCategory = Y07bContent.transform.Find("Category").gameObject;
            Y07bOriginalButton = Y07bOriginalCategory.transform.Find("Buttons/Button").gameObject;
        }

        public void Initialize(string modaltext, string accepttext, string canceltext, UnityEngine.Events.UnityAction accept, UnityAction cancel, List<CategoryElement> Y07aElements, List<Category> Y07bCategories)
        {
            base.Initialize(modaltext, accepttext, canceltext, accept, cancel);
            // The index is the element's position in the list. Element is declared inside the loop
            // body, so each lambda captures its own entry.
            for (int i = 0; i < Y07aElements.Count; i++)
            {
                var element = Y07aElements[i];
                element.index = i;
                var Y07aCurrent = GameObject.Instantiate<GameObject>(Y07aOriginalButton);
                Y07aCurrent.transform.SetParent(Y07aContent);
                Y07aCurrent.transform.localScale = new Vector3(1f, 1f, 1f);
                Y07aCurrent.transform.Find("Text").GetComponent<Text>().text = element.elementname;
                Y07aCurrent.GetComponent<Button>().onClick.AddListener(() => OnClickY07aButton(element));
                element.button = Y07aCurrent.GetComponent<Button>();
            }

            foreach (var Y07bCategory in Y07bCategories)
            {
                var Y07bCurrent = GameObject.Instantiate<GameObject>(Y07bOriginalCategory);
                Y07bCurrent.transform.SetParent(Y07bContent);
                Y07bCurrent.transform.localScale = new Vector3(1f, 1f, 1f);
                Y07bCurrent.transform.Find("CategoryName/Text").GetComponent<Text>().text = Y07bCategory.categoryname;
                var ButtonsTransform = Y07bCurrent.transform.Find("Buttons").transform;
                // The clone brought copies of the template's buttons, and these are destroyed.
                // Destroy takes effect at the end of the frame, so they are gone before any click,
                // leaving the All button as child 0.
                foreach (Transform buttontransform in ButtonsTransform)
                {
                    GameObject.Destroy(buttontransform.gameObject);
                }

                Y07bCategory.gameObject = Y07bCurrent;

                var Y07bAllButton = GameObject.Instantiate<GameObject>(Y07bOriginalButton);
                Y07bAllButton.transform.SetParent(ButtonsTransform);
                Y07bAllButton.transform.localScale = new Vector3(1f, 1f, 1f);
                Y07bAllButton.transform.Find("Text").GetComponent<Text>().text = "すべて";
                // The local copies keep each click bound to its own category and element.
                var thiscategory = Y07bCategory;
                Y07bAllButton.GetComponent<Button>().onClick.AddListener(() => OnClickCategoryAll(thiscategory));

                for (int i = 0; i < Y07bCategory.elements.Count; i++)
                {
                    var element = Y07bCategory.elements[i];
                    element.index = i;
                    element.category = Y07bCategory;
                    var Y07bButton = GameObject.Instantiate<GameObject>(Y07bOriginalButton);
                    Y07bButton.transform.SetParent(ButtonsTransform);
                    Y07bButton.GetComponent<RectTransform>().sizeDelta = Y07bOriginalButton.GetComponent<RectTransform>().sizeDelta;
                    Y07bButton.transform.localScale = new Vector3(1f, 1f, 1f);
                    Y07bButton.transform.Find("Text").GetComponent<Text>().text = element.elementname;
                    var thiselement = element;
                    Y07bButton.GetComponent<Button>().onClick.AddListener(() => OnClickY07bButton(thiselement));
                    element.button = Y07bButton.GetComponent<Button>();
                }
            }

            // The templates are hidden only after every clone exists, so the clones stay active
            // while the originals drop out of view.
            Y07aOriginalButton.gameObject.SetActive(false);
            Y07bOriginalCategory.gameObject.SetActive(false);
            Y07bOriginalButton.gameObject.SetActive(false);
        }

        public void OnClickY07aButton(CategoryElement element)
        {
            element.isSelected = !element.isSelected;
            UpdateButtonGraphic(element.button, element.isSelected);
        }
        /// <summary>
        /// If every entry is already selected, all are cleared; otherwise all are selected. For
        /// example, with three entries of which two are selected, all three become selected and the
        /// All button turns yellow.
        /// </summary>
        public void OnClickCategoryAll(Category category)
        {
            bool currentAll = IsAllCategorySelected(category);
            foreach(var element in category.elements)
            {
                element.isSelected = !currentAll;
                UpdateButtonGraphic(element.button, element.isSelected);
            }

            // Child 0 of Buttons is the All button, which Initialize adds first.
            var allbutton = category.gameObject.transform.Find("Buttons").GetChild(0).GetComponent<Button>();
            UpdateButtonGraphic(allbutton, !currentAll);
        }

        public void OnClickY07bButton(CategoryElement element)
        {
            element.isSelected = !element.isSelected;
            UpdateButtonGraphic(element.button, element.isSelected);

            // After a single toggle, the All button is recoloured to show whether the whole
            // category is now selected.
            UpdateButtonGraphic(element.button.transform.parent.GetChild(0).GetComponent<Button>(), IsAllCategorySelected(element.category));
        }

        public void UpdateButtonGraphic(Button button, bool isOn)
        {
            button.transform.GetComponent<Image>().color = isOn ? Color.yellow : Color.white;
        }

        /// <summary>
        /// Returns true for an empty category, so pressing All on an empty group only turns its
        /// button white.
        /// </summary>
        bool IsAllCategorySelected(SortModalController.Category category)
        {
            bool ret = true;
            foreach (var element in category.elements)
            {
                if (!element.isSelected)
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        public void OnClickOK()
        {

        }
    }
}
