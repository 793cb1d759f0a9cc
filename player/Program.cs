// The player: the short example that does the engine's part. It builds one scene, runs its frames
// and stands for the host's input devices and UI with commands read from standard input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CnControls;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// `player SCENE` runs the scene's frames, about 60 a second, until `quit` or the end of its input.
/// </summary>
public static class Program
{
    /// <summary>
    /// Printed once at start and again after any command that fails to parse, so the user sees the
    /// command forms again.
    /// </summary>
    const string Usage = "commands: sleep S | tap X Y | click X Y | drag X0 Y0 X1 Y1 | wheel D | "
        + "fingers X0 Y0 DX0 DY0 X1 Y1 DX1 DY1 | stick X Y | press NAME | slider NAME V | goal X Y ANGLE | show | quit";

    static int Main(string[] args)
    {
        // The scenes' texts are Chinese: printed as UTF-8 whatever the terminal's locale.
        Console.SetOut(TextWriter.Synchronized(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true }));
        // With no argument the name is empty, and Build gives null for it, so the usage return
        // below also keeps args[0] from being read when args is empty.
        Scene scene = Scenes.Build(args.Length > 0 ? args[0] : "");
        if (scene == null)
        {
            Console.Error.WriteLine("usage: player nav|connector|teleop|touch|mapview|terrain");
            // Exit code 2 tells the caller the scene name was not one of the six.
            return 2;
        }
        Console.WriteLine("player: scene " + args[0] + "; " + Usage);
        // The reader thread fills this queue and the frame loop takes from it without waiting, so
        // frames keep running while no input arrives.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            // End of input is turned into a quit, so piping a finished script ends the player.
            lines.Add("quit");
        });
        // As a background thread it does not keep the process open while it waits in ReadLine.
        reader.IsBackground = true;
        reader.Start();

        IEnumerator command = null;
        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            // A command sets the input of each frame it spans; the next line is read when it ends.
            while (command == null || !command.MoveNext())
            {
                string line;
                // TryTake does not wait: with nothing queued the frame runs with no command. A
                // command that takes no frame (press, show, stick) gives a null enumerator, so the
                // loop goes round and runs the next queued line before the same frame; one that
                // yields advances one step per frame.
                if (!lines.TryTake(out line))
                {
                    command = null;
                    break;
                }
                // Null separators split on any whitespace and empty entries are dropped, so "tap
                // 1 2" gives three words and a blank line gives none, which Run treats as an empty
                // verb.
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0 && words[0] == "quit")
                {
                    Engine.Quit();
                    // As the engine ends its process: threads the scripts left blocked end with it.
                    Environment.Exit(0);
                }
                command = Run(scene, words);
            }
            // Frames are paced to about 16 ms: if a pass took 5 ms the player sleeps 11; if it
            // took 20 ms, wait is -4 and it still sleeps 1. The clock restarts after the sleep, so
            // the next elapsed time covers command handling and Engine.Frame.
            Engine.Frame();
            long wait = 16 - clock.ElapsedMilliseconds;
            Thread.Sleep((int)Math.Max(wait, 1));
            clock.Restart();
        }
    }

    /// <summary>
    /// press and slider take a name, not a number, so they are handled before the other words are
    /// parsed as numbers. A missing word, unknown button or unparsable number throws inside the try
    /// and is printed with the usage; exceptions raised by the button or slider action itself go
    /// through Act and are logged instead.
    /// </summary>
    static IEnumerator Run(Scene scene, string[] words)
    {
        try
        {
            switch (words.Length == 0 ? "" : words[0])
            {
                case "press":
                    Act(scene.Buttons[words[1]]);
                    return null;
                case "slider":
                    // The value is parsed here, outside Act, so a bad number reaches the usage
                    // message rather than the log.
                    float value = Number(words[2]);
                    // The slider is looked up inside the lambda, so an unknown slider name throws
                    // in Act and is logged, unlike an unknown button, whose lookup above is
                    // outside Act.
                    Act(() => scene.Sliders[words[1]](value));
                    return null;
            }
            // Every word after the verb is parsed before the verb is checked, so "tap 1 x" fails
            // with a number error, not an unknown command.
            return Command(scene, words.Length == 0 ? "" : words[0], words.Skip(1).Select(Number).ToArray());
        }
        catch (Exception e)
        {
            Console.WriteLine("player: " + e.Message + "; " + Usage);
            return null;
        }
    }

    static float Number(string word)
    {
        // Invariant culture: "0.5" parses the same whatever the machine's locale.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The frames of a command whose arguments are numbers, or null when it takes no frame.
    /// </summary>
    static IEnumerator Command(Scene scene, string verb, float[] n)
    {
        switch (verb)
        {
            // Sleep counts wall time, not frames, so the number of frames it spans depends on how
            // fast they run.
            case "sleep": return Sleep(n[0]);
            case "tap": return Tap(new Vector2(n[0], n[1]));
            // A click holds button 0 at one point for one frame; the release happens at the next
            // MoveNext, so the frame after sees it up.
            case "click": return Drag(0, n[0], n[1], n[0], n[1], 0);
            // A drag holds button 2 over 11 frames: with 10 steps, i runs 0..10 and f = i / 10
            // goes 0, 0.1, ... 1.
            case "drag": return Drag(2, n[0], n[1], n[2], n[3], 10);
            case "wheel": return Wheel(n[0]);
            case "fingers": return Fingers(n);
            case "stick":
                // The stick keeps this value across frames until the next stick command. In a
                // scene with no joystick this throws and Run prints the usage.
                scene.Joystick.stick = new Vector2(n[0], n[1]);
                return null;
            case "goal":
                // Goal is set only in the connector scene; elsewhere it is null and the call
                // throws inside Act, where it is logged.
                Act(() => scene.Goal(n[0], n[1], n[2]));
                return null;
            case "show":
                Show();
                return null;
            case "":
                return null;
        }
        throw new ArgumentException("unknown command " + verb);
    }

    static IEnumerator Sleep(float seconds)
    {
        // A sleep of zero or less never yields, so it takes no frame.
        for (Stopwatch clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds;)
        {
            yield return null;
        }
    }

    static IEnumerator Tap(Vector2 position)
    {
        // The finger is down for one frame and up for the next; the touches are cleared when the
        // command's enumerator runs out.
        Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = position } };
        yield return null;
        Input.touches = new[] { new Touch { phase = TouchPhase.Ended, position = position } };
        yield return null;
        Input.touches = new Touch[0];
    }

    /// <summary>
    /// Holds a mouse button at (x0, y0), moves it to (x1, y1) over the given steps, one a frame, and
    /// lets it go; a click is a drag of no steps.
    /// </summary>
    static IEnumerator Drag(int button, float x0, float y0, float x1, float y1, int steps)
    {
        Input.SetMouseButton(button, true);
        for (int i = 0; i <= steps; i++)
        {
            // With no steps f stays 0, which keeps the division by zero out.
            float f = steps == 0 ? 0 : (float)i / steps;
            Input.mousePosition = new Vector3(x0 + (x1 - x0) * f, y0 + (y1 - y0) * f, 0);
            yield return null;
        }
        Input.SetMouseButton(button, false);
    }

    static IEnumerator Wheel(float delta)
    {
        // The scroll value lasts one frame and is reset to 0 when the command ends.
        Input.SetAxis("Mouse ScrollWheel", delta);
        yield return null;
        Input.SetAxis("Mouse ScrollWheel", 0);
    }

    static IEnumerator Fingers(float[] n)
    {
        // Two moving fingers for one frame, each from four numbers in order: x, y, dx, dy.
        Input.touches = new[]
        {
            new Touch { phase = TouchPhase.Moved, position = new Vector2(n[0], n[1]), deltaPosition = new Vector2(n[2], n[3]) },
            new Touch { phase = TouchPhase.Moved, position = new Vector2(n[4], n[5]), deltaPosition = new Vector2(n[6], n[7]) },
        };
        yield return null;
        Input.touches = new Touch[0];
    }

    /// <summary>
    /// Errors of scene callbacks are logged, so one failing button does not end the frame loop.
    /// </summary>
    static void Act(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    /// <summary>
    /// Prints each object: name, position, z angle and what it renders.
    /// </summary>
    static void Show()
    {
        foreach (GameObject go in Engine.Objects)
        {
            Transform t = go.transform;
            string line = string.Format(CultureInfo.InvariantCulture, "show: {0} at ({1:0.00}, {2:0.00}, {3:0.00}) angle {4:0.0}",
                go.name, t.position.x, t.position.y, t.position.z, t.rotation.eulerAngles.z);
            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                line += " sprite " + (sprite.enabled ? "on" : "off");
                if (sprite.sprite != null)
                {
                    Texture2D texture = sprite.sprite.texture;
                    // Counts the pixels of each distinct colour, in the order each colour is first
                    // met; the instance id shows when two objects draw the same texture.
                    line += " " + texture.width + "x" + texture.height + string.Concat(texture.GetPixels32()
                        .GroupBy(c => c).Select(g => " " + g.Key + ":" + g.Count())) + " texture #" + texture.GetInstanceID();
                }
            }
            LineRenderer path = go.GetComponent<LineRenderer>();
            if (path != null)
            {
                line += " line " + path.numPositions + ":";
                for (int i = 0; i < path.numPositions; i++)
                {
                    line += string.Format(CultureInfo.InvariantCulture, " ({0:0.00}, {1:0.00})", path.GetPosition(i).x, path.GetPosition(i).y);
                }
            }
            RawImage image = go.GetComponent<RawImage>();
            if (image != null && image.texture != null)
            {
                WebCamTexture camera = image.texture as WebCamTexture;
                line += " image " + image.texture.width + "x" + image.texture.height + (camera != null && camera.isPlaying ? " playing" : "");
            }
            Text text = go.GetComponent<Text>();
            if (text != null)
            {
                // Line breaks are replaced so that each object stays on one output line.
                line += " text \"" + text.text.Replace("\n", " | ") + "\"";
            }
            Camera view = go.GetComponent<Camera>();
            if (view != null)
            {
                line += string.Format(CultureInfo.InvariantCulture, " camera size {0:0.00}", view.orthographicSize);
            }
            SimpleJoystick joystick = go.GetComponent<SimpleJoystick>();
            if (joystick != null)
            {
                line += " joystick " + (joystick.enabled ? "shown" : "hidden");
            }
            RosConnector connector = go.GetComponent<RosConnector>();
            if (connector != null)
            {
                line += " alive " + connector.isAlive();
            }
            UnityEngine.Terrain terrain = go.GetComponent<UnityEngine.Terrain>();
            if (terrain != null)
            {
                int size = terrain.terrainData.heightmapResolution;
                // Counts heightmap samples above 0 out of all of them: at resolution 65 that is
                // some number "of 4225".
                line += " terrain raised " + terrain.terrainData.GetHeights(0, 0, size, size).Cast<float>().Count(h => h > 0) + " of " + size * size;
            }
            Console.WriteLine(line);
        }
    }
}
