using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Jobs 1 to 10: scene nav as the player builds it, against the robot stand-in.
/// </summary>
public class NavTests
{
    /// <summary>
    /// The text is written with single quotes, and every one of them becomes a double quote, so a
    /// topic or message that held an apostrophe of its own would be changed too.
    /// </summary>
    public static string Publish(string topic, string msg)
    {
        return ("{'op': 'publish', 'topic': '" + topic + "', 'msg': " + msg + "}").Replace('\'', '"');
    }

    public static string Pose(string x, string y)
    {
        // The orientation is the identity (w = 1), so a marker placed from this pose is shown with
        // angle 0.
        return "{'position': {'x': " + x + ", 'y': " + y + ", 'z': 0}, 'orientation': {'x': 0, 'y': 0, 'z': 0, 'w': 1}}";
    }

    public static string Stamped(string x, string y)
    {
        // Poses are stamped in the map frame, as the robot pose, goal and path messages here all
        // are.
        return "{'header': {'frame_id': 'map'}, 'pose': " + Pose(x, y) + "}";
    }

    /// <summary>
    /// A 3 x 2 grid placed at (-1, -1): two unknown cells, three free, one obstacle.
    /// </summary>
    public static readonly string Map = Publish("map", "{'info': {'resolution': 0.5, 'width': 3, 'height': 2, 'origin': " + Pose("-1", "-1") + "}, 'data': [-1, 0, 100, 0, 0, -1]}");
    /// <summary>
    /// Three poses along x at 0, 0.5 and 1, the points the path tests expect to get back as a line.
    /// </summary>
    public static readonly string Path = Publish("move_base/NavfnROS/plan", "{'poses': [" + Stamped("0", "0") + ", " + Stamped("0.5", "0") + ", " + Stamped("1", "0") + "]}");
    /// <summary>
    /// The first transform moves odom by (1, 2) and turns it 90 degrees about z (z = w = 0.7071068,
    /// sin and cos of 45°). base_link then sits 0.5 along that turned x axis, which puts it at (1,
    /// 2.5) with angle 90.
    /// </summary>
    public static readonly string Tf = Publish("tf", "{'transforms': [{'header': {'frame_id': 'map'}, 'child_frame_id': 'odom', 'transform': {'translation': {'x': 1, 'y': 2, 'z': 0}, 'rotation': {'x': 0, 'y': 0, 'z': 0.7071068, 'w': 0.7071068}}}, "
        + "{'header': {'frame_id': 'odom'}, 'child_frame_id': 'base_link', 'transform': {'translation': {'x': 0.5, 'y': 0, 'z': 0}, 'rotation': {'x': 0, 'y': 0, 'z': 0, 'w': 1}}}]}");

    static Running Connected(Running robot)
    {
        Running player = Running.Player("nav");
        player.Expect("MessageBox\\] 功能已经连接");
        robot.Expect("subscribe map \\(ws\\)");
        robot.Expect("advertise move_base_simple/goal");
        return player;
    }

    [Fact]
    public void ConnectsWhenTheLaunchIsLive()
    {
        using (Running robot = Running.Robot())
        using (Running player = Connected(robot))
        {
            // This is checked right after Connected, so the launch-started message must already be
            // out by then.
            Assert.True(player.Printed("MessageBox\\] 机器人功能启动"));
            robot.Expect("subscribe robot_pose \\(udp");
            robot.Expect("advertise cmd_vel geometry_msgs/Twist");
            player.Expect("show: Joystick .* joystick shown", "show");
        }
    }

    [Fact]
    public void DrawsTheMapAndRefusesAShortGrid()
    {
        using (Running robot = Running.Robot())
        using (Running player = Connected(robot))
        {
            // The grid declares 3 x 2 = 6 cells but gives only two values, so the player must warn
            // rather than draw it.
            robot.Type(Publish("map", "{'info': {'resolution': 0.5, 'width': 3, 'height': 2, 'origin': " + Pose("0", "0") + "}, 'data': [0, 0]}"));
            player.Expect("Warning: Map message size does not match its data");
            // A 48 pixel drag to the right moves the camera one world unit the other way, so x
            // goes from 0 to -1.
            player.Type("drag 400 240 448 240");
            player.Expect("show: Main Camera at \\(-1.00, 0.00", "show");
            robot.Type(Map);
            player.Expect("MessageBox\\] 地图已收到");
            string cells = player.Expect("show: Map at \\(-1.00, -1.00, 0.00\\).* sprite on 3x2", "show");
            // The data [-1, 0, 100, 0, 0, -1] holds two unknown cells, drawn gray (0.5 × 255
            // rounds to 128), three free cells drawn white and one obstacle drawn black, and the
            // counts after the colours match that.
            Assert.Contains("(128, 128, 128, 255):2", cells);
            Assert.Contains("(255, 255, 255, 255):3", cells);
            Assert.Contains("(0, 0, 0, 255):1", cells);
            // The first map aims the camera at the robot.
            player.Expect("show: Main Camera at \\(0.00, 0.00", "show");
            // A map of the same size is drawn on the same texture.
            player.Mark();
            robot.Type(Map);
            player.Expect("Update map");
            player.Mark();
            // The texture number is cut from the end of the first map's line, so this matches only
            // if the second map reused that same texture.
            player.Expect("show: Map at .* " + Regex.Match(cells, "texture #\\d+$").Value + "$", "show");
        }
    }

