/*
 * Loads users from the shared pcloud and shows one row per user, sortable by first or last name.
 * Rows open a userprops form to add, edit or clone a user, or ask for confirmation before deleting
 * one. Each server call attaches a success and error handler pair to cloud and detaches it on
 * reply or on a negative return. Successful writes and deletes reload the list through refresh.
 * Add and clone prepare the form's pw by passing it through cloud.CryptString; clone first builds
 * it from six random digits. Cancelling the form also reloads the list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Text;
using System;
using System.Security.Cryptography;
using UnityEngine.SceneManagement;

public class mainpeople : MonoBehaviour {
	public pcloud cloud;

	public GameObject itemmodel;
	public GameObject itemsparent;
	public RectTransform contentrc;

	public Image sortfirstname;
	public Image sortlastname;

	public Sprite uparrow;
	public Sprite downarrow;

	/// <summary>
	/// Sort key read by Compare: 0 is first name, 1 is last name. It starts at 0, so rows are
	/// ordered by first name until the user picks the other column.
	/// </summary>
	int isorton;

	public GameObject userprop;
	public GameObject users;

	public dlgbox dlg;

    /// <summary>
    /// Index into cloud.p_users saved by delete and read by deletedlgresult once the dialog
    /// answers.
    /// </summary>
    int deletepos;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}


	public void ongetuserssuccess(string s) {
		cloud.OnSuccess -= ongetuserssuccess;   
		cloud.OnError -= ongetuserserror;

		// The reply must be parsed into cloud.p_users before fillusers, which builds rows only
		// from that list.
		cloud.parseusers (s);
		fillusers ();
	
	}

	public void sortonfirstname() {
		isorton = 0;
		sortfirstname.sprite = uparrow;
		sortlastname.sprite = null;
		sortpeoples ();
	}
	public void sortonlastname() {
		isorton = 1;
		sortfirstname.sprite = null;
		sortlastname.sprite = uparrow;
		sortpeoples ();
	}

	/// <summary>
	/// Gathers each row's userlistref, sorts them with Compare, then writes each sorted index back
	/// as sibling index, so the layout follows the sorted order.
	/// </summary>
	public void sortpeoples() {
		int a, n;
		n = itemsparent.transform.childCount;
		List<userlistref> l;
		l = new List<userlistref> ();

		for (a = 0; a < n; a++) {
			l.Add (itemsparent.transform.GetChild (a).GetComponentInChildren<userlistref> ());
		}

		l.Sort (Compare);

		for (a = 0; a < n; a++) {
			l [a].gameObject.transform.SetSiblingIndex (a);
		}
	
	}

	/// <summary>
	/// Case-insensitive comparison of the row labels. Any other isorton value treats all pairs as
	/// equal.
	/// </summary>
	public int Compare(userlistref irs1, userlistref irs2) {

		switch(isorton) {

		case 0:
			return string.Compare (irs1.firstname.text, irs2.firstname.text, true);
		case 1:
			return string.Compare(irs1.lastname.text, irs2.lastname.text, true);
		}
		return 0;
	}

	void fillusers() {
		int a=0;
		for (a=itemsparent.transform.childCount-1;a>=0;a--) {
			Destroy (itemsparent.transform.GetChild (a).gameObject);
		}

		for (a=0;a<cloud.p_users.Count;a++) {
			GameObject t;
			t = Instantiate (itemmodel, itemsparent.transform);
			t.SetActive (true);

			userlistref theuserlistref;
			theuserlistref = t.GetComponentInChildren<userlistref> ();
			// pos stays the index into cloud.p_users after sorting, which is what edit, clone and
			// delete expect.
			theuserlistref.pos = a;
			theuserlistref.firstname.text = cloud.p_users [a].firstname;
			theuserlistref.lastname.text = cloud.p_users [a].lastname;
			theuserlistref.infos.text = cloud.p_users[a].email+" "+cloud.p_users[a].phone+" "+cloud.p_users[a].status;
		}

		// 40 units per row: 25 users give a content height of 1000.
		contentrc.sizeDelta = new Vector2 (contentrc.sizeDelta.x, cloud.p_users.Count*40);
		sortpeoples ();

	}

	public void ongetuserserror(string s) {
		cloud.OnSuccess -= ongetuserssuccess;   
		cloud.OnError -= ongetuserserror;
	
	}

	/// <summary>
	/// Handlers go on before getusers. A negative return is treated as no request sent, so they
	/// come off immediately.
	/// </summary>
	void refresh(){
		cloud.OnSuccess += ongetuserssuccess;   
		cloud.OnError += ongetuserserror;

		if(cloud.getusers ()<0){
			cloud.OnSuccess -= ongetuserssuccess;   
			cloud.OnError -= ongetuserserror;	
		}
	}

	/// <summary>
	/// Reloads the list each time this component's object becomes active.
	/// </summary>
	void OnEnable(){
		refresh ();
	}

	public void onback(){
		SceneManager.LoadScene (1);
	}

	public void edit(int pos) {
		userprop.GetComponent<userprops> ().theuser = cloud.p_users [pos];
		userprop.GetComponent<userprops> ().thisiscreation = false;
		userprop.GetComponent<userprops> ().OnOk += onpropok;   
		userprop.GetComponent<userprops> ().OnCancel += onpropcancel;   
		users.SetActive (false);
		userprop.SetActive (true);

	}

	public void onupdateusersuccess(string s) {

		cloud.OnError -= onupdateusererr;   
		cloud.OnSuccess -= onupdateusersuccess;   
		refresh ();
	}

	public void onupdateusererr(string s) {
		cloud.OnError -= onupdateusererr;   
		cloud.OnSuccess -= onupdateusersuccess;   
	}

	public void onpropok() {
		userprop.GetComponent<userprops> ().OnOk -= onpropok;   
		userprop.GetComponent<userprops> ().OnCancel -= onpropcancel;   

		cloud.OnError += onupdateusererr;   
		cloud.OnSuccess += onupdateusersuccess;   



		// adduser is given login.loginid, the user and login.loginowner; updateuser is given only
		// login.loginid and the user.
		if (userprop.GetComponent<userprops> ().thisiscreation) {
			if (cloud.adduser (login.loginid, userprop.GetComponent<userprops> ().theuser, login.loginowner) < 0) {
				cloud.OnError -= onupdateusererr;   
				cloud.OnSuccess -= onupdateusersuccess;   
			}
		} else {
			if (cloud.updateuser (login.loginid, userprop.GetComponent<userprops> ().theuser) < 0) {
				cloud.OnError -= onupdateusererr;   
				cloud.OnSuccess -= onupdateusersuccess;   
			}
		}
	}

	public void onpropcancel() {
		userprop.GetComponent<userprops> ().OnOk -= onpropok;   
		userprop.GetComponent<userprops> ().OnCancel -= onpropcancel;   
		// clone gave the listed user a new pw in place: reloading the list brings the old one back.
		refresh ();
	}

	public void add() {
		userprop.GetComponent<userprops> ().theuser = new pcloud.p_user();
		string te = "";
		// The new user's pw is passed through CryptString with mode 0 and replaced by the output,
		// so the form holds the processed value, as clone does.
		cloud.CryptString (userprop.GetComponent<userprops> ().theuser.pw, ref te, 0);
		userprop.GetComponent<userprops> ().theuser.pw = te;
		userprop.GetComponent<userprops> ().thisiscreation = true;
		userprop.GetComponent<userprops> ().OnOk += onpropok;   
		userprop.GetComponent<userprops> ().OnCancel += onpropcancel;   
		users.SetActive (false);
		userprop.SetActive (true);
	}

	public void ondeleteuserok(string s) {
		cloud.OnSuccess -= ondeleteuserok;   
		cloud.OnError -= ondeleteusererr;   

		refresh ();

	}

	public void ondeleteusererr(string s) {
		cloud.OnSuccess -= ondeleteuserok;   
		cloud.OnError -= ondeleteusererr;   
	
	}

    public void deletedlgresult(int result) {
        dlg.OnDlgResult -= deletedlgresult;
        // Only result 0 leads to deletion, which sends the id of the user at deletepos.
        if (result == 0) {
            cloud.OnSuccess += ondeleteuserok;
            cloud.OnError += ondeleteusererr;
            if(cloud.deleteuser (login.loginid, cloud.p_users [deletepos].id)<0){
                cloud.OnSuccess -= ondeleteuserok;
                cloud.OnError -= ondeleteusererr;
            }
        }

    }

    public void delete(int pos) {
        deletepos = pos;
        dlg.OnDlgResult += deletedlgresult;
        dlg.okcancelbox ("Voulez-vous vraiment supprimer ?");
    }

	/// <summary>
	/// Draws one uniform decimal digit. Bytes 250 to 255 are redrawn, leaving 0 to 249, which gives
	/// each digit exactly 25 values. Without the loop, the six extra values would favour digits 0
	/// to 5. Example: byte 137 gives '7'.
	/// </summary>
	static char randomdigit() {
		byte[] b = new byte[1];
		using (RandomNumberGenerator rng = RandomNumberGenerator.Create ()) {
			do {
				rng.GetBytes (b);
			} while (b [0] >= 250);
		}
		return (char)('0' + b [0] % 10);
	}

	public void clone(int pos) {
		userprop.GetComponent<userprops> ().theuser = cloud.p_users [pos];
		userprop.GetComponent<userprops> ().theuser.pw = "";
		// Six calls build a six-digit string such as "048193". It is then replaced by its
		// CryptString output.
		userprop.GetComponent<userprops> ().theuser.pw+=randomdigit ().ToString ();
		userprop.GetComponent<userprops> ().theuser.pw+=randomdigit ().ToString ();
		userprop.GetComponent<userprops> ().theuser.pw+=randomdigit ().ToString ();
		userprop.GetComponent<userprops> ().theuser.pw+=randomdigit ().ToString ();
		userprop.GetComponent<userprops> ().theuser.pw+=randomdigit ().ToString ();
		userprop.GetComponent<userprops> ().theuser.pw+=randomdigit ().ToString ();
		string te = "";
		cloud.CryptString (userprop.GetComponent<userprops> ().theuser.pw, ref te, 0);
		userprop.GetComponent<userprops> ().theuser.pw = te;
		// thisiscreation true makes OK call adduser, creating a new user from the listed user's
		// fields and the new pw.
		userprop.GetComponent<userprops> ().thisiscreation = true;
		userprop.GetComponent<userprops> ().OnOk += onpropok;   
		userprop.GetComponent<userprops> ().OnCancel += onpropcancel;   
		users.SetActive (false);
		userprop.SetActive (true);
	}
	

}
