using UnityEngine;
using UnityEngine.UI;

public class SetDirty : MonoBehaviour
{

	public Graphic m_graphic;

	void Reset()
	{
		// Runs when the component is added in the editor.
		m_graphic = GetComponent<Graphic>();
	}

	// Update is called once per frame
	void Update()
	{
		// The mesh of m_graphic is rebuilt every frame.
		m_graphic.SetVerticesDirty();
	}


}
