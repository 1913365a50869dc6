/*
 * Declares only serialized references for a login bonus banner, list, two entries, a stamp sprite
 * and a stamp sound, plus stamp timing defaults.
 */
using UnityEngine;

public class LoginBonusController : MonoBehaviour
{
    [SerializeField]
    RectTransform banner;
    [SerializeField]
    RectTransform bonuslist;
    [SerializeField]
    RectTransform bonus1;
    [SerializeField]
    RectTransform bonus2;
    [SerializeField]
    Sprite stampsprite;
    [SerializeField]
    AudioClip SE_Stamp;

    float stampdtime = 0.2f;
    int stampcount = 6;
}
