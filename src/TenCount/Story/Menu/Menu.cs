/*
 * Shows or hides every object in MenuButtons together, and records the last applied state in
 * isMenuVisible so that ToggleMenu can flip it. The flag starts false without touching the
 * buttons, so their initial state comes from the scene, and the first toggle calls ShowMenu.
 */
using UnityEngine;

namespace TenCount.Story.Menu
{
    public class Menu : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] MenuButtons;

        private bool isMenuVisible = false;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void ToggleMenu()
        {
            Debug.Log("ToggleMenu");
            if (isMenuVisible)
            {
                HideMenu();
            }
            else
            {
                ShowMenu();
            }
        }

        public void ShowMenu()
        {
            isMenuVisible = true;

            for (int i = 0; i < MenuButtons.Length; i++)
            {
                MenuButtons[i].SetActive(true);
            }
        }

        public void HideMenu()
        {
            isMenuVisible = false;

            for (int i = 0; i < MenuButtons.Length; i++)
            {
                MenuButtons[i].SetActive(false);
            }
        }
    }
}
