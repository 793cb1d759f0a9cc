using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System;
using WebSocketSharp;
using UnityEngine.Events;
using SimpleJSON;

/// <summary>
/// Owns the bridge connection: joins the robot's bridge over a websocket and a UDP socket, and
/// feeds subscriber messages from background threads to the main thread.
/// </summary>
public class BaseLaunch : MonoBehaviour
{
    /// <summary>
    /// The address of ROS bridge.
    /// </summary>
    public string address;
    /// <summary>
    /// The websocket port  of ROS bridge.
    /// </summary>
    public int websocketport ;
    public int udpPort ;
    public string launchName;
    /// <summary>
    /// topic alias
    /// </summary>
    public BaseSubscriber[] subscribers;
    public BasePublisher[] publishers;
    /// <summary>
    /// Incoming message dictionaryed by the topic name. Use queue as tranditional data structure here.
    /// </summary>
    private Hashtable incomingMessages;
    /// <summary>
    /// To which the parse threads assigned
    /// </summary>
    List<Thread> parseThreads;
    /// <summary>
    /// The pased message. Message in this collection has been parsed by sbuscriber. They will be distributed to subsriber .OnMessage().
    /// </summary>    
    List<JSONNode> parsedMessages;
    Hashtable minParseInterval;
    Hashtable performanceInfo;
    /// <summary>
    /// Set only by OnRobotProcessChange, so the periodic Reconnect does nothing until the matching
    /// launch reports it is live.
    /// </summary>
    bool autoReconnect = false;
    public float reconnectDelay = 2.5f;
    bool reConnecting = false;
    public bool connected = false;
    bool lastConnected = false;
    Thread receiveThread;

    IPEndPoint remoteEP = null;
    [SerializeField]
    private UnityEvent whenConnected;
    [SerializeField]
    private UnityEvent whenDisconnected;
    [SerializeField]
    private Text performance;
    #region Unity Event Functions
    // Use this for initialization
    void Start()
    {
    }
    public void OnRobotProcessChange(string process, bool live)
    {
        // Reports for other processes are ignored; only the one named by launchName drives
        // reconnection.
        if (process.Equals(launchName))
        {
            autoReconnect = live;
            if (live)
            {
                MessageBox.ShowMessage("机器人功能启动");
            }
            else
            {
                MessageBox.ShowMessage("机器人功能断开");
            }
            OnRobotLaunchStatusChange(live);
            Debug.Log("found process:" + process + "is " + live);
        }
    }
    virtual public void OnRobotLaunchStatusChange(bool isLive)
    {
    }
    void OnEnable()
    {
        // Resetting here makes the next Update compare against lastConnected, so a connect after
        // re-enable is seen as a change.
        connected = false;
        InvokeRepeating("PrintPerformanceInfo", 0.5f, 0.5f);
        // Polls every reconnectDelay seconds (2.5 by default); Reconnect itself checks
        // autoReconnect and connected.
        InvokeRepeating("Reconnect", reconnectDelay, reconnectDelay);
        OnConnectChange(false);
        MessageBox.ShowMessage("等待机器人功能启动...");
    }
    void Reconnect()
    {
        if (autoReconnect && !connected)
        {
            Connect();
        }
    }
    void OnDisable()
    {
        // Stops both repeating calls before the threads are torn down, so no Connect starts while
        // cleaning.
        CancelInvoke();
        Clean();
        OnConnectChange(false);
    }

    void Clean()
    {
        if (parseThreads != null)
        {
            foreach (var thread in parseThreads)
            {
                // Parse and receive threads loop forever, so they are aborted rather than joined.
                thread.Abort();
            }
        }
        if (receiveThread != null)
        {
            receiveThread.Abort();
        }
        if (incomingMessages != null) incomingMessages.Clear();
        if (parseThreads != null) parseThreads.Clear();
        if (parsedMessages != null) parsedMessages.Clear();
        if (performanceInfo != null) performanceInfo.Clear();

        // Subscribers drop their displayed state so stale map, goal or path does not stay visible
        // after a disconnect.
        foreach (var subscriber in subscribers)
        {
            subscriber.OnReset();
        }
    }

