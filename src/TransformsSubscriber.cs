/*
 * Subscribes to "tf" as tf/tfMessage and parses each message into a TransformsMsg. CallBack hands
 * it to RosConnector.OnGetTranforms, which moves the matching Frame transforms. The connector is
 * looked up by GameObject name once and cached in a static field.
 */
using ROSBridgeLib;
using ROSBridgeLib.geometry_msgs;
using SimpleJSON;
using UnityEngine;

public class TransformsSubscriber : ROSBridgeSubscriber
{
    private static RosConnector connector = null;
    public static new string GetMessageTopic()
    {
        return "tf";
    }

    public static new string GetMessageType()
    {
        return "tf/tfMessage";
    }

    public static new ROSBridgeMsg ParseMessage(JSONNode msg)
    {
        return new TransformsMsg(msg);
    }

    public static new void CallBack(ROSBridgeMsg msg)
    {
        // The lookup is retried on each message until it succeeds; a failed lookup logs and drops
        // that message.
        if (connector == null)
        {
            GameObject go = GameObject.Find("RosConnector");
            if (!go)
            {
                Debug.LogError("Can't find RosConnector GameObject, There must be a RosConnector in senese");
                return;
            }
            connector = go.GetComponentInChildren<RosConnector>();
            if (connector == null)
            {
                Debug.LogError("Can't find RosConnector Compoment , There must be a RosConnector Compoment on RosConnector GameObject");
                return;
            }
        }
        // The cast holds because ParseMessage builds a TransformsMsg.
        connector.OnGetTranforms((TransformsMsg)msg);
    }

}
