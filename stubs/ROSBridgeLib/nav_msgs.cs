// Replacement for ROSBridgeLib's nav_msgs: the occupancy grid map and the planned path.
using System.Linq;
using ROSBridgeLib.geometry_msgs;
using SimpleJSON;

namespace ROSBridgeLib.nav_msgs
{
    /// <summary>nav_msgs/MapMetaData, the map's placement.</summary>
    public class MapMetaDataMsg : ROSBridgeMsg
    {
        PoseMsg origin;

        public MapMetaDataMsg(JSONNode msg) => origin = new PoseMsg(msg["origin"]);

        /// <summary>The pose of cell (0, 0)'s outer corner in the map frame.</summary>
        public PoseMsg GetOrigin() => origin;
    }

    /// <summary>
    /// nav_msgs/OccupancyGrid: width x height cells row by row from the origin, each -1 (unknown),
    /// 0 (free) or 1..100 (occupied).
    /// </summary>
    public class OccupancyGrid : ROSBridgeMsg
    {
        public int width, height;
        /// <summary>Metres per cell.</summary>
        public float resolution;
        public int[] data;
        public MapMetaDataMsg info;

        public OccupancyGrid(JSONNode msg)
        {
            JSONNode meta = msg["info"];
            info = new MapMetaDataMsg(meta);
            width = meta["width"].AsInt;
            height = meta["height"].AsInt;
            resolution = meta["resolution"].AsFloat;
            data = msg["data"].Select(cell => cell.AsInt).ToArray();
        }
    }

    /// <summary>nav_msgs/Path: {"poses": [PoseStamped, ...]}.</summary>
    public class PathMsg : ROSBridgeMsg
    {
        public PoseStampedMsg[] poses;

        public PathMsg(JSONNode msg) => poses = msg["poses"].Select(p => new PoseStampedMsg(p)).ToArray();
    }
}
