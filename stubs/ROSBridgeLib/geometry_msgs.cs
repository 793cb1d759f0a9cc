// Replacement for ROSBridgeLib's geometry_msgs: vectors, quaternions, poses, twists and transforms.
using System.Linq;
using SimpleJSON;
using UnityEngine;

namespace ROSBridgeLib.geometry_msgs
{
    /// <summary>
    /// geometry_msgs/Vector3, also a pose's position. ROS axes carry over to Unity's unchanged: the
    /// map plane is the scene's x-y plane.
    /// </summary>
    public class Vector3Msg : ROSBridgeMsg
    {
        Vector3 v;

        public Vector3Msg(double x, double y, double z) => v = new Vector3((float)x, (float)y, (float)z);

        public Vector3Msg(JSONNode msg) : this(msg["x"].AsDouble, msg["y"].AsDouble, msg["z"].AsDouble)
        {
        }

        public Vector3 ToVector3() => v;

        public void FromVector3(Vector3 v) => this.v = v;

        public override string ToYAMLString() => Obj("x", N(v.x), "y", N(v.y), "z", N(v.z));
    }

    /// <summary>geometry_msgs/Quaternion, carried over to Unity's unchanged.</summary>
    public class QuaternionMsg : ROSBridgeMsg
    {
        Quaternion q;

        public QuaternionMsg(double x, double y, double z, double w) => q = new Quaternion((float)x, (float)y, (float)z, (float)w);

        public QuaternionMsg(JSONNode msg) : this(msg["x"].AsDouble, msg["y"].AsDouble, msg["z"].AsDouble, msg["w"].AsDouble)
        {
        }

        public Quaternion ToQuaternion() => q;

        public void FromQuaternion(Quaternion q) => this.q = q;

        public override string ToYAMLString() => Obj("x", N(q.x), "y", N(q.y), "z", N(q.z), "w", N(q.w));
    }

    /// <summary>std_msgs/Header; only the frame is kept, the bridge fills in seq and stamp.</summary>
    public class HeaderMsg : ROSBridgeMsg
    {
        public string _frame_id = "";

        public HeaderMsg()
        {
        }

        public HeaderMsg(JSONNode msg) => _frame_id = msg["frame_id"];

        public override string ToYAMLString() => Obj("frame_id", Q(_frame_id));
    }

    /// <summary>geometry_msgs/Pose.</summary>
    public class PoseMsg : ROSBridgeMsg
    {
        public Vector3Msg position;
        public QuaternionMsg orientation;

        public PoseMsg(JSONNode msg)
        {
            position = new Vector3Msg(msg["position"]);
            orientation = new QuaternionMsg(msg["orientation"]);
        }

        internal PoseMsg()
        {
            position = new Vector3Msg(0, 0, 0);
            orientation = new QuaternionMsg(0, 0, 0, 1);
        }

        public override string ToYAMLString() => Obj("position", position.ToYAMLString(), "orientation", orientation.ToYAMLString());
    }

    /// <summary>geometry_msgs/PoseStamped.</summary>
    public class PoseStampedMsg : ROSBridgeMsg
    {
        public HeaderMsg header;
        public PoseMsg pose;

        /// <summary>A pose at the origin with identity orientation and an empty frame.</summary>
        public PoseStampedMsg()
        {
            header = new HeaderMsg();
            pose = new PoseMsg();
        }

        public PoseStampedMsg(JSONNode msg)
        {
            header = new HeaderMsg(msg["header"]);
            pose = new PoseMsg(msg["pose"]);
        }

        public override string ToYAMLString() => Obj("header", header.ToYAMLString(), "pose", pose.ToYAMLString());
    }

    /// <summary>geometry_msgs/Twist: linear and angular velocity.</summary>
    public class TwistMsg : ROSBridgeMsg
    {
        Vector3Msg linear, angular;

        public TwistMsg(Vector3Msg linear, Vector3Msg angular)
        {
            this.linear = linear;
            this.angular = angular;
        }

        public TwistMsg(JSONNode msg) : this(new Vector3Msg(msg["linear"]), new Vector3Msg(msg["angular"]))
        {
        }

        public override string ToYAMLString() => Obj("linear", linear.ToYAMLString(), "angular", angular.ToYAMLString());
    }

    /// <summary>geometry_msgs/TransformStamped: the child frame's place in its parent, frameId.</summary>
    public class TransformMsg : ROSBridgeMsg
    {
        public string frameId, childFrameId;
        public Vector3Msg translation;
        public QuaternionMsg rotation;

        public TransformMsg(JSONNode msg)
        {
            frameId = msg["header"]["frame_id"];
            childFrameId = msg["child_frame_id"];
            translation = new Vector3Msg(msg["transform"]["translation"]);
            rotation = new QuaternionMsg(msg["transform"]["rotation"]);
        }
    }

    /// <summary>tf/tfMessage: {"transforms": [TransformStamped, ...]}.</summary>
    public class TransformsMsg : ROSBridgeMsg
    {
        public TransformMsg[] transforms;

        public TransformsMsg(JSONNode msg) => transforms = msg["transforms"].Select(t => new TransformMsg(t)).ToArray();
    }
}
