/*
 * Edits a reservation record through a form. OnEnable copies the record's fields into the inputs
 * and the item list. Update lays the fields out around half the canvas width each frame and shows
 * the total price and count of the active item rows. Each confirm button records whether printing
 * was asked for, writes the inputs back into the record, hides the form and raises OnOk. Cancel
 * hides the form and raises OnCancel without touching the record.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class reserveprops : MonoBehaviour
{
    /// <summary>
    /// OnEnable reads this record, so it must hold the wanted values before the form is enabled.
    /// ondook overwrites its fields.
    /// </summary>
    public pcloud.p_reserve thereserve = new pcloud.p_reserve();
    public reserveitemslist ril;
    public bool thisiscreation;

    public InputField firstname;
    public InputField lastname;
    public InputField email;
    public InputField phone;
    public InputField comment;
    public GameObject container;

    public TMP_Text totalinfos;
    public RectTransform rtname;
    public RectTransform rtemail;
    public RectTransform rtfirstname;
    public RectTransform rtfirstnametxt;
    public RectTransform rtphone;
    public RectTransform rtphonetxt;
    public CanvasScaler cs;
    public thezoom tz;
    public Vector2 cse;

    private void OnEnable()
    {
        ril.thiscreation = thisiscreation;
        firstname.text = thereserve.firstname;
        lastname.text = thereserve.lastname;
        ril.refresh();
        ril.settypes(thereserve.types);
        email.text = thereserve.email;
        phone.text = thereserve.phone;
        comment.text = thereserve.comment;
    }
    void Start()
    {
        
        // Update overwrites cse every frame, so this value only lasts until the first frame.
        cse.x = cs.referenceResolution.x;
        cse.y = cs.referenceResolution.y;
    }
    public bool pleaseprintandpay;
    void Update()
    {
        // Both branches set the reference resolution to the full extents and place edges at half
        // the width. For extents 1200x800, landscape gives cse (600,800), right offsets of 610 and
        // left offsets of 600. Only the stored cse.x differs.
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            var tmp = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(tmp.x, tmp.y);
            cs.referenceResolution = new Vector2(cse.x, cse.y);
            rtname.SetRight(cse.x / 2 + 10);
            rtemail.SetRight(cse.x / 2 + 10);
            rtfirstname.SetLeft(cse.x / 2);
            rtfirstnametxt.SetLeft(cse.x / 2);
            rtphone.SetLeft(cse.x / 2);
            rtphonetxt.SetLeft(cse.x / 2);
        }
        else
        {
            var tmp = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(tmp.x / 2, tmp.y);
            cs.referenceResolution = new Vector2(cse.x * 2, cse.y);
            rtname.SetRight(cse.x * 2 / 2 + 10);
            rtemail.SetRight(cse.x * 2 / 2 + 10);
            rtfirstname.SetLeft(cse.x * 2 / 2);
            rtfirstnametxt.SetLeft(cse.x * 2 / 2);
            rtphone.SetLeft(cse.x * 2 / 2);
            rtphonetxt.SetLeft(cse.x * 2 / 2);
        }
        utility.managetab(gameObject);
        // Totals are rebuilt from the rows every frame rather than kept as running sums.
        double totalprice = 0;
        uint totalnumber = 0;
        var rows = container.GetComponentsInChildren<reseveitemref>();
        for (int i = 0; i < rows.Length; i++)
        {
            if (rows[i].gameObject.activeSelf)
            {
                uint num = 0;
                // When the text fails to parse, TryParse leaves num at 0, so the row adds nothing.
                uint.TryParse(rows[i].ifnumber.text, out num);

                totalnumber += num;

                // For example, price 2.5 and 4 items add 10 to the total.
                totalprice += (rows[i].price * num);
            }
        }
        totalinfos.text = "Contenu: " + totalprice.ToString() + "€ (" + totalnumber.ToString() + " éléments)";
    }
    public delegate void _OnOk();
    public event _OnOk OnOk;
    public delegate void _OnCancel();
    public event _OnCancel OnCancel;
    /// <summary>
    /// The flag stays set after the form closes, so it tells which confirm button was used.
    /// </summary>
    public void onokprintandpay()
    {
        pleaseprintandpay = true;
        ondook();
    }
    public void onok()
    {
        pleaseprintandpay = false;
        ondook();
    }
    public void ondook()
    {
        thereserve.firstname = firstname.text;
        thereserve.lastname = lastname.text;
        thereserve.types = ril.gettypes();
        thereserve.printed = ril.getprinted();
        thereserve.email = email.text;
        thereserve.phone = phone.text;
        thereserve.comment = comment.text;

        // The form is hidden before OnOk runs, so handlers see the updated record and an inactive
        // form.
        gameObject.SetActive(false);
        if (OnOk != null)
        {
            OnOk.Invoke();
        }
    }
    public void oncancel()
    {
        // Edits are not written to thereserve, and the next OnEnable reloads the old values.
        gameObject.SetActive(false);
        if (OnCancel != null)
        {
            OnCancel.Invoke();
        }
    }
}
