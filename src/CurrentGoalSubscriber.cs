using UnityEngine;
using ROSBridgeLib.geometry_msgs;
using SimpleJSON;
/// <summary>
/// Shows the current navigation goal as a sprite, which is hidden until a goal arrives and again
/// when navigation finishes.
/// </summary>
public class CurrentGoalSubscriber : BaseSubscriber
{

    // Use this for initialization
    void Start()
    {
        topic = "move_base_simple/goal";
        messageType = "geometry_msgs/PoseStamped";
        // Hidden at start so no marker appears before any goal is received.
        GetComponent<SpriteRenderer>().enabled = false;
    }
    public override void OnReset()
    {
        base.OnReset();
        GetComponent<SpriteRenderer>().enabled = false;
    }
    override public ROSBridgeMsg Parse(JSONNode msg)
    {
        return new PoseStampedMsg(msg["msg"]);
    }
    override public void OnMessage()
    {
        PoseStampedMsg currentGoalPose = (PoseStampedMsg)GetTopParsedPackage();
        if (currentGoalPose == null)
        {
            return;
        }
        // Set in local space, so the pose is relative to the parent's frame.
        transform.localPosition = currentGoalPose.pose.position.ToVector3();
        transform.localRotation = currentGoalPose.pose.orientation.ToQuaternion();
        GetComponent<SpriteRenderer>().enabled = true;
        
    }

    /// <summary>
    /// NavPathSubscriber calls this through SendMessage when the robot reaches the goal.
    /// </summary>
    override public void OnNavFinish()
    {
        GetComponent<SpriteRenderer>().enabled = false;
    }
}
