using UnityEngine;

public class MyPageBackgroundController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Fades the scene in when it starts.
        SceneDirector.FadeIn();
    }

    // Update is called once per frame
    void Update()
    {

    }

    //新規作成した時
    public void OnClickAR()
    {
        // Creating a new background leads to the AR background selection scene, while the back
        // button returns to Home.
        SceneDirector.ShowBackgroundSelectARScene();
    }

    //作成したことがある時
    public void OnClickGallery()
    {

    }

    //アプリ内トークを見る
    public void OnClickInApp()
    {

    }

    //立ち絵を見る
    public void OnClickStandIllust()
    {

    }

    //テンカウントのデフォルトに戻す
    public void OnClickDefault()
    {

    }

    //戻る
    public void OnClickBack()
    {
        SceneDirector.ShowHomeScene();
    }

    //保存する
    public void OnClickSave()
    {

    }
}
