/*
 * Adds a parameter line to the base dialog. Both Initialize overloads first run the base
 * Initialize, which calls this InitializePath, and then fill paramText and move the dialog in
 * depth.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Modal
{
    public class ParameterCheckDialog : ModalController
    {
        public Text paramText;

        public override void InitializePath()
        {
            base.InitializePath();

            // A text assigned in the inspector is kept; the child path is used only when none is
            // set.
            if (paramText == null)
            {
                paramText = transform.Find("Modal/Parameter/Text").GetComponent<Text>();
            }
        }

        public void Initialize(string modaltext, string paramtext, string accepttext, string canceltext, UnityAction accept, UnityAction cancel)
        {
            base.Initialize(modaltext, accepttext, canceltext, accept, cancel);

            paramText.text = paramtext;

            SetPosition();
        }

        public void Initialize(string modaltext, string paramtext, string accepttext, UnityAction accept)
        {
            base.Initialize(modaltext, accepttext, null, accept, null);

            paramText.text = paramtext;

            SetPosition();
        }

        void SetPosition()
        {
            Vector3 position = transform.localPosition;

            // Setting local z to 1 replaces the -200 that the base Initialize has just set.
            position.z = 1f;

            transform.localPosition = position;
        }
    }
}
