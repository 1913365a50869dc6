/*
 * Logs once at Start the hierarchy path of the parent of every Mask found at any depth under the
 * object named Canvas, one path per line.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Maskコンポーネントを持つオブジェクトの親のパスを出力
/// </summary>
public class ComponentChecker : MonoBehaviour
{
    private void Start()
    {
        Debug.Log(SearchMask(GameObject.Find("Canvas").transform));
    }

    private string SearchMask(Transform root)
    {
        string str = "";
        foreach(Transform child in root)
        {
            if (child.GetComponent<Mask>() != null)
            {
                str += (GetPath(child.parent.transform) + "\n");
            }
            str += SearchMask(child);         
        }
        return str;
    }

    /// <summary>
    /// The topmost ancestor returns an empty string, so its name is left out and paths start with a
    /// slash, e.g. a root Canvas with child Panel gives /Panel.
    /// </summary>
    private string GetPath(Transform t)
    {
        if(t.parent != null)
        {
            return (GetPath(t.parent) + "/" + t.name);
        }
        else
        {
            return ("");
        }
    }
}
