using UnityEngine;
using ROSBridgeLib.nav_msgs;
using SimpleJSON;
/// <summary>
/// Draws the planned path and detects arrival by the distance between goal and robot.
/// </summary>
public class NavPathSubscriber : BaseSubscriber
{
    LineRenderer navPath;
    public CurrentGoalSubscriber goalSubscriber;
    public RobotposeSubscriber robotPoseSubscriber;
    public GameObject[] navFinishNotify;
    bool inNav = false;
    // Use this for initialization
    void Start()
    {
        topic = GetMessageTopic();
        messageType = GetMessageType();
        navPath = GetComponent<LineRenderer>();
    }
    public override void OnReset()
    {
        base.OnReset();
        if (navPath)
        {
            navPath.numPositions = 0;
        }
    }
    void Update()
    {
        if (inNav)
        {
            float distance2Goal = Vector3.Distance(goalSubscriber.transform.position, robotPoseSubscriber.transform.position);
            // Arrival is within 0.17 world units, measured between the goal and robot markers, not
            // from robot data.
            if (distance2Goal < 0.17f)
            {
                OnNavFinish();
                inNav = false;
            }
        }
    }
    /// <summary>
    /// Read by ROSBridgeWebSocketConnection from the type given to AddSubscriber.
    /// </summary>
    public static string GetMessageTopic()
    {
        return "move_base/NavfnROS/plan";
    }
    public static string GetMessageType()
    {
        return "nav_msgs/Path";
    }
    public static ROSBridgeMsg ParseMessage(JSONNode msg)
    {
        return new PathMsg(msg);
    }
    /// <summary>
    /// Hands a path from a RosConnector's connection to the scene's RosConnector, as
    /// MapSuscribler hands on the map.
    /// </summary>
    public static void CallBack(ROSBridgeMsg msg)
    {
        GameObject go = GameObject.Find("RosConnector");
        RosConnector connector = go ? go.GetComponentInChildren<RosConnector>() : null;
        if (connector == null)
        {
            Debug.LogError("Can't find RosConnector, There must be a RosConnector in senese");
            return;
        }
        connector.OnNavPathReceived((PathMsg)msg);
    }
    override public ROSBridgeMsg Parse(JSONNode msg)
    {
        return new PathMsg(msg["msg"]);
    }
    override public void OnMessage()
    {
        PathMsg navPathTarget = (PathMsg)GetTopParsedPackage();
        if (navPathTarget == null)
        {
            return;
        }
        else
        {
            // Any received plan re-arms arrival detection, even an empty one.
            inNav = true;
            navPath.numPositions = navPathTarget.poses.Length;

            for (int i = 0; i < navPathTarget.poses.Length; i++)
            {
                navPath.SetPosition(i, navPathTarget.poses[i].pose.position.ToVector3());
            }
        }
    }

    override public void OnNavFinish()
    {
        
        navPath.numPositions = 0;
        foreach(var notify in navFinishNotify)
        {
            // SendMessage calls OnNavFinish by name on each notify object, passing 0.1f as its
            // argument.
            notify.SendMessage("OnNavFinish",0.1f);
        }
    }
}
