/*
 * A BaseLaunch that sends navigation goals and joystick velocity. OnClickMap takes a point in
 * map-local space, sets z to 0 and points the goal along the line from the robot's local position
 * to that point before publishing it. OnEveryUpdate publishes the joystick input through the
 * CmdVelPublisher.
 */
using CnControls;
using ROSBridgeLib;
using ROSBridgeLib.geometry_msgs;
using UnityEngine;
public class NavLaunch : BaseLaunch
{
    [SerializeField]
    private SimpleJoystick joystick;
    public override void OnClickMap(Vector3 positionInMap)
    {
        positionInMap.z = 0;
        RobotposeSubscriber robotSubscriber = (RobotposeSubscriber)GetSubscriber(typeof(RobotposeSubscriber));
        NavGoalPublisher navGoalPublisher = (NavGoalPublisher)GetPublisher(typeof(NavGoalPublisher));
        // If either is not registered, the click is ignored without notice.
        if (robotSubscriber!=null&& navGoalPublisher!=null)
        {
            Vector3 direction = positionInMap - robotSubscriber.transform.localPosition;
            // Yaw in degrees about z. Example: robot at (0,0) and goal at (1,1) gives 45.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            Publish(navGoalPublisher.topic, navGoalPublisher.PackageMsg(positionInMap, Quaternion.Euler(0, 0, angle)));
        }
    }
    public override void OnEveryUpdate()
    {
        Vector2 input = new Vector2(CnInputManager.GetAxis("Horizontal"), CnInputManager.GetAxis("Vertical"));
        // Dead zone: below 0.2 magnitude nothing is published, so no message goes out while the
        // stick is near centre.
        if (input.magnitude < 0.2f) return;
        CmdVelPublisher cvp = (CmdVelPublisher)GetPublisher(typeof(CmdVelPublisher));
        Publish(cvp.topic, cvp.PackageMsg(input));
    }
}
