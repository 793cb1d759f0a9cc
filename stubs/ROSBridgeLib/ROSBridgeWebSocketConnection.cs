// Replacement for ROSBridgeLib's connection: a rosbridge client over websocket-sharp.
using System;
using System.Collections.Generic;
using System.Reflection;
using SimpleJSON;
using UnityEngine;
using WebSocketSharp;

namespace ROSBridgeLib
{
    /// <summary>
    /// A link to a rosbridge server. Subscriber and publisher types are read by reflection. Messages
    /// are parsed on the websocket's thread; Render, on the main thread, runs the callbacks and the
    /// link events in the order they came.
    /// </summary>
    public class ROSBridgeWebSocketConnection
    {
        public event Action onConnnect, onError, onDisconnect;

        readonly string url;
        readonly List<Type> subscribers = new List<Type>(), publishers = new List<Type>();
        /// <summary>Work for the main thread, queued by the websocket's thread.</summary>
        readonly Queue<Action> pending = new Queue<Action>();
        WebSocket socket;
        /// <summary>Set once the ops that follow an open are sent.</summary>
        volatile bool open;
        /// <summary>Set by Disconnect, which a socket still connecting cannot take at once.</summary>
        volatile bool disconnected;

        /// <summary>host is like "ws://127.0.0.1".</summary>
        public ROSBridgeWebSocketConnection(string host, int port) => url = host + ":" + port;

        public void AddSubscriber(Type subscriber) => subscribers.Add(subscriber);

        public void AddPublisher(Type publisher) => publishers.Add(publisher);

        /// <summary>Starts connecting without waiting; onConnnect or onError follows in Render.</summary>
        public void Connect()
        {
            socket = new WebSocket(url);
            socket.OnOpen += (s, e) => OnOpen();
            socket.OnMessage += (s, e) => OnMessage(e.Data);
            socket.OnError += (s, e) =>
            {
                Debug.LogError("rosbridge " + url + ": " + e.Message);
                Post(() => onError?.Invoke());
            };
            socket.OnClose += (s, e) =>
            {
                open = false;
                Post(() => onDisconnect?.Invoke());
            };
            socket.ConnectAsync();
        }

        public void Disconnect()
        {
            disconnected = true;
            open = false;
            socket?.Close();
        }

        public bool isAlive() => open && socket.ReadyState == WebSocketState.Open;

        /// <summary>Sends msg on topic while the link is open; otherwise does nothing.</summary>
        public void Publish(string topic, ROSBridgeMsg msg)
        {
            if (isAlive())
            {
                socket.Send(ROSBridgeMsg.Publish(topic, msg.ToYAMLString()));
            }
        }

        /// <summary>Runs what was queued since the last call; called each frame.</summary>
        public void Render()
        {
            Action[] work;
            lock (pending)
            {
                work = pending.ToArray();
                pending.Clear();
            }
            foreach (Action action in work)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Report(e);
                }
            }
        }

        void OnOpen()
        {
            if (disconnected)
            {
                socket.Close();
                return;
            }
            foreach (Type t in publishers)
            {
                SendOp(t, ROSBridgeMsg.Advertise);
            }
            foreach (Type t in subscribers)
            {
                SendOp(t, ROSBridgeMsg.Subscribe);
            }
            open = true;
            Post(() => onConnnect?.Invoke());
        }

        /// <summary>Sends the op build makes from type's topic and message type.</summary>
        void SendOp(Type type, Func<string, string, string> build)
        {
            try
            {
                socket.Send(build((string)Call(type, "GetMessageTopic"), (string)Call(type, "GetMessageType")));
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        /// <summary>Parses a publish op for each subscriber of its topic.</summary>
        void OnMessage(string data)
        {
            try
            {
                JSONNode node = JSON.Parse(data);
                string op = node["op"], topic = node["topic"];
                if (op != "publish")
                {
                    return;
                }
                foreach (Type t in subscribers)
                {
                    if ((string)Call(t, "GetMessageTopic") == topic)
                    {
                        Type type = t;
                        object msg = Call(t, "ParseMessage", node["msg"]);
                        Post(() => Call(type, "CallBack", msg));
                    }
                }
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        void Post(Action action)
        {
            lock (pending)
            {
                pending.Enqueue(action);
            }
        }

        /// <summary>Calls the public static method name declared by type itself.</summary>
        static object Call(Type type, string name, params object[] args)
        {
            MethodInfo method = type.GetMethod(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            return (method ?? throw new MissingMethodException(type.FullName, name)).Invoke(null, args);
        }

        static void Report(Exception e) => Debug.LogError((e.InnerException ?? e).ToString());
    }
}
