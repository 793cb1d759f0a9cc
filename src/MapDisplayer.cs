/*
 * Keeps a 200 by 200 grid of occupancy values, all starting at -1, and repaints it into a texture
 * shown by a RawImage whenever needUpdate is set. A value of 100 is painted black and 0 gray; any
 * other value leaves that pixel unchanged. Update also drives the ROS bridge connection each
 * frame, and Connect replaces any previous connection with one subscribed to MapSuscribler.
 */
using ROSBridgeLib;
using UnityEngine;
using UnityEngine.UI;

public class MapDisplayer : MonoBehaviour
{
    private ROSBridgeSubscriber mapSubscriber;
    private ROSBridgeWebSocketConnection ros = null;
    public string ip = "192.168.1.38";
    public RawImage mapImage;
    private Texture2D texture;
    private int[,] mapData;
    private bool needUpdate;
    const int mapSize = 200;
    void Start()
    {
        texture = new Texture2D(mapSize, mapSize);
        mapData = new int[mapSize, mapSize];
        // Binding the texture to the material once lets later SetPixel and Apply calls show
        // without reassigning it.
        mapImage.material.mainTexture = texture;
        for (int ii = 0; ii < mapSize; ii++)
        {
            for (int jj = 0; jj < mapSize; jj++)
            {
                mapData[ii, jj] = -1;
            }
        }
    }
    void Update()
    {
        if (needUpdate)
        {
            for (int ii = 0; ii < mapSize; ii++)
            {
                for (int jj = 0; jj < mapSize; jj++)
                {
                    // Rows are read from the far end so the image is flipped the right way up.
                    int value = mapData[mapSize - 1 - ii, jj];

                    // Unknown (-1) and any other values are not painted, so a pixel keeps its last
                    // colour.
                    if (value == 100)
                    {
                        texture.SetPixel(ii, jj, Color.black);
                    }
                    if (value == 0)
                    {
                        texture.SetPixel(ii, jj, Color.gray);
                    }
                }
            }
            // Apply uploads every SetPixel change in one step; without it the image does not
            // change.
            texture.Apply();
            needUpdate = false;
        }
        if (ros != null)
        {
            ros.Render();
        }
    }

    public void Connect()
    {
        // Establish a connection and add subscribers 
        if (ros != null) ros.Disconnect();
        ros = new ROSBridgeWebSocketConnection("ws://" + ip, 9090);
        ros.AddSubscriber(typeof(MapSuscribler));
        ros.Connect();
    }

    public void CheckAndRefresh()
    {
    }

    void OnApplicationQuit()
    {
        if (ros != null)
        {
            ros.Disconnect();
        }
    }
}
