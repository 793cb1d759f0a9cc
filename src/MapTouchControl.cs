/*
 * Detects single taps with a state machine in touchStep and writes "Single Touch" to a Text. The
 * machine waits for stepMinDuration with no touches, then waits for a one-finger touch to end,
 * then waits stepMinDuration again. A two-finger gesture resets it and pans or zooms the main
 * camera as MapController does, but pans at the finger's own distance. The slider sets
 * stepMinDuration.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapTouchControl : MonoBehaviour
{
    [SerializeField]
    private Text info;

    [SerializeField]
    private Slider slider;

    private int touchStep = 0;//0,then 1,then 2 save goal
    public float stepMinDuration;
    private float stepCounter;
    public void ChangeStepMinDuration()
    {
        stepMinDuration = slider.value;
        Print("slider:" + stepMinDuration);
    }

    // Update is called once per frame
    void Update()
    {
        if (touchStep == 0)
        {
            if (Input.touchCount == 0)
            {
                // Only touch-free time adds up, and the clamp stops it just past the threshold.
                // Example: stepMinDuration 0.5 and 0.02 s frames give 0.52 after 26 frames, which
                // moves on to step 1.
                stepCounter = Mathf.Clamp(stepCounter + Time.deltaTime, 0, stepMinDuration + 0.01f);
                if (stepCounter > stepMinDuration)
                {
                    stepCounter = 0;
                    touchStep = 1;
                }
            }
        }
        else if (touchStep == 1)
        {
            // The inner if without braces is the whole body of this one.
            if (Input.touchCount == 1)
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    touchStep = 2;
                }
        }
        else if (touchStep == 2)
        {
            // Step 2 counts time whether or not fingers are down.
            stepCounter = Mathf.Clamp(stepCounter + Time.deltaTime, 0, stepMinDuration + 0.1f);
            if (stepCounter > stepMinDuration)
            {
                stepCounter = 0;
                touchStep = 0;
                Print("Single Touch");
            }
        }

        // This runs after the state machine every frame, so two fingers override whatever step was
        // just set.
        if (Input.touchCount == 2)
        {
            touchStep = 0;
            stepCounter = 0;
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);
            if (touchZero.phase == TouchPhase.Moved && touchOne.phase == TouchPhase.Moved)
            {
                float scaleDelta = Vector2.Distance(touchOne.position - touchOne.deltaPosition, touchZero.position - touchZero.deltaPosition) - Vector2.Distance(touchOne.position, touchZero.position);
                float angle = Vector2.Angle(touchZero.deltaPosition, touchOne.deltaPosition);
                if (Mathf.Abs(angle) < 30)
                {
                    //MOVE THE MAP
                    Vector3 delta = Camera.main.ScreenToWorldPoint(touchZero.position) - Camera.main.ScreenToWorldPoint(touchZero.position - touchZero.deltaPosition);
                    delta.z = 0;
                    Camera.main.transform.position -= delta;
                }
                else
                {
                    //ZOOM THE MAP
                    Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize + scaleDelta / 100, 1, 6);
                }
            }
        }
    }

    void Print(string msg)
    {
        info.text += msg + "\n";
        // Once the text passes 100 characters, it is cleared entirely, including the line just
        // added.
        if(info.text.Length>100)
        {
            info.text = "";
        }
    }
}
