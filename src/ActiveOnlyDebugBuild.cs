/*
 * Keeps its object active only in debug builds, switching it off otherwise.
 */
using UnityEngine;

public class ActiveOnlyDebugBuild : MonoBehaviour
{
	void Awake()
	{
		gameObject.SetActive(Debug.isDebugBuild);
	}
}
