using UnityEngine;
using ROSBridgeLib;
using SimpleJSON;
using System.Net.Sockets;
using System.Runtime;

public class UDPTestForROS : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }
}
