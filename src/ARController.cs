using UnityEngine;
using UnityEngine.UI;

public class ARController : MonoBehaviour
{
    [SerializeField] Modal.ModalController XI02b = null;
    [SerializeField] Image WebCamImage;

    // Start is called before the first frame update
    void Start()
    {
        SceneDirector.FadeIn();
    }

    // Update is called once per frame
    void Update()
    {

    }

    //スクリーンショットを撮影した時
    public void OnClickShutter()
    {
        // XI02b must be assigned in the Inspector; it is opened with every argument null.
        this.XI02b.Initialize(null, null, null, null, null);
    }

    //戻る
    public void OnClickBack()
    {
        SceneDirector.ShowBackgroundSelectScene();
    }
}
