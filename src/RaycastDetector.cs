/*
 * Graphic subclass with no members, so all behavior comes from Graphic.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaycastDetector : Graphic
{
}
