// The app's scenes, built in code as the engine would load them from scene files: objects,
// components and the serialized values a scene file would hold (every address and ip 127.0.0.1).
using System;
using System.Collections.Generic;
using CnControls;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A built scene with the UI it offers the player: buttons by name, sliders by name, and the
/// joystick.
/// </summary>
public class Scene
{
    /// <summary>
    /// Keyed by the name the `press` command gives; a scene without buttons leaves this empty.
    /// </summary>
    public Dictionary<string, Action> Buttons = new Dictionary<string, Action>();
    public Dictionary<string, Action<float>> Sliders = new Dictionary<string, Action<float>>();
    /// <summary>
    /// Stays null in scenes that build no joystick.
    /// </summary>
    public SimpleJoystick Joystick;
    /// <summary>
    /// The connector's navigation goal: x, y and the angle about z in degrees.
    /// </summary>
    public Action<float, float, float> Goal;
}

/// <summary>
/// Builds each scene of the app by name.
/// </summary>
public static class Scenes
{
    const string Address = "127.0.0.1";

    /// <summary>
    /// Any other name, the empty one included, gives null, which Main answers with its usage.
    /// </summary>
    public static Scene Build(string name)
    {
        switch (name)
        {
            case "nav": return Nav();
            case "connector": return Connector();
            case "teleop": return Teleop();
            case "touch": return Touch();
            case "mapview": return MapView();
            case "terrain": return Terrain();
            default: return null;
        }
    }

