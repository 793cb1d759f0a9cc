/*
 * Describes the "robot_pose" subscription of type geometry_msgs/PoseStamped. CallBack passes each
 * parsed PoseStampedMsg to RosConnector.OnGetRobotPoseStamped, which places the robot transform.
 * The connector is found by GameObject name and cached the same way as in the map subscriber.
 */
using ROSBridgeLib;
using ROSBridgeLib.geometry_msgs;
using SimpleJSON;
using UnityEngine;

public class RobotPoseSubscribiler2 : ROSBridgeSubscriber
{
    private static RosConnector connector = null;
    public static new string GetMessageTopic()
    {
        return "robot_pose";
    }

    public static new string GetMessageType()
    {
        return "geometry_msgs/PoseStamped";
    }

    public static new ROSBridgeMsg ParseMessage(JSONNode msg)
    {
        return new PoseStampedMsg(msg);
    }

    public static new void CallBack(ROSBridgeMsg msg)
    {
        // The lookup is retried on each message until it succeeds; failures log and drop that
        // message.
        if (connector == null)
        {
            GameObject go = GameObject.Find("RosConnector");
            if (!go)
            {
                Debug.LogError("Can't find RosConnector GameObject, There must be a RosConnector in senese");
                return;
            }
            connector = go.GetComponentInChildren<RosConnector>();
            if (connector == null)
            {
                Debug.LogError("Can't find RosConnector Compoment , There must be a RosConnector Compoment on RosConnector GameObject");
                return;
            }
        }
        // The cast holds because ParseMessage builds a PoseStampedMsg.
        connector.OnGetRobotPoseStamped((PoseStampedMsg)msg);
    }

}
