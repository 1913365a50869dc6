using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Survives scene loads and keeps only the first instance per GameObject name.
/// </summary>
public class DontDestoryGameobjectInDebug : MonoBehaviour
{
    static List<string> singletonObjects = new List<string>();

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        // The duplicate check uses names only. Any two persistent objects that share a name keep
        // just the first.
        if (!singletonObjects.Contains(gameObject.name))
        {
            singletonObjects.Add(gameObject.name);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