    [Fact]
    public void GlidesTheRobotToItsPose()
    {
        using (Running robot = Running.Robot())
        using (Running player = Connected(robot))
        {
            // A status reply fits no subscriber; it is dropped and the pose after it still comes.
            robot.Type("{\"op\": \"status\", \"level\": \"error\", \"msg\": \"bad op\"}", Publish("robot_pose", Stamped("1", "0.5")));
            player.Expect("show: Robot at \\(1.00, 0.50, 0.00\\)", "show");
            // No OnError line shows the status reply was dropped quietly rather than reported.
            Assert.False(player.Printed("OnError:"));
        }
    }

    [Fact]
    public void SendsTheGoalPickedOnTheMap()
    {
        using (Running robot = Running.Robot())
        using (Running player = Connected(robot))
        {
            // One world unit is 48 pixels: the camera shows 2 x 5 units on 480 pixels. A click
            // before SetGoal sends nothing.
            player.Type("click 424 240", "press setgoal", "tap 448 288");
            // The tap at (448, 288) is 48 pixels right of and 48 pixels above the centre, which is
            // world (1, 1). Its 45 degree heading is sent as z = sin 22.5° ≈ 0.38268 and w = cos
            // 22.5° ≈ 0.92387.
            Assert.Matches("\"x\": ?1, ?\"y\": ?1,.*\"z\": ?0.38268.*\"w\": ?0.92387", robot.Expect("publish move_base_simple/goal "));
            player.Expect("show: Goal at \\(1.00, 1.00, 0.00\\) angle 45.0 sprite on", "show");
            player.Mark();
            player.Type("press setgoal", "click 424 240");
            // The click at x 424 is 24 pixels, half a unit, right of the centre, so the second
            // goal lands at (0.5, 0) with angle 0.
            robot.Expect("publish move_base_simple/goal .*\"x\": ?0.5, ?\"y\": ?0,");
            player.Expect("show: Goal at \\(0.50, 0.00, 0.00\\) angle 0.0 sprite on", "show");
        }
    }

    [Fact]
    public void DrawsThePathAndFinishesOnArrival()
    {
        using (Running robot = Running.Robot())
        using (Running player = Connected(robot))
        {
            // A path re-arms the arrival check, so it comes once the goal marker is placed.
            robot.Type(Publish("move_base_simple/goal", Stamped("1", "0")));
            player.Expect("show: Goal at \\(1.00, 0.00, 0.00\\).* sprite on", "show");
            robot.Type(Path);
            player.Expect("show: Path at .* line 3: \\(0.00, 0.00\\) \\(0.50, 0.00\\) \\(1.00, 0.00\\)", "show");
            player.Mark();
            // A pose at the path's last point (1, 0) counts as arrival: the path is cleared to
            // zero points and the goal marker is hidden.
            robot.Type(Publish("robot_pose", Stamped("1", "0")));
            player.Expect("show: Path at .* line 0:", "show");
            player.Expect("show: Goal at .* sprite off", "show");
        }
    }

    [Fact]
    public void PlacesTheFramesFromTf()
    {
        using (Running robot = Running.Robot())
        using (Running player = Connected(robot))
        {
            robot.Type(Tf);
            // odom takes only the first transform, while base_link also adds its own 0.5 offset,
            // turned 90 degrees into y.
            player.Expect("show: odom at \\(1.00, 2.00, 0.00\\) angle 90.0", "show");
            player.Expect("show: base_link at \\(1.00, 2.50, 0.00\\) angle 90.0", "show");
        }
    }

    [Fact]
    public void DrivesWithTheJoystickPastItsDeadZone()
    {
        using (Running robot = Running.Robot())
        using (Running player = Connected(robot))
        {
            // A stick inside the dead zone sends nothing, so the first command is the push's.
            player.Type("stick 0.1 0.1", "sleep 0.5", "stick 0.5 1", "sleep 0.2", "stick 0 0");
            // Only the first cmd_vel publish is matched, so any command sent while the stick was
            // in the dead zone would make this fail.
            Assert.Matches("\"linear\": ?\\{\"x\": ?0.25, ?\"y\": ?0, ?\"z\": ?0\\}, ?\"angular\": ?\\{\"x\": ?0, ?\"y\": ?0, ?\"z\": ?-0.2\\}", robot.Expect("publish cmd_vel "));
        }
    }

