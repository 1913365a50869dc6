using UnityEngine;

/// <summary>
/// ゼロモード（ベータ環境）の切り替え。true のとき API はベータのホストへ接続し、
/// 新規ユーザーはチュートリアルのみから始める。
/// </summary>
public class ZeroModeController : MonoBehaviour
{
    public static bool isZeroMode = false;
}
