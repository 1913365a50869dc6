/*
 * Holds one public flag, DontDestoryGameObjectOnEnd, with no behaviour of its own.
 */
using UnityEngine;
using SpriteStudio6;

public class MySpriteStudioParamController : MonoBehaviour
{
    public bool DontDestoryGameObjectOnEnd;
}
