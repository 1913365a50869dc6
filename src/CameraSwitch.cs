/*
 * Cycles through objects, keeping only one active and showing its name in text. NextCamera wraps
 * around, so with three objects index 2 moves back to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraSwitch : MonoBehaviour
{
    public GameObject[] objects;
    public Text text;

    int m_CurrentActiveObject;

    /// <summary>
    /// Only the label is updated here; active states stay as they were set in the scene.
    /// </summary>
    void OnEnable()
    {
        text.text = objects[m_CurrentActiveObject].name;
    }



    public void NextCamera()
    {
        int nextactiveobject = m_CurrentActiveObject + 1 >= objects.Length ? 0 : m_CurrentActiveObject + 1;

        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(i == nextactiveobject);
        }

        m_CurrentActiveObject = nextactiveobject;
        text.text = objects[m_CurrentActiveObject].name;
    }
}
