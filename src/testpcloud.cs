/*
 * Test buttons that write and read the global "toto" through pcloud. Each test subscribes its own
 * success and error handlers before making the call.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Concurrent;

public class testpcloud : MonoBehaviour
{
    public pcloud cloud;

    /// <summary>
    /// Each handler removes both handlers of its pair, so a request leads to one callback at most
    /// and handlers do not pile up.
    /// </summary>
    public void onwok(string s)
    {
        cloud.OnError -= onwerr;
        cloud.OnSuccess -= onwok;
        Debug.Log("onwok:" + s);
    }

    public void onwerr(string s)
    {
        cloud.OnError -= onwerr;
        cloud.OnSuccess -= onwok;
        Debug.LogError("onwerr:" + s);
    }

    public void onrok(string s)
    {
        cloud.OnError -= onrerr;
        cloud.OnSuccess -= onrok;
        Debug.Log("onrok:" + s);
    }

    public void onrerr(string s)
    {
        cloud.OnError -= onrerr;
        cloud.OnSuccess -= onrok;
        Debug.LogError("onrerr:" + s);
    }

    public void ontestwriteglobal()
    {
        cloud.OnError += onwerr;
        cloud.OnSuccess += onwok;
        // A negative result means no callback will come, so the handlers are removed at once.
        if(cloud.setglobal("toto", "Abcd1234") < 0)
        {
            cloud.OnError -= onwerr;
            cloud.OnSuccess -= onwok;
        }
    }
    public void ontestreadglobal()
    {
        cloud.OnError += onrerr;
        cloud.OnSuccess += onrok;
        if(cloud.getglobal("toto") < 0)
        {
            cloud.OnError -= onrerr;
            cloud.OnSuccess -= onrok;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
