/*
 * Bobs an arrow image up and down while it is active. Show restarts the motion from the anchor,
 * Hide deactivates it, and the arrow starts out hidden.
 */
using UnityEngine;

namespace TenCount.Story
{
    public class NextArrow : MonoBehaviour
    {
        [SerializeField]
        GameObject NextArrowImage;

        RectTransform NextArrowImageRectTransform
        {
            get { return NextArrowImage.GetComponent<RectTransform>(); }
        }

        const float Amplitude = 5;
        float _time = 0;

        // Start is called before the first frame update
        void Start()
        {
            Hide();
        }

        // Update is called once per frame
        void Update()
        {
            if (NextArrowImage.activeInHierarchy)
            {
                _time += Time.deltaTime;
                if (_time > 1) _time -= 1f;

                // Triangle wave with a one-second period between +5 and -5: _time 0 gives (0.5 -
                // 0.25) * 20 = 5, 0.25 gives 0, and 0.5 gives -5.
                float pos = (Mathf.Abs(_time - 0.5f) - 0.25f) * 4 * Amplitude;
                NextArrowImageRectTransform.anchoredPosition = new Vector3(0, pos, 0);
            }
        }

        public void Show()
        {
            NextArrowImage.SetActive(true);
            NextArrowImageRectTransform.anchoredPosition = Vector3.zero;
            _time = 0;
        }

        public void Hide()
        {
            NextArrowImage.SetActive(false);
        }
    }
}
