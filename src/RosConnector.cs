/*
 * Owns the ROS bridge websocket connection, which a single button toggles. Connect subscribes map,
 * path, tf and robot-pose handlers and registers the nav goal publisher. The shown subscriber
 * callbacks find this component by GameObject name and call OnGetMap, OnGetTranforms and
 * OnGetRobotPoseStamped. Update drives the connection each frame and sets the button label from
 * connected, which only the connection's events change. Start builds a frame_id to Transform table
 * from every Frame in the scene for tf updates.
 */
using ROSBridgeLib;
using ROSBridgeLib.geometry_msgs;
using ROSBridgeLib.nav_msgs;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RosConnector : MonoBehaviour
{
    ROSBridgeWebSocketConnection conn = null;

    public string ip = "192.168.1.38";
    public int port = 9090;
    public MapSubscriber map2d;
    public Transform robot,target;
    public LineRenderer navPath;
    public Frame[] frames;
    /// <summary>
    /// Hashtable.Add throws on a duplicate or null frame_id, so each Frame needs a distinct id.
    /// </summary>
    public Hashtable frameTransforms;

    [SerializeField]
    private Text displayMessage;
    [SerializeField]
    private Text txtBtnConnect;
    private bool connected=false;

    private void Start()
    {
        // The table must exist before tf messages arrive, since OnGetTranforms reads it without a
        // null check.
        InitTransforms();
    }
    private void InitTransforms()
    {
        frameTransforms = new Hashtable();
        frames = FindObjectsOfType<Frame>();
        foreach (Frame f in frames)
        {
            frameTransforms.Add(f.frame_id, f.transform);
        }
    }
    public void OnBtnConnectClick()
    {
        if(connected)
        {
            Disconnect();
        }
        else
        {
            Connect();
        }
    }
    public void OnConnect()
    {
        displayMessage.text = "Connected";
        connected = true;
    }
    public void OnError()
    {
        connected = false;
    }
    public void OnDisconnect()
    {
        connected = false;
    }

    private void Update()
    {
        if (conn != null)
        {
            conn.Render();
            if(connected)
            {
                // The label is only refreshed once a connection exists; before the first Connect
                // it keeps its authored text.
                txtBtnConnect.text = "断开连接";
            }
            else
            {
                txtBtnConnect.text = "连接";
            }
        }
    }
    public void Connect()
    {
        // Each Connect builds a new connection and subscribes the handlers again, after the
        // previous connection is disconnected.
        Disconnect();
        // Port comes from the field here, unlike the other scripts that hard-code 9090.
        conn = new ROSBridgeWebSocketConnection("ws://" + ip, port);
        conn.AddSubscriber(typeof(MapSuscribler));
        conn.AddSubscriber(typeof(NavPathSubscriber));
        conn.AddSubscriber(typeof(TransformsSubscriber));
        conn.AddSubscriber(typeof(RobotPoseSubscribiler2));
        conn.AddPublisher(typeof(NavGoalPublisher));
        conn.onConnnect += OnConnect;
        conn.onError += OnError;
        conn.onDisconnect += OnDisconnect;
        conn.Connect();
    }
    public void Disconnect()
    {
        if (conn != null)
        {
            conn.Disconnect();
        }
    }
    public void SetNavGoal(Vector3 position,Quaternion rotation)
    {
        if(conn!=null)
        {
            // Builds the goal message, moves the target marker and publishes the goal.
            PoseStampedMsg msg = new PoseStampedMsg();
            msg.pose.position.FromVector3(position);
            msg.pose.orientation.FromQuaternion(rotation);
            // The goal is stamped in the "/map" frame regardless of where the position came from.
            msg.header._frame_id = "/map";
            // The target marker takes the converted message position, so it shows the value
            // actually sent.
            target.localPosition = msg.pose.position.ToVector3();
            target.localRotation = rotation;
            // The topic comes from NavGoalPublisher, which Connect registered on this connection.
            conn.Publish(NavGoalPublisher.GetMessageTopic(), msg);
        }
    }
    public void OnGetRobotPoseStamped(PoseStampedMsg poseStamped)
    {
        robot.localPosition = poseStamped.pose.position.ToVector3();
        robot.localRotation = poseStamped.pose.orientation.ToQuaternion();
    }
    public void OnGetMap(OccupancyGrid map)
    {
        // A null map is ignored, leaving the current display as it is.
        if (map != null)
        {
            map2d.MapDisplay(map);
        }
    }
    public bool isAlive()
    {
        if(conn!=null)
        {
            return conn.isAlive();
        }
        return false;
    }
    void OnApplicationQuit()
    {
        Disconnect();
    }

    public void OnNavPathReceived(PathMsg msg)
    {
        // The count is set before SetPosition so every index is valid; a path with zero poses
        // clears the line.
        navPath.numPositions = msg.poses.Length;
        for(int ii=0;ii<msg.poses.Length;ii++)
        {
            navPath.SetPosition(ii, msg.poses[ii].pose.position.ToVector3());
        }
    }
    
    public void OnGetTranforms(TransformsMsg transforms)
    {
        foreach (TransformMsg transformMsg in transforms.transforms)
        {
            // The Hashtable indexer returns null for an unknown id, and both casts pass null
            // through, so transforms naming an unknown frame are skipped.
            Transform frameTF = (Transform)frameTransforms[transformMsg.frameId];
            Transform childFrameTF = frameTransforms[transformMsg.childFrameId]as Transform;
            if(frameTF!=null&&childFrameTF!=null)
            {
                // The translation is applied in the parent's local frame and the rotation is
                // composed as parent then child. Transforms are applied in list order, so a child
                // placed before its parent in the same message uses the parent's old pose.
                childFrameTF.position = frameTF.TransformPoint(transformMsg.translation.ToVector3());
                childFrameTF.rotation = frameTF.rotation * transformMsg.rotation.ToQuaternion();
            }
        }
    }
}
