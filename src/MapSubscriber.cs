using UnityEngine;
using SimpleJSON;
using UnityEngine.Events;
using ROSBridgeLib.nav_msgs;

/// <summary>
/// Draws the occupancy grid as a sprite texture, one pixel per cell.
/// </summary>
public class MapSubscriber : BaseSubscriber
{
    Texture2D mapTexture;
    public Color32 obstacleColor;
    public Color32 unknowColor;
    public Color32 walkableColor;
    Color32[] colorsOnMap;
    [SerializeField]
    private UnityEvent OnFirstGetMap;
    /// <summary>
    /// The texture is rebuilt after a reset and when either dimension grows; a smaller map reuses
    /// the larger buffer.
    /// </summary>
    int lastmapWidth = 0;
    int lastmapheight = 0;
    bool mapInitilized = false;
    // Use this for initialization
    void Start()
    {
        topic = "map";
        messageType = "nav_msgs/OccupancyGrid";
        // Clears state at start; colorsOnMap is still null, so only the flag is reset.
        OnReset();
    }
    public override void OnReset()
    {
        base.OnReset();
        mapInitilized = false;
        if (colorsOnMap != null)
        {
            for (int i = 0; i < colorsOnMap.Length; i++)
            {
                // The texture is kept and painted unknown until the next map replaces it.
                colorsOnMap[i] = unknowColor;
            }
            mapTexture.SetPixels32(colorsOnMap);
            mapTexture.Apply(false);
        }
    }
    override public ROSBridgeMsg Parse(JSONNode msg)
    {
        return new OccupancyGrid(msg["msg"]);
    }
    override public void OnMessage()
    {
        OccupancyGrid currentMap = (OccupancyGrid)GetTopParsedPackage();
        if (currentMap == null)
        {
            return;
        }
        else
            MapDisplay(currentMap);
    }

    public void UpdateMap(OccupancyGrid map)
    {
        int totalNum = map.width * map.height;
        for (int i = 0; i < totalNum; i++)
        {


            // Occupancy value: -1 is unknown, 0 is free, and any other value, including partial
            // occupancy, counts as an obstacle.
            int cellValue = map.data[i];
            Color32 gridColor;
            if (cellValue == -1)
            {
                gridColor = unknowColor;
            }
            else if (cellValue == 0)
            {
                gridColor = walkableColor;
            }
            else
            {
                gridColor = obstacleColor;
            }
            // Cells are written in row order from index 0. With a buffer larger than the map, the
            // rows are laid out with the buffer's width, not the map's.
            colorsOnMap[i] = gridColor;
        }
        mapTexture.SetPixels32(colorsOnMap);
        mapTexture.Apply(false);
    }


    public void MapDisplay(OccupancyGrid map)
    {
        Debug.Log("Update map");
        if (!IsGridComplete(map))
        {
            Debug.LogWarning("Map message size does not match its data");
            return;
        }
        // Captured before InitializeMap so the first-map event fires only on the transition to
        // initialized.
        bool lastMapInitilized = mapInitilized;
        if (!mapInitilized || lastmapWidth < map.width || lastmapheight < map.height)
        {
            InitializeMap(map);
        }
        UpdateMap(map);
        if (!lastMapInitilized && mapInitilized)
        {
            MessageBox.ShowMessage("地图已收到");
            // Fires again after each OnReset, since reset clears mapInitilized.
            OnFirstGetMap.Invoke();
        }

    }

    private bool IsGridComplete(OccupancyGrid map)
    {
        if (map == null || map.data == null || map.width <= 0 || map.height <= 0)
        {
            return false;
        }
        // Computed in long so a large width × height cannot overflow int. For example 50000 ×
        // 50000 is 2.5e9.
        long cellCount = (long)map.width * map.height;
        return cellCount <= map.data.Length;
    }

    void InitializeMap(OccupancyGrid map)
    {
        mapInitilized = true;
        lastmapWidth = map.width;
        lastmapheight = map.height;
        // Buffer length must equal the texture's pixel count for SetPixels32.
        colorsOnMap = new Color32[map.width * map.height];
        mapTexture = new Texture2D(map.width, map.height);
        // Pixels per unit is 1/resolution, so one cell spans resolution world units. At 0.05 m per
        // cell that is 20 pixels per unit.
        Sprite s = Sprite.Create(mapTexture, new Rect(0, 0, map.width, map.height), new Vector2(0, 0), 1f / map.resolution);
        GetComponent<SpriteRenderer>().sprite = s;
        // The pivot is the bottom-left corner (0,0), so the map origin places that corner.
        transform.localPosition = map.info.GetOrigin().position.ToVector3();
    }
}
