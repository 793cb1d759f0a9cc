/*
 * Declares only the topic "cmd_vel" and type geometry_msgs/Twist. RosTest1 registers it with
 * AddPublisher and publishes TwistMsg on this topic.
 */
using UnityEngine;
using ROSBridgeLib;
using ROSBridgeLib.geometry_msgs;
using SimpleJSON;
/// <summary>
/// 遥控信息发送 需要在用的时候Add到ros连接
/// </summary>
public class TeleopPublisher : ROSBridgePublisher
{
    public static new string GetMessageTopic()
    {
        return "cmd_vel";
    }

    public static new string GetMessageType()
    {
        return "geometry_msgs/Twist";
    }
}
