/*
 * Edits a team list in which each ';'-separated entry "userid:mode:amount:function:ok" becomes one
 * row instantiated from itemmodel. publishpeoples destroys and rebuilds every row from a string,
 * and sets freeze while it does so, so that onchange calls made during the rebuild are ignored.
 * After that, each edit in a row calls onchange, which re-serializes all rows into saves through
 * getuis. delete and onadd edit saves directly and then rebuild through publishpeoples.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class teamlist : MonoBehaviour
{
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;

    public string saves;
    public pcloud cloud;
    /// <summary>
    /// Stays true while publishpeoples builds rows, so onchange does not read rows that are only
    /// half filled.
    /// </summary>
    private bool freeze;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Reads the p_users index from the text after ":::" in the chosen people option. It then
    /// rebuilds the function list from that user's role codes, always in the order Comédien,
    /// Régisseur, Auteur, Metteur en scène.
    /// </summary>
    public void onuserselect(teamref pirs, int pos, int userpos)
    {
        var v = pirs.ddpeople.value;
        var t = pirs.ddpeople.options[v].text;
        // A label such as "A B<spaces>:::4" gives pid 4, which is an index into cloud.p_users and
        // not a user id.
        var idx = t.IndexOf(":::");
        if(idx >= 0)
        {
            var pid = -1;
            int.TryParse(t.Substring(idx + 3), out pid);
            if(pid >= 0)
            {
                pirs.ddfunction.options = new List<Dropdown.OptionData>();
                if(pcloud.checkstatus(cloud.p_users[pid].status, new [] { "ACTOR" }))
                {
                    var d = new Dropdown.OptionData("Comédien");
                    pirs.ddfunction.options.Add(d);
                }
                if(pcloud.checkstatus(cloud.p_users[pid].status, new [] { "REGIS" }))
                {
                    var d = new Dropdown.OptionData("Régisseur");
                    pirs.ddfunction.options.Add(d);
                }
                if(pcloud.checkstatus(cloud.p_users[pid].status, new [] { "AUTHOR" }))
                {
                    var d = new Dropdown.OptionData("Auteur");
                    pirs.ddfunction.options.Add(d);
                }
                if(pcloud.checkstatus(cloud.p_users[pid].status, new [] { "DIRECTOR" }))
                {
                    var d = new Dropdown.OptionData("Metteur en scène");
                    pirs.ddfunction.options.Add(d);
                }
            }
        }
        Debug.Log(pirs.ddfunction.value);
        // A value of -1, set while rows are rebuilt, or past the roles of the user now chosen,
        // becomes 0, so the caption shows the first role offered.
        if(pirs.ddfunction.value < 0 || pirs.ddfunction.value >= pirs.ddfunction.options.Count) pirs.ddfunction.value = 0;
        pirs.ddfunction.captionText.text = pirs.ddfunction.options[pirs.ddfunction.value].text;
    }

    /// <summary>
    /// The row arguments are not used; the whole list is re-serialized on every change.
    /// </summary>
    public void onchange(teamref pirs, int pos, int userpos)
    {
        if(freeze) return;
        saves = getuis();
    }

    public void publishpeoples(string s)
    {
        freeze = true;
        for(var i = itemsparent.transform.childCount - 1; i >= 0; i--)
            GameObject.Destroy(itemsparent.transform.GetChild(i).gameObject);
        saves = s;
        // An empty string leaves no rows and returns before contentrc is resized.
        if(s == "")
        {
            freeze = false;
            return;
        }
        var ss = s.Split(';');
        for(var i = 0; i < ss.Length; i++)
        {
            var go = GameObject.Instantiate(itemmodel, itemsparent.transform);
            go.SetActive(true);
            var pirs = go.GetComponentInChildren<teamref>();
            // Fields in order: user id, pay mode index, amount text, function label, ok flag. For
            // example, "1:0:10:0:0" means user 1, mode 0, amount 10, function "0" and ok off.
            var sss = ss[i].Split(':');
            var pid = -1;
            var fun = "";
            var okb = 0;
            int.TryParse(sss[0], out pid);
            fun = sss[3];
            int.TryParse(sss[4], out okb);
            pirs.tgok.isOn = okb == 1;
            pirs.pos = i;
            pirs.ddpeople.options = new List<Dropdown.OptionData>();
            // Holds the p_users index of the user whose id matches pid, or stays -1 if no listed
            // user has that id.
            var v = -1;
            pirs.peopleids = new List<int>();
            pirs.ddfunction.value = -1;
            // Only users with at least one of the four roles are listed. peopleids runs parallel
            // to the options, so getuis can turn ddpeople.value back into a user id.
            for(var j = 0; j < cloud.p_users.Count; j++)
            {
                if(pcloud.checkstatus(cloud.p_users[j].status, new [] { "REGIS", "ACTOR", "AUTHOR", "DIRECTOR" }))
                {
                    var d = new Dropdown.OptionData(cloud.p_users[j].firstname + " " + cloud.p_users[j].lastname
                        + "                                             " + ":::" + j.ToString());
                    pirs.ddpeople.options.Add(d);
                    pirs.peopleids.Add(cloud.p_users[j].id);
                    if(cloud.p_users[j].id == pid)
                    {
                        v = j;
                        pirs.ddpeople.value = pirs.ddpeople.options.Count - 1;
                    }
                }
            }
            // When no user matches, the mode, amount and function are left as the model row had
            // them.
            if(v != -1)
            {
                var md = 0;
                int.TryParse(sss[1], out md);
                pirs.userpos = v;
                pirs.ddmode.value = md;
                pirs.ifvalue.text = sss[2];
                pirs.ddfunction.options = new List<Dropdown.OptionData>();
                if(pcloud.checkstatus(cloud.p_users[v].status, new [] { "ACTOR" }))
                {
                    var d = new Dropdown.OptionData("Comédien");
                    pirs.ddfunction.options.Add(d);
                    // The stored function is matched against the label text, so a label that
                    // matches none, such as "0" from onadd, leaves the value at -1 until it is set
                    // to 0 in onuserselect.
                    if(fun == "Comédien")
                        pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
                if(pcloud.checkstatus(cloud.p_users[v].status, new [] { "REGIS" }))
                {
                    var d = new Dropdown.OptionData("Régisseur");
                    pirs.ddfunction.options.Add(d);
                    if(fun == "Régisseur")
                        pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
                if(pcloud.checkstatus(cloud.p_users[v].status, new [] { "AUTHOR" }))
                {
                    var d = new Dropdown.OptionData("Auteur");
                    pirs.ddfunction.options.Add(d);
                    if(fun == "Auteur")
                        pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
                if(pcloud.checkstatus(cloud.p_users[v].status, new [] { "DIRECTOR" }))
                {
                    var d = new Dropdown.OptionData("Metteur en scène");
                    pirs.ddfunction.options.Add(d);
                    if(fun == "Metteur en scène")
                        pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
            }
            // onuserselect rebuilds the same labels in the same order, so the function index
            // chosen above still points to the same role.
            onuserselect(pirs, pirs.pos, pirs.userpos);
        }
        // Each row is given 40 units of content height.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, ss.Length * 40);
        freeze = false;
    }

    /// <summary>
    /// pos is the entry index stored in teamref.pos by publishpeoples; an index past the end is
    /// ignored.
    /// </summary>
    public void delete(int pos)
    {
        var ss = saves.Split(';');
        if(ss.Length > pos)
        {
            var l = ss.ToList();
            l.RemoveAt(pos);
            ss = l.ToArray();
            saves = string.Join(';', ss);
            
            publishpeoples(saves);
        }
    }

    public void onadd()
    {
        if(saves.Length > 0) saves += ";";
        // A default entry for user id 1, mode 0, amount 10, function "0" (which matches no role)
        // and ok off.
        saves += "1:0:10:0:0";
        publishpeoples(saves);
    }

    /// <summary>
    /// Writes one entry per child row, in child order, in the same five-field format that
    /// publishpeoples parses.
    /// </summary>
    public string getuis()
    {
        string ret = "";
        for(var i = 0; i < itemsparent.transform.childCount; i++)
        {
            var pirs = itemsparent.transform.GetChild(i).gameObject.GetComponentInChildren<teamref>();
            if(ret.Length > 0) ret += ";";
            ret += pirs.peopleids[pirs.ddpeople.value].ToString();
            ret += ":";
            ret += pirs.ddmode.value.ToString();
            ret += ":";
            ret += pirs.ifvalue.text;
            ret += ":";
            // A function value of -1 is written as an empty field.
            ret += pirs.ddfunction.value == -1 ? "" : pirs.ddfunction.options[pirs.ddfunction.value].text;
            ret += ":";
            ret += pirs.tgok.isOn ? "1":"0";
        }
        return ret;
    }
}
