using UnityEngine;
using SimpleJSON;
using ROSBridgeLib.nav_msgs;
using ROSBridgeLib.geometry_msgs;
public class Map2D : MonoBehaviour
{
    Texture2D mapTexture;
    public Color obstacleColor;
    public Color unknowColor;
    public Color walkableColor;
    /// <summary>
    /// globalWidth and globalHeight are never read; the texture takes its size from the map.
    /// </summary>
    public int globalWidth = 4096;
    public int globalHeight = 4096;
    bool mapInitialized = false;

    void UpdateMap(OccupancyGrid map)
    {
    }


    public void MapDisplay(OccupancyGrid map)
    {
        // The texture is created from the first map only; later maps of a different size do not
        // resize it.
        if (!mapInitialized)
        {
            InitializeMap(map);
        }
        UpdateMap(map);
    }

    void InitializeMap(OccupancyGrid map)
    {
        mapTexture = new Texture2D(map.width, map.height);
        // One cell spans map.resolution world units, with the bottom-left corner as the pivot.
        Sprite s = Sprite.Create(mapTexture, new Rect(0, 0, mapTexture.width, mapTexture.height), new Vector2(0, 0), 1f / map.resolution);
        GetComponent<SpriteRenderer>().sprite = s;
        transform.localPosition = map.info.GetOrigin().position.ToVector3();
        mapInitialized = true;
    }
}
