using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;
using System.Net;
using System.Text;
/// <summary>
/// Finds the robot by its UDP beacon, hands its IP to the connector, and can request a restart of
/// the mapping task.
/// </summary>
public class ConnectionManager : MonoBehaviour {
    [SerializeField]
    RosConnector rosconnector;
    [SerializeField]
    private Text displayMessage;
    static UdpClient udp;
    /// <summary>
    /// Beacons are expected on this fixed local port.
    /// </summary>
    int localPort = 20591;
    public bool foundNorvilin=false;
    bool lastFound = false;
    Thread beaconThread;
    public string norvilinIP="";
    string beaconMessage="norvilin is here!";

    void Start () {
        udp = new UdpClient(localPort);
        beaconThread = new Thread(CheckBeacon);
        beaconThread.Start();
    }

    void OnApplicationQuit()
    {
        if (beaconThread != null)
        {
            beaconThread.Abort();
        }
        // Frees the fixed port for the next start.
        if (udp != null) udp.Close();
    }

    void Update()
    {
      // Main-thread edge on the flag set by the beacon thread, so OnFoundNorvilin runs once.
      if(lastFound==false && foundNorvilin)
        {
            OnFoundNorvilin();
            lastFound = foundNorvilin;
        }
    }

    void CheckBeacon()
    {   
        while (true)
        {
            IPEndPoint  remoteEP = null;
            // Blocks until a datagram arrives; only the Abort on quit ends this loop.
            byte[] receiveBytes = udp.Receive(ref remoteEP);
            string receiveString = Encoding.ASCII.GetString(receiveBytes);
            // Only the first matching beacon is used; later ones cannot change the IP.
            if (foundNorvilin==false && receiveString.Equals(beaconMessage))
            {
                norvilinIP = remoteEP.Address.ToString();
                foundNorvilin = true;
            }
            // Incoming packets are handled at most once per second.
            Thread.Sleep(1000);
        }
    }

    void OnFoundNorvilin()
    {
        Debug.Log("Found Norvilin at:" + norvilinIP);
        displayMessage.text = "发现Norvilin\nIP:" + norvilinIP;
        rosconnector.ip=norvilinIP;
    }

    public void OnBtnEmegryClick()
    {
        Debug.Log("OnBtnEmergyClick");
        StartCoroutine(RestartBaseLaunch());
    }

    IEnumerator RestartBaseLaunch()
    {
        // Before a beacon is found, norvilinIP is empty and the URL has no host.
        string url = "http://"+norvilinIP+":9000/task?cmd=restart&launch=createmap";
        Debug.Log("get url:"+url);
        WWW www = new WWW(url);
        yield return www;
        Debug.Log(www.text);    // we can also access the result at this point

        // check for errors
        if (www.error == null)
        {
            Debug.Log("WWW Ok!: " + www.data);
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }
    }

}
