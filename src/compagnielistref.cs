/*
 * Displays one company in a list and forwards the row's delete, clone and edit actions to
 * maincompagnies, passing only pos, so pos must match the company's place there.
 */
using AwesomeCharts; using System; using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using System.Linq; using System.Text; using System.Globalization; using UnityEngine.Networking; using UI.Dates; using System.Security.Cryptography; using System.Security.Cryptography.X509Certificates; using System.Net; using System.Net.Sockets; using QRCoder; using TMPro;

public class compagnielistref : MonoBehaviour
{
    /// <summary>
    /// This field hides the inherited Component.name of this MonoBehaviour.
    /// </summary>
    public TMP_Text name;
    public TMP_Text responsable;
    public TMP_Text infos;
    public int pos;
    public maincompagnies mc;


    public void ondelete()
    {
        mc.delete(pos);
    }
    public void onclone()
    {
        mc.clone(pos);
    }
    public void onedit()
    {
        mc.edit(pos);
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
