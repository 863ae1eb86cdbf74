/*
 * Holds the texts, status indicators and action buttons of one reservation row. The row's edit,
 * print, delete and refund actions go to reservelist with the row index pos.
 */
using AwesomeCharts; using System; using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using System.Linq; using System.Text; using System.Globalization; using UnityEngine.Networking; using UI.Dates; using System.Security.Cryptography; using System.Security.Cryptography.X509Certificates; using System.Net; using System.Net.Sockets; using QRCoder; using TMPro;

public class itemrefs : MonoBehaviour
{
    public TMP_Text firstname;
    public TMP_Text lastname;
    public TMP_Text place;
    public UnityEngine.UI.Image printedindicator;
    public UnityEngine.UI.Image scannedindicator;
    public UnityEngine.UI.Image refundedindicator;
    public int reserveid;
    public int pos; // index
    public GameObject deletebutton;
    public GameObject refundbutton;
    public GameObject editbutton;
    public GameObject printandpaybutton;
    /// <summary>
    /// Each handler passes only pos, not reserveid, so pos must match the reservation's place in
    /// rl's list.
    /// </summary>
    public reservelist rl;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void onedit()
    {
        rl.oneditreserve(pos);
    }

    public void onprint()
    {
        rl.onprintreserve(pos);
    }

    public void ondelete()
    {
        rl.ondeletereserve(pos);
    }

    public void onrefund()
    {
        rl.onrefundreserve(pos);
    }
}
