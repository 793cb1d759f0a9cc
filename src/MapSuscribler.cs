/*
 * Describes the "map" subscription of type nav_msgs/OccupancyGrid for the ROS bridge through
 * static members hidden with new. ParseMessage turns the JSON into an OccupancyGrid, and CallBack
 * passes it to the RosConnector component under the GameObject named "RosConnector". That
 * component is cached in a static field after the first successful lookup.
 */
using UnityEngine;
using SimpleJSON;
using ROSBridgeLib;
using ROSBridgeLib.nav_msgs;

/// <summary>
/// Get Map From ROS
/// </summary>
public class MapSuscribler : ROSBridgeSubscriber
{
    /// <summary>
    /// Static, so one cached component is shared by every connection that subscribes this type.
    /// </summary>
    private static RosConnector connector = null;
    public static new string GetMessageTopic()
    {
        return "map";
    }
    public static new string GetMessageType()
    {
        return "nav_msgs/OccupancyGrid";
    }
    public static new ROSBridgeMsg ParseMessage(JSONNode msg)
    {
        return new OccupancyGrid(msg);
    }
    public static new void CallBack(ROSBridgeMsg msg)
    {
        // The lookup runs only while nothing is cached; if the object or component is missing,
        // this message is logged and dropped and the next message tries again.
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
        // The cast holds because ParseMessage built this message as an OccupancyGrid.
        connector.OnGetMap((OccupancyGrid)msg);
    }
}
