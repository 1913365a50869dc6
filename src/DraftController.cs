using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Removes itself at Awake, so it never appears at runtime.
/// </summary>
public class DraftController : MonoBehaviour
{
    Image draftImage;

    void Awake()
    {
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
