/*
 * Text-entry modal with an optional minimum and maximum length. InitializePath finds the input
 * field and the error text, each at one of two possible paths. The Initialize overloads chain: the
 * enum is turned into a line count, the bounds are stored, and then the last overload sets the
 * title, limit, height and line mode. CheckInputError runs on every edit and at the end of
 * editing, showing or hiding the error and enabling the accept button only when the text is valid.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Modal
{
    /// <summary>
    /// 入力欄の種類（値は入力欄の行数）
    /// </summary>
    public enum INPUT_TYPE
    {
        /// <summary>
        /// Each value is the number of text lines the field is sized for: Default gives 1 and
        /// MultiLine gives 3.
        /// </summary>
        Default = 1,
        MultiLine = 3
    }

    public class InputDialog : ModalController
    {

        public InputField inputfield;
        private Text titleText;
        private Text inputfieldText;
        private Text errorText;
        /// <summary>
        /// Character count of the value most recently checked by CheckInputError.
        /// </summary>
        public int textLength;
        /// <summary>
        /// Any value below 1 turns off the bound; -1 is the default.
        /// </summary>
        public int minLength = -1;
        public int maxLength = -1;

        public override void InitializePath()
        {
            base.InitializePath();
            // If neither path exists, inputfield keeps its serialized value, which the next line
            // then uses.
            if (this.transform.Find("Modal/InputField") != null)
                this.inputfield = this.transform.Find("Modal/InputField").GetComponent<InputField>();
            else if (this.transform.Find("Modal/Content/Detail/InputField") != null)
                this.inputfield = this.transform.Find("Modal/Content/Detail/InputField").GetComponent<InputField>();
            this.inputfieldText = this.inputfield.transform.Find("Text").GetComponent<Text>();
            this.titleText = this.transform.Find("Modal/Title").GetComponent<Text>();

            if (this.transform.Find("Modal/ErrorMessage/Text") != null)
            {
                this.errorText = this.transform.Find("Modal/ErrorMessage/Text").GetComponent<Text>();
            }
            else if (this.inputfield.transform.parent.Find("Error/Text") != null)
            { 
                this.errorText = this.inputfield.transform.parent.Find("Error/Text").GetComponent<Text>();
            }
        }

        /// <summary>
        /// The enum is cast to its line count; for example, MultiLine sizes the field for 3 lines.
        /// </summary>
        public void Initialize(string titleText, string modaltext, string accepttext, string canceltext, UnityAction accept, UnityAction cancel, string firsttext, INPUT_TYPE type, int minLength, int maxLength)
        {
            this.Initialize(titleText, modaltext, accepttext, canceltext, accept, cancel, firsttext, (int)type, minLength, maxLength);
        }

        public void Initialize(string titleText, string modaltext, string accepttext, string canceltext, UnityAction accept, UnityAction cancel, string firsttext, int line, int minLength, int maxLength)
        {
            // The bounds are stored before the chained call, so the first check against firsttext
            // already uses them.
            this.minLength = minLength;
            this.maxLength = maxLength;
            this.Initialize(titleText, modaltext, accepttext, canceltext, accept, cancel, firsttext, line);
        }

        public void Initialize(string titleText, string modaltext, string accepttext, string canceltext, UnityAction accept, UnityAction cancel, string firsttext, int line)
        {
            this.Initialize(modaltext, accepttext, canceltext, accept, cancel);
            //文章を変更
            this.titleText.text = titleText;

            // Only a positive maximum becomes the field's character limit; otherwise the field
            // keeps its current limit.
            if(1 <= this.maxLength)
                this.inputfield.characterLimit = this.maxLength;

            //１行分の大きさを指定行の大きさに
            this.inputfield.GetComponent<RectTransform>().sizeDelta =
                new Vector2(this.inputfield.GetComponent<RectTransform>().sizeDelta.x, 
                this.inputfield.GetComponent<RectTransform>().sizeDelta.y * line);
            //入力フィールドにテキストを追加
            this.inputfield.text = firsttext;

            ////1行の場合
            if (line <= 1)
            {
                this.inputfield.lineType = InputField.LineType.SingleLine;
                this.inputfieldText.alignment = TextAnchor.MiddleLeft;
            }
            ////複数項目の場合
            else
            {
                this.inputfield.lineType = InputField.LineType.MultiLineNewline;
                this.inputfieldText.alignment = TextAnchor.UpperLeft;
                // The layout's preferred height is scaled as well, so a layout group gives the
                // taller field its space.
                this.inputfield.GetComponent<LayoutElement>().preferredHeight *= line;
            }

            this.inputfield.onValueChanged.AddListener((value) => CheckInputError(value));
            this.inputfield.onEndEdit.AddListener((value) => CheckInputError(value));
            // Checking the starting text right away sets the error display and accept button
            // before the user types.
            CheckInputError(firsttext);

            this.inputfield.ForceLabelUpdate();
        }

        /// <summary>
        /// The minimum is checked before the maximum. For example, with min 2 and max 10, "a" shows
        /// the minimum message, 11 characters show the maximum message, and 5 characters clear the
        /// error. With neither bound positive, there is never an error.
        /// </summary>
        private void CheckInputError(string value)
        {
            var hasError = true;
            this.textLength = value.Length;
            if (0 < this.minLength || 0 < this.maxLength)
            {
                if (0 < this.minLength && this.textLength < this.minLength)
                {
                    this.SetErrorText(minLength + "字以上記入して下さい。");
                }
                else if (0 < this.maxLength && this.maxLength < this.textLength)
                {
                    this.SetErrorText(maxLength + "字以下で記入して下さい。");
                }
                else
                {
                    this.SetErrorText("");
                    hasError = false;
                }
            }
            else
            {
                this.SetErrorText("");
                hasError = false;
            }

            // The error is shown by setting the alpha of the CanvasGroup on the error text's
            // parent, and the accept button is locked while the error stands.
            this.errorText.transform.parent.GetComponent<CanvasGroup>().alpha = hasError ? 1 : 0;
            this.acceptButton.interactable = !hasError;
        }

        /// <summary>
        /// Only sets the message; whether it is visible is decided by CheckInputError.
        /// </summary>
        public void SetErrorText(string errortext)
        {
            this.errorText.text = errortext;
        }

        
    }
}
