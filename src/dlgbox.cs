/*
 * Shows one of four message dialogs on a shared dialog canvas and records the answer. Each show
 * method activates the canvas and its panel, sets the text and resets dlgresult to -1. The
 * matching result handler stores the answer and hides both. It then raises OnDlgResult, except for
 * the yes/no/cancel kind.
 */
using AwesomeCharts; using System; using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using System.Linq; using System.Text; using System.Globalization; using UnityEngine.Networking; using UI.Dates; using System.Security.Cryptography; using System.Security.Cryptography.X509Certificates; using System.Net; using System.Net.Sockets; using QRCoder; using TMPro;

public class dlgbox : MonoBehaviour
{
    public GameObject dlgcanvas;
    public GameObject okcanceldlg;
    public Text okcanceldlgtxt;
    public GameObject okdlg;
    public Text okdlgtxt;
    public GameObject errdlg;
    public Text errdlgtxt;
    public GameObject yesnocanceldlg;
    public Text yesnocanceldlgtxt;

    /// <summary>
    /// -1 means no answer yet; any other value is what was passed to a result handler.
    /// </summary>
    public int dlgresult;

    public void yesnocancelbox(string txt)
    {
        // Nothing here hides other panels, so opening a dialog while another is open leaves both
        // panels active.
        dlgcanvas.SetActive(true);
        yesnocanceldlg.SetActive(true);
        yesnocanceldlgtxt.text = txt;
        dlgresult = -1;
    }
    public void OnEnable()
    {
    }
    public void okcancelbox(string txt)
    {
        dlgcanvas.SetActive(true);
        okcanceldlg.SetActive(true);
        okcanceldlgtxt.text = txt;
        dlgresult = -1;
    }
    public void okbox(string txt)
    {
        dlgcanvas.SetActive(true);
        okdlg.SetActive(true);
        okdlgtxt.text = txt;
        dlgresult = -1;
    }
    public void errbox(string txt)
    {
        dlgcanvas.SetActive(true);
        errdlg.SetActive(true);
        errdlgtxt.text = txt;
        dlgresult = -1;
    }

    public delegate void OnDlgResultDelegate(int result);
    /// <summary>
    /// One event serves every dialog kind, so a subscriber receives the result of whichever dialog
    /// closes.
    /// </summary>
    public event OnDlgResultDelegate OnDlgResult;

    public void onerrresult(int r)
    {
        dlgresult = r;
        dlgcanvas.SetActive(false);
        errdlg.SetActive(false);
        if (OnDlgResult != null)
        {
            OnDlgResult(r);
        }
    }
    public void onokcancelresult(int r)
    {
        dlgresult = r;
        dlgcanvas.SetActive(false);
        okcanceldlg.SetActive(false);
        if (OnDlgResult != null)
        {
            OnDlgResult(r);
        }
    }
    public void onokresult(int r)
    {
        dlgresult = r;
        dlgcanvas.SetActive(false);
        okdlg.SetActive(false);
        if (OnDlgResult != null)
        {
            OnDlgResult(r);
        }


    }
    public void ontyesnocancelresult(int r)
    {
        // Raises no OnDlgResult, so this answer is seen only by reading dlgresult.
        dlgresult = r;
        dlgcanvas.SetActive(false);
        yesnocanceldlg.SetActive(false);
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
