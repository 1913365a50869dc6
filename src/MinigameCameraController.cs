using UnityEngine;

public class MinigameCameraController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // 카메라를 세로 화면 비율로 조절
        Camera cam = gameObject.GetComponent<Camera>();

        const float rate = 9f / 16f; /// 카메라의 rect 세로 비율
        float rate_x = Screen.width * 1f / Screen.height;
        // For example, on a 1920x1080 screen the aspect is 1.778, so the width becomes 0.5625 /
        // 1.778 = 0.316 and the rect starts at x 0.342.
        float scale_height = rate / rate_x;

        float scale_begin_x = (1.0f - scale_height) / 2.0f; /// rect의 시작 좌표
        cam.rect = new Rect(scale_begin_x, 0.0f, scale_height, 1.0f);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
