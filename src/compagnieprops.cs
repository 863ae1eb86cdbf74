/*
 * Edits one company record in a panel of input fields. OnEnable copies the record into the fields,
 * onok writes them back, swaps to the company list and raises OnOk, and oncancel swaps back
 * without writing and raises OnCancel. Update keeps the canvas reference resolution matched to the
 * screen and shows the OK button only when a name is entered.
 */
using AwesomeCharts; using System; using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using System.Linq; using System.Text; using System.Globalization; using UnityEngine.Networking; using UI.Dates; using System.Security.Cryptography; using System.Security.Cryptography.X509Certificates; using System.Net; using System.Net.Sockets; using QRCoder; using TMPro;

public class compagnieprops : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before the panel is enabled, since OnEnable reads its fields.
    /// </summary>
    public pcloud.p_company thecompagnie;

    public bool thisiscreation=false;
    public GameObject okbutton;
    public GameObject propsobj;
    public dlgbox dlg;
    public CanvasScaler cs; // panel is scaled like the canvas its in
    public thezoom tz;
    /// <summary>
    /// Holds the panel's share of the canvas: full extents in portrait, half the width in
    /// landscape.
    /// </summary>
    public Vector2 cse;
    public GameObject compagnieprop; // object this component is associated to
    public GameObject compagnies; // object containing list of companies
    public pcloud cloud;

    public InputField name;
    public InputField responsable;
    public InputField email;
    public InputField phone;
    public InputField postaladdr;
    public InputField ville;
    public InputField cp;
    public InputField pays;

    public delegate void _OnOk();
    public event _OnOk OnOk;

    public delegate void _OnCancel();
    public event _OnCancel OnCancel;

    // Start is called before the first frame update
    void Start()
    {
        cse.x = cs.referenceResolution.x;
        cse.y = cs.referenceResolution.y;
    }

    // Update is called once per frame
    void Update()
    {
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            var xx = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(xx.x, xx.y);
            cs.referenceResolution = new Vector2(cse.x, cse.y);
        }
        else
        {
            var xx = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            // Landscape example: extents of 1920 by 1080 give cse of 960 by 1080 and a reference
            // resolution of 1920 by 1080, so only cse differs between the two orientations.
            cse = new Vector2(xx.x / 2, xx.y);
            cs.referenceResolution = new Vector2(cse.x * 2, cse.y);
        }
        utility.managetab(propsobj);
        // Keeping OK hidden while the name is empty means no record without a name can be
        // confirmed.
        okbutton.SetActive(name.text.Length > 0);
    }

    public void onok()
    {
        thecompagnie.name = name.text;
        thecompagnie.responsable = responsable.text;
        thecompagnie.emailaddress = email.text;
        thecompagnie.tel = phone.text;
        thecompagnie.postaladdress = postaladdr.text;
        thecompagnie.town = ville.text;
        thecompagnie.cp = cp.text;
        thecompagnie.pays = pays.text;

        compagnieprop.SetActive(false);
        compagnies.SetActive(true);
        if (OnOk != null)
        {
            OnOk();
        }
    }

    public void oncancel()
    {
        compagnies.SetActive(true);
        compagnieprop.SetActive(false);
        if (OnCancel != null)
        {
            OnCancel();
        }
    }

    private void OnEnable()
    {
        // Reloading on each enable discards edits left in the fields by an earlier cancel.
        name.text = thecompagnie.name;
        responsable.text = thecompagnie.responsable;
        email.text = thecompagnie.emailaddress;
        phone.text = thecompagnie.tel;
        postaladdr.text = thecompagnie.postaladdress;
        ville.text = thecompagnie.town;
        cp.text = thecompagnie.cp;
        pays.text = thecompagnie.pays;
    }
}
