/*
 * Polls for internet access roughly once a minute by pinging a fixed address, but only while the
 * device reports a network. Update starts a ping when the interval has passed and waits up to two
 * seconds for a reply. Either way it then restarts the interval, and InternetAvailableAction fires
 * only when a reply arrives.
 */
using UnityEngine;
using Evrerel.Network;
using System;

public class InternetChecker : MonoBehaviour
{
    const float timeLimit = 60;
    const float waitingTime = 2.0f;
    const string pingAddress = "8.8.8.8";
    
    private static InternetChecker _instance;
    public static InternetChecker Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject();
                _instance = go.AddComponent<InternetChecker>();
                go.name = "InternetChecker";
            }
            return _instance;
        }
    }
    
    Ping ping; 
    float pingStartTime;

    bool InternetAvailable { get { return Reachability.NetworkReachability != NetworkReachability.NotReachable; } }

    /// <summary>
    /// Starting at the limit makes the first Update check at once.
    /// </summary>
    float lastTimeCheck = timeLimit;
    public System.Action InternetAvailableAction;

    void Update()
    {
        lastTimeCheck += Time.deltaTime;
        if (lastTimeCheck > timeLimit && ping == null && InternetAvailable)
        {
            ping = new Ping(pingAddress);
            pingStartTime = Time.time;
        }

        if (ping != null)
        {
            bool stopCheck = true;
            if (ping.isDone)
            {
                // Both a reply and a timeout restart the interval: a ping that times out at t=2
                // means the next one starts just after t=62.
                lastTimeCheck = 0;
                if (InternetAvailableAction != null)
                    InternetAvailableAction();
            }
            else if (Time.time - pingStartTime < waitingTime)
            {
                stopCheck = false;
            }
            else
                lastTimeCheck = 0;
            
            if (stopCheck)
            {
                ping.DestroyPing();
                ping = null;
            }
        }
    }

    public void ForceCheck()
    {
        // Update adds the frame time before its strict comparison, so the next frame passes it; a
        // ping already in flight is not restarted.
        lastTimeCheck = timeLimit;
    }

    public void OnApplicationPause(bool pause)
    {
        if (!pause)
            ForceCheck();
    }
}