    [Fact]
    public void PansAndZoomsTheMapView()
    {
        using (Running player = Running.Player("nav"))
        {
            // At size 6 a pixel is 0.025 units; two fingers moving together pan four times that.
            player.Type("wheel 1", "wheel 1", "fingers 400 240 10 0 500 240 10 0", "drag 400 240 400 200");
            // The fingers move 10 pixels right and pan x by -4 × 10 × 0.025 = -1, and the drag 40
            // pixels down pans y by 40 × 0.025 = +1, which gives (-1, 1).
            player.Expect("show: Main Camera at \\(-1.00, 1.00, -10.00\\) angle 0.0 camera size 6.00", "show");
            // Fingers from 300 to 200 pixels apart zoom out by one, up to 6.
            player.Type("wheel -1", "fingers 350 240 -50 0 550 240 50 0");
            player.Expect("show: Main Camera .* size 4.50", "show");
            player.Type("fingers 350 240 50 0 550 240 -50 0", "fingers 350 240 50 0 550 240 -50 0");
            player.Expect("show: Main Camera .* size 6.00", "show");
            // Aim brings the camera back to (0, 0) in x and y and keeps its z at -10.
            player.Type("press aim");
            player.Expect("show: Main Camera at \\(0.00, 0.00, -10.00\\)", "show");
        }
    }

    [Fact]
    public void ResetsOnDisconnectAndReconnectsWhenTheLaunchIsLiveAgain()
    {
        using (Running robot = Running.Robot())
        using (Running player = Connected(robot))
        {
            // The parsed-message count must read zero before the robot sends anything.
            player.Expect("Performance\\] UpdateParseredMessge=0");
            robot.Type(Map, Publish("move_base_simple/goal", Stamped("1", "0")), Publish("robot_pose", Stamped("1", "1")));
            player.Expect("show: Goal at .* sprite on", "show");
            robot.Type(Path);
            player.Expect("show: Path at .* line 3", "show");
            player.Mark();
            // Stopping the nav launch must make the player report the drop and reset what it
            // shows. The 3 x 2 texture is kept but all six cells turn gray, the goal is hidden,
            // the path is emptied and the joystick is hidden.
            robot.Type("stop nav");
            player.Expect("MessageBox\\] 功能已经断开");
            player.Expect("MessageBox\\] 机器人功能断开");
            player.Expect("show: Map at .* sprite on 3x2 \\(128, 128, 128, 255\\):6 texture", "show");
            Assert.Matches(" sprite off", player.Expect("show: Goal at"));
            Assert.Matches(" line 0:", player.Expect("show: Path at"));
            Assert.Matches(" joystick hidden", player.Expect("show: Joystick at"));
            // Only x and y below 0.5 are accepted, which rules out the robot still standing at (1,
            // 1), the pose it had before the stop.
            player.Expect("show: Robot at \\(0.[0-4]\\d, 0.[0-4]\\d", "show");
            // Marked so that the map subscription awaited next is the one made after the launch
            // comes back.
            robot.Mark();
            robot.Type("start nav");
            player.Expect("MessageBox\\] 功能已经连接");
            robot.Expect("subscribe map \\(ws\\)");
            player.Mark();
            // Pressing disconnect while the launch is live drops the link and then connects again,
            // as the next two expectations require.
            player.Type("press disconnect");
            player.Expect("MessageBox\\] 功能已经断开");
            player.Expect("MessageBox\\] 功能已经连接");
        }
    }

    [Fact]
    public void RetriesAnUnreachableBridgeWithoutGatheringSockets()
    {
        // The launch is live but its bridge is on other ports, so each retry fails.
        using (Running robot = Running.Robot("--launch nav --port 9091 --udp-port 9091"))
        using (Running player = Running.Player("nav"))
        {
            player.Expect("Connecting to ROS");
            // The open-file count after the first attempt is the baseline against which five more
            // retries are measured.
            int files = player.OpenFiles();
            for (int i = 0; i < 5; i++)
            {
                player.Mark();
                player.Expect("Connecting to ROS");
            }
            // A task server request may be open at either count; a socket kept per retry is not.
            Assert.InRange(player.OpenFiles(), 0, files + 2);
        }
    }

    [Fact]
    public void ShowsTheWebcam()
    {
        using (Running player = Running.Player("nav"))
        {
            // No robot is started, because the camera image depends only on the webcam texture,
            // which reports 640 x 480 and is playing.
            player.Expect("show: CameraImage .* image 640x480 playing", "show");
        }
    }
}
