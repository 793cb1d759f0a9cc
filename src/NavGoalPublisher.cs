using UnityEngine;
using ROSBridgeLib.geometry_msgs;
/// <summary>
/// Builds navigation goals on the same topic that CurrentGoalSubscriber listens to.
/// </summary>
public class NavGoalPublisher : BasePublisher {
    // Use this for initialization
    void Start () {
        topic = GetMessageTopic();
        messageType = GetMessageType();
    }
    /// <summary>
    /// Read by ROSBridgeWebSocketConnection from the type given to AddPublisher.
    /// </summary>
    public static string GetMessageTopic()
    {
        return "move_base_simple/goal";
    }
    public static string GetMessageType()
    {
        return "geometry_msgs/PoseStamped";
    }
	
    public PoseStampedMsg PackageMsg(Vector3 position,Quaternion rotation)
    {
        PoseStampedMsg targetPose = new PoseStampedMsg();
        targetPose.pose.position.FromVector3(position);
        targetPose.pose.orientation.FromQuaternion(rotation);
        // Goals are stamped in the "/map" frame.
        targetPose.header._frame_id = "/map";
        return targetPose;
        
    }
}
