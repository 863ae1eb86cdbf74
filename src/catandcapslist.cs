/*
 * Shows an editable list of name and capacity rows, kept as one string of "name:capacity" entries
 * joined by ';'. getuis reads the current rows back into that string, onadd and delete change the
 * string, and publish rebuilds all rows from it, so every edit goes read, change, rebuild.
 */
using AwesomeCharts;using System;using System.Collections;using System.Collections.Generic;using UnityEngine;using UnityEngine.UI;using System.Linq;using System.Text;using System.Globalization;using UnityEngine.Networking;using UI.Dates;using System.Security.Cryptography;using System.Security.Cryptography.X509Certificates;using System.Net;using System.Net.Sockets; using TMPro;

public class catandcapslist : MonoBehaviour
{
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;
    string saves;

    /// <summary>
    /// Reads rows in child order: rows A with 10 and B with 5 give "A:10;B:5", and no rows give "".
    /// </summary>
    public string getuis()
    {
        string ret = "";

        for (int i = 0; i < itemsparent.transform.childCount; i++)
        {
            var g = itemsparent.transform.GetChild(i).gameObject.GetComponentInChildren<catandcapitemref>();
            if (ret.Length > 0)
            {
                ret += ";";
            }
            ret += g.ifname.text;
            ret += ":";
            ret += g.ifcapacity.text;
        }
        return (ret);
    }

    public void onadd()
    {
        saves = getuis();
        if (saves == "")
        {
            // A new row has an empty name and capacity 0, so "A:10" becomes "A:10;:0".
            saves = ":0";
        } else
        {
            saves += ";:0";
        }
        publish(saves);
    }

    public void delete(int pos)
    {
        var ss = getuis().Split(';');
        // An out-of-range pos leaves the list unchanged; with no rows the split gives one empty
        // entry, so delete(0) publishes "" and the list stays empty.
        if (ss.Length > pos)
        {
            var l = ss.ToList();
            l.RemoveAt(pos);
            ss = l.ToArray();
            saves = string.Join(';', ss);
            publish(saves);
        }
    }

    public void publish(string s)
    {
        if (s == null)
        {
            return;
        }
        saves = s;
        var ss = s.Split(';');
        for (int i = itemsparent.transform.childCount - 1; i >= 0; i--)
        {
            // Destroy removes the old rows at the end of the frame, while the new rows below are
            // created at once.
            Destroy(itemsparent.transform.GetChild(i).gameObject);
        }
        if (s == "")
        {
            return;
        }
        int row = 0;
        for (int i = 0; i < ss.Length; i++)
        {
            var smini = ss[i].Split(':');
            // Entries without ':' get no row, so pos is the row's index in getuis.
            if (smini.Length >= 2)
            {
                var itemobj = Instantiate(itemmodel, itemsparent.transform);
                itemobj.SetActive(true);
                var irf = itemobj.GetComponentInChildren<catandcapitemref>();
                irf.pos = row++;
                irf.ifname.text = smini[0];
                // Parts after the second ':' are ignored, so "A:1:2" shows name A and capacity 1.
                irf.ifcapacity.text = smini[1];
            }
        }
        // Height counts every entry at 40 units, including entries that got no row.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, ss.Length * 40);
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