    /// <summary>
    /// Each call makes a new object holding one component; a null parent leaves it at the scene's
    /// root.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        return go.AddComponent<T>();
    }

    static Camera MainCamera()
    {
        Camera camera = Add<Camera>("Main Camera");
        // Set back along z from the x-y plane where the map, robot and path lie.
        camera.transform.position = new Vector3(0, 0, -10);
        return camera;
    }

    static void MessageBox()
    {
        global::MessageBox box = Add<global::MessageBox>("MessageBox");
        // Fills the box's serialized mainMessage field, as a scene file would, with a Text on the
        // box's own object.
        Engine.SetField(box, "mainMessage", box.gameObject.AddComponent<Text>());
    }

    static void Frames()
    {
        foreach (string id in new[] { "map", "odom", "base_link" })
        {
            // One Frame object per tf frame, named as its id.
            Add<Frame>(id).frame_id = id;
        }
    }

    /// <summary>
    /// The map drawn by a MapSubscriber on a sprite, with its three colours.
    /// </summary>
    static MapSubscriber Map(Transform parent)
    {
        MapSubscriber map = Add<MapSubscriber>("Map", parent);
        map.gameObject.AddComponent<SpriteRenderer>();
        // Grey for unknown cells, white for free and black for obstacles; these are the colours
        // Show counts in the map texture.
        map.unknowColor = new Color32(128, 128, 128, 255);
        map.walkableColor = new Color32(255, 255, 255, 255);
        map.obstacleColor = new Color32(0, 0, 0, 255);
        return map;
    }

    /// <summary>
    /// The object named RosConnector, to which MapSuscribler hands each map.
    /// </summary>
    static RosConnector Connector(Transform robot, Transform target, LineRenderer navPath)
    {
        RosConnector connector = Add<RosConnector>("RosConnector");
        connector.ip = Address;
        connector.port = 9090;
        // The map object is a child of the connector.
        connector.map2d = Map(connector.transform);
        connector.robot = robot;
        connector.target = target;
        connector.navPath = navPath;
        return connector;
    }

    static Scene Nav()
    {
        Scene scene = new Scene();
        MainCamera();
        Add<EventSystem>("EventSystem");
        MessageBox();
        Frames();
        scene.Joystick = Add<SimpleJoystick>("Joystick");
        NavLaunch launch = Add<NavLaunch>("NavLaunch");
        launch.launchName = "nav";
        launch.address = Address;
        launch.websocketport = 9090;
        launch.udpPort = 9090;
        Engine.SetField(launch, "performance", Add<Text>("Performance"));
        Engine.SetField(launch, "joystick", scene.Joystick);
        // The joystick is shown only while the launch is connected.
        Engine.SetField(launch, "whenConnected", Event(() => scene.Joystick.enabled = true));
        Engine.SetField(launch, "whenDisconnected", Event(() => scene.Joystick.enabled = false));
        // The monitor sits on the launch's object and asks the task server on the same address as
        // the bridge.
        Engine.SetField(launch.gameObject.AddComponent<RobotProcessMonitor>(), "address", Address);

        MapSubscriber map = Map(launch.transform);
        map.BigData = true;
        MapController controller = map.gameObject.AddComponent<MapController>();
        // When the first map arrives the camera is aimed at the robot.
        Engine.SetField(map, "OnFirstGetMap", Event(controller.AimCameraToRobot));
        RobotposeSubscriber robot = Add<RobotposeSubscriber>("Robot", launch.transform);
        CurrentGoalSubscriber goal = Add<CurrentGoalSubscriber>("Goal", launch.transform);
        goal.gameObject.AddComponent<SpriteRenderer>();
        NavPathSubscriber path = Add<NavPathSubscriber>("Path", launch.transform);
        path.gameObject.AddComponent<LineRenderer>();
        path.goalSubscriber = goal;
        path.robotPoseSubscriber = robot;
        path.navFinishNotify = new[] { goal.gameObject };
        // The TF subscriber sits on the launch object itself, not on a child of its own.
        launch.subscribers = new BaseSubscriber[] { map, robot, goal, path, launch.gameObject.AddComponent<TFSubscriber>() };
        foreach (BaseSubscriber subscriber in launch.subscribers)
        {
            // Every subscriber gets the same 50 ms interval.
            subscriber.minProcessIntervalMillSeconds = 50;
        }
        launch.publishers = new BasePublisher[] { launch.gameObject.AddComponent<CmdVelPublisher>(), launch.gameObject.AddComponent<NavGoalPublisher>() };

        // The web camera draws into a RawImage object of its own, which Show reports with its
        // size.
        Add<WebCamera>("WebCamera").rawimage = Add<RawImage>("CameraImage");
        scene.Buttons["setgoal"] = controller.SetGoal;
        scene.Buttons["aim"] = controller.AimCameraToRobot;
        scene.Buttons["disconnect"] = launch.Disconnect;
        return scene;
    }

    static UnityEvent Event(UnityAction action)
    {
        UnityEvent unityEvent = new UnityEvent();
        unityEvent.AddListener(action);
        return unityEvent;
    }

    static Scene Connector()
    {
        Scene scene = new Scene();
        MainCamera();
        MessageBox();
        Frames();
        Transform robot = new GameObject("Robot").transform;
        Transform target = new GameObject("Target").transform;
        LineRenderer navPath = Add<LineRenderer>("Path");
        RosConnector connector = Connector(robot, target, navPath);
        // The connector must exist before its transform can parent the other three, so they are
        // parented after it is built.
        robot.parent = target.parent = navPath.transform.parent = connector.transform;
        Engine.SetField(connector, "displayMessage", Add<Text>("Status"));
        Engine.SetField(connector, "txtBtnConnect", Add<Text>("ConnectLabel"));
        ConnectionManager manager = Add<ConnectionManager>("ConnectionManager");
        Engine.SetField(manager, "rosconnector", connector);
        Engine.SetField(manager, "displayMessage", Add<Text>("Discovery"));
        scene.Buttons["connect"] = connector.OnBtnConnectClick;
        scene.Buttons["emergency"] = manager.OnBtnEmegryClick;
        // The angle is a rotation about z in degrees, so goal 1 2 90 faces the robot along y at
        // (1, 2).
        scene.Goal = (x, y, angle) => connector.SetNavGoal(new Vector3(x, y, 0), Quaternion.Euler(0, 0, angle));
        return scene;
    }

    static Scene Teleop()
    {
        Scene scene = new Scene();
        scene.Joystick = Add<SimpleJoystick>("Joystick");
        RosTest1 teleop = Add<RosTest1>("RosTest1");
        teleop.ip = Address;
        // Each slider starts at 1 and fills maxLinearSpeed or maxAngularSpeed by its name.
        foreach (string name in new[] { "linear", "angular" })
        {
            Slider slider = Add<Slider>(name);
            slider.value = 1;
            Engine.SetField(teleop, name == "linear" ? "maxLinearSpeed" : "maxAngularSpeed", slider);
            // slider is declared inside the loop, so each lambda sets its own slider.
            scene.Sliders[name] = v => slider.value = v;
        }
        return scene;
    }

    static Scene Touch()
    {
        Scene scene = new Scene();
        MainCamera();
        MapTouchControl control = Add<MapTouchControl>("MapTouchControl");
        // Both the control and the slider start at 0.3 so they agree before the first change.
        control.stepMinDuration = 0.3f;
        Slider slider = Add<Slider>("Duration");
        slider.value = 0.3f;
        Engine.SetField(control, "info", Add<Text>("Info"));
        Engine.SetField(control, "slider", slider);
        // As the slider's change event would.
        scene.Sliders["duration"] = v =>
        {
            slider.value = v;
            // Called after the value is set, so the control reads the new value.
            control.ChangeStepMinDuration();
        };
        return scene;
    }

    static Scene MapView()
    {
        Scene scene = new Scene();
        MapDisplayer displayer = Add<MapDisplayer>("MapDisplayer");
        displayer.ip = Address;
        displayer.mapImage = Add<RawImage>("MapImage");
        // A connector with no robot, target or path object; this scene only needs the RosConnector
        // object and its Map child.
        Connector(null, null, null);
        scene.Buttons["connect"] = displayer.Connect;
        return scene;
    }

    static Scene Terrain()
    {
        TerrainCreateTest terrainTest = Add<TerrainCreateTest>("TerrainCreateTest");
        terrainTest.ip = Address;
        terrainTest.mapTerrain = Add<UnityEngine.Terrain>("Terrain");
        terrainTest.mapTerrain.terrainData = new TerrainData();
        // 65 gives a 65 by 65 grid of heights, 4225 samples, all 0 at first.
        terrainTest.mapTerrain.terrainData.heightmapResolution = 65;
        Connector(null, null, null);
        // The terrain scene offers no buttons, sliders or joystick.
        return new Scene();
    }
}
