/*
 * Maps occupancy cells onto a Terrain heightmap. A 2048 by 2048 integer cache is copied into
 * globalMap, which matches the terrain's heightmap resolution, and pushed with SetHeights whenever
 * mapNeedUpdate is set. Update drives the ROS connection, and Connect subscribes MapSuscribler.
 */
using ROSBridgeLib;
using ROSBridgeLib.nav_msgs;
using SimpleJSON;
using UnityEngine;

public class TerrainCreateTest : MonoBehaviour
{
    public Terrain mapTerrain;
    public string ip = "192.168.1.38";

    private int[,] cacheMap;
    const int cacheMapWidth = 2048, cacheMapHeight = 2048;

    /// <summary>
    /// Size and origin of the most recent map; UpdateMap copies only this region of the cache and
    /// offsets it by the origin.
    /// </summary>
    int lastMapWidth, lastMapHeight;
    int lastMapOrginX, lastMapOrginY;

    private float[,] globalMap;
    int globalWidth, globalHeight;
    int globalMapResolution = 0;
    
    private ROSBridgeWebSocketConnection ros = null;

    bool mapNeedUpdate = false;

    // Use this for initialization
    public void Start()
    {
        cacheMap = new int[cacheMapWidth, cacheMapHeight];
        // The heightmap is square, so one resolution sizes both dimensions of globalMap.
        globalMapResolution= mapTerrain.terrainData.heightmapResolution;
        Debug.Log("globalMapSize:" + globalMapResolution + "x" + globalMapResolution);
        globalMap = new float[globalMapResolution, globalMapResolution];
        Connect();
    }

    void Update()
    {
        if (mapNeedUpdate)
        {
            UpdateMap();
        }
        if (ros != null)
        {
            ros.Render();
        }
    }

    private void UpdateMap()
    {
        for (int ii = 0; ii < lastMapWidth; ii++)
        {
            for (int jj = 0; jj < lastMapHeight; jj++)
            {
                int v = cacheMap[ii, jj];
                float h = 0;
                // Unknown (-1) gives height 0 and free (0) gives 0.3; any other value keeps the
                // initial 0.
                if (v == -1)
                {
                    h = 0;
                }
                else if (v == 0)
                {
                    h = 0.3f;
                }
                // Cells are placed around the terrain centre, with row = centre + originY + jj and
                // column = centre + originX - ii, so ii is mirrored. Example: resolution 513 gives
                // centre 256; origin (0,0) and cell (10,5) land at [261, 246]. Indices outside
                // globalMap throw.
                globalMap[globalMapResolution / 2 + lastMapOrginY + jj, globalMapResolution / 2 + lastMapOrginX - ii] = h;
            }
        }
        // SetHeights reads the array as [y, x], which is why the row index above comes from jj.
        mapTerrain.terrainData.SetHeights(0, 0, globalMap);
        mapNeedUpdate = false;
    }

    public void Connect()
    {
        // Establish a connection and add subscribers 
        ros = new ROSBridgeWebSocketConnection("ws://" + ip, 9090);
        ros.AddSubscriber(typeof(MapSuscribler));
        ros.Connect();
    }


    void OnApplicationQuit()
    {
        if (ros != null)
        {
            ros.Disconnect();
        }
    }
}
