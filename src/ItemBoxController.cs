using UnityEngine;

public class ItemBoxController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Like the other scene controllers, this fades the scene in when it starts.
        SceneDirector.FadeIn();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 戻るボタンを押した時
    /// </summary>
    public void OnClickBackButton()
    {
        SceneDirector.ShowHomeScene();
    }
}
