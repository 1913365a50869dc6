/*
 * An empty MonoBehaviour with an empty nested serializable Mission class.
 */
using System;
using UnityEngine;

/// <summary>
/// ミッション（B09Mission）
/// </summary>
public class MissionController : MonoBehaviour
{
    [Serializable]
    public class Mission
    {
    }
}
