// Robot stand-in: the robot's rosbridge, on a websocket and a UDP socket, relaying subscribe, advertise and publish ops.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimpleJSON;
using WebSocketSharp;
using WebSocketSharp.Server;

/// <summary>
/// The robot's rosbridge: notes which client is subscribed to which topic, over the websocket
/// (by session id) or by UDP (by the sender's endpoint), and forwards publishes to them.
/// </summary>
public static class Bridge
{
    static readonly object gate = new object();
    static readonly Dictionary<string, HashSet<object>> subscribers = new Dictionary<string, HashSet<object>>();
    static WebSocketServer server;
    static UdpClient udp;

    /// <summary>
    /// Whether the bridge is up (some launch is running); while it is down, websocket clients are
    /// closed as they open and UDP ops are ignored.
    /// </summary>
    public static Func<bool> IsUp = () => true;

    public static void Start(IPAddress address, int port, int udpPort)
    {
        server = new WebSocketServer(address, port);
        server.Log.Output = (data, file) => Console.Error.WriteLine("websocket: " + data.Message.Split('\n')[0]);
        server.ReuseAddress = true;
        server.AddWebSocketService<Session>("/");
        server.Start();
        udp = new UdpClient(new IPEndPoint(address, udpPort));
        new Thread(ReceiveUdp) { IsBackground = true }.Start();
    }

    static void ReceiveUdp()
    {
        while (true)
        {
            IPEndPoint from = null;
            byte[] data = null;
            Program.Quietly(() => data = udp.Receive(ref from));
            if (data != null && IsUp())
            {
                Handle(Encoding.ASCII.GetString(data), from);
            }
            else if (data != null)
            {
                Program.Print("udp op ignored (bridge down)");
            }
        }
    }

    static string Text(JSONNode root, string key)
    {
        return root == null ? null : (string)root[key];
    }

    /// <summary>
    /// Handles one JSON op from a client: a websocket session id (string), a UDP endpoint
    /// (IPEndPoint), or null for a node on the robot.
    /// </summary>
    public static void Handle(string text, object client)
    {
        JSONNode root = null;
        Program.Quietly(() => root = JSON.Parse(text));
        string op = Text(root, "op"), topic = Text(root, "topic");
        if (op == "subscribe" && topic != null)
        {
            lock (gate)
            {
                if (!subscribers.ContainsKey(topic))
                {
                    subscribers[topic] = new HashSet<object>();
                }
                if (client != null)
                {
                    subscribers[topic].Add(client);
                }
            }
            string channel = client is string ? "ws" : client != null ? "udp " + client : "robot";
            Program.Print("subscribe " + topic + " (" + channel + ")");
        }
        else if (op == "advertise" && topic != null)
        {
            Program.Print("advertise " + topic + " " + Text(root, "type"));
        }
        else if (op == "publish" && topic != null)
        {
            JSONNode msg = root["msg"];
            string msgText = msg == null ? "{}" : msg.ToString();
            Program.Print("publish " + topic + " " + msgText);
            Forward(topic, "{\"topic\": \"" + topic + "\", \"msg\": " + msgText + ", \"op\": \"publish\"}");
        }
        else if (op == "status" && client == null)
        {
            // A status report, as rosbridge sends after a failed op, to every subscribed client.
            Program.Print("status " + Text(root, "msg"));
            Forward(null, text);
        }
        else
        {
            Program.Print("op ignored: " + text);
        }
    }

    /// <summary>
    /// Sends text to the subscribers of topic (of any topic if it is null), outside the lock so a
    /// slow client holds up no op.
    /// </summary>
    static void Forward(string topic, string text)
    {
        List<object> clients;
        lock (gate)
        {
            clients = topic == null ? subscribers.Values.SelectMany(set => set).Distinct().ToList()
                : subscribers.ContainsKey(topic) ? new List<object>(subscribers[topic]) : new List<object>();
        }
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        WebSocketSessionManager sessions = server.WebSocketServices["/"].Sessions;
        foreach (object client in clients)
        {
            if (client is string)
            {
                Program.Quietly(() => sessions.SendTo(text, (string)client));
            }
            else
            {
                Program.Quietly(() => udp.Send(bytes, bytes.Length, (IPEndPoint)client));
            }
        }
    }

    /// <summary>
    /// The bridge goes down: every subscription is forgotten and every websocket session closed.
    /// </summary>
    public static void Drop()
    {
        lock (gate)
        {
            subscribers.Clear();
        }
        WebSocketSessionManager sessions = server.WebSocketServices["/"].Sessions;
        foreach (string id in new List<string>(sessions.IDs))
        {
            Program.Quietly(() => sessions.CloseSession(id));
        }
    }

    /// <summary>
    /// One websocket client of the bridge.
    /// </summary>
    class Session : WebSocketBehavior
    {
        protected override void OnOpen()
        {
            Program.Print(IsUp() ? "client connected" : "client refused (bridge down)");
            if (!IsUp())
            {
                Context.WebSocket.Close();
            }
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText && IsUp())
            {
                Handle(e.Data, ID);
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            lock (gate)
            {
                foreach (HashSet<object> set in subscribers.Values)
                {
                    set.Remove(ID);
                }
            }
            Program.Print("client closed");
        }
    }
}
