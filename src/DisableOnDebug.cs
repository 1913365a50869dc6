using UnityEngine;

/// <summary>
/// Always hides its object on Start, whatever the build type.
/// </summary>
public class DisableOnDebug : MonoBehaviour
{
	void Start()
	{
		gameObject.SetActive(false);
    }

	// Update is called once per frame
	void Update()
	{

	}
}
