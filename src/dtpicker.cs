/*
 * Lets the user pick a date and time with a calendar and a 24-hour time widget and returns the
 * choice in dt. OnEnable loads dt into the widgets. onok reads them back into dt, hides the picker
 * and raises OnOk, while okcancel hides it and raises OnCancel with dt unchanged. Update switches
 * the layout between vertical in portrait and horizontal in landscape.
 */
using UI.Dates;
using System;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using UIWidgets.Styles;
using System.Net.Security;

using System.Security.Cryptography.X509Certificates;
using System.Runtime.ConstrainedExecution;
using System.Globalization;

public class dtpicker : MonoBehaviour
{
    // UI
    public UIWidgets.Calendar cal;
    public Time24 t24;

    // output
    public DateTime dt;

    public Style style;

    public GameObject arrange;

    public delegate void _OnOk();
    public event _OnOk OnOk;

    public delegate void _OnCancel();
    public event _OnCancel OnCancel;

    // Start is called before the first frame update
    void Start()
    {
        cal.Culture = new CultureInfo("fr-FR");
        cal.SetStyle(style);
        t24.SetStyle(style);
    }

    private void OnEnable()
    {
        cal.Date = dt;
        t24.Time = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
    }
    // Update is called once per frame
    void Update()
    {
        HorizontalLayoutGroup h = arrange.GetComponent<HorizontalLayoutGroup>();
        VerticalLayoutGroup v = arrange.GetComponent<VerticalLayoutGroup>();

        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            // The other group is destroyed first and the method returns; Destroy takes effect at
            // the end of the frame, so the new group is added on a later frame.
            if (h)
            {
                Destroy(h);
                return;
            }
            if (v == null)
            {
                v = arrange.AddComponent<VerticalLayoutGroup>();
                v.childControlHeight = true;
                v.childControlWidth = true;
            }
        }
        else
        {
            if (v)
            {
                Destroy(v);
                return;
            }
            if (h == null)
            {
                h = arrange.AddComponent<HorizontalLayoutGroup>();
                h.childControlHeight = true;
                h.childControlWidth = true;
            }
        }
    }
    public void onok()
    {
        // Seconds come from the time widget; any milliseconds of the previous dt are dropped.
        dt = new DateTime(cal.Date.Year, cal.Date.Month, cal.Date.Day, t24.Time.Hours, t24.Time.Minutes, t24.Time.Seconds);
        gameObject.SetActive(false);
        if (OnOk != null)
        {
            OnOk();
        }
    }

    public void okcancel()
    {
        gameObject.SetActive(false);
        if (OnCancel != null)
        {
            OnCancel();
        }
    }

}
