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
        topic = "move_base/NavfnROS/plan";
        messageType = "nav_msgs/Path";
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
    override public ROSBridgeMsg Parse(JSONNode msg)
    {
        PathMsg navPathTarget = new PathMsg(msg["msg"]);
        return navPathTarget;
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
