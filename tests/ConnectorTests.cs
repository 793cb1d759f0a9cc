using Xunit;

/// <summary>
/// Jobs 11 to 13: scene connector as the player builds it, against the robot stand-in.
/// </summary>
public class ConnectorTests
{
    static Running Found(Running robot)
    {
        Running player = Running.Player("connector");
        player.Expect("Found Norvilin at:127.0.0.1");
        player.Expect("Discovery\\] 发现Norvilin.*IP:127.0.0.1");
        return player;
    }

    [Fact]
    public void FindsTheRobotByItsBeacon()
    {
        using (Running robot = Running.Robot())
        using (Running player = Found(robot))
        {
        }
    }

    [Fact]
    public void RestartsTheMappingLaunch()
    {
        using (Running robot = Running.Robot())
        using (Running player = Found(robot))
        {
            player.Type("press emergency");
            robot.Expect("restart createmap");
            player.Expect("WWW Ok!: restarted createmap");
        }
    }

    [Fact]
    public void RestartBeforeAnyRobotIsFoundFails()
    {
        using (Running player = Running.Player("connector"))
        {
            player.Type("press emergency");
            player.Expect("get url:http://:9000/task");
            player.Expect("WWW Error: .+");
        }
    }

    [Fact]
    public void ConnectsDrawsAndSendsGoals()
    {
        using (Running robot = Running.Robot())
        using (Running player = Found(robot))
        {
            player.Type("press connect");
            player.Expect("Status\\] Connected");
            player.Expect("ConnectLabel\\] 断开连接");
            robot.Expect("subscribe robot_pose \\(ws\\)");
            robot.Expect("subscribe tf \\(ws\\)");
            robot.Expect("subscribe move_base/NavfnROS/plan \\(ws\\)");
            // The map, tf, path and a robot pose at (1, 0.5) arrive together, and the next four
            // expectations check that each one was drawn.
            robot.Type(NavTests.Map, NavTests.Tf, NavTests.Path, NavTests.Publish("robot_pose", NavTests.Stamped("1", "0.5")));
            player.Expect("show: Map at \\(-1.00, -1.00, 0.00\\).* sprite on 3x2", "show");
            player.Expect("show: base_link at \\(1.00, 2.50, 0.00\\) angle 90.0", "show");
            player.Expect("show: Path at .* line 3: \\(0.00, 0.00\\) \\(0.50, 0.00\\) \\(1.00, 0.00\\)", "show");
            player.Expect("show: Robot at \\(1.00, 0.50, 0.00\\)", "show");
            player.Type("goal 1 1 45");
            // A 45 degree heading about z is published as quaternion z = sin 22.5° ≈ 0.38268.
            robot.Expect("publish move_base_simple/goal .*\"x\": ?1, ?\"y\": ?1,.*\"z\": ?0.38268");
            player.Expect("show: Target at \\(1.00, 1.00, 0.00\\) angle 45.0", "show");
            player.Expect("show: RosConnector .* alive True", "show");
            player.Mark();
            // The second press disconnects: the label goes back to the connect text and the
            // connector shows it is no longer alive.
            player.Type("press connect");
            player.Expect("ConnectLabel\\] 连接");
            player.Expect("show: RosConnector .* alive False", "show");
        }
    }
}
