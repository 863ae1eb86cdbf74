/*
 * Converts a semicolon-separated access code list to and from the 13 child toggles. refresh tests
 * the string with pcloud.checkstatus and sets each toggle, and getui builds a code string from the
 * toggles. Toggles are looked up by index in the order GetComponentsInChildren returns them, so
 * the order of the children in the hierarchy decides what each toggle means. In the booking and
 * show groups, one higher code turns on several toggles when loading, but only the highest ticked
 * level (XRESA, SRESA, RRESA, ARESA) is written when saving.
 */
using UnityEngine;
using UnityEngine.UI;

public class status : MonoBehaviour
{
    private string saves;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// A toggle is turned on when the string holds any code that grants it. For example,
    /// "SRESA;STATS" turns on toggles 1, 2, 3 and 7. ALL grants toggles 0 to 8 but none of the role
    /// toggles 9 to 12.
    /// </summary>
    public void refresh(string s)
    {
        saves = s;
        var toggles = this.GetComponentsInChildren<Toggle>();

        toggles[0].isOn   =       pcloud.checkstatus(s, new [] { "ALL" });

        // The booking levels overlap. XRESA grants toggles 1 to 4, SRESA grants 1 to 3, RRESA
        // grants 1 and 3, and ARESA grants only 3.
        toggles[1].isOn   = (     pcloud.checkstatus(s, new [] { "ALL" })
                               || pcloud.checkstatus(s, new [] { "RRESA" })
                               || pcloud.checkstatus(s, new [] { "SRESA" })
                               || pcloud.checkstatus(s, new [] { "XRESA" })
                            );
        toggles[2].isOn = (     pcloud.checkstatus(s, new [] { "ALL" })
                               || pcloud.checkstatus(s, new [] { "SRESA" })
                               || pcloud.checkstatus(s, new [] { "XRESA" })
                            );
        toggles[3].isOn = (     pcloud.checkstatus(s, new [] { "ALL" })
                               || pcloud.checkstatus(s, new [] { "RRESA" })
                               || pcloud.checkstatus(s, new [] { "SRESA" })
                               || pcloud.checkstatus(s, new [] { "ARESA" })
                               || pcloud.checkstatus(s, new [] { "XRESA" })
                            );
        toggles[4].isOn = (     pcloud.checkstatus(s, new [] { "ALL" })
                               || pcloud.checkstatus(s, new [] { "XRESA" })
                            );

        // XSHOW grants both show toggles 5 and 6, while ASHOW grants only 5.
        toggles[5].isOn = (     pcloud.checkstatus(s, new [] { "ALL" })
                               || pcloud.checkstatus(s, new [] { "ASHOW" })
                               || pcloud.checkstatus(s, new [] { "XSHOW" })
                            );
        toggles[6].isOn = (     pcloud.checkstatus(s, new [] { "ALL" })
                               || pcloud.checkstatus(s, new [] { "XSHOW" })
                            );
        toggles[7].isOn = (     pcloud.checkstatus(s, new [] { "ALL" })
                               || pcloud.checkstatus(s, new [] { "STATS" })
                            );
        toggles[8].isOn = (     pcloud.checkstatus(s, new [] { "ALL" })
                               || pcloud.checkstatus(s, new [] { "STATS2" })
                            );

        // Role toggles are not implied by ALL, so each role must appear by name in the string.
        toggles[9].isOn   =       pcloud.checkstatus(s, new [] { "ACTOR" });
        toggles[10].isOn  =       pcloud.checkstatus(s, new [] { "REGIS" });
        toggles[11].isOn  =       pcloud.checkstatus(s, new [] { "AUTHOR" });
        toggles[12].isOn  =       pcloud.checkstatus(s, new [] { "DIRECTOR" });
    }

    /// <summary>
    /// Writes ALL alone for toggle 0. Otherwise it writes at most one booking code and one show
    /// code, chosen by priority, then the statistics codes, then every ticked role. With toggles 1,
    /// 2 and 3 ticked, only SRESA is written, and refresh expands it back to those three. With only
    /// toggles 1 and 3 ticked, RRESA is written, and refresh expands it back to those two.
    /// </summary>
    public string getui()
    {
        string ret = "";
        var toggles = this.GetComponentsInChildren<Toggle>();

        if(toggles[0].isOn)
        {
            if(ret != "") ret += ";";
            ret += "ALL";
        }
        else
        {
            // Booking toggles are checked in the order 4, 2, 1, 3, and the first ticked one gives
            // the single booking code.
            if(toggles[4].isOn)
            {
                if(ret != "") ret += ";";
                ret += "XRESA";
            }
            else if(toggles[2].isOn)
            {
                if(ret != "") ret += ";";
                ret += "SRESA";
            }
            else if(toggles[1].isOn)
            {
                if(ret != "") ret += ";";
                ret += "RRESA";
            }
            else if(toggles[3].isOn)
            {
                if(ret != "") ret += ";";
                ret += "ARESA";
            }

            if(toggles[6].isOn)
            {
                if(ret != "") ret += ";";
                ret += "XSHOW";
            }
            else if(toggles[5].isOn)
            {
                if(ret != "") ret += ";";
                ret += "ASHOW";
            }

            if(toggles[7].isOn)
            {
                if(ret != "") ret += ";";
                ret += "STATS";
            }

            if(toggles[8].isOn)
            {
                if(ret != "") ret += ";";
                ret += "STATS2";
            }
        }

        // Roles are appended whether or not ALL was written, so a result can look like
        // "ALL;ACTOR".
        if(toggles[9].isOn)
        {
            if(ret != "") ret += ";";
            ret += "ACTOR";
        }


        if(toggles[10].isOn)
        {
            if(ret != "") ret += ";";
            ret += "REGIS";
        }


        if(toggles[11].isOn)
        {
            if(ret != "") ret += ";";
            ret += "AUTHOR";
        }


        if(toggles[12].isOn)
        {
            if(ret != "") ret += ";";
            ret += "DIRECTOR";
        }
        // Returns an empty string when no toggle is ticked.
        return ret;
    }
    
}
