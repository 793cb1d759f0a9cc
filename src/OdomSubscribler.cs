/*
 * Subscribes to "cmd_vel" as geometry_msgs/Twist, parses each message into a TwistMsg and writes
 * it to the Unity console.
 */
using ROSBridgeLib;
using SimpleJSON;
using UnityEngine;
using ROSBridgeLib.geometry_msgs;

public class OdomSubscribler : ROSBridgeSubscriber
{

    public static new string GetMessageTopic()
    {
        return "cmd_vel";
    }

    public static new string GetMessageType()
    {
        return "geometry_msgs/Twist";
    }

    public static new ROSBridgeMsg ParseMessage(JSONNode msg)
    {
        return new TwistMsg(msg);
    }

    public static new void CallBack(ROSBridgeMsg msg)
    {
        Debug.Log(msg);
    }
}
