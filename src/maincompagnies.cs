/*
 * Loads the owner's companies from the shared pcloud and shows one row per company under
 * itemsparent, where the user can sort, add, edit, clone or delete them. Every server call follows
 * one pattern: attach a success and error handler pair to cloud, start the request, and detach the
 * pair if the call returns a negative value or once either handler runs. This keeps only the
 * current operation listening on cloud's events. Add, edit and clone hand a company to the
 * compagnieprops form and swap the list for that form. The form's OK sends an add or update, and
 * every successful write or delete reloads the list through refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;



public class maincompagnies : MonoBehaviour {
	public pcloud cloud;

	public GameObject itemmodel;
	public GameObject itemsparent;
	public RectTransform contentrc;

	public Image sortname;
	public Image sortresponsable;

	public Sprite uparrow;
	public Sprite downarrow;

	/// <summary>
	/// Sort key read by Compare: 0 sorts by name, 1 by responsable. Because it starts at 0, rows
	/// are ordered by name until the user picks another column.
	/// </summary>
	int isorton;

	public GameObject compagnieprop;
	public GameObject compagnies;

	public dlgbox dlg;

    /// <summary>
    /// Index into cloud.p_companies saved by delete, so deletedlgresult knows which company to
    /// remove once the dialog answers.
    /// </summary>
    int deletepos;


	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}


	public void ongetcompagniessuccess(string s) {
		cloud.OnSuccess -= ongetcompagniessuccess;   
		cloud.OnError -= ongetcompagnieserror;

		// The reply must be parsed into cloud.p_companies first, because fillcompagnies builds
		// rows only from that list.
		cloud.parsecompanies (s);
		fillcompagnies ();
	
	}

	public void sortonname() {
        isorton = 0;
		sortname.sprite = uparrow;
        sortresponsable.sprite = null;
		sortcompagnies ();
	}
    public void sortonresponsable()
    {
        isorton = 1;
		sortname.sprite = null;
        sortresponsable.sprite = uparrow;
		sortcompagnies ();
	}

	/// <summary>
	/// Reorders rows in place. It gathers each child's compagnielistref, sorts them with Compare,
	/// then gives each one its sorted index as sibling index, so the layout draws them in that
	/// order.
	/// </summary>
	public void sortcompagnies() {
		int a, n;
		n = itemsparent.transform.childCount;
		List<compagnielistref> l;
		l = new List<compagnielistref> ();

		for (a = 0; a < n; a++) {
			l.Add (itemsparent.transform.GetChild (a).GetComponentInChildren<compagnielistref> ());
		}

		l.Sort (Compare);

		for (a = 0; a < n; a++) {
			l [a].gameObject.transform.SetSiblingIndex (a);
		}
	
	}

	/// <summary>
	/// Compares the row labels case-insensitively, so order follows the displayed text. Any isorton
	/// value other than 0 or 1 reports every pair as equal.
	/// </summary>
	public int Compare(compagnielistref irs1, compagnielistref irs2) {

		switch(isorton) {

		case 0:
			return string.Compare (irs1.name.text, irs2.name.text, true);

        case 1:
			return string.Compare(irs1.responsable.text, irs2.responsable.text, true);
		}
		return 0;
	}

	void fillcompagnies() {
		int a=0;
		for (a=itemsparent.transform.childCount-1;a>=0;a--) {
			Destroy (itemsparent.transform.GetChild (a).gameObject);
		}

		for (a=0;a<cloud.p_companies.Count;a++) {
			GameObject t;
			t = Instantiate (itemmodel, itemsparent.transform);
			t.SetActive (true);

			compagnielistref thecompagnielistref;
			thecompagnielistref = t.GetComponentInChildren<compagnielistref> ();
			// pos is the index into cloud.p_companies and is not changed by sorting. That is the
			// index edit, clone and delete expect.
			thecompagnielistref.pos = a;
			thecompagnielistref.name.text = cloud.p_companies [a].name;
            thecompagnielistref.responsable.text = cloud.p_companies [a].responsable;
            thecompagnielistref.infos.text = cloud.p_companies[a].tel + " " + cloud.p_companies[a].emailaddress + " " + cloud.p_companies[a].town;
		}

		// Sizes the scroll content at 40 units per row: 12 companies give a height of 480, while
		// the width stays as it was.
		contentrc.sizeDelta = new Vector2 (contentrc.sizeDelta.x, cloud.p_companies.Count*40);
        // Reapplies the current sort key, so a reload keeps the order the user last chose.
        sortcompagnies();

	}

	public void ongetcompagnieserror(string s) {
		cloud.OnSuccess -= ongetcompagniessuccess;   
		cloud.OnError -= ongetcompagnieserror;
	
	}

	/// <summary>
	/// Handlers are attached before the request is made. A negative return from getcompanies is
	/// treated as no request sent, so they are detached at once.
	/// </summary>
	void refresh(){
		cloud.OnSuccess += ongetcompagniessuccess;   
		cloud.OnError += ongetcompagnieserror;

		if(cloud.getcompanies (login.loginowner)<0){
			cloud.OnSuccess -= ongetcompagniessuccess;   
			cloud.OnError -= ongetcompagnieserror;	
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
		// The listed company itself is handed to the form with thisiscreation false, so OK sends
		// an update for it.
		compagnieprop.GetComponent<compagnieprops> ().thecompagnie = cloud.p_companies [pos];
		compagnieprop.GetComponent<compagnieprops> ().thisiscreation = false;
		compagnieprop.GetComponent<compagnieprops> ().OnOk += onpropok;   
		compagnieprop.GetComponent<compagnieprops> ().OnCancel += onpropcancel;   
		compagnies.SetActive (false);
		compagnieprop.SetActive (true);

	}

	public void onupdatecompagniesuccess(string s) {

		cloud.OnError -= onupdatecompagnieerr;   
		cloud.OnSuccess -= onupdatecompagniesuccess;   
		refresh ();
	}

	public void onupdatecompagnieerr(string s) {
		cloud.OnError -= onupdatecompagnieerr;   
		cloud.OnSuccess -= onupdatecompagniesuccess;   
	}

	public void onpropok() {
		compagnieprop.GetComponent<compagnieprops> ().OnOk -= onpropok;   
		compagnieprop.GetComponent<compagnieprops> ().OnCancel -= onpropcancel;   

		// The form handlers come off first, so the next add, edit or clone, which subscribes
		// again, does not leave two handlers on the form. thisiscreation then picks addcompany or
		// updatecompany; both are given login.loginid and login.loginowner.
		cloud.OnError += onupdatecompagnieerr;   
		cloud.OnSuccess += onupdatecompagniesuccess;   



		if (compagnieprop.GetComponent<compagnieprops> ().thisiscreation) {
			if (cloud.addcompany (login.loginid, compagnieprop.GetComponent<compagnieprops> ().thecompagnie, login.loginowner) < 0) {
				cloud.OnError -= onupdatecompagnieerr;   
				cloud.OnSuccess -= onupdatecompagniesuccess;   
			}
		} else {
			if (cloud.updatecompany (login.loginid, compagnieprop.GetComponent<compagnieprops> ().thecompagnie, login.loginowner) < 0) {
				cloud.OnError -= onupdatecompagnieerr;   
				cloud.OnSuccess -= onupdatecompagniesuccess;   
			}
		}
	}

	public void onpropcancel() {
		compagnieprop.GetComponent<compagnieprops> ().OnOk -= onpropok;   
		compagnieprop.GetComponent<compagnieprops> ().OnCancel -= onpropcancel;   
	}

	public void add() {
		compagnieprop.GetComponent<compagnieprops> ().thecompagnie = new pcloud.p_company();
		compagnieprop.GetComponent<compagnieprops> ().thisiscreation = true;
		compagnieprop.GetComponent<compagnieprops> ().OnOk += onpropok;   
		compagnieprop.GetComponent<compagnieprops> ().OnCancel += onpropcancel;   
		compagnies.SetActive (false);
		compagnieprop.SetActive (true);
	}

	public void ondeletecompagnieok(string s) {
		cloud.OnSuccess -= ondeletecompagnieok;   
		cloud.OnError -= ondeletecompagnieerr;   

		refresh ();

	}

	public void ondeletecompagnieerr(string s) {
		cloud.OnSuccess -= ondeletecompagnieok;   
		cloud.OnError -= ondeletecompagnieerr;   
	
	}

    public void deletedlgresult(int result) {
        dlg.OnDlgResult -= deletedlgresult;
        // Only result 0 goes on to delete. Any other answer just drops the dialog handler.
        if (result == 0) {
            cloud.OnSuccess += ondeletecompagnieok;
            cloud.OnError += ondeletecompagnieerr;
            // deletepos is read only here, after the dialog, to take the id of the company at that
            // index.
            if(cloud.deletecompany (login.loginid, cloud.p_companies [deletepos].id, login.loginowner)<0){
                cloud.OnSuccess -= ondeletecompagnieok;
                cloud.OnError -= ondeletecompagnieerr;
            }
        }

    }

    public void delete(int pos) {
        deletepos = pos;
        dlg.OnDlgResult += deletedlgresult;
        dlg.okcancelbox ("Voulez-vous vraiment supprimer ?");
    }

	/// <summary>
	/// Same as edit, but with thisiscreation true, so OK adds a new company starting from the
	/// listed one's fields.
	/// </summary>
	public void clone(int pos) {
		compagnieprop.GetComponent<compagnieprops> ().thecompagnie = cloud.p_companies [pos];
		compagnieprop.GetComponent<compagnieprops> ().thisiscreation = true;
		compagnieprop.GetComponent<compagnieprops> ().OnOk += onpropok;   
		compagnieprop.GetComponent<compagnieprops> ().OnCancel += onpropcancel;   
		compagnies.SetActive (false);
		compagnieprop.SetActive (true);
	}
	
}
