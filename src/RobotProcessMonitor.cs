using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reports the robot's running launches: once a second it asks the robot's task server for them,
/// and calls OnRobotProcessChange on every BaseLaunch in the scene for each launch whose running
/// state changed since the last answer.
/// </summary>
public class RobotProcessMonitor : MonoBehaviour
{
    /// <summary>
    /// The address of the robot's task server.
    /// </summary>
    [SerializeField]
    private string address;
    List<string> running = new List<string>();
    bool asking = false;

    void OnEnable()
    {
        InvokeRepeating("AskLaunches", 0, 1);
    }
    void OnDisable()
    {
        CancelInvoke();
    }
    void AskLaunches()
    {
        // One request at a time; ticks that come while it is answered are skipped.
        if (!asking)
        {
            StartCoroutine(ListLaunches());
        }
    }

    IEnumerator ListLaunches()
    {
        asking = true;
        WWW www = new WWW("http://" + address + ":9000/task?cmd=list");
        yield return www;
        asking = false;
        // A server that can't be reached runs nothing, so the launches it last reported stop.
        List<string> live = new List<string>();
        if (www.error == null)
        {
            foreach (string line in www.text.Split('\n'))
            {
                if (line.Trim().Length > 0)
                {
                    live.Add(line.Trim());
                }
            }
        }
        foreach (string launch in live)
        {
            if (!running.Contains(launch))
            {
                Report(launch, true);
            }
        }
        foreach (string launch in running)
        {
            if (!live.Contains(launch))
            {
                Report(launch, false);
            }
        }
        running = live;
    }

    void Report(string launch, bool live)
    {
        foreach (BaseLaunch baseLaunch in FindObjectsOfType<BaseLaunch>())
        {
            baseLaunch.OnRobotProcessChange(launch, live);
        }
    }
}
