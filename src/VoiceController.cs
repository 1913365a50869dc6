/*
 * Plays voice clips through one AudioSource kept in a static field, with a volume that is also
 * static and shared by every instance. GetController finds or creates the object named
 * VoiceController. PlayVoices chains clips back to back by scheduling DOTween delayed calls at
 * their cumulative start times. PlayVoice and SetVolume fetch the AudioSource themselves when
 * Start has not set it yet.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


public class VoiceController : MonoBehaviour
{
    public static float volume = 1.0f;

    public static AudioSource audiosource;

    List<Tween> TweenVoices;

    // Start is called before the first frame update
    void Start()
    {
        audiosource = GetComponent<AudioSource>();
    }

    public static VoiceController GetController()
    {
        if (GameObject.Find("VoiceController") == null)
        {
            var component = Instantiate(Resources.Load<VoiceController>("Common/Prefabs/Sound/VoiceController")).GetComponent<VoiceController>();
            // Renaming lets later GameObject.Find calls locate this instance.
            component.name = "VoiceController";
            return component;
        }
        else
        {
            return GameObject.Find("VoiceController").GetComponent<VoiceController>();
        }
    }

    /// <summary>
    /// ボイスの再生
    /// </summary>
    public void PlayVoices(List<AudioClip> clips)
    {
        float time = 0.0f;
        TweenVoices = new List<Tween>();

        for (int i = 0; i < clips.Count; i++)
        {
            // A per-iteration copy, so each delayed call plays its own clip rather than the final
            // value of i.
            int index = i;
            TweenVoices.Add(DOVirtual.DelayedCall(time, () =>
            {
                Debug.Log(index);
                PlayVoice(clips[index]);
                return;
            }));

            // Start times add up, so clips of 1.5 s and 2 s are followed by a third clip starting
            // at 3.5 s.
            time += clips[i].length;
        }
    }

    /// <summary>
    /// ボイスの再生
    /// </summary>
    public void PlayVoice(AudioClip clip)
    {
        // Covers calls made before Start has set the static source.
        if (audiosource == null)
        {
            audiosource = GetController().gameObject.GetComponent<AudioSource>();
        }
        Debug.Log("PlayVoice: " + (clip != null ? clip.name : "null"));

        Play(clip);
    }
    /// <summary>
    /// 再生する
    /// </summary>
    private void Play(AudioClip clip)
    {
        audiosource.volume = volume;
        audiosource.clip = clip;
        audiosource.Play();
        // Set after Play so the playback position is applied to the clip that just started.
        audiosource.time = SEController.GetClipStartTime(clip);
    }
    

    public void SetVolume(float value)
    {
        if (audiosource == null)
        {
            audiosource = GetController().gameObject.GetComponent<AudioSource>();
        }
        volume = value;
        audiosource.volume = volume;
    }
}
