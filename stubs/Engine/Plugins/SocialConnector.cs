// Stand-in for the SocialConnector plug-in: the share sheet prints one line.
using System;

namespace SocialConnector
{
    public static class SocialConnector
    {
        public static void Share(string text, string url = null, string textureUrl = null)
        {
            Console.WriteLine("[Share] " + text + (url != null ? " " + url : "") + (textureUrl != null ? " image " + textureUrl : ""));
        }
    }
}
