/*
 * Turns pointer input into camera pans and zooms over a map, and once SetGoal arms it, turns the
 * next single tap or left click into a goal point. Each frame Update ignores input over UI, then
 * handles a two-finger gesture, else a goal tap or click, else middle-button drag and scroll
 * wheel. A goal point is converted from screen to world space through the main camera, then into
 * the parent's local space, and passed to the BaseLaunch that Start finds in the parents.
 * AimCameraToRobot recenters the camera on an object named "Robot" and keeps its z.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 控制地图显示相关交互
/// </summary>
public class MapController : MonoBehaviour
{
    private BaseLaunch launch;
    /// <summary>
    /// Armed by SetGoal; cleared by any two-finger frame or after a goal has been sent.
    /// </summary>
    public bool setGoal;
    /// <summary>
    /// Screen position from the previous frame of a middle-button drag, so each frame pans only by
    /// that frame's movement.
    /// </summary>
    private Vector3 mouseDownPosition;
    // Use this for initialization
    void Start()
    {
        launch = GetComponentInParent<BaseLaunch>();
    }
    public void SetGoal()
    {
        setGoal = true;
    }
    // Update is called once per frame
    void Update()
    {
        // Stops taps on UI elements, such as a button that calls SetGoal, from also panning or
        // setting a goal.
        if (EventSystem.current.IsPointerOverGameObject()) return;
        if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);
            if (touchZero.phase == TouchPhase.Moved && touchOne.phase == TouchPhase.Moved)
            {
                // Previous finger distance minus current: pinching in gives a positive value and
                // enlarges the view. Example: fingers move from 300 to 250 pixels apart,
                // scaleDelta is 50 and orthographicSize grows by 0.5.
                float scaleDelta = Vector2.Distance(touchOne.position - touchOne.deltaPosition, touchZero.position - touchZero.deltaPosition) - Vector2.Distance(touchOne.position, touchZero.position);
                float angle = Vector2.Angle(touchZero.deltaPosition, touchOne.deltaPosition);
                // Fingers moving within 30 degrees of the same direction count as a pan; larger
                // angles count as a pinch.
                if (Mathf.Abs(angle) < 30)
                {
                    //MOVE THE MAP
                    Vector3 delta = Camera.main.ScreenToWorldPoint(touchZero.position) - Camera.main.ScreenToWorldPoint(touchZero.position - touchZero.deltaPosition);
                    delta.z = 0;
                    // The camera moves against the finger's world-space motion, at four times that
                    // distance.
                    Camera.main.transform.position -= delta*4;
                }
                else
                {
                    //ZOOM THE MAP
                    Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize + scaleDelta / 100, 1, 6);
                }
            }
            setGoal = false;
        }
        else
        {
            bool singleClickFlag = Input.GetMouseButtonDown(0);
            bool singleTouchFlag = false;
            if (Input.touchCount == 1)
            {
                // A single touch counts only while goal selection is armed; an unarmed touch falls
                // through to the drag and zoom checks.
                if (Input.GetTouch(0).phase == TouchPhase.Began && setGoal)
                {
                    singleTouchFlag = true;
                }
            }

            if (singleTouchFlag||singleClickFlag)
            {
                if (setGoal)
                {
                    Vector2 singleTouchPostion;
                    if (singleTouchFlag)
                    {
                        singleTouchPostion = Input.GetTouch(0).position;
                    }
                    else
                    {
                        singleTouchPostion = Input.mousePosition;
                    }
                    Vector3 goalPosition = Camera.main.ScreenToWorldPoint(singleTouchPostion);
                    // OnClickMap receives the point in the local frame of this object's parent,
                    // not in world space.
                    launch.OnClickMap(transform.parent.InverseTransformPoint(goalPosition));
                    setGoal = false;
                    // Returning here skips the drag and scroll handling for the frame that sent
                    // the goal.
                    return;
                }
            }
            //Drag on Mouse MiddleButton
            if (Input.GetMouseButtonDown(2))
            {
                mouseDownPosition = Input.mousePosition;
            }
            else if (Input.GetMouseButton(2))
            {
                // Both points are converted to world units, so the pan follows the cursor at any
                // zoom level.
                Vector3 delta = Camera.main.ScreenToWorldPoint(Input.mousePosition) - Camera.main.ScreenToWorldPoint(mouseDownPosition);
                mouseDownPosition = Input.mousePosition;
                delta.z = 0;
                Camera.main.transform.position -= delta;
            }
            //Scale on MouseWheel
            else if (Input.GetAxis("Mouse ScrollWheel") < 0)
            {
                // Scrolling down shrinks the orthographic size (zoom in) to a floor of 1;
                // scrolling up grows it to at most 6, the same bounds as the pinch.
                Camera.main.orthographicSize = Mathf.Max(Camera.main.orthographicSize - 0.5f, 1);
            }
            else if (Input.GetAxis("Mouse ScrollWheel") > 0)
            {
                Camera.main.orthographicSize = Mathf.Min(Camera.main.orthographicSize + 0.5f, 6);
            }
        }
    }
    public void AimCameraToRobot()
    {
        GameObject robot = GameObject.Find("Robot");
        if(robot != null)
        {
            Vector3 newCameraPos = Camera.main.transform.position;
            newCameraPos.x = robot.transform.position.x;
            newCameraPos.y = robot.transform.position.y;
            Camera.main.transform.position = newCameraPos;
        }
    }
}
