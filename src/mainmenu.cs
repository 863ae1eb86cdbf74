/*
 * Main menu. On start, it shows or hides each navigation button depending on whether
 * pcloud.checkstatus accepts login.loginstatus for that button's list of codes. The on… handlers
 * each load a fixed scene by build index. A setup panel edits the printer mode and IP address,
 * which are kept in PlayerPrefs under "printermode" and "printeripaddress".
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class mainmenu : MonoBehaviour {
    public GameObject planbutton;
    public GameObject reservbutton;
    public GameObject userbutton;
    public GameObject statsbutton;
    public GameObject stats2button;
    public GameObject maintbutton;
    public GameObject scanbutton;
	public GameObject companiesbutton;
	public GameObject setuppanel;
    public InputField printeripaddressif;
    public TMP_Dropdown printermode;
    public GameObject ipadrtext;
    public GameObject ipadrif;

    // Use this for initialization
    void Start () {
        // Every list checked here includes "ALL". Reservations accept the most codes, while users
        // accept only "ALL".
        if (pcloud.checkstatus(login.loginstatus,new string[]{"ALL","RRESA","SRESA","ARESA", "XRESA", "ASHOW","XSHOW"}))
            reservbutton.SetActive(true);
        else
            reservbutton.SetActive(false);
		
        if (pcloud.checkstatus(login.loginstatus,new string[]{"ALL"}))
            userbutton.SetActive(true);
        else
            userbutton.SetActive(false);
		
        // Companies and planning are tested against the same three codes, so they appear or hide
        // together.
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL","XSHOW","ASHOW" }))
            companiesbutton.SetActive(true);
        else
            companiesbutton.SetActive(false);
		
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL","XSHOW","ASHOW" }))
            planbutton.SetActive(true);
        else
            planbutton.SetActive(false);
 
        if (pcloud.checkstatus(login.loginstatus,new string[]{"ALL","STATS"}))
            statsbutton.SetActive(true);
        else
            statsbutton.SetActive(false);

        // One check drives two buttons: stats2 and maintenance are shown or hidden together.
        if (pcloud.checkstatus(login.loginstatus,new string[]{"ALL","STATS2" }))
        {
            stats2button.SetActive(true);
            maintbutton.SetActive(true);
        }
        else
        {
            stats2button.SetActive(false);
            maintbutton.SetActive(false);
        }

		// Scan accepts the reservation codes without the two SHOW codes.
		if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "RRESA", "SRESA", "ARESA", "XRESA" }))
            scanbutton.SetActive(true);
        else
            scanbutton.SetActive(false);

    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void onhome() {
        SceneManager.LoadScene(0);
    }

    public void onreservations() {
        SceneManager.LoadScene(2);
    }

    public void onusers() {
        SceneManager.LoadScene(3);
    }

    public void onplaning() {
        SceneManager.LoadScene(4);
    }

    public void onstats() {
        SceneManager.LoadScene(6);
    }

    public void onstats2() {
        SceneManager.LoadScene(7);
    }

    public void ontools() {
        SceneManager.LoadScene(8);
    }

    public void onscan() {
        SceneManager.LoadScene(9);
    }
	public void oncompanies() {
		SceneManager.LoadScene (11);
	}

    public void onupdatemode() {

        // The address label and field are visible only for mode 0, the first dropdown option. The
        // mode is saved as soon as it changes.
        ipadrtext.SetActive(printermode.value == 0);
        ipadrif.SetActive(printermode.value == 0);

        PlayerPrefs.SetInt("printermode", printermode.value);


        
    }

    public void onupdateip() {

        PlayerPrefs.SetString("printeripaddress", printeripaddressif.text);


    }

	/// <summary>
	/// Fills the fields from PlayerPrefs, defaulting to an empty address and mode 0, before the
	/// user edits them.
	/// </summary>
	public void onsetup(){
		setuppanel.SetActive (true);
        printeripaddressif.text = PlayerPrefs.GetString("printeripaddress", "");
        printermode.value=PlayerPrefs.GetInt("printermode", 0);
        onupdateip();
	}

	public void onclosesetup(){
        // Both values are saved again on close, so they persist even if a field's own change
        // handler never fired.
        PlayerPrefs.SetInt("printermode", printermode.value);
        PlayerPrefs.SetString("printeripaddress", printeripaddressif.text);
        setuppanel.SetActive (false);
	}
}
