using UnityEngine;

namespace TenCount.Story
{
    /// <summary>
    /// Speaker name box, hidden from Start until Show is called.
    /// </summary>
    public class NameBox : MonoBehaviour
    {
        [SerializeField]
        UnityEngine.UI.Text NameText;

        // Start is called before the first frame update
        void Start()
        {
            Hide();
        }

        public void Show(string name)
        {
            gameObject.SetActive(true);
            NameText.text = name;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
