// Robot stand-in: the robot itself - its launches, task server (HTTP), beacon (UDP) and the input its own nodes give.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Runs the robot on loopback: starts the bridge, task server and beacon, then plays the script
/// file and standard input lines as the robot's nodes would.
/// </summary>
public static class Program
{
    /// <summary>
    /// The names of the running launches, in the order they started; also the lock for itself.
    /// </summary>
    static readonly List<string> running = new List<string>();

    /// <summary>
    /// Prints one event line, prefixed "robot: ".
    /// </summary>
    public static void Print(string line)
    {
        Console.Out.WriteLine("robot: " + line);
    }

    /// <summary>
    /// Runs action, printing to standard error what it throws instead of throwing.
    /// </summary>
    public static void Quietly(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("robot: " + e.Message);
        }
    }

    static int Main(string[] args)
    {
        var stdout = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
        Console.SetOut(TextWriter.Synchronized(stdout));
        IPAddress address = IPAddress.Loopback, beacon = IPAddress.Loopback;
        int port = 9090, udpPort = 9090, taskPort = 9000;
        string script = null;
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--"))
                {
                    script = args[i];
                    continue;
                }
                string value = args[i + 1];
                switch (args[i++])
                {
                    case "--launch": SetRunning(value, true); break;
                    case "--address": address = IPAddress.Parse(value); break;
                    case "--port": port = int.Parse(value); break;
                    case "--udp-port": udpPort = int.Parse(value); break;
                    case "--task-port": taskPort = int.Parse(value); break;
                    case "--beacon": beacon = IPAddress.Parse(value); break;
                    default: throw new ArgumentException();
                }
            }
        }
        catch (Exception)
        {
            Console.Error.WriteLine("usage: Robot.exe [--launch NAME]... [--address A] [--port P] [--udp-port P] "
                + "[--task-port P] [--beacon A] [SCRIPT]");
            return 2;
        }

        Bridge.IsUp = () => { lock (running) { return running.Count > 0; } };
        Bridge.Start(address, port, udpPort);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://" + address + ":" + taskPort + "/");
        listener.Start();
        new Thread(() => ServeTasks(listener)) { IsBackground = true }.Start();
        var beaconSocket = new UdpClient(new IPEndPoint(address, 0));
        new Thread(() => SendBeacon(beaconSocket, new IPEndPoint(beacon, 20591))) { IsBackground = true }.Start();
        Print("rosbridge ws://" + address + ":" + port + " and udp " + udpPort + ", task server http://" + address + ":"
            + taskPort + "/, beacon to " + beacon + ":20591, running: " + Running("(none)", ", "));

        var lines = script == null ? new string[0] : File.ReadAllLines(script);
        for (int i = 0; ; i++)
        {
            string line = i < lines.Length ? lines[i] : Console.In.ReadLine();
            if (line == null)
            {
                // End of input does not end the robot: it may run in the background with no input.
                Thread.Sleep(Timeout.Infinite);
            }
            if (line.Trim() == "quit")
            {
                Print("quit");
                Environment.Exit(0);
            }
            Run(line.Trim());
        }
    }

    static void SetRunning(string name, bool live)
    {
        lock (running)
        {
            running.Remove(name);
            if (live)
            {
                running.Add(name);
            }
        }
    }

    static string Running(string none, string separator)
    {
        lock (running)
        {
            return running.Count == 0 ? none : string.Join(separator, running.ToArray());
        }
    }

    /// <summary>
    /// Runs one input line: a JSON op, sleep S, stop NAME or start NAME.
    /// </summary>
    static void Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return;
        }
        string[] words = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        double seconds;
        if (line.StartsWith("{"))
        {
            Bridge.Handle(line, null);
        }
        else if (words[0] == "sleep" && double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
        {
            Thread.Sleep((int)(seconds * 1000));
        }
        else if ((words[0] == "stop" || words[0] == "start") && arg.Length > 0)
        {
            SetRunning(arg, words[0] == "start");
            Print(words[0] + " " + arg);
            if (words[0] == "stop")
            {
                // The launch's rosbridge went down with it.
                Bridge.Drop();
            }
        }
        else
        {
            Print("unknown line: " + line);
        }
    }

    /// <summary>
    /// The task server: /task?cmd=restart&amp;launch=NAME and /task?cmd=list, one request at a time.
    /// </summary>
    static void ServeTasks(HttpListener listener)
    {
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string cmd = context.Request.QueryString["cmd"];
            string launch = context.Request.QueryString["launch"];
            string body = "unknown cmd: " + cmd + "\n";
            context.Response.StatusCode = 400;
            if (cmd == "restart" && !string.IsNullOrEmpty(launch))
            {
                SetRunning(launch, true);
                Print("restart " + launch);
                body = "restarted " + launch + "\n";
                context.Response.StatusCode = 200;
            }
            else if (cmd == "list")
            {
                string names = Running("", "\n");
                body = names.Length > 0 ? names + "\n" : "";
                context.Response.StatusCode = 200;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "text/plain; charset=utf-8";
            Quietly(() => context.Response.Close(bytes, false));
        }
    }

    /// <summary>
    /// Sends the beacon text, ConnectionManager's beaconMessage, once a second.
    /// </summary>
    static void SendBeacon(UdpClient socket, IPEndPoint target)
    {
        byte[] bytes = Encoding.ASCII.GetBytes("norvilin is here!");
        while (true)
        {
            Quietly(() => socket.Send(bytes, bytes.Length, target));
            Thread.Sleep(1000);
        }
    }
}
