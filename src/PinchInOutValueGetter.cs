/*
 * Each frame, measures how much the gap between two touches shrank and stores it in a static
 * value; it is 0 unless exactly two touches are down.
 */
using UnityEngine;

public class PinchInOutValueGetter : MonoBehaviour {
    /// <summary>
    /// Positive when the fingers close in: a gap of 300 last frame and 280 now gives 20.
    /// </summary>
    public static float value;

    void Update () {
        if(Input.touchCount == 2){
			Touch touch0 = Input.GetTouch(0);
			Touch touch1 = Input.GetTouch(1);
            // The previous position is rebuilt as the current position minus this frame's
            // deltaPosition.
            Vector2 touch0PrevPos = touch0.position - touch0.deltaPosition;
            Vector2 touch1PrevPos = touch1.position - touch1.deltaPosition;
            float prevMagnitude = (touch0PrevPos - touch1PrevPos).magnitude;
            float currentMagnitude = (touch0.position - touch1.position).magnitude;
            
			value = prevMagnitude - currentMagnitude;
        }else{
			value = 0f;
		}    
    }
}