    /// <summary>
    /// Prints the running info to the performance text.
    /// </summary>
    public void PrintPerformanceInfo()
    {
        // performanceInfo is created only on connect, so this is null until the first connection.
        if (performanceInfo == null) return;
        lock (performanceInfo)
        {
            string performanceText = "";
            foreach (DictionaryEntry entry in performanceInfo)
            {
                performanceText += entry.Key + "=" + entry.Value + "\n";
            }
            performance.text = performanceText;
        }

    }

    #endregion

    /// <summary>
    /// Connect the ROS bridge server.
    /// </summary>
    public void Connect()
    {
        Debug.Log("Connecting to ROS...");
        // Each attempt replaces the sockets, so the previous ones are closed first.
        if (websocket != null) websocket.Close();
        if (udpsocket != null) udpsocket.Close();
        // Only the websocket open event sets connected; the UDP socket below does not confirm the
        // link.
        websocket = new WebSocket("ws://" + address + ":" + websocketport);

        // These handlers run on websocket-sharp's thread, so they only set flags; Update turns
        // flag changes into Unity calls.
        websocket.OnOpen += (sender, e) => OnConnect();
        websocket.OnError += OnError;
        websocket.OnMessage += (sender, e) => OnMessage(e.Data);
        websocket.OnClose += (sender, e) => OnDisconnect();


        udpsocket = new UdpClient();
        // UdpClient.Connect only fixes the default remote end for Send; no packet is exchanged
        // here.
        udpsocket.Connect(address, udpPort);
        websocket.Connect();
        MessageBox.ShowMessage("正在连接功能...");
    }
    public void Disconnect()
    {
        websocket.Close();
    }
    public void OnConnect()
    {
        connected = true;
        // Runs on the websocket thread, so the sleep delays only that thread, not the Unity frame.
        Thread.Sleep(1500);

    }
    public void CheckConnectionAndReconn()
    {
        Debug.Log("Check Connection Thread ");
        if (autoReconnect)
        {
            Debug.Log("CheckConnection Reconnect");
            Connect();
        }
    }
    public void ReceiveMessage()
    {
        while (true)
        {
            // Polling Available keeps Receive from blocking forever; an idle socket is checked
            // every 100 ms.
            if (udpsocket.Available > 0)
            {
                byte[] receiveBytes = udpsocket.Receive(ref remoteEP);
                // Decoded as ASCII, so any non-ASCII bytes in a payload do not survive.
                string receiveString = Encoding.ASCII.GetString(receiveBytes);
                OnMessage(receiveString);
            }
            else
            {
                Thread.Sleep(100);
            }
        }
    }
    void OnMessage(string s)
    {
        // Drops anything that arrives before the open event or after close.
        if (!connected) return;
        // The topic key is everything before the first comma; a message starting with a comma or
        // without one is dropped.
        int splitIndex = s.IndexOf(",");
        if (splitIndex > 0)
        {
            //Get subscribed by topic name.
            string topic = s.Substring(0, splitIndex);
            List<string> messageQueue;
            // The websocket and UDP threads both land here, so the check and the add are one step.
            lock (incomingMessages)
            {
                //If the incoming message queue has been created before, we just use the old one.
                if (incomingMessages.ContainsKey(topic))
                {
                    messageQueue = (List<string>)incomingMessages[topic];
                }
                else
                {
                    // GetSubscriber matches the head "{\"topic\": \"name\"", so a message that
                    // matches no subscriber, such as a status reply, is dropped.
                    var thissubscriber = GetSubscriber(topic);
                    if (thissubscriber == null) return;
                    //Create new incoming message queue for topic only if there does'nt has one.
                    messageQueue = new List<string>();
                    incomingMessages.Add(topic, messageQueue);
                    Thread parsethread = new Thread(ParseMsg);
                    parseThreads.Add(parsethread);
                    float parseinterval = thissubscriber.minProcessIntervalMillSeconds;
                    parsethread.Start(new object[] { topic, parseinterval });
                }
            }
            lock (messageQueue)
            {
                messageQueue.Add(s);
            }

        }

    }

