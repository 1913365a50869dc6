/*
 * Activates this object only when the header user has dev_flag 1 or the app runs in the macOS
 * editor, and deactivates it otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DebugButtonController : MonoBehaviour {

	// Use this for initialization
	void Start () {
        bool isVisible = false;
        // The null check keeps this false when no header user is loaded.
        isVisible = isVisible || (HeaderController.me != null && HeaderController.me.dev_flag == 1);
        isVisible = isVisible || Application.platform == RuntimePlatform.OSXEditor;

        gameObject.SetActive(isVisible);
	}
}
