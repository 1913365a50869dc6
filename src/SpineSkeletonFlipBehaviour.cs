/*
 * Holds the X and Y flip flags carried by a Timeline clip.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using Spine;

[Serializable]
public class SpineSkeletonFlipBehaviour : PlayableBehaviour
{
    public bool flipX = false;
    public bool flipY = false;
}
