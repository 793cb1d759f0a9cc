/*
 * Runs each scene in the Player program through typed commands, starting the Robot program first
 * where a scene needs it, and passes or fails on the lines either program prints. The teleop test
 * checks the twist the robot publishes. The touch test checks the tap report and the camera after
 * a two-finger move. The mapview and terrain tests type NavTests.Map into the robot once it shows
 * a subscribe, then wait for the player to show the map sprite.
 */
using Xunit;

/// <summary>
/// Jobs 14 to 17: scenes teleop, touch, mapview and terrain as the player builds them.
/// </summary>
public class SceneTests
{
    [Fact]
    public void TeleopPublishesTheScaledStick()
    {
        using (Running robot = Running.Robot())
        using (Running player = Running.Player("teleop"))
        {
            player.Type("slider linear 0.5", "slider angular 2", "stick 1 1");
            // With the stick at 1 1, the expected angular z is -2, the negated angular slider.
            robot.Expect("publish cmd_vel .*\"linear\": ?\\{\"x\": ?0.5,.*\"angular\": ?\\{\"x\": ?0, ?\"y\": ?0, ?\"z\": ?-2\\}");
        }
    }

    [Fact]
    public void TouchTellsATapAndMovesTheView()
    {
        using (Running player = Running.Player("touch"))
        {
            player.Type("slider duration 0.2");
            player.Expect("Info\\] slider:0.2");
            player.Type("sleep 0.3", "tap 100 100");
            player.Expect("Info\\] .*Single Touch");
            // At size 5 a pixel is 1/48 unit.
            player.Type("fingers 400 240 24 0 500 240 24 0", "fingers 350 240 -50 0 550 240 50 0");
            // "show" is typed every half second until the camera line appears.
            player.Expect("show: Main Camera at \\(-0.50, 0.00, -10.00\\) angle 0.0 camera size 4.00", "show");
        }
    }

    [Fact]
    public void MapViewDrawsTheMapOnConnect()
    {
        using (Running robot = Running.Robot())
        using (Running player = Running.Player("mapview"))
        {
            player.Type("press connect");
            // The map is typed only after the subscribe is seen.
            robot.Expect("subscribe map \\(ws\\)");
            robot.Type(NavTests.Map);
            player.Expect("show: Map at \\(-1.00, -1.00, 0.00\\).* sprite on 3x2", "show");
        }
    }

    [Fact]
    public void TerrainConnectsOnStartAndHandsTheMapOn()
    {
        using (Running robot = Running.Robot())
        using (Running player = Running.Player("terrain"))
        {
            // No connect is pressed here, so the subscribe must come from the scene on its own.
            robot.Expect("subscribe map \\(ws\\)");
            robot.Type(NavTests.Map);
            player.Expect("show: Map at \\(-1.00, -1.00, 0.00\\).* sprite on 3x2", "show");
        }
    }
}
