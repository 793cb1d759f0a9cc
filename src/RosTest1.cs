/*
 * Teleoperation test: Start connects with TeleopPublisher registered, then each frame publishes a
 * Twist built from the joystick. The vertical axis times the linear slider gives forward x speed,
 * and the horizontal axis, negated and times the angular slider, gives z rotation. A message goes
 * out every frame, including when the stick is centred.
 */
using ROSBridgeLib;
using ROSBridgeLib.geometry_msgs;
using UnityEngine;
using UnityEngine.UI;
using CnControls;

public class RosTest1 : MonoBehaviour
{

    ROSBridgeWebSocketConnection ros = null;
    public string ip = "192.168.1.38";
    ROSBridgeSubscriber odomSubscriber;
    SimpleJoystick joystick;

    [SerializeField]
    Slider maxLinearSpeed;
    [SerializeField]
    Slider maxAngularSpeed;

    // Use this for initialization
    void Start()
    {
        Connect();
    }
    private void Connect()
    {
        // Establish a connection and add subscribers 
        ros = new ROSBridgeWebSocketConnection("ws://" + ip, 9090);

        ros.AddPublisher(typeof(TeleopPublisher));

        ros.Connect();
    }

    void Update()
    {
        Vector2 input = new Vector2( CnInputManager.GetAxis("Horizontal"),  CnInputManager.GetAxis("Vertical"));
        

        // Example: full right stick (x = 1) with the angular slider at 2 gives angular z of -2, a
        // clockwise turn seen from above.
        TwistMsg velocities = new TwistMsg(
                    new Vector3Msg(
                        input.y * maxLinearSpeed.value, 0, 0),
                    new Vector3Msg(
                        0, 0, -input.x * maxAngularSpeed.value
                        )
                );
        ros.Publish(TeleopPublisher.GetMessageTopic(), velocities);
        // Render runs after Publish every frame to drive the connection.
        ros.Render();
    }

    void OnApplicationQuit()
    {
        if (ros != null)
        {
            ros.Disconnect();
        }
    }
}
