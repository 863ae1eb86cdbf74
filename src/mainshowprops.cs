/*
 * Edits the properties of the show held in theshow. OnEnable copies its fields into the input
 * fields and child list widgets, onok parses them back, and Update closes the screen one frame
 * later and raises OnOk or OnCancel. For an existing show (iscreating false), Update renews a lock
 * on the show through cloud at most every 8000 ms. OK or Cancel first asks cloud to unlock it and
 * closes only from the unlock success callback. Rooms, companies and users are fetched in a chain:
 * each success callback sets a flag that Update turns into the next request. Update also shows the
 * OK button only when the key fields parse, and sends queued team SMS one request at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class mainshowprops : MonoBehaviour
{
    /// <summary>
    /// OnEnable reads every displayed value from this object, and onok and Update write parsed
    /// values back into it in place.
    /// </summary>
    public pcloud.p_show theshow = new pcloud.p_show();

    public pcloud cloud;
    int owner;
    public bool iscreating;
    /// <summary>
    /// When true, OnEnable forbids deleting prices and tax rates, and Update keeps room, company,
    /// name and date read-only every frame.
    /// </summary>
    public bool oneormorepaydres;

    public delegate void _OnCancel();
    public delegate void _OnOk();
    public event _OnOk OnOk;
    public event _OnCancel OnCancel;

    public Dropdown roomdd;
    public Dropdown companydd;
    public InputField showname;
    public InputField dt;
    public InputField dauteur;
    public InputField frais;
    public InputField shortdesc;
    public InputField longdesc;
    public InputField duration;
    public InputField infosfortickets;
    public GameObject addtvaprcbutton;

    public priceslist pl;
    public tvaslist tl;
    public teamlist tlist;
    public catandcapslist cacl;
    public GameObject reservationsobj;
    public dtpicker dtpicker;
    public string oldprices = "";
    /// <summary>
    /// Countdowns that onok, oncancel, lockerr and the unlock callbacks set to 1. Update decrements
    /// them, and at zero it hides the parent object, shows reservationsobj and raises the event.
    /// The OK countdown is checked first.
    /// </summary>
    int pleasequitok = 0;
    int pleasequitcancel = 0;
    /// <summary>
    /// Set by the room and company success callbacks and cleared by Update, which then sends the
    /// next request in the chain.
    /// </summary>
    bool pleasegetcompanies = false;
    bool pleasegetusers = false;
    public GameObject okbutton;
   
    
    /// <summary>
    /// Re-renders the prices currently entered in pl (from pl.getuis, not theshow.prices) against
    /// the new tax string. It is attached only between OnEnable and OnDisable.
    /// </summary>
    public void ontvaschange(string tvas)
    {
        pl.publishprices(pl.getuis(), tvas);
    }
    

    private void OnEnable()
    {
        pl.candelete = !oneormorepaydres;
        tl.candelete = !oneormorepaydres;
        showname.text = theshow.showname;
        // Formatted with fr-FR, the same culture that onok, Update and the picker use to parse the
        // text back.
        dt.text = theshow.dt.ToString(new CultureInfo("fr-FR"));
        pl.publishprices(theshow.prices, theshow.tva);
        tl.OnTvasChange += ontvaschange;
        
        tl.publishtvas(theshow.tva);
        dauteur.text = theshow.dauteur.ToString();
        frais.text = theshow.frais.ToString();
        shortdesc.text = theshow.shortdesc;
        longdesc.text = theshow.longdesc;
        tlist.publishpeoples(theshow.peoples);
        duration.text = theshow.duree.ToString();
        infosfortickets.text = theshow.infoforticket;
        cacl.publish(theshow.capacity);
        // Setting the lock time to now makes the first Update for an existing show send a lock
        // request at once. refresh then starts the room, company and user fetch chain.
        lastlocktime = Environment.TickCount;
        refresh();
    }

    public void OnDisable()
    {
        tl.OnTvasChange -= ontvaschange;
    }
    /// <summary>
    /// v chooses the dropdown: 0 for room, 1 for company. Option 0 is the placeholder and is stored
    /// as -1. Other options are shifted by one, so a room value of 3 maps to cloud.p_rooms[2].id.
    /// </summary>
    public void onchange(int v)
    {
        switch (v)
        {
            case 0://room
                if (roomdd.value == 0)
                    theshow.room = -1;
                else
                    theshow.room = cloud.p_rooms[roomdd.value-1].id;
                break;
            case 1://company
                if (companydd.value == 0)
                    theshow.company = -1;
                else
                    theshow.company = cloud.p_companies[companydd.value - 1].id;
                break;
        }
    }
   /// <summary>
   /// Both picker handlers are removed on either outcome, so repeated openings do not stack
   /// subscriptions.
   /// </summary>
   void ontpok()
    {
        dt.text = dtpicker.dt.ToString(new CultureInfo("fr-FR"));
        dtpicker.OnOk -= ontpok;
        dtpicker.OnCancel -= ontpcancel;
        
    }
    void ontpcancel()
    {
        dtpicker.OnOk -= ontpok;
        dtpicker.OnCancel -= ontpcancel;
    }

    public void onopendatetimepicker()
    {
        // If the field does not parse, TryParse writes default(DateTime) into dtpicker.dt, so the
        // picker opens on DateTime.MinValue.
        DateTime.TryParse(dt.text, new CultureInfo("fr-FR"), DateTimeStyles.None, out dtpicker.dt);
        dtpicker.OnOk += ontpok;
        dtpicker.OnCancel += ontpcancel;
        dtpicker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Any failed parse returns silently and the screen stays open. Name, prices, taxes, team and
    /// capacity have already been written into theshow by then. Commas become dots before an
    /// invariant parse, so "12,5" gives 12.5. Duration must be an integer, so "90,5" is rejected.
    /// </summary>
    public void onok()
    {
        if (!DateTime.TryParse(dt.text, new CultureInfo("fr-FR"), DateTimeStyles.None, out theshow.dt))
            return;
        theshow.showname = showname.text;
        // oldprices keeps the price string that theshow held before this confirmation.
        oldprices = theshow.prices;
        theshow.prices = pl.getuis();
        theshow.tva = tl.saves;
        theshow.peoples = tlist.getuis();
        theshow.capacity = cacl.getuis();
        if (!double.TryParse(dauteur.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.dauteur))
            return;
        if (!double.TryParse(frais.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.frais))
            return;
        if (!int.TryParse(duration.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.duree))
            return;
        theshow.infoforticket = infosfortickets.text;
        theshow.shortdesc = shortdesc.text;
        theshow.longdesc = longdesc.text;
        // A new show closes on the next Update. An existing one closes only after unlockokok, so
        // an unlock error leaves the screen open.
        if (iscreating)
        {
            theshow.owner = login.loginowner;
            pleasequitok = 1;
        }else
        {
            unlockaccesstoshowok();
        }
    }
    /// <summary>
    /// For an existing show, the close waits for unlockcancelok, and an unlock error leaves the
    /// screen open.
    /// </summary>
    public void oncancel()
    {
        // OnCancel is raised by Update once the screen closes.
        if (iscreating)
            pleasequitcancel = 1;
        else
            unlockaccesstoshowcancel();
    }
    /// <summary>
    /// cur is a position in cloud.p_rooms, not an id. Option i+1 shows p_rooms[i], and -1 selects
    /// the placeholder. Any other out-of-range value leaves roomdd.value unchanged.
    /// </summary>
    void fillroomdd(int cur)
    {
        roomdd.options = new List<Dropdown.OptionData>();
        int i;
        Dropdown.OptionData t = new Dropdown.OptionData("Aucune. Vous devez choisir une salle...");
        roomdd.options.Add(t);
        for (i = 0; i < cloud.p_rooms.Count; i++)
        {
            t = new Dropdown.OptionData(cloud.p_rooms[i].name);
            roomdd.options.Add(t);
            if (i == cur)
            {
                roomdd.captionText.text = cloud.p_rooms[i].name;
                roomdd.value = i+1;

            }
        }
        if (cur == -1)
        {
            roomdd.captionText.text = "Aucune. Vous devez choisir une salle...";
            roomdd.value = 0;
        }
        
    }
    /// <summary>
    /// Unlike fillroomdd, this takes a company id and converts it to a position itself. An id of -1
    /// selects the placeholder.
    /// </summary>
    void fillcompanydd(int cur)
    {
        int i;
        
        Dropdown.OptionData t = new Dropdown.OptionData("Aucune. Vous pouvez choisir une compagnie...");
        companydd.options = new List<Dropdown.OptionData>();
        companydd.options.Add(t);
        int pos = cloud.getcompanyposfromid(cur);
        for (i = 0; i < cloud.p_companies.Count; i++)
        {
            t = new Dropdown.OptionData(cloud.p_companies[i].name);
            companydd.options.Add(t);
            if (i == pos)
            {
                companydd.captionText.text = cloud.p_companies[i].name;
                companydd.value = i + 1;

            }
        }
        if (cur == -1)
        {
            companydd.captionText.text = "Aucune. Vous pouvez choisir une compagnie...";
            companydd.value = 0;
        }
    }

    /// <summary>
    /// A one-shot handler that detaches both room handlers before parsing. On error the chain
    /// stops, and companies and users are not requested.
    /// </summary>
    void ongetroomsuccess(string s)
    {
        cloud.OnSuccess -= ongetroomsuccess;
        cloud.OnError -= ongetroomError;
        cloud.parserooms(s);
        fillroomdd(cloud.getroomposfromid(theshow.room));
        pleasegetcompanies = true;
    }
    void ongetroomError(string s)
    {
        cloud.OnSuccess -= ongetroomsuccess;
        cloud.OnError -= ongetroomError;
        Debug.LogError(s);
    }
    void ongetcompanysuccess(string s)
    {
        cloud.OnSuccess -= ongetcompanysuccess;
        cloud.OnError -= ongetcompanyError;
        cloud.parsecompanies(s);
        fillcompanydd(theshow.company);
        pleasegetusers = true;
    }
    void ongetcompanyError(string s)
    {
        cloud.OnSuccess -= ongetcompanysuccess;
        cloud.OnError -= ongetcompanyError;
        Debug.LogError(s);
    }
    /// <summary>
    /// Fills cloud.p_users, which sendsmstoteam uses to find each team member's name and phone.
    /// </summary>
    void ongetuserssuccess(string s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetusersError;
        cloud.parseusers(s);
    }
    void ongetusersError(string s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetusersError;
        Debug.LogError(s);
    }
    public CanvasScaler cs;
    public thezoom tz;
    /// <summary>
    /// Stores the canvas reference resolution in cse. Update overwrites both every frame.
    /// </summary>
    void Start()
    {
        cse.x = cs.referenceResolution.x;
        cse.y = cs.referenceResolution.y;
    }
    public Vector2 cse;
    void refresh()
    {
        // Handlers are attached before the call. A negative return means no request started, so
        // they are detached; otherwise they would stay attached and consume the next OnSuccess.
        cloud.OnSuccess += ongetroomsuccess;
        cloud.OnError += ongetroomError;
        if (cloud.getrooms(login.loginowner, false) < 0)
        {
            cloud.OnSuccess -= ongetroomsuccess;
            cloud.OnError -= ongetroomError;
        }
    }

    int proceedwithsmssend = 0;
    /// <summary>
    /// Both outcomes only clear pushingsms so Update can send the next queued message. A failed
    /// message is neither retried nor stops the queue.
    /// </summary>
    void smssentok(string s)
    {
        cloud.OnSuccess -= smssentok;
        cloud.OnError -= smssenterr;
        pushingsms = 0;
    }
    void smssenterr(string s)
    {
        cloud.OnSuccess -= smssentok;
        cloud.OnError -= smssenterr;
        pushingsms = 0;
    }
    /// <summary>
    /// Lock and unlock use OnSuccess2 and OnError2, separate from the fetch and SMS events on
    /// OnSuccess and OnError.
    /// </summary>
    public void lockok(string s)
    {
        cloud.OnError2 -= lockerr;
        cloud.OnSuccess2 -= lockok;
        Debug.Log("lockok:" + s);
    }
    public void lockerr(string s)
    {
        cloud.OnError2 -= lockerr;
        cloud.OnSuccess2 -= lockok;
        // An error starting with "*NO2" abandons editing as if Cancel were pressed, without the
        // unlock: the lock is another login's now.
        if ((s.Length >= 4) && (s.Substring(0, 4) == "*NO2"))
        {
            pleasequitcancel = 1;
        }
        Debug.LogError("lock error:" + s);
    }
    int lastlocktime = 0;
    void lockaccesstoshow()
    {
        if (iscreating)
            return;
        // The 8000 ms delay is set even when lockashow fails to start, so the next attempt comes
        // about 8 seconds later.
        if (Environment.TickCount >= lastlocktime)
        {
            cloud.OnError2 += lockerr;
            cloud.OnSuccess2 += lockok;
            if (cloud.lockashow(login.loginid, theshow.id, login.loginowner) < 0)
            {
                cloud.OnError2 -= lockerr;
                cloud.OnSuccess2 -= lockok;
            }
            lastlocktime = Environment.TickCount + 8000;
        }
    }


    /// <summary>
    /// Only this success path sets pleasequitok for an existing show.
    /// </summary>
    public void unlockokok(string s)
    {
        cloud.OnError2 -= unlockokerr;
        cloud.OnSuccess2 -= unlockokok;
        Debug.Log("unlockok:" + s);
        pleasequitok = 1;
    }
    public void unlockokerr(string s)
    {
        cloud.OnError2 -= unlockokerr;
        cloud.OnSuccess2 -= unlockokok;
        Debug.LogError("unlock error:" + s);
    }
    /// <summary>
    /// Only this success path closes an existing show on Cancel.
    /// </summary>
    public void unlockcancelok(string s)
    {
        cloud.OnError2 -= unlockcancelerr;
        cloud.OnSuccess2 -= unlockcancelok;
        Debug.Log("unlockok:" + s);
        pleasequitcancel = 1;
    }
    public void unlockcancelerr(string s)
    {
        cloud.OnError2 -= unlockcancelerr;
        cloud.OnSuccess2 -= unlockcancelok;
        Debug.LogError("unlock error:" + s);
    }
    void unlockaccesstoshowok()
    {
        if (iscreating)
            return;
        cloud.OnError2 += unlockokerr;
        cloud.OnSuccess2 += unlockokok;
        if (cloud.unlockashow(login.loginid, theshow.id, login.loginowner) < 0)
        {
            cloud.OnError2 -= unlockokerr;
            cloud.OnSuccess2 -= unlockokok;
        }
    }
    void unlockaccesstoshowcancel()
    {
        if (iscreating)
            return;
        cloud.OnError2 += unlockcancelerr;
        cloud.OnSuccess2 += unlockcancelok;
        if (cloud.unlockashow(login.loginid, theshow.id, login.loginowner) < 0)
        {
            cloud.OnError2 -= unlockcancelerr;
            cloud.OnSuccess2 -= unlockcancelok;
        }
    }
    public GameObject showpropobj;


    public GameObject sendsmstoteambutton;
   
    void Update()
    {
        
        // These four stay read-only every frame while oneormorepaydres holds.
        roomdd.interactable = !oneormorepaydres;
        companydd.interactable = !oneormorepaydres;
        showname.interactable = !oneormorepaydres;
        dt.interactable = !oneormorepaydres;
        
        // In both orientations referenceResolution ends up equal to the canvas extents. Only cse
        // differs: in landscape it holds half the width. For example, extents of 2000x1000 give
        // cse (1000,1000) and a reference resolution of 2000x1000.
        if ((Screen.orientation == ScreenOrientation.Portrait) || (Screen.orientation == ScreenOrientation.PortraitUpsideDown))
        {
            Vector2 v = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(v.x, v.y);
            cs.referenceResolution = new Vector2(cse.x, cse.y);
        }else
        {
            Vector2 v = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(v.x / 2f, v.y);
            cs.referenceResolution = new Vector2(cse.x * 2f,cse.y);
        }
        // The lock is renewed only when no close is pending.
        if (pleasequitok > 0)
        {
            if (--pleasequitok == 0)
            {
                gameObject.transform.parent.gameObject.SetActive(false);
                reservationsobj.SetActive(true);
                if (OnOk != null)
                    OnOk();
            }
        }else if (pleasequitcancel > 0)
        {
            if (--pleasequitcancel == 0)
            {
                gameObject.transform.parent.gameObject.SetActive(false);
                reservationsobj.SetActive(true);
                if (OnCancel != null)
                    OnCancel();
            }
        }else
        {

            lockaccesstoshow();
        }
        // While sending, Update returns early every frame, so validation and the company and user
        // requests wait. Each message leaves the queue as soon as its request starts. If sendsms
        // returns a negative value, the same message is tried again next frame. An empty queue
        // ends sending.
        if (proceedwithsmssend > 0)
        {
            waitsendsmspanel.SetActive(true);
            if ((smstobesent.Count > 0) &&(smsnumbertobesent.Count>0))
            {
                if (pushingsms == 0)
                {
                    cloud.OnSuccess += smssentok;
                    cloud.OnError += smssenterr;
                    pushingsms = 1;
                    if (cloud.sendsms(login.loginid, smsnumbertobesent[0], smstobesent[0], login.loginowner) < 0)
                    {
                        pushingsms = 0;
                        cloud.OnSuccess -= smssentok;
                        cloud.OnError -= smssenterr;
                        return;
                    }
                    smstobesent.RemoveAt(0);
                    smsnumbertobesent.RemoveAt(0);
                }
            }
            else
                proceedwithsmssend = 0;
            return;
        }
        waitsendsmspanel.SetActive(false);
        utility.managetab(showpropobj);
        // The OK button needs a room, a name, a date and parsable fees and duration. dauteur is
        // not checked here, so onok can still refuse. These TryParse calls write into theshow
        // every frame, even before OK.
        if ((theshow.room == -1)
            || (showname.text.Length == 0)
            || (!DateTime.TryParse(dt.text, new CultureInfo("fr-FR"), DateTimeStyles.None, out theshow.dt))
            || (!double.TryParse(frais.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.frais))
            || (!int.TryParse(duration.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.duree))
            )
        {
            okbutton.SetActive(false);
        }
        else
        {
            okbutton.SetActive(true);
        }
        // The company and user requests run from Update only after the previous fetch succeeded.
        if (pleasegetcompanies)
        {
            pleasegetcompanies = false;
            cloud.OnSuccess += ongetcompanysuccess;
            cloud.OnError += ongetcompanyError;
            if (cloud.getcompanies(login.loginowner) < 0)
            {
                cloud.OnSuccess -= ongetcompanysuccess;
                cloud.OnError -= ongetcompanyError;
            }
        }
        if (pleasegetusers)
        {
            pleasegetusers = false;
            cloud.OnSuccess += ongetuserssuccess;
            cloud.OnError += ongetusersError;
            if (cloud.getusers() < 0)
            {
                cloud.OnSuccess -= ongetuserssuccess;
                cloud.OnError -= ongetusersError;
            }
        }
    }
    int pushingsms = 0;

    List<string> smstobesent = new List<string>();
    List<string> smsnumbertobesent = new List<string>();
    /// <summary>
    /// The team list must be saved first, meaning the UI string equals theshow.peoples. A member
    /// gets messages only if they are a known user, unconfirmed, have the role "Comédien" or
    /// "Régisseur" and have a phone of at least 10 characters. quant counts people, not messages.
    /// </summary>
    public void sendsmstoteam()
    {
        string tp = tlist.getuis();
        if (theshow.peoples != tp)
        {
            dlg.okbox("Vous devez valider les modifications effectuées dans la liste des équipiers avant de pouvoir faire ceci");
            return;
        }
        // Entries are ';'-separated; empty ones (an empty team) are skipped. Each has at least five
        // ':'-separated fields: id, ?, ?, role, confirmed.
        string[] peoples = theshow.peoples.Split(';', StringSplitOptions.RemoveEmptyEntries);
        
        string thelist = "";
        int i;
        int quant = 0;
        for (i = 0; i < peoples.Length; i++)
        {
            string[] peopleele = peoples[i].Split(':');
            //0:-121:6:Comédien:0:-1
            int id = -1;
            string role = "";
            int confirmed = 0;
            int.TryParse(peopleele[0], out id);
            role = peopleele[3];
            int.TryParse(peopleele[4], out confirmed);
            int pos = cloud.getuserposfromid(id);
            if (pos >= 0)
            {
                if (confirmed == 0)
                {
                    if ((role == "Comédien") || (role == "Régisseur") )
                    {
                        if (cloud.p_users[pos].phone.Length >= 10)
                        {
                            string mess = "";
                            // The token joins owner, show id and user id with '*' and goes through
                            // cloud.CryptString before it is put in the link.
                            cloud.CryptString("USEROK*" + theshow.owner.ToString() + "*" + theshow.id.ToString() + "*" + cloud.p_users[pos].id.ToString(), ref mess, 0);
                            thelist = thelist + "Envoi à " + cloud.p_users[pos].firstname + " " + cloud.p_users[pos].lastname + ".\n";
                            smstobesent.Add("Bonjour " + cloud.p_users[pos].firstname + "\nMerci de ne pas répondre à ces SMS qui contiennent un lien de confirmation...\n");
                            // The room name is looked up from theshow.room through
                            // getroomposfromid.
                            smstobesent.Add("...pour\n\"" + theshow.showname + "\"\nDate et heure " + theshow.dt.ToString("f", new CultureInfo("fr-FR")) + "\nLieu " + cloud.p_rooms[cloud.getroomposfromid(theshow.room)].name);
                            smstobesent.Add("Le lien\nhttps://www.ticketing.example/p_/_pxyz.php?r=" + mess);
                            // Each of the three messages is paired with the same phone, index by
                            // index, so two members give quant 2 but six queued messages.
                            smsnumbertobesent.Add(cloud.p_users[pos].phone);
                            smsnumbertobesent.Add(cloud.p_users[pos].phone);
                            smsnumbertobesent.Add(cloud.p_users[pos].phone);
                            quant++;
                        }
                        else
                            thelist = thelist + "L'équipier " + cloud.p_users[pos].firstname + " " + cloud.p_users[pos].lastname + " ne possède pas de numéro de téléphone.\n";
                    }
                }else
                    thelist = thelist + "Déjà confirmé pour " + cloud.p_users[pos].firstname + " " + cloud.p_users[pos].lastname + ".\n";
            }
        }
        // thelist stays empty when no entry is a known user who is either confirmed or an
        // unconfirmed "Comédien" or "Régisseur".
        if (thelist != "")
        {
            if (quant == 0)
            {
                dlg.okbox(thelist + "\nRien à envoyer");
            }
            else
            {
                dlg.OnDlgResult += onresultsendsmsdlg;
                dlg.okcancelbox(thelist + "\n" + quant.ToString() + " SMS à envoyer.\nContinuer ?");

            }
        }
        else
            dlg.okbox("Aucun équipier concerné");
    }
    public dlgbox dlg;
    /// <summary>
    /// A result of 0 starts the send loop in Update. The handler detaches itself on any result.
    /// </summary>
    public void onresultsendsmsdlg(int r)
    {
        dlg.OnDlgResult -= onresultsendsmsdlg;
        if (r == 0)
        {
            proceedwithsmssend = 1;
        }
       
    }

    public GameObject waitsendsmspanel;

}
