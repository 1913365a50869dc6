/*
 * Fires an event only after a pointer has stayed down for at least the hold time, so shorter
 * presses do nothing. Start adds an EventTrigger whose PointerDown and PointerUp entries record or
 * clear the press start. Update then checks each frame and invokes both the UnityEvent and the
 * UnityAction once the hold is long enough.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// 짧은 시간에 누르는 버튼은 실행되지 않으며, 일정 시간 이상 눌렀을 때 클릭으로 간주한다.
// 마우스 클릭 뿐만 아니라 모바일에서의 터치에 대해서도 클릭으로 간주한다.
public class LongClickEventListener : MonoBehaviour
{

    public UnityEvent OnLongClickEvent;
    public UnityAction OnLongClickAction;

    float clickStart;
    /// <summary>
    /// Hold threshold in seconds: a press starting at Time.time 3.0 fires on the first frame at or
    /// after 4.0.
    /// </summary>
    float time = 1.0f;
    bool isTapped;

    void Start()
    {
        EventTrigger trigger = this.gameObject.AddComponent<EventTrigger>();

        EventTrigger.Entry OnPointDown = new EventTrigger.Entry();
        OnPointDown.eventID = EventTriggerType.PointerDown;
        OnPointDown.callback.AddListener((x) => PointerDown());

        EventTrigger.Entry OnPointUp = new EventTrigger.Entry();
        OnPointUp.eventID = EventTriggerType.PointerUp;
        OnPointUp.callback.AddListener((x) => PointerUp());

        trigger.triggers.Add(OnPointDown);
        trigger.triggers.Add(OnPointUp);
    }

    void Update()
    {

        if (isTapped && time <= Time.time - clickStart)
        {
            // Resetting before invoking stops one hold from firing again on the next frame.
            PointerUp();

            if (OnLongClickEvent != null)
            {
                OnLongClickEvent.Invoke();
            }

            if (OnLongClickAction != null)
            {
                OnLongClickAction.Invoke();
            }
        }
    }

    void PointerDown()
    {
        isTapped = true;
        clickStart = Time.time;
    }

    void PointerUp()
    {
        isTapped = false;
        clickStart = -1;
    }

}
