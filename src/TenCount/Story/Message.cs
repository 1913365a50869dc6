using System;
using UnityEngine;
using UnityEngine.UI;

namespace TenCount.Story
{
    /// <summary>
    /// Types out message text at a set number of characters per second, wrapped in rich-text colour
    /// tags.
    /// </summary>
    public class Message : MonoBehaviour
    {
        [SerializeField]
        Text MessageText;
        [SerializeField]
        GameObject MessageWindow;

        const float SkipSpeed = 1000f;

        public enum State
        {
            Empty,
            Progress,
            Complete
        }
        State _state;

        float _displaySpeed = 30.0f;
        string _displayText;
        float _displayTime;

        string _textColor = "#000000";

        float speed
        {
            get
            {
                if (FlushMode || SkipMode)
                    return SkipSpeed;
                else
                    return _displaySpeed;
            }
        }

        bool FlushMode;
        bool SkipMode;


        // Start is called before the first frame update
        void Start()
        {
            Clear();
        }

        // Update is called once per frame
        void Update()
        {
            if (_state == State.Progress)
            {
                _displayTime += Time.deltaTime;
                // Counts characters of _displayText, tag markup included. At 30 per second, after
                // 0.5 s the first 15 characters are shown.
                int len = Mathf.FloorToInt(_displayTime * speed);
                if (len >= _displayText.Length)
                {
                    len = _displayText.Length;
                    // Clamped to the exact end at the normal speed, so text added later by Output
                    // starts typing from its first character even after a flush.
                    _displayTime = len / _displaySpeed;
                    _state = State.Complete;
                }
                // _displayText begins with the tag added by SetTextColor in Clear, whose leading
                // </color> closes this opening tag.
                MessageText.text = "<color=#000000>" + _displayText.Substring(0, len) + "</color>";
            }
        }

        public void Init()
        {
            MessageText.color = new Color(0, 0, 0);
            Clear();
        }

        public void Clear()
        {
            _state = State.Empty;
            _displayTime = 0;
            _displayText = "";
            MessageText.text = "";
            // Clear always starts the text with the current colour tag.
            SetTextColor(_textColor);
        }

        public void Show(bool visible = true)
        {
            if (MessageWindow.activeSelf != visible)
            {
                MessageWindow.SetActive(visible);
                MessageText.gameObject.SetActive(visible);
            }
        }

        public void Hide()
        {
            Show(false);
        }

        public void Output(string text)
        {
            _state = State.Progress;
            _displayText += text;
            Show();
        }

        public void Speed(float speed)
        {
            _displaySpeed = speed;
        }

        public bool IsProgress()
        {
            return _state == State.Progress;
        }

        public void Flush()
        {
            FlushMode = true;
        }

        public void FlushEnd()
        {
            FlushMode = false;
        }

        public void SetTextColor(string color)
        {
            _textColor = color;
            string resetColor = "</color><color=" + _textColor + ">";
            _displayText += resetColor;
            // Jumps the clock to the end of the text at the normal speed, so the tag markup appears
            // at once. This also reveals any text not yet typed.
            _displayTime = _displayText.Length / _displaySpeed;
        }
    }
}
