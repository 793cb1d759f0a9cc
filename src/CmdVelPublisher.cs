using UnityEngine;
using ROSBridgeLib.geometry_msgs;
public class CmdVelPublisher : BasePublisher {

	// Use this for initialization
	void Start () {
        // Topic and type are set in Start, so advertising must happen after Start has run.
        topic = "cmd_vel";
        messageType = "geometry_msgs/Twist";
    }
	
    /// <summary>
    /// Stick Y maps to forward speed and X to turning. Full deflection (1,1) gives linear x 0.25
    /// and angular z −0.4; the sign flip makes stick right turn clockwise.
    /// </summary>
    public TwistMsg PackageMsg(Vector2 inputVector)
    {
        return new TwistMsg(
            new Vector3Msg(
               inputVector.y * 0.25,0,0
            ),
            new Vector3Msg(
                0,0,-inputVector.x * 0.4
             )
            );
    }
}
