/*
 * Gives a bar a recolorable Image and a Button, both assigned in the Inspector; other code calls
 * SetColor to change the bar's color.
 */
using AwesomeCharts;using System;using System.Collections;using System.Collections.Generic;using UnityEngine;using UnityEngine.UI;using System.Linq;using System.Text;using System.Globalization;using UnityEngine.Networking;using UI.Dates;using System.Security.Cryptography;using System.Security.Cryptography.X509Certificates;using System.Net;using System.Net.Sockets;using QRCoder; using TMPro;

public class Bar : MonoBehaviour
{
    public Image image;
    public Button button;

    // Start is called before the first frame update
    void Start()
    {
        
    }
    public void SetColor(Color color) {
        // image must be assigned before SetColor is called.
        image.color=color;
    }
}
