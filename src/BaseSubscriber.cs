using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using SimpleJSON;
/// <summary>
/// Base for topic handlers: a background thread turns queued JSON into typed messages, and the main
/// thread consumes them in OnMessage.
/// </summary>
public class BaseSubscriber : MonoBehaviour
{
    #region Inntenal member
    [HideInInspector]
    public string topic;
    [HideInInspector]
    public string messageType;
    /// <summary>
    /// In case of large data parse, the parse operation will wait until the data full received 
    /// and status=2 by websocket.
    /// </summary>
    public bool BigData = false;
    /// <summary>
    /// Used both as the BaseLaunch parse throttle and as this class's idle sleep, in milliseconds.
    /// </summary>
    public int minProcessIntervalMillSeconds = 1000;
    /// <summary>
    /// The parser thread to which parse operation are act
    /// </summary>
    Thread parserThread;
    /// <summary>
    /// List of string that need to be parse.
    /// </summary>
    public List<JSONNode> needParse;
    List<ROSBridgeMsg> parsed;

    #endregion
    #region Unity Event function
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
    private void OnEnable()
    {
        // The queues are created here, so AddToNeedParse and GetTopParsedPackage must not be
        // called before the component is first enabled.
        needParse = new List<JSONNode>();
        parsed = new List<ROSBridgeMsg>();
        parserThread = new Thread(ParseProcess);
        parserThread.Start();

    }
    private void OnDisable()
    {
        parserThread.Abort();
    }
    #endregion

    #region Utilities
    private void ParseProcess()
    {
        while (true)
        {
            JSONNode subscribersMsg = null;
            lock (needParse)
            {
                if (needParse.Count > 0)
                {
                    subscribersMsg = needParse[0];
                    needParse.RemoveAt(0);
                }
            }
            if (subscribersMsg != null)
            {
                // Parse runs off the main thread, so overrides must not touch Unity objects.
                ROSBridgeMsg msg = Parse(subscribersMsg);
                lock (parsed)
                {
                    parsed.Add(msg);
                }
                
            }
            else
            {
                // When idle the thread sleeps a full interval, which adds up to that much latency
                // to the next message.
                Thread.Sleep(minProcessIntervalMillSeconds);
            }
        }
    }
    /// <summary>
    /// Parse the message json string to a instance of specific ROSBridgeMessage type.
    /// </summary>
    /// <param name="msg">Message .</param>
    /// <returns>ROSBridgeMessage instance with specific type.</returns>
    virtual public ROSBridgeMsg Parse(JSONNode msg)
    {
        throw new UnityException("Not implement parse function");
    }

    public string GetMsgHead()
    {
        // The spacing after the colon must match the bridge's JSON exactly, or no subscriber is
        // found for a topic.
        return "{\"topic\": \"" + topic + "\"";
    }

    public void AddToNeedParse(JSONNode msg)
    {
        lock (needParse)
        {
            needParse.Add(msg);
        }
    }
    virtual public void OnMessage()
    {

    }

    /// <summary>
    /// 这个函数有问题，他会把数据从链表中取出来在给发出去了
    /// </summary>
    /// <returns>The top parsed package.</returns>
    public ROSBridgeMsg GetTopParsedPackage()
    {

        ROSBridgeMsg msg = null;
        // Reading Count before taking the lock is a quick exit; the count is checked again inside
        // the lock.
        if (parsed.Count == 0)
        {
            return null;
        }
        lock (parsed)
        {
            if (parsed.Count > 0)
            {
                msg = parsed[0];
                parsed.RemoveAt(0);
            }
        }
        return msg;
    }
    #endregion


    virtual public void OnNavFinish()
    {
    }

    virtual public void OnReset()
    {

    }
}
