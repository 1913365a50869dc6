/*
 * Keeps characters outside the Basic Multilingual Plane, such as most emoji, from being typed into
 * the InputField on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmojiKiller : MonoBehaviour {

    InputField input;

	private void Start () {
        input = transform.GetComponent<InputField>();
        input.onValidateInput += ValidateInput;
    }

    /// <summary>
    /// Each UTF-16 surrogate half is replaced by '\0', which InputField drops instead of inserting.
    /// </summary>
    public char ValidateInput(string text, int charIndex, char addedChar)
    {
        if (char.IsSurrogate(addedChar))
        {
            addedChar = '\0';
        }
        return addedChar;
    }
}
