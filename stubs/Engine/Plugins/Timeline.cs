// Stand-in for UnityEngine.Timeline: the clip capability flags a clip asset reports.
using System;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps { None = 0 }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }
}
