/*
 * Bottom menu bar that highlights the entry for the active scene and passes each button press on
 * to a SceneDirector navigation call. On Start it loads a menu prefab, attaches a sound-effect
 * emitter, and colors the five children of "Content" by index. Highlighting depends on that child
 * order matching the scene checks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GrandMenuController : MonoBehaviour
{
    GameObject menuprefab;

    void Start()
    {
        menuprefab = (GameObject)Resources.Load("Common/Prefabs/B11_Menu");
        SEController.AttachSEEmitter(this.transform);
        SetIndicatorActive();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void SetIndicatorActive()
    {
        string name = SceneManager.GetActiveScene().name;
        // Child 0 is never highlighted, whatever scene is active.
        UpdateGraphic(transform.Find("Content").GetChild(0), false);
        // Two scene names map to the second entry, so it stays highlighted in both scenes.
        UpdateGraphic(transform.Find("Content").GetChild(1), name == "E02ScenarioSelect" || name == "EKarteScene");
        UpdateGraphic(transform.Find("Content").GetChild(2), name == "DPuzzle");
        UpdateGraphic(transform.Find("Content").GetChild(3), name == "CAvatar");
        UpdateGraphic(transform.Find("Content").GetChild(4), name == "FGachaScene");
    }

    void UpdateGraphic(Transform root, bool isSelected)
    {
        // Each entry must have Indicator, Text and Icon children. If one is missing, Find returns
        // null and the call throws.
        root.transform.Find("Indicator").gameObject.SetActive(isSelected);
        root.transform.Find("Text").GetComponent<Text>().color = isSelected ? selectedColor : normalColor;
        root.transform.Find("Icon").GetComponent<Image>().color = isSelected ? selectedColor : normalColor;
    }

    public void OnClickHome()
    {
        SceneDirector.ShowHomeScene();
    }

    public void OnClickMinigame()
    {
        SceneDirector.ShowMiniGameReadyScene();
    }

    public void OnClickStory()
    {
        SceneDirector.ShowScenarioScene();
    }

    public void OnClickAvatar()
    {
        SceneDirector.ShowAvatarSelectScene();
    }

    public void OnClickPuzzle()
    {
        SceneDirector.ShowPuzzleModeSelectModal();
    }

    public void OnClickGacha()
    {
        SceneDirector.ShowGachaScene();
    }

    /// <summary>
    /// Field initializers run before Start, so these colors are ready even though they are declared
    /// last.
    /// </summary>
    Color selectedColor = new Color(111 / 255f, 206 / 255f, 196 / 255f);
    Color normalColor = new Color(95 / 255f, 95 / 255f, 95 / 255f);
}