    public void Print(string key, int value)
    {
        lock (performanceInfo)
        {
            // Remove then Add replaces the value; Hashtable.Add alone throws on an existing key.
            performanceInfo.Remove(key);
            performanceInfo.Add(key, value);
        }
    }

    /// <summary>
    /// Parse incoming the messge that belong to the specific topic.
    /// Only json message with op=publish should be added to parsed message queue.
    /// param is an object because Thread.Start only accepts an object parameter.
    /// </summary>
    /// <param name="obj">Objects, asume to be array of object</param>
    /// <returns>void</returns>
    public void ParseMsg(object obj)
    {
        // Thread.Start passes a single object, so topic and interval arrive packed as { string,
        // float }.
        object[] parameters = (object[])obj;
        string topic = (string)parameters[0];
        List<string> messageQueue = (List<string>)incomingMessages[topic];
        float minParseInterval = (float)parameters[1];
        long updateParsedMessageTick = 0;
        while (true)
        {
            string messageNeedParse = null;
            if (messageQueue.Count > 0)
            {
                lock (messageQueue)
                {
                    messageNeedParse = messageQueue[0];
                    messageQueue.RemoveAt(0);
                }
                long thisTick = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                // Messages that arrive within minParseInterval of the last parse are dequeued and
                // discarded, not delayed. With 1000 ms, a 10 Hz topic keeps about one message per
                // second.
                if (thisTick - updateParsedMessageTick > minParseInterval)
                {
                    try
                    {
                        JSONNode root = JSON.Parse(messageNeedParse);
                        string op = root["op"];
                        // Only publish operations reach subscribers; other bridge replies are
                        // parsed and dropped.
                        if ("publish".Equals(op))
                        {
                            lock (parsedMessages)
                            {

                                parsedMessages.Add(root);
                            }
                        }
                    }
                    catch (Exception e)
                    {

                        Debug.Log(e);
                    }
                    // The window is measured from the end of a parse, so a slow parse lengthens
                    // the gap.
                    updateParsedMessageTick = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                }
            }
            else
            {
                // With an empty queue the thread sleeps for the whole interval, so a fresh message
                // can wait up to that long.
                Thread.Sleep((int)minParseInterval);
            }
        }

    }
    WebSocket websocket;
    UdpClient udpsocket;
    public void SendByUdp(string s)
    {
        try
        {
            byte[] sendbuf = Encoding.ASCII.GetBytes(s);
            // Sends to the end fixed by udpsocket.Connect; errors are only logged.
            udpsocket.Send(sendbuf, sendbuf.Length);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    public void Publish(string topic, ROSBridgeMsg msg)
    {
        if (connected)
        {
            // Publishes go over UDP even though the websocket is what signals the connection.
            string root = ROSBridgeMsg.Publish(topic, msg.ToYAMLString());
            SendByUdp(root);
        }
    }
    public void OnError(object sender, ErrorEventArgs e)
    {
        Debug.Log("OnError:" + e.Message + " ");
    }

    public void OnDisconnect()
    {
        connected = false;
        Debug.Log("OnDisconnect");
    }

    public virtual void OnEveryUpdate()
    {

    }
    /// <summary>
    /// Runs on the main thread from Update, so Unity UI and events can be touched here.
    /// </summary>
    private void OnConnectChange(bool isConnected)
    {

        if (isConnected)
        {
            MessageBox.ShowMessage("功能已经连接.");
            // The collections are rebuilt on every connect; OnMessage and Update rely on them
            // being non-null while connected.
            incomingMessages = new Hashtable();
            parseThreads = new List<Thread>();
            parsedMessages = new List<JSONNode>();
            performanceInfo = new Hashtable();
            receiveThread = new Thread(ReceiveMessage);
            receiveThread.Start();
            foreach (BaseSubscriber subscriber in subscribers)
            {
                string subscribeMsg = ROSBridgeMsg.Subscribe(subscriber.topic, subscriber.messageType);
                // Large payloads such as the map are subscribed over the websocket; everything
                // else over UDP.
                if (subscriber.BigData)
                {
                    websocket.Send(subscribeMsg);
                }
                else
                {
                    SendByUdp(subscribeMsg);
                }
            }
            foreach (BasePublisher pub in publishers)
            {
                Debug.Log("Advertise:" + ROSBridgeMsg.Advertise(pub.topic, pub.messageType));
                // Each publisher is advertised once per connect, before the connected event fires.
                SendByUdp(ROSBridgeMsg.Advertise(pub.topic, pub.messageType));


            }
            whenConnected.Invoke();

        }
        else
        {
            MessageBox.ShowMessage("功能已经断开.");
            Clean();
            whenDisconnected.Invoke();
        }
    }
    // Update is called once per frame
    void Update()
    {
        OnEveryUpdate();
        // Edge detection: the threads only flip connected, and the handling happens here, once per
        // change.
        if (lastConnected != connected)
        {
            OnConnectChange(connected);
            lastConnected = connected;
        }
        // lastConnected, not connected: a connect seen only after the check above has not yet
        // created performanceInfo.
        if (!lastConnected) return;
        lock (performanceInfo)
        {
            performanceInfo.Remove("UpdateParseredMessge");
            performanceInfo.Add("UpdateParseredMessge", parsedMessages.Count);

        }
        // At most one message is handed out per frame, so a backlog drains at the frame rate.
        if (parsedMessages.Count > 0)
        {
            JSONNode msgNeedDistributed = null;
            lock (parsedMessages)
            {
                // Checked again under the lock because the first check was made without it.
                if (parsedMessages.Count > 0)
                {
                    msgNeedDistributed = parsedMessages[0];
                    parsedMessages.RemoveAt(0);
                }
            }
            if (msgNeedDistributed != null)
            {
                foreach (var subscriber in subscribers)
                {
                    // The "topic" field of the JSON is compared with each subscriber's topic; more
                    // than one subscriber may receive the same message.
                    if (subscriber.topic.Equals((string)msgNeedDistributed["topic"]))
                    {
                        subscriber.AddToNeedParse(msgNeedDistributed);
                    }
                }
            }

        }
        // Every subscriber gets OnMessage each frame even if nothing new arrived; each pulls from
        // its own parsed queue.
        foreach (BaseSubscriber subscriber in subscribers)
        {
            subscriber.OnMessage();
        }
    }

    virtual public void OnClickMap(Vector3 positionInMap)
    {
    }

    #region Util functions
    /// <summary>
    /// Matches against the raw message prefix built by GetMsgHead, not the bare topic.
    /// </summary>
    public BaseSubscriber GetSubscriber(string msgHead)
    {
        foreach (BaseSubscriber subscriber in subscribers)
        {
            if (subscriber.GetMsgHead().Equals(msgHead))
            {
                return subscriber;
            }
        }
        return null;
    }

    /// <summary>
    /// Exact type match; subclasses of subscriberType are not returned.
    /// </summary>
    public BaseSubscriber GetSubscriber(Type subscriberType)
    {

        foreach (BaseSubscriber subscriber in subscribers)
        {
            if (subscriber.GetType() == subscriberType)
            {
                return subscriber;
            }
        }
        return null;
    }
    public BasePublisher GetPublisher(Type publisherType)
    {

        foreach (BasePublisher publisher in publishers)
        {
            if (publisher.GetType() == publisherType)
            {
                return publisher;
            }
        }
        return null;
    }
    #endregion
}
