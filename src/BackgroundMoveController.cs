using UnityEngine;
using UnityEngine.UI;

public class BackgroundMoveController : MonoBehaviour
{
	[SerializeField]
	public float speed = 10.000f;

	Image image;
	float offset = 0f;

	// Use this for initialization
	void Start ()
	{
		this.image = this.transform.GetComponent<Image> ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// At speed 10 the offset moves 0.1 per second, so one full loop takes 10 s.
		offset += Time.deltaTime / 100f * speed;
		// Wrapping to [0,1) keeps the float from growing, and a repeating texture makes the wrap
		// seamless.
		offset %= 1.000f;
		this.image.material.mainTextureOffset = new Vector2 (0f,offset);
	}

}
