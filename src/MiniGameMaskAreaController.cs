/*
 * Scales and centres a sprite mask so that it covers the main orthographic camera's view,
 * multiplied by a given factor.
 */
using UnityEngine;

public class MiniGameMaskAreaController : MonoBehaviour
{
    public SpriteMask sr;
    void Awake()
    {
        sr = GetComponent<SpriteMask>();
    }

    public void Update()
    {

    }

    /// <summary>
    /// 倍率から最大スケールのサイズを計算
    /// </summary>
    public void UpdateMaxScaleValue(float scalemagnification)
    {
        //スプライトサイズと画面サイズを取得してスケールを調整
        transform.localScale = GetScale(scalemagnification);
    }

    public Vector3 GetScale(float scalemagnification)
    {
        //メインカメラのスクリーンの縦幅と横幅だけの情報をワールド空間の長さに変換して
        float thisCameraHight = Camera.main.orthographicSize * 2;
        float thisCameraWeite = thisCameraHight / Screen.height * Screen.width;
        float sizeX = sr.sprite.bounds.size.x;
        float sizeY = sr.sprite.bounds.size.y;

        float magnification = 0;

        // Takes the larger of the two ratios so the sprite covers the whole view. For a 10 by
        // 5.625 view and a 2 by 2 sprite the ratios are 5 and 2.8125, so 5 is used and the sprite
        // spans 10 by 10.
        if (thisCameraWeite / sizeX < thisCameraHight / sizeY)
        {
            magnification = thisCameraHight / sizeY;
        }
        else
        {
            magnification = thisCameraWeite / sizeX;
        }

        //カメラ情報を取得して
        Vector3 cameraPos = Camera.main.transform.position;
        //Zだけは参照する必要はない
        cameraPos.z = 0;
        // GetScale also moves the object onto the camera, so calling it has this side effect.
        transform.position = cameraPos;

        return new Vector3(magnification, magnification, 1) * scalemagnification;
    }

}
