/*
 * Keeps the reservation list of one chosen show in step with the cloud data and runs every action
 * on it: add or edit through reserveprops, delete, refund, print, and show editing through
 * mainshowprops. All requests share the single OnSuccess/OnError pair of pcloud, so only the
 * handlers of the request in flight may be subscribed; a leftover handler would also run on the
 * next answer. The dropdown index is used directly as a position in cloud.p_shows, and row indexes
 * as positions in cloud.p_reserves, so both lists must not change between filling the screen and
 * acting on a row. Printing builds text tickets with ASCII QR codes, sends them over TCP and only
 * then asks the cloud to mark the reservation printed; every save or action ends by reloading the
 * reservations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using QRCoder;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The reservations screen. It sits on an object that stays active: the list panel is switched off
/// while reserveprops or mainshowprops is shown, and a refresh from OnEnable there would keep the
/// cloud channel busy when the forms start their own requests. Start loads rooms, shows, users and
/// reservations, each request from the previous success handler. Each request subscribes its own
/// pair of cloud handlers, removed on success, on error, or at once when the call returns &lt; 0.
/// </summary>
public class reservelist : MonoBehaviour
{
    /// <summary>
    /// Every request in this class goes through this object's shared events, which is why each
    /// handler removes its own pair before doing anything else.
    /// </summary>
    public pcloud cloud;
    public dlgbox dlg;

    public GameObject reservepropsobj; // the reservation form (reserveprops' object or its parent)
    public reserveprops rp;
    public GameObject showpropsobj; // the object of mainshowprops
    public mainshowprops msp;
    public GameObject showpropsparent; // its parent, which mainshowprops hides when it closes
    public GameObject listpanel; // the list, also mainshowprops.reservationsobj

    public GameObject itemmodel; // row model with itemrefs
    public GameObject itemsparent;
    public RectTransform contentrc;

    public Dropdown showdd; // onValueChanged -> onshowchange
    public GameObject addreservebutton; // shown when a show is chosen
    public GameObject editshowbutton; // shown when a show is chosen

    List<GameObject> rows = new List<GameObject>();
    /// <summary>
    /// Matched against the ids of the reloaded shows in fillshowdd; when no show has this id, the
    /// first show is chosen.
    /// </summary>
    int selshowid = -1; // the show chosen, kept across reloads
    /// <summary>
    /// True while fillshowdd rewrites the options and value, so any onValueChanged raised by
    /// setting the value does not refill the list midway.
    /// </summary>
    bool freeze;
    /// <summary>
    /// Holds the p_reserves position between opening a confirmation box and receiving its answer.
    /// </summary>
    int actionpos;
    /// <summary>
    /// The three saved values are copied from rp when the form closes, so onsavereserveok still has
    /// the reservation, its mode and the print request after the form is reused.
    /// </summary>
    pcloud.p_reserve savedreserve;
    bool savedcreation;
    bool savedprint;

    void Start()
    {
        cloud.OnSuccess += ongetroomssuccess;
        cloud.OnError += ongetroomserror;
        if (cloud.getrooms(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetroomssuccess;
            cloud.OnError -= ongetroomserror;
        }
    }

    void Update()
    {
    }

    public void onback()
    {
        // Leaves the screen through build index 1 of the scene list.
        SceneManager.LoadScene(1);
    }

    // ---- loading: rooms -> shows -> users -> reservations ----

    public void ongetroomssuccess(string s)
    {
        cloud.OnSuccess -= ongetroomssuccess;
        cloud.OnError -= ongetroomserror;
        // Rooms are parsed first so that showtext and maketickets can look up room names by id.
        cloud.parserooms(s);
        loadshows();
    }

    public void ongetroomserror(string s)
    {
        cloud.OnSuccess -= ongetroomssuccess;
        cloud.OnError -= ongetroomserror;
        Debug.LogError(s);
    }

    void loadshows()
    {
        cloud.OnSuccess += ongetshowssuccess;
        cloud.OnError += ongetshowserror;
        if (cloud.getshows(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetshowssuccess;
            cloud.OnError -= ongetshowserror;
        }
    }

    public void ongetshowssuccess(string s)
    {
        cloud.OnSuccess -= ongetshowssuccess;
        cloud.OnError -= ongetshowserror;
        cloud.parseshows(s);
        // The sort has to happen before fillshowdd, because the dropdown options are built in
        // p_shows order and curshow reads the dropdown value back as a p_shows position.
        cloud.sortshowbydate();

        // teamlist reads p_users as soon as the show form opens.
        cloud.OnSuccess += ongetuserssuccess;
        cloud.OnError += ongetuserserror;
        if (cloud.getusers() < 0)
        {
            cloud.OnSuccess -= ongetuserssuccess;
            cloud.OnError -= ongetuserserror;
        }
    }

    public void ongetshowserror(string s)
    {
        cloud.OnSuccess -= ongetshowssuccess;
        cloud.OnError -= ongetshowserror;
        Debug.LogError(s);
    }

    public void ongetuserssuccess(string s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
        cloud.parseusers(s);
        // fillshowdd ends in onshowchange, which fills the list from the reservations already
        // held; loadreserves then fetches fresh ones and the list is filled again on success.
        fillshowdd();
        loadreserves();
    }

    public void ongetuserserror(string s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
        Debug.LogError(s);
    }

    void loadreserves()
    {
        cloud.OnSuccess += ongetreservessuccess;
        cloud.OnError += ongetreserveserror;
        if (cloud.getreserves2("true", login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetreservessuccess;
            cloud.OnError -= ongetreserveserror;
        }
    }

    public void ongetreservessuccess(string s)
    {
        cloud.OnSuccess -= ongetreservessuccess;
        cloud.OnError -= ongetreserveserror;
        cloud.parsereserves(s);
        fillreserves();
    }

    public void ongetreserveserror(string s)
    {
        cloud.OnSuccess -= ongetreservessuccess;
        cloud.OnError -= ongetreserveserror;
        Debug.LogError(s);
    }

    // ---- the list ----

    /// <summary>
    /// Position of the chosen show in cloud.p_shows, or -1 when there is none.
    /// </summary>
    int curshow()
    {
        // With no shows the value 0 fails the upper bound, giving -1, which hides the add and edit
        // buttons in fillreserves.
        if (showdd.value >= 0 && showdd.value < cloud.p_shows.Count)
            return showdd.value;
        return -1;
    }

    string showtext(pcloud.p_show sh)
    {
        int rpos = cloud.getroomposfromid(sh.room);
        // The date uses the French day/month/year pattern with 24-hour time; an unknown room id
        // leaves the room part empty after a trailing space.
        return sh.showname + " " + sh.dt.ToString("dd/MM/yyyy HH:mm", new CultureInfo("fr-FR")) + " " + (rpos >= 0 ? cloud.p_rooms[rpos].name : "");
    }

    void fillshowdd()
    {
        // Stays 0 when selshowid is -1 or no longer present, for example after the chosen show
        // vanished from the reload.
        int cur = 0;
        freeze = true;
        showdd.options = new List<Dropdown.OptionData>();
        for (int i = 0; i < cloud.p_shows.Count; i++)
        {
            showdd.options.Add(new Dropdown.OptionData(showtext(cloud.p_shows[i])));
            if (cloud.p_shows[i].id == selshowid)
                cur = i;
        }
        showdd.value = cur;
        // The caption is written by hand because replacing options does not refresh it; with no
        // shows it reads "Aucun spectacle".
        if (showdd.captionText != null)
            showdd.captionText.text = cloud.p_shows.Count > 0 ? showdd.options[cur].text : "Aucun spectacle";
        freeze = false;
        // Called once here, after freeze is lifted, so the list is filled exactly once for the
        // final selection.
        onshowchange();
    }

    public void onshowchange()
    {
        if (freeze)
            return;
        int spos = curshow();
        // Remembering the id rather than the index keeps the same show chosen even when a reload
        // and re-sort move it to another position.
        selshowid = spos >= 0 ? cloud.p_shows[spos].id : -1;
        fillreserves();
    }

    /// <summary>
    /// "0:2;1:1" with prices "Plein tarif:15:0;Réduit:10:0" gives "2 Plein tarif, 1 Réduit".
    /// </summary>
    string placetext(pcloud.p_show sh, string types)
    {
        string[] prices = sh.prices.Split(';');
        string ret = "";
        string[] t = (types == null || types == "") ? new string[0] : types.Split(';');
        for (int i = 0; i < t.Length; i++)
        {
            string[] z = t[i].Split(':');
            int idx = -1;
            // Entries without a colon or with a non-numeric index are skipped; an index outside
            // the price list still prints its count, e.g. "5:1" with two prices gives "1 ?".
            if (z.Length < 2 || !int.TryParse(z[0], out idx))
                continue;
            if (ret != "")
                ret += ", ";
            ret += z[1] + " " + (idx >= 0 && idx < prices.Length ? prices[idx].Split(':')[0] : "?");
        }
        return ret;
    }

    void fillreserves()
    {
        // Rows are tracked in this list, not read from itemsparent's children, because destroyed
        // objects linger until the end of the frame.
        for (int i = 0; i < rows.Count; i++)
        {
            Destroy(rows[i]);
        }
        rows.Clear();

        int spos = curshow();
        addreservebutton.SetActive(spos >= 0);
        editshowbutton.SetActive(spos >= 0);
        // With no show there is nothing to list, so the scroll content collapses to height 0.
        if (spos < 0)
        {
            contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, 0);
            return;
        }
        pcloud.p_show sh = cloud.p_shows[spos];
        for (int i = 0; i < cloud.p_reserves.Count; i++)
        {
            pcloud.p_reserve r = cloud.p_reserves[i];
            if (r.showid != sh.id)
                continue;
            GameObject t = Instantiate(itemmodel, itemsparent.transform);
            t.SetActive(true);
            rows.Add(t);

            itemrefs ir = t.GetComponentInChildren<itemrefs>();
            bool printed = !string.IsNullOrEmpty(r.printed);
            bool refunded = !string.IsNullOrEmpty(r.refunded);
            // An index into cloud.p_reserves, which every row action uses.
            ir.pos = i;
            ir.reserveid = r.id;
            ir.rl = this;
            ir.firstname.text = r.firstname;
            ir.lastname.text = r.lastname;
            ir.place.text = placetext(sh, r.types);
            ir.printedindicator.gameObject.SetActive(printed);
            ir.scannedindicator.gameObject.SetActive(!string.IsNullOrEmpty(r.scanned));
            ir.refundedindicator.gameObject.SetActive(refunded);
            // A printed reservation cannot be deleted, only refunded, and only once; a refunded
            // one can be neither edited nor printed again.
            ir.deletebutton.SetActive(!printed);
            ir.refundbutton.SetActive(printed && !refunded);
            ir.editbutton.SetActive(!refunded);
            ir.printandpaybutton.SetActive(!refunded);
        }
        // Each row is given 40 units of height in the scroll content.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, rows.Count * 40);
    }

    // ---- reservations: add, edit, save ----

    static pcloud.p_reserve copyreserve(pcloud.p_reserve r)
    {
        // The form edits this copy, so cancelling leaves cloud.p_reserves untouched; saved values
        // return through the reload.
        pcloud.p_reserve c = new pcloud.p_reserve();
        c.id = r.id;
        c.showid = r.showid;
        c.firstname = r.firstname;
        c.lastname = r.lastname;
        c.email = r.email;
        c.phone = r.phone;
        c.comment = r.comment;
        c.types = r.types;
        c.printed = r.printed;
        c.scanned = r.scanned;
        c.refunded = r.refunded;
        c.origin = r.origin;
        return c;
    }

    void openreserveprops(pcloud.p_reserve r, bool creation)
    {
        rp.thereserve = r;
        rp.thisiscreation = creation;
        // Both handlers are subscribed together and both remove both, so whichever button closes
        // the form, nothing stays attached for the next opening.
        rp.OnOk += onreservepropsok;
        rp.OnCancel += onreservepropscancel;
        listpanel.SetActive(false);
        reservepropsobj.SetActive(true);
        rp.gameObject.SetActive(true);
    }

    public void onaddreserve()
    {
        int spos = curshow();
        if (spos < 0)
            return;
        // A new reservation carries only its show id; the rest comes from the form, and its id
        // from the answer of addreserve.
        pcloud.p_reserve r = new pcloud.p_reserve();
        r.showid = cloud.p_shows[spos].id;
        openreserveprops(r, true);
    }

    public void oneditreserve(int pos)
    {
        openreserveprops(copyreserve(cloud.p_reserves[pos]), false);
    }

    public void onreservepropscancel()
    {
        rp.OnOk -= onreservepropsok;
        rp.OnCancel -= onreservepropscancel;
        reservepropsobj.SetActive(false);
        listpanel.SetActive(true);
    }

    public void onreservepropsok()
    {
        rp.OnOk -= onreservepropsok;
        rp.OnCancel -= onreservepropscancel;
        reservepropsobj.SetActive(false);
        listpanel.SetActive(true);

        // Read from rp right after closing, before any request, because the answer arrives later.
        savedreserve = rp.thereserve;
        savedcreation = rp.thisiscreation;
        savedprint = rp.pleaseprintandpay;
        cloud.OnSuccess += onsavereserveok;
        cloud.OnError += onsavereserveerr;
        int ret;
        if (savedcreation)
            ret = cloud.addreserve(login.loginid, savedreserve, login.loginowner);
        else
            ret = cloud.updatereserve(login.loginid, savedreserve, login.loginowner);
        if (ret < 0)
        {
            cloud.OnSuccess -= onsavereserveok;
            cloud.OnError -= onsavereserveerr;
        }
    }

    /// <summary>
    /// addreserve answers the new id, which the tickets need.
    /// </summary>
    public void onsavereserveok(string s)
    {
        cloud.OnSuccess -= onsavereserveok;
        cloud.OnError -= onsavereserveerr;
        // When print was asked and printreserve started its request, onactionok does the reload;
        // in every other case the list is reloaded here. For a creation answered "57", tickets and
        // the printed mark use id 57.
        if (savedprint)
        {
            if (savedcreation)
                int.TryParse(s, out savedreserve.id);
            if (printreserve(savedreserve))
                return;
        }
        loadreserves();
    }

    public void onsavereserveerr(string s)
    {
        cloud.OnSuccess -= onsavereserveok;
        cloud.OnError -= onsavereserveerr;
        // The list is reloaded even after a failed save, so it shows what the cloud actually
        // holds.
        dlg.errbox("La réservation n'a pas pu être enregistrée (" + s + ")");
        loadreserves();
    }

    // ---- delete and refund ----

    public void ondeletereserve(int pos)
    {
        actionpos = pos;
        dlg.OnDlgResult += deletedlgresult;
        dlg.okcancelbox("Voulez-vous vraiment supprimer cette réservation ?");
    }

    public void deletedlgresult(int result)
    {
        // Removed first so a later, unrelated box does not reach this handler; only result 0 goes
        // on to the request.
        dlg.OnDlgResult -= deletedlgresult;
        if (result == 0)
        {
            cloud.OnSuccess += onactionok;
            cloud.OnError += onactionerr;
            // actionpos still indexes the p_reserves held when the box opened, since no reload
            // happens in between.
            if (cloud.deletereserve(login.loginid, cloud.p_reserves[actionpos].id, login.loginowner) < 0)
            {
                cloud.OnSuccess -= onactionok;
                cloud.OnError -= onactionerr;
            }
        }
    }

    public void onrefundreserve(int pos)
    {
        actionpos = pos;
        dlg.OnDlgResult += refunddlgresult;
        dlg.okcancelbox("Voulez-vous vraiment rembourser cette réservation ?");
    }

    public void refunddlgresult(int result)
    {
        dlg.OnDlgResult -= refunddlgresult;
        if (result == 0)
        {
            cloud.OnSuccess += onactionok;
            cloud.OnError += onactionerr;
            if (cloud.refundreserve(login.loginid, cloud.p_reserves[actionpos].id, login.loginowner) < 0)
            {
                cloud.OnSuccess -= onactionok;
                cloud.OnError -= onactionerr;
            }
        }
    }

    /// <summary>
    /// Shared by delete, refund and print: each is followed by a reload of the reservations.
    /// </summary>
    public void onactionok(string s)
    {
        cloud.OnSuccess -= onactionok;
        cloud.OnError -= onactionerr;
        loadreserves();
    }

    public void onactionerr(string s)
    {
        cloud.OnSuccess -= onactionok;
        cloud.OnError -= onactionerr;
        dlg.errbox("L'opération a échoué (" + s + ")");
        loadreserves();
    }

    // ---- printing ----

    public void onprintreserve(int pos)
    {
        printreserve(cloud.p_reserves[pos]);
    }

    /// <summary>
    /// Printer mode 0 sends one ticket per seat to the network printer, then marks the
    /// reservation printed; mode 1 (no printer) only marks it. Returns true when printreserve was
    /// sent (its handler reloads the list); an unreachable printer marks nothing.
    /// </summary>
    bool printreserve(pcloud.p_reserve r)
    {
        // Any mode other than 0 skips the printer entirely and goes straight to marking the
        // reservation printed.
        if (PlayerPrefs.GetInt("printermode", 0) == 0)
        {
            int spos = cloud.getshowposfromid(r.showid);
            if (spos < 0)
            {
                dlg.errbox("Spectacle introuvable pour cette réservation");
                return false;
            }
            // The tickets are sent before the cloud call, so a printer failure returns early and
            // the reservation stays unprinted.
            if (!sendtoprinter(maketickets(r, cloud.p_shows[spos])))
            {
                dlg.errbox("Impossible de joindre l'imprimante. Vérifiez son adresse dans la configuration du menu. Rien n'a été marqué comme imprimé.");
                return false;
            }
        }
        // Shares onactionok with delete and refund, which reloads the list after the mark is
        // stored.
        cloud.OnSuccess += onactionok;
        cloud.OnError += onactionerr;
        if (cloud.printreserve(login.loginid, r.id, login.loginowner) < 0)
        {
            cloud.OnSuccess -= onactionok;
            cloud.OnError -= onactionerr;
            return false;
        }
        return true;
    }

    /// <summary>
    /// One ticket per seat; seats are numbered from 1 across all prices and the QR code holds
    /// "reserveid:seat".
    /// </summary>
    List<string> maketickets(pcloud.p_reserve r, pcloud.p_show sh)
    {
        List<string> tickets = new List<string>();
        CultureInfo fr = new CultureInfo("fr-FR");
        int rpos = cloud.getroomposfromid(sh.room);
        string room = rpos >= 0 ? cloud.p_rooms[rpos].name : "";
        string[] prices = sh.prices.Split(';');
        string[] t = (r.types == null || r.types == "") ? new string[0] : r.types.Split(';');
        // Seats run across all entries: types "0:2;1:1" gives seats 1 and 2 at price 0 and seat 3
        // at price 1, with QR texts "57:1", "57:2" and "57:3" for reservation 57.
        int seat = 0;
        for (int i = 0; i < t.Length; i++)
        {
            string[] z = t[i].Split(':');
            int idx = -1;
            int num = 0;
            // Unlike placetext, an unreadable count also skips the entry, since it gives no number
            // of tickets to print.
            if (z.Length < 2 || !int.TryParse(z[0], out idx) || !int.TryParse(z[1], out num))
                continue;
            // An index outside the price list still prints its tickets, with "?" as the price name
            // and no amount.
            string[] p = (idx >= 0 && idx < prices.Length) ? prices[idx].Split(':') : new string[] { "?" };
            for (int n = 0; n < num; n++)
            {
                seat++;
                string tk = sh.showname + "\n";
                tk += sh.dt.ToString("dddd d MMMM yyyy HH:mm", fr) + "\n";
                tk += "Salle : " + room + "\n";
                tk += "Tarif : " + p[0] + " " + (p.Length > 1 ? p[1] : "") + "€\n";
                tk += "Réservation n°" + r.id.ToString() + " : " + r.firstname + " " + r.lastname + "\n";
                if (!string.IsNullOrEmpty(sh.infoforticket))
                    tk += sh.infoforticket + "\n";
                // A fresh generator, data and ASCII renderer are made and disposed for each
                // ticket; the QR code uses the lowest error-correction level and is appended as
                // text lines.
                using (QRCodeGenerator gen = new QRCodeGenerator())
                using (QRCodeData data = gen.CreateQrCode(r.id.ToString() + ":" + seat.ToString(), QRCodeGenerator.ECCLevel.L))
                using (AsciiQRCode qr = new AsciiQRCode(data))
                {
                    tk += qr.GetGraphicSmall() + "\n";
                }
                tickets.Add(tk);
            }
        }
        return tickets;
    }

    /// <summary>
    /// One connection (one job) per ticket to PlayerPrefs printeripaddress, port 9100. Gives false
    /// when the printer can't be reached within 3 s.
    /// </summary>
    bool sendtoprinter(List<string> tickets)
    {
        // Each ticket opens its own connection, so the printer receives one job per seat.
        string host = PlayerPrefs.GetString("printeripaddress", "");
        try
        {
            for (int i = 0; i < tickets.Count; i++)
            {
                using (TcpClient c = new TcpClient())
                {
                    // Wait gives false after 3000 ms without a connection, and the method returns
                    // at once; tickets sent earlier in the loop have already gone out.
                    if (!c.ConnectAsync(host, 9100).Wait(3000))
                        return false;
                    // The ticket text, including the QR drawing, is sent as UTF-8 bytes with
                    // nothing added before or after.
                    byte[] b = Encoding.UTF8.GetBytes(tickets[i]);
                    NetworkStream ns = c.GetStream();
                    ns.Write(b, 0, b.Length);
                    ns.Flush();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("printer: " + e.Message);
            return false;
        }
        return true;
    }

    // ---- shows ----

    static pcloud.p_show copyshow(pcloud.p_show s)
    {
        // Copied for the same reason as copyreserve: mainshowprops edits the copy, and the stored
        // show changes only through the reload after saving.
        pcloud.p_show c = new pcloud.p_show();
        c.id = s.id;
        c.owner = s.owner;
        c.room = s.room;
        c.company = s.company;
        c.showname = s.showname;
        c.dt = s.dt;
        c.prices = s.prices;
        c.tva = s.tva;
        c.dauteur = s.dauteur;
        c.frais = s.frais;
        c.shortdesc = s.shortdesc;
        c.longdesc = s.longdesc;
        c.peoples = s.peoples;
        c.duree = s.duree;
        c.infoforticket = s.infoforticket;
        c.capacity = s.capacity;
        return c;
    }

    void openshowprops(pcloud.p_show s, bool creating, bool paid)
    {
        // Set before the form is enabled: its OnEnable reads them.
        msp.theshow = s;
        msp.iscreating = creating;
        // True when at least one reservation of the show is printed and not refunded, as computed
        // in oneditshow.
        msp.oneormorepaydres = paid;
        msp.OnOk += onshowpropsok;
        msp.OnCancel += onshowpropscancel;
        listpanel.SetActive(false);
        showpropsobj.SetActive(true);
        // The parent has to be enabled as well, since mainshowprops hides it when it closes.
        showpropsparent.SetActive(true);
    }

    public void onaddshow()
    {
        pcloud.p_show s = new pcloud.p_show();
        s.owner = login.loginowner;
        // A new show defaults to today at 20:00, with no id until addshow answers.
        s.dt = DateTime.Today.AddHours(20);
        openshowprops(s, true, false);
    }

    public void oneditshow()
    {
        int spos = curshow();
        if (spos < 0)
            return;
        pcloud.p_show s = cloud.p_shows[spos];
        bool paid = false;
        for (int i = 0; i < cloud.p_reserves.Count; i++)
        {
            pcloud.p_reserve r = cloud.p_reserves[i];
            // Unprinted and refunded reservations do not count as paid.
            if (r.showid == s.id && !string.IsNullOrEmpty(r.printed) && string.IsNullOrEmpty(r.refunded))
                paid = true;
        }
        openshowprops(copyshow(s), false, paid);
    }

    /// <summary>
    /// mainshowprops hides its parent and shows the list (its reservationsobj) itself.
    /// </summary>
    public void onshowpropscancel()
    {
        msp.OnOk -= onshowpropsok;
        msp.OnCancel -= onshowpropscancel;
    }

    public void onshowpropsok()
    {
        msp.OnOk -= onshowpropsok;
        msp.OnCancel -= onshowpropscancel;

        cloud.OnSuccess += onsaveshowok;
        cloud.OnError += onsaveshowerr;
        int ret;
        // iscreating is read from the form again here; it was set in openshowprops and decides
        // between addshow and updateshow.
        if (msp.iscreating)
            ret = cloud.addshow(login.loginid, msp.theshow, login.loginowner);
        else
            ret = cloud.updateshow(login.loginid, msp.theshow, login.loginowner);
        if (ret < 0)
        {
            cloud.OnSuccess -= onsaveshowok;
            cloud.OnError -= onsaveshowerr;
        }
    }

    /// <summary>
    /// addshow answers the new id, which becomes the chosen show.
    /// </summary>
    public void onsaveshowok(string s)
    {
        cloud.OnSuccess -= onsaveshowok;
        cloud.OnError -= onsaveshowerr;
        int id;
        // For a creation answered "12", selshowid becomes 12, and loadshows then reloads shows,
        // users and reservations so that fillshowdd selects the new show.
        if (msp.iscreating && int.TryParse(s, out id))
            selshowid = id;
        loadshows();
    }

    public void onsaveshowerr(string s)
    {
        cloud.OnSuccess -= onsaveshowok;
        cloud.OnError -= onsaveshowerr;
        // Nothing is reloaded after a failed save; the list keeps the shows it already had.
        dlg.errbox("Le spectacle n'a pas pu être enregistré (" + s + ")");
    }
}
