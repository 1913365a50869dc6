// Stand-in for the 2DxFX sprite effects (_2dxFX_*): inert values.
using UnityEngine;

public class _2dxFX_GrayScale : MonoBehaviour
{
    public void CallUpdate() { }
}
