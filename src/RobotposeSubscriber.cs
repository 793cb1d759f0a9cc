using UnityEngine;
using SimpleJSON;
using ROSBridgeLib.geometry_msgs;
/// <summary>
/// Smooths the displayed robot pose toward the latest received pose.
/// </summary>
public class RobotposeSubscriber : BaseSubscriber {
    // Use this for initialization
   Vector3 targetPosition;
    Quaternion targetRotation;
    void Start()
    {
        topic = "robot_pose";
        messageType = "geometry_msgs/PoseStamped";
    }
	public override void OnReset()
    {
        base.OnReset();
        // After a reset the marker glides back to the local origin until a new pose arrives.
        targetPosition = Vector3.zero;
        targetRotation = Quaternion.identity;
    }
    override public ROSBridgeMsg Parse(JSONNode msg)
    {
        return new PoseStampedMsg(msg["msg"]);
    }
    override public void OnMessage()
    {
        PoseStampedMsg robotPose =(PoseStampedMsg)GetTopParsedPackage();
        if (robotPose == null)
        {
            return;
        }
        // Only the target is stored; Update moves the marker toward it.
        targetPosition= robotPose.pose.position.ToVector3();
        targetRotation = robotPose.pose.orientation.ToQuaternion();

    }

    private void Update()
    {
        // Lerp by deltaTime moves a fraction of the remaining gap each frame. At 60 fps that is
        // about 1/60, so the motion eases in and lags behind.
        transform.localPosition = Vector3.Lerp(transform.localPosition, targetPosition, Time.deltaTime);
        transform.localRotation= Quaternion.Lerp(transform.localRotation, targetRotation, Time.deltaTime);
    }
}
