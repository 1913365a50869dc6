// Stand-in for the Repro analytics SDK: each call prints one line of what it would send.
using System;

public static class Repro
{
    public static void Setup(string token) { Console.WriteLine("[Repro] Setup " + token); }

    public static void StartRecording() { Console.WriteLine("[Repro] StartRecording"); }

    public static void DisableInAppMessageOnActive() { Console.WriteLine("[Repro] DisableInAppMessageOnActive"); }

    public static void ShowInAppMessage() { Console.WriteLine("[Repro] ShowInAppMessage"); }

    public static void Track(string eventName) { Console.WriteLine("[Repro] Track " + eventName); }

    public static void SetIntUserProfile(string key, int value) { Console.WriteLine("[Repro] SetIntUserProfile " + key + " = " + value); }
}
