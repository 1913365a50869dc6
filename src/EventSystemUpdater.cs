using UnityEngine;
using UnityEngine.EventSystems;

public class EventSystemUpdater : MonoBehaviour
{
    public bool isEnableMultiTouch;
    // Start is called before the first frame update
    void Start()
    {
        EventSystem eventsystem = GetComponent<EventSystem>();
        // A drag needs to move 15 pixels before it counts, which keeps small taps from starting
        // scrolls.
        eventsystem.pixelDragThreshold = 15;
        eventsystem.sendNavigationEvents = false;

        // When multi-touch is off, Unity reports only one touch at a time.
        Input.multiTouchEnabled = isEnableMultiTouch;

        Debug.Log("isEnableMultiTouch: " + isEnableMultiTouch);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
