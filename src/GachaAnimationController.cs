/*
 * Inspector-filled holder of prefab arrays, one loop set and four bring sets, with no behaviour of
 * its own.
 */
using UnityEngine;

public class GachaAnimationController : MonoBehaviour
{
    public GameObject[] prefab_loop;
    public GameObject[] prefab_bring_kurose;
    public GameObject[] prefab_bring_shirotani;
    public GameObject[] prefab_bring_huwa;
    public GameObject[] prefab_bring_natsuya;
}
