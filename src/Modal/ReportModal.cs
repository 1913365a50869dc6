/*
 * Extends the input dialog with a single-choice list of reasons. Initialize clones the template
 * row under Content/Cause once per category, gives each clone a click handler carrying its index,
 * removes the template and checks the first row. OnClickToggle keeps exactly one checkmark shown,
 * and GetSelectedCategoryName returns the chosen label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Modal
{
    public class ReportModal : InputDialog
    {
        private Transform togglestrans;

        // The reason rows made from the categories; Cause also holds the Title and the template row.
        private List<Transform> toggles = new List<Transform>();

        private int selectIndex;

        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public override void InitializePath()
        {
            base.InitializePath();
            // Parent that receives the cloned rows. It is found through modalRect, so the base
            // InitializePath must run first.
            togglestrans = modalRect.Find("Content/Cause");
        }

        public void Initialize(string modaltext, string categoriestitle
                             , List<string> categories, string accepttext, string canceltext, UnityAction accept
                             , UnityAction cancel, string firsttext = "", int line = 3)
        {
            Initialize(modaltext,"", accepttext, canceltext, accept, cancel, firsttext, line);

            modalRect.Find("Content/Cause/Title/").GetComponent<Text>().text = categoriestitle;

            GameObject togglePrefab = modalRect.Find("Content/Cause/Toggle").gameObject;

            for(int i = 0; i < categories.Count; i++)
            {
                GameObject row = Instantiate(togglePrefab);

                row.transform.SetParent(togglestrans);
                toggles.Add(row.transform);
                row.transform.localScale = new Vector3(1f, 1f, 1f);

                Button button = row.transform.GetComponent<Button>();
                // Copying i gives each closure its own index; capturing the shared loop variable
                // would make every row report its final value.
                int index = i;
                button.onClick.AddListener(() => OnClickToggle(index));

                button.transform.Find("Label").GetComponent<Text>().text = categories[i];
            }

            // The template is removed after cloning, so index i in toggles matches categories[i].
            Destroy(togglePrefab);

            // This also clears the copied checkmarks on every row except row 0.
            OnClickToggle(0); //prefabのToggleに初期CheckがついてるのでOnにしておく
        }

        void OnClickToggle(int index)
        {
            selectIndex = index;
            for (int i = 0; i < toggles.Count; i++)
            {
                toggles[i].Find("Background/Checkmark").GetComponent<Image>().enabled = (i == index);
            }
        }

        public string GetSelectedCategoryName()
        {
            // Returns the label text of the row chosen last, looked up by selectIndex in toggles.
            return toggles[selectIndex].Find("Label").GetComponent<Text>().text;
        }
    }
}
