// Stand-in for the SpriteStudio6 player (Script_SpriteStudio6_Root, Library_SpriteStudio6.*, SpriteStudio6): an animation plays for a short simulated time, then raises FunctionPlayEnd.
using System.Collections.Generic;
using UnityEngine;

public class Script_SpriteStudio6_Root : MonoBehaviour
{
    public delegate bool FunctionCallBackPlayEnd(Script_SpriteStudio6_Root scriptRoot, GameObject objectControl);

    // Simulated seconds that one play lasts.
    public static float PlaySeconds = 1f;
    static readonly List<Script_SpriteStudio6_Root> playing = new List<Script_SpriteStudio6_Root>();

    static Script_SpriteStudio6_Root()
    {
        EngineLoop.PendingSources.Add(() =>
        {
            playing.RemoveAll(root => root == null || !root.isPlaying);
            return playing.Exists(root => root.enabled && root.gameObject.activeInHierarchy);
        });
    }

    public FunctionCallBackPlayEnd FunctionPlayEnd { get; set; }
    public GameObject InstanceGameObjectControl { get; set; }

    bool isPlaying;
    bool played;
    float timePlay;

    // A placed animation starts on its own unless the caller has played or stopped it already.
    void Start()
    {
        if (!played)
        {
            AnimationPlay();
        }
    }

    public bool AnimationPlay()
    {
        played = true;
        isPlaying = true;
        timePlay = 0f;
        if (!playing.Contains(this))
        {
            playing.Add(this);
        }
        return true;
    }

    public bool AnimationPlayInitial()
    {
        return AnimationPlay();
    }

    public void AnimationStop(int indexTrack = -1)
    {
        played = true;
        isPlaying = false;
    }

    // Plays once: the end callback runs one time and its answer is not used.
    void Update()
    {
        if (!isPlaying)
        {
            return;
        }
        if (!playing.Contains(this))
        {
            playing.Add(this);
        }
        timePlay += Time.deltaTime;
        if (timePlay < PlaySeconds)
        {
            return;
        }
        isPlaying = false;
        if (FunctionPlayEnd != null)
        {
            FunctionPlayEnd(this, InstanceGameObjectControl);
        }
    }
}

namespace Library_SpriteStudio6.Utility
{
    public static class Asset
    {
        public static GameObject PrefabInstantiate(GameObject prefab, GameObject instanceOld, GameObject parent, bool flagInstanceUnderControlRenew)
        {
            GameObject instance = Object.Instantiate(prefab);
            if (parent != null)
            {
                instance.transform.SetParent(parent.transform);
            }
            return instance;
        }
    }
}

namespace Library_SpriteStudio6.Data
{
    internal static class DataNamespace { }
}

namespace SpriteStudio6
{
    internal static class SpriteStudio6Namespace { }
}
