/*
 * Holds the widgets for one team row, plus its entry index pos and its p_users index userpos.
 * Every UI event on the row is forwarded to the owning teamlist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class teamref : MonoBehaviour
{
    public int pos;
    public int userpos;
    public Dropdown ddpeople;
    public List<int> peopleids;
    public Dropdown ddmode;
    public InputField ifvalue;
    public Dropdown ddfunction;
    public Toggle tgok;
    public teamlist tlist;

    public void ondelete()
    {
        tlist.delete(pos);
    }

    public void refresh()
    {
        // Pay modes 3 and 4 force the amount to "0" and lock the field before the change is saved.
        if(ddmode.value == 3 || ddmode.value == 4)
        {
            ifvalue.text = "0";
            ifvalue.interactable = false;
        }
        else ifvalue.interactable = true;
        tlist.onchange(this, pos, userpos);
    }

    public void onuserselect()
    {
        tlist.onuserselect(this, pos, userpos);
    }

    public void onchange()
    {
        tlist.onchange(this, pos, userpos);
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
