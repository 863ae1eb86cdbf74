using AwesomeCharts;using System;using System.Collections;using System.Collections.Generic;using UnityEngine;using UnityEngine.UI;using System.Linq;using System.Text;using System.Globalization;using UnityEngine.Networking;using UI.Dates;using System.Security.Cryptography;using System.Security.Cryptography.X509Certificates;using System.Net;using System.Net.Sockets; using TMPro;

public class catandcapitemref : MonoBehaviour
{
    public InputField ifname;
    public InputField ifcapacity;
    public catandcapslist cacl;
    /// <summary>
    /// Set by catandcapslist.publish to the entry's index in the saved string. Deletion removes the
    /// entry at this index.
    /// </summary>
    public int pos; // index

    /// <summary>
    /// The list does the deletion and then rebuilds every row, so this object is destroyed
    /// afterwards.
    /// </summary>
    public void ondelete()
    {
        cacl.delete(pos);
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
