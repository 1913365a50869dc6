using UnityEngine;
using UnityEngine.UI;

public class LogView : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    public Text LogText;

    /// <summary>
    /// Appends without adding a newline, so callers must add their own separators.
    /// </summary>
    public void Output(string message)
    {
        LogText.text += message;
    }

}
