// Stand-in for UnityEngine.Video: a VideoPlayer plays for its clip's length in simulated time, then raises loopPointReached.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        // A placeholder clip lasts a few seconds.
        public double length = 3.0;
    }

    public class VideoPlayer : MonoBehaviour, IConsoleView
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        public VideoClip clip;
        public double time { get; private set; }
        public bool isPlaying { get; private set; }

        static readonly List<VideoPlayer> playing = new List<VideoPlayer>();

        static VideoPlayer()
        {
            EngineLoop.PendingSources.Add(() =>
            {
                playing.RemoveAll(player => player == null || !player.isPlaying);
                return playing.Exists(player => player.enabled && player.gameObject.activeInHierarchy);
            });
        }

        public string ConsoleText
        {
            get { return isPlaying ? "[video] " + (clip != null ? clip.name : "") + " " + time.ToString("0.0") + "/" + (clip != null ? clip.length : 0).ToString("0.0") + " s" : null; }
        }

        public void Play()
        {
            isPlaying = true;
            if (!playing.Contains(this))
            {
                playing.Add(this);
            }
        }

        void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            time += Time.deltaTime;
            if (clip != null && time < clip.length)
            {
                return;
            }
            // This stub has no isLooping: playback always stops here and time goes back to 0,
            // while in Unity a looping player starts the clip again.
            isPlaying = false;
            time = 0;
            if (loopPointReached != null)
            {
                loopPointReached(this);
            }
        }
    }
}
