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

        bool _shown;

        // Start is called before the first frame update
        void Start()
        {
            // A Show made before Start (which it runs when the box was hidden) is kept.
            if (!_shown)
                Hide();
        }

        public void Show(string name)
        {
            _shown = true;
            gameObject.SetActive(true);
            NameText.text = name;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
