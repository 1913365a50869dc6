/*
 * MenuSceneLoader spawns a copy of menuUI on Awake. SceneAndURLLoader calls MenuOff on a PauseMenu
 * among its children before switching scenes, or opens a URL.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuSceneLoader : MonoBehaviour
{
    public GameObject menuUI;

    private GameObject m_Go;

    void Awake()
    {
        if (m_Go == null)
            m_Go = Instantiate(menuUI);
    }
}

public class SceneAndURLLoader : MonoBehaviour
{
    private PauseMenu m_PauseMenu;

    void Awake()
    {
        m_PauseMenu = GetComponentInChildren<PauseMenu>();
    }

    public void SceneLoad(string sceneName)
    {
        // With no PauseMenu child, m_PauseMenu is null and this call throws before the scene
        // loads.
        m_PauseMenu.MenuOff();
        SceneManager.LoadScene(sceneName);
    }

    public void LoadURL(string url)
    {
        Application.OpenURL(url);
    }
}
