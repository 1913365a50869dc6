using com.adjust.sdk;
using UnityEngine;

public class AdjustController : MonoBehaviour
{
    /// <summary>
    /// 売上の登録
    /// </summary>
    /// <param name="token"></param>
    /// <param name="localizedPrice"></param>
    /// <param name="isoCurrencyCode"></param>
    /// <param name="transactionID"></param>
    public static void SendRevenue(string token, double localizedPrice, string isoCurrencyCode, string transactionID)
    {
        // Create Revenue event object and track Revenue. 
        AdjustEvent _AdjustEvent = new AdjustEvent(token);
        // The price is in the currency named by isoCurrencyCode, not converted.
        _AdjustEvent.setRevenue(localizedPrice, isoCurrencyCode);
        // Adjust uses the transaction ID to drop repeats of the same purchase.
        _AdjustEvent.setTransactionId(transactionID);
        TrackEvent(_AdjustEvent);
    }



    /// <summary>
    /// イベントを送信
    /// </summary>
    /// <param name="token"></param>
    public static void SendEvent(string token)
    {
        TrackEvent(new AdjustEvent(token));
    }



    /// <summary>
    /// 指定されたイベントを送信して計測する
    /// </summary>
    /// <param name="adjustEvent"></param>
    private static void TrackEvent(AdjustEvent adjustEvent)
    {
        // Logged before handing off, so the token shows even if tracking fails.
        Debug.Log("<color=cyan>Adjust SendEvent:</color> token = " + adjustEvent.eventToken);
        Adjust.trackEvent(adjustEvent);
    }
}
