using AwesomeCharts; using System; using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using System.Linq; using System.Text; using System.Globalization; using UnityEngine.Networking; using UI.Dates; using System.Security.Cryptography; using System.Security.Cryptography.X509Certificates; using System.Net; using System.Net.Sockets; using QRCoder; using TMPro;

public class dt : MonoBehaviour
{
    public TMP_Text dttext;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Rewritten every frame in French format, with day before month and a 24-hour clock. A new
        // CultureInfo is created on each call.
        dttext.text = DateTime.Now.ToString(new CultureInfo("fr-FR"));
    }
}
