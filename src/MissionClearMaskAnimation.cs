using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MissionClearMaskAnimation : MonoBehaviour
{
    [SerializeField] private float time = 0.5f;

    private Image image;
    public void OnEnable()
    {
        image = GetComponent<Image>();
        
        // A zero-length tween collapses the width at once, so each enable wipes in from nothing to
        // full width.
        image.transform.DOScaleX(0f, 0f);
        image.transform.DOScaleX(1f, time);
    }

    // Start is called before the first frame update
    private void Start()
    {
            
    }
    
    // Update is called once per frame
    private void Update()
    {
        
    }
}
