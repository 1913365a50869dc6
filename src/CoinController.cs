/*
 * Screen controller that fades the scene in on Start and goes back to the home scene from its back
 * button. Its show, hide, UI refresh and record handlers have empty bodies.
 */
using UnityEngine;

public class CoinController : MonoBehaviour
{
    [SerializeField] GameObject Content;
    [SerializeField] GameObject NewsRecord;

    void Start()
    {
        SceneDirector.FadeIn();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Show()
    {

    }

    public void Hide(System.Action onHide)
    {

    }

    void UpdateUI()
    {

    }

    public void OnClickBackButton()
    {
        SceneDirector.ShowHomeScene();
    }

    public void OnClickRecordButton(int id)
    {

    }
}
