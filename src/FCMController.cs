/*
 * Subscribes to Firebase Messaging token and message events on Start and stores each received
 * registration token in PlayerPrefs under "fcmToken"; received messages are not handled.
 */
using UnityEngine;
using Firebase.Messaging;

public class FCMController : MonoBehaviour
{
    public void Start ()
    {
        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }

    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        Debug.Log("Received Registration Token: " + token.Token);
        // Not followed by PlayerPrefs.Save, so the token is written out whenever PlayerPrefs next
        // saves.
        PlayerPrefs.SetString("fcmToken", token.Token);
    }

    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
    }
}
