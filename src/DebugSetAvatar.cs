/*
 * Declares an empty Unity component; attaching it adds no behaviour to a GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugSetAvatar : MonoBehaviour
{
}
