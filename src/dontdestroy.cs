using AwesomeCharts; using System; using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using System.Linq; using System.Text; using System.Globalization; using UnityEngine.Networking; using UI.Dates; using System.Security.Cryptography; using System.Security.Cryptography.X509Certificates; using System.Net; using System.Net.Sockets; using QRCoder; using TMPro;

public class dontdestroy : MonoBehaviour
{
    public GameObject _canvas;

    /// <summary>
    /// Both objects survive scene loads, such as the one after login, until they are destroyed
    /// explicitly.
    /// </summary>
    void Awake()
    {
        // DontDestroyOnLoad only works on root objects, so _canvas must sit at the root of the
        // scene.
        DontDestroyOnLoad(_canvas);
        DontDestroyOnLoad(gameObject);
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
