/*
 * Talks to a booking server through HTTP form posts and keeps the last lists it parsed of users,
 * companies, rooms, shows, reservations and journal entries. Each public request method builds
 * name/value pairs and hands them to send, which refuses the call if its channel is busy and
 * otherwise starts the post coroutine. That coroutine raises one success or error event with the
 * reply text. The parse methods take such a reply, split it into records and fields by position,
 * and replace the matching list. Passwords travel as AES-encrypted hex, and journal entries get
 * locally recomputed MD5 values that sit beside the server's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client of the booking server. Channel 1 (OnSuccess/OnError) carries every call but the show locks,
/// which go on channel 2 (OnSuccess2/OnError2). Each channel has one request in flight at most: a call
/// made while it is busy returns -1 and sends nothing, otherwise it returns 0 and the reply raises one
/// event of its channel.
/// </summary>
public class pcloud : MonoBehaviour
{
    /// <summary>
    /// Every request posts to this one address; the "cmd" field chooses the action.
    /// </summary>
    public static string endpoint = "https://www.reservations.example/p_/_pxyz2.php";

    /// <summary>
    /// A handler receives the reply text as sent by the server, or "err" when the transfer itself
    /// failed.
    /// </summary>
    public delegate void _OnResult(string s);
    public event _OnResult OnSuccess;
    public event _OnResult OnError;
    public event _OnResult OnSuccess2;
    public event _OnResult OnError2;

    /// <summary>
    /// Shown only during channel-1 requests sent with withwait set, and hidden again when any
    /// channel-1 reply arrives.
    /// </summary>
    public GameObject waiticon;

    public List<p_user> p_users = new List<p_user>();
    public List<p_company> p_companies = new List<p_company>();
    public List<p_room> p_rooms = new List<p_room>();
    public List<p_show> p_shows = new List<p_show>();
    public List<p_reserve> p_reserves = new List<p_reserve>();
    public List<p_journal> p_journaux = new List<p_journal>();

    /// <summary>
    /// post clears these flags before raising the event, so a handler may send its next request on
    /// the same channel.
    /// </summary>
    bool busy;
    bool busy2;

    /// <summary>
    /// Both strings are 16 ASCII characters, which gives the 128-bit key and the 16-byte IV that
    /// aes() sets.
    /// </summary>
    static readonly byte[] key = Encoding.ASCII.GetBytes("t4bl3-0f-s34ts!#");
    static readonly byte[] iv = Encoding.ASCII.GetBytes("cur7a1n-r1s3s-@8");
    /// <summary>
    /// The same format writes dates in str and reads them in t; the invariant culture keeps the dot
    /// as decimal separator whatever the machine's locale.
    /// </summary>
    const string dtformat = "yyyy-MM-dd HH:mm:ss";
    static readonly CultureInfo inv = CultureInfo.InvariantCulture;

    public class p_user
    {
        public int id;
        public string firstname = "";
        public string lastname = "";
        public string email = "";
        public string phone = "";
        public string postaladd = "";
        public string status = "";
        public string pw = "";
    }

    public class p_company
    {
        public int id;
        public string name = "";
        public string responsable = "";
        public string emailaddress = "";
        public string tel = "";
        public string postaladdress = "";
        public string town = "";
        public string cp = "";
        public string pays = "";
    }

    public class p_room
    {
        public int id;
        public string name = "";
        public string shortname = "";
    }

    public class p_show
    {
        public int id;
        public int owner;
        /// <summary>
        /// -1 is also what parseshows gives when the field is missing or not a number.
        /// </summary>
        public int room = -1;
        public int company = -1;
        public string showname = "";
        public DateTime dt;
        public string prices = "";
        public string tva = "";
        public double dauteur;
        public double frais;
        public string shortdesc = "";
        public string longdesc = "";
        public string peoples = "";
        public int duree;
        public string infoforticket = "";
        public string capacity = "";
    }

    public class p_reserve
    {
        public int id;
        public int showid;
        public string firstname = "";
        public string lastname = "";
        public string email = "";
        public string phone = "";
        public string comment = "";
        public string types = "";
        public string printed = "";
        public string scanned = "";
        public string refunded = "";
        public string origin = "";
    }

    public class p_journal
    {
        public int id;
        public DateTime dt;
        public int loginid;
        public string action = "";
        public string data = "";
        public string md5 = "";
        public string md5bis = "";
        public string computedmd5 = "";
        public string computedmd5bis = "";
    }

    // The icon is hidden when idle; another script's OnEnable may already have sent a request.
    void Awake()
    {
        if (waiticon != null && !busy)
            waiticon.SetActive(false);
    }

    // Fields come as name, value pairs after the command.
    int send(int channel, bool withwait, string cmd, params string[] fields)
    {
        if (channel == 1 ? busy : busy2)
            return -1;
        WWWForm form = new WWWForm();
        form.AddField("cmd", cmd);
        for (int i = 0; i + 1 < fields.Length; i += 2)
            form.AddField(fields[i], fields[i + 1] ?? "");
        if (channel == 1)
        {
            // The flag is set before the coroutine starts, so a second call made in the same frame
            // is already refused.
            busy = true;
            if (withwait && waiticon != null)
                waiticon.SetActive(true);
        }
        else
            busy2 = true;
        StartCoroutine(post(channel, form));
        return 0;
    }

    /// <summary>
    /// reply stays null on a network or HTTP failure, and the request is disposed before any event
    /// runs.
    /// </summary>
    IEnumerator post(int channel, WWWForm form)
    {
        string reply = null;
        using (var req = UnityWebRequest.Post(endpoint, form))
        {
            yield return req.SendWebRequest();
            if (req.result == UnityWebRequest.Result.Success)
                reply = req.downloadHandler.text;
            else
                Debug.LogError("pcloud: " + req.error);
        }
        _OnResult ok, err;
        if (channel == 1)
        {
            busy = false;
            if (waiticon != null)
                waiticon.SetActive(false);
            ok = OnSuccess;
            err = OnError;
        }
        else
        {
            busy2 = false;
            ok = OnSuccess2;
            err = OnError2;
        }
        // A failed transfer gives the error event "err"; a reply starting with "*NO" goes to the
        // error event whole; anything else, even an empty reply, goes to the success event.
        if (reply == null)
            err?.Invoke("err");
        else if (reply.StartsWith("*NO", StringComparison.Ordinal))
            err?.Invoke(reply);
        else
            ok?.Invoke(reply);
    }

    /// <summary>
    /// Invariant formatting: 2.5 becomes "2.5", never "2,5".
    /// </summary>
    static string str(int v) { return v.ToString(inv); }
    static string str(double v) { return v.ToString(inv); }
    static string str(DateTime v) { return v.ToString(dtformat, inv); }

    /// <summary>
    /// The password goes out as hex ciphertext; an empty password is sent as "".
    /// </summary>
    public int logmein(string email, string pw)
    {
        string epw = "";
        CryptString(pw, ref epw);
        return send(1, true, "login", "email", email, "pw", epw);
    }

    public int getusers()
    {
        // The owner comes from login.loginowner, not from an argument as in the other list
        // requests.
        return send(1, true, "getusers", "owner", str(login.loginowner));
    }

    static string[] userfields(p_user u)
    {
        return new[] { "id", str(u.id), "firstname", u.firstname, "lastname", u.lastname, "email", u.email, "phone", u.phone,
            "postaladd", u.postaladd, "status", u.status, "pw", u.pw };
    }

    /// <summary>
    /// The extra pairs go first: join(userfields(u), "loginid", "7") gives loginid, 7, id, …, pw,
    /// ….
    /// </summary>
    static string[] join(string[] fields, params string[] more)
    {
        string[] r = new string[fields.Length + more.Length];
        more.CopyTo(r, 0);
        fields.CopyTo(r, more.Length);
        return r;
    }

    public int adduser(int loginid, p_user user, int owner)
    {
        return send(1, true, "adduser", join(userfields(user), "loginid", str(loginid), "owner", str(owner)));
    }

    public int updateuser(int loginid, p_user user)
    {
        return send(1, true, "updateuser", join(userfields(user), "loginid", str(loginid)));
    }

    public int deleteuser(int loginid, int id)
    {
        return send(1, true, "deleteuser", "loginid", str(loginid), "id", str(id));
    }

    public int getcompanies(int owner)
    {
        return send(1, true, "getcompanies", "owner", str(owner));
    }

    static string[] companyfields(p_company c)
    {
        return new[] { "id", str(c.id), "name", c.name, "responsable", c.responsable, "emailaddress", c.emailaddress, "tel", c.tel,
            "postaladdress", c.postaladdress, "town", c.town, "cp", c.cp, "pays", c.pays };
    }

    public int addcompany(int loginid, p_company c, int owner)
    {
        return send(1, true, "addcompany", join(companyfields(c), "loginid", str(loginid), "owner", str(owner)));
    }

    public int updatecompany(int loginid, p_company c, int owner)
    {
        return send(1, true, "updatecompany", join(companyfields(c), "loginid", str(loginid), "owner", str(owner)));
    }

    public int deletecompany(int loginid, int id, int owner)
    {
        return send(1, true, "deletecompany", "loginid", str(loginid), "id", str(id), "owner", str(owner));
    }

    public int getrooms(int owner, bool withwait = true)
    {
        return send(1, withwait, "getrooms", "owner", str(owner));
    }

    public int getshows(int owner, bool withwait = true)
    {
        return send(1, withwait, "getshows", "owner", str(owner));
    }

    // The show's own owner field is sent as the owner argument.
    static string[] showfields(p_show s)
    {
        // The owner sent with a show is the separate argument of addshow and updateshow; s.owner
        // itself is not in this list.
        return new[] { "id", str(s.id), "room", str(s.room), "company", str(s.company), "showname", s.showname,
            "dt", str(s.dt), "prices", s.prices, "tva", s.tva, "dauteur", str(s.dauteur), "frais", str(s.frais),
            "shortdesc", s.shortdesc, "longdesc", s.longdesc, "peoples", s.peoples, "duree", str(s.duree),
            "infoforticket", s.infoforticket, "capacity", s.capacity };
    }

    public int addshow(int loginid, p_show show, int owner)
    {
        return send(1, true, "addshow", join(showfields(show), "loginid", str(loginid), "owner", str(owner)));
    }

    public int updateshow(int loginid, p_show show, int owner)
    {
        return send(1, true, "updateshow", join(showfields(show), "loginid", str(loginid), "owner", str(owner)));
    }

    public int lockashow(int loginid, int showid, int owner)
    {
        // Locks use channel 2 without the wait icon, so they can run while a channel-1 request is
        // in flight.
        return send(2, false, "lockshow", "loginid", str(loginid), "id", str(showid), "owner", str(owner));
    }

    public int unlockashow(int loginid, int showid, int owner)
    {
        return send(2, false, "unlockshow", "loginid", str(loginid), "id", str(showid), "owner", str(owner));
    }

    public int getreserves2(string withrefunded, int owner)
    {
        return send(1, true, "getreserves", "withrefunded", withrefunded, "owner", str(owner));
    }

    static string[] reservefields(p_reserve r)
    {
        return new[] { "id", str(r.id), "showid", str(r.showid), "firstname", r.firstname, "lastname", r.lastname,
            "email", r.email, "phone", r.phone, "comment", r.comment, "types", r.types, "printed", r.printed,
            "scanned", r.scanned, "refunded", r.refunded, "origin", r.origin };
    }

    public int addreserve(int loginid, p_reserve reserve, int owner)
    {
        return send(1, true, "addreserve", join(reservefields(reserve), "loginid", str(loginid), "owner", str(owner)));
    }

    public int updatereserve(int loginid, p_reserve reserve, int owner)
    {
        return send(1, true, "updatereserve", join(reservefields(reserve), "loginid", str(loginid), "owner", str(owner)));
    }

    public int deletereserve(int loginid, int id, int owner)
    {
        return send(1, true, "deletereserve", "loginid", str(loginid), "id", str(id), "owner", str(owner));
    }

    public int refundreserve(int loginid, int id, int owner)
    {
        return send(1, true, "refundreserve", "loginid", str(loginid), "id", str(id), "owner", str(owner));
    }

    public int printreserve(int loginid, int id, int owner)
    {
        return send(1, true, "printreserve", "loginid", str(loginid), "id", str(id), "owner", str(owner));
    }

    public int gettransactions(int owner)
    {
        return send(1, true, "gettransactions", "owner", str(owner));
    }

    public int sendsms(int loginid, string phone, string text, int owner)
    {
        return send(1, true, "sendsms", "loginid", str(loginid), "phone", phone, "text", text, "owner", str(owner));
    }

    public int setglobal(string name, string value)
    {
        return send(1, true, "setglobal", "name", name, "value", value);
    }

    public int getglobal(string name)
    {
        return send(1, true, "getglobal", "name", name);
    }

    // Records of a reply, each split into its fields; an empty reply has none.
    static List<string[]> records(string s)
    {
        List<string[]> l = new List<string[]>();
        if (string.IsNullOrEmpty(s))
            return l;
        foreach (string r in s.Split('\u0002'))
            l.Add(r.Split('\u0001'));
        return l;
    }

    /// <summary>
    /// A missing field reads as "", so short records still parse.
    /// </summary>
    static string f(string[] a, int i) { return i < a.Length ? a[i] : ""; }

    /// <summary>
    /// "12" gives 12; a missing or non-integer field gives def, which is 0 unless the caller passes
    /// another value.
    /// </summary>
    static int n(string[] a, int i, int def = 0)
    {
        int v;
        return int.TryParse(f(a, i), NumberStyles.Integer, inv, out v) ? v : def;
    }

    static double d(string[] a, int i)
    {
        double v;
        return double.TryParse(f(a, i), NumberStyles.Float, inv, out v) ? v : 0;
    }

    /// <summary>
    /// A date not in exactly dtformat gives DateTime.MinValue.
    /// </summary>
    static DateTime t(string[] a, int i)
    {
        DateTime v;
        return DateTime.TryParseExact(f(a, i), dtformat, inv, DateTimeStyles.None, out v) ? v : DateTime.MinValue;
    }

    public void parseusers(string s)
    {
        // A new list replaces the old one, so any reference held elsewhere still points at the
        // earlier list.
        p_users = new List<p_user>();
        foreach (string[] a in records(s))
            p_users.Add(new p_user { id = n(a, 0), firstname = f(a, 1), lastname = f(a, 2), email = f(a, 3), phone = f(a, 4),
                postaladd = f(a, 5), status = f(a, 6), pw = f(a, 7) });
    }

    public void parsecompanies(string s)
    {
        p_companies = new List<p_company>();
        foreach (string[] a in records(s))
            p_companies.Add(new p_company { id = n(a, 0), name = f(a, 1), responsable = f(a, 2), emailaddress = f(a, 3), tel = f(a, 4),
                postaladdress = f(a, 5), town = f(a, 6), cp = f(a, 7), pays = f(a, 8) });
    }

    public void parserooms(string s)
    {
        p_rooms = new List<p_room>();
        foreach (string[] a in records(s))
            p_rooms.Add(new p_room { id = n(a, 0), name = f(a, 1), shortname = f(a, 2) });
    }

    public void parseshows(string s)
    {
        p_shows = new List<p_show>();
        foreach (string[] a in records(s))
            p_shows.Add(new p_show { id = n(a, 0), owner = n(a, 1), room = n(a, 2, -1), company = n(a, 3, -1), showname = f(a, 4),
                dt = t(a, 5), prices = f(a, 6), tva = f(a, 7), dauteur = d(a, 8), frais = d(a, 9), shortdesc = f(a, 10),
                longdesc = f(a, 11), peoples = f(a, 12), duree = n(a, 13), infoforticket = f(a, 14), capacity = f(a, 15) });
    }

    public void parsereserves(string s)
    {
        p_reserves = new List<p_reserve>();
        foreach (string[] a in records(s))
            p_reserves.Add(new p_reserve { id = n(a, 0), showid = n(a, 1), firstname = f(a, 2), lastname = f(a, 3), email = f(a, 4),
                phone = f(a, 5), comment = f(a, 6), types = f(a, 7), printed = f(a, 8), scanned = f(a, 9), refunded = f(a, 10),
                origin = f(a, 11) });
    }

    /// <summary>
    /// computedmd5 hashes the record's first five fields as received; computedmd5bis chains it to the
    /// previous record's md5bis. The first record opens the journal, so its chain value is its own hash.
    /// </summary>
    public void parsejournaux(string s)
    {
        p_journaux = new List<p_journal>();
        foreach (string[] a in records(s))
        {
            p_journal j = new p_journal { id = n(a, 0), dt = t(a, 1), loginid = n(a, 2), action = f(a, 3), data = f(a, 4),
                md5 = f(a, 5), md5bis = f(a, 6) };
            j.computedmd5 = md5hex(f(a, 0) + "\u0001" + f(a, 1) + "\u0001" + f(a, 2) + "\u0001" + f(a, 3) + "\u0001" + f(a, 4));
            // For records A then B: A gets its own hash; B gets md5hex(A.md5bis + B.computedmd5),
            // using A's md5bis as the server sent it.
            j.computedmd5bis = p_journaux.Count == 0 ? j.computedmd5 : md5hex(p_journaux[p_journaux.Count - 1].md5bis + j.computedmd5);
            p_journaux.Add(j);
        }
    }

    static string md5hex(string s)
    {
        using (MD5 m = MD5.Create())
            return hex(m.ComputeHash(Encoding.UTF8.GetBytes(s)));
    }

    static string hex(byte[] b)
    {
        // Bytes 0A FF become "0aff"; an MD5 hash gives 32 lowercase hex characters.
        return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
    }

    public void sortshowbydate()
    {
        // Shows on the same date keep a fixed order by id.
        p_shows.Sort((a, b) => a.dt != b.dt ? a.dt.CompareTo(b.dt) : a.id.CompareTo(b.id));
    }

    /// <summary>
    /// Each lookup returns the list index, or -1 when no entry has that id.
    /// </summary>
    public int getuserposfromid(int id) { return p_users.FindIndex(x => x.id == id); }
    public int getcompanyposfromid(int id) { return p_companies.FindIndex(x => x.id == id); }
    public int getroomposfromid(int id) { return p_rooms.FindIndex(x => x.id == id); }
    public int getshowposfromid(int id) { return p_shows.FindIndex(x => x.id == id); }

    /// <summary>
    /// status is a list of codes split by ';'. Example: "ARESA;STATS" with codes {"STATS"} gives
    /// true. Only whole codes match, so "STATS2" does not match "STATS"; a null or empty status
    /// gives false.
    /// </summary>
    public static bool checkstatus(string status, string[] codes)
    {
        if (string.IsNullOrEmpty(status))
            return false;
        foreach (string e in status.Split(';'))
            if (Array.IndexOf(codes, e) >= 0)
                return true;
        return false;
    }

    static Aes aes()
    {
        // A new Aes object on each call; callers dispose it with using.
        Aes a = Aes.Create();
        a.KeySize = 128;
        a.Key = key;
        a.IV = iv;
        a.Mode = CipherMode.CBC;
        a.Padding = PaddingMode.PKCS7;
        return a;
    }

    /// <summary>
    /// An empty or null text gives "" (no password), so DecryptString of "" gives "" back.
    /// </summary>
    public bool CryptString(string s, ref string r, int mode = 0)
    {
        // Only mode 0 is handled; any other mode returns false and leaves r as it was.
        if (mode != 0)
            return false;
        if (string.IsNullOrEmpty(s))
        {
            r = "";
            return true;
        }
        byte[] b = Encoding.UTF8.GetBytes(s);
        using (Aes a = aes())
        using (ICryptoTransform c = a.CreateEncryptor())
            r = hex(c.TransformFinalBlock(b, 0, b.Length));
        return true;
    }

    public static bool DecryptString(string s, ref string r)
    {
        if (string.IsNullOrEmpty(s))
        {
            r = "";
            return true;
        }
        // Ciphertext must be whole 16-byte blocks, which is 32 hex characters each.
        if (s.Length % 32 != 0)
            return false;
        try
        {
            byte[] b = new byte[s.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = byte.Parse(s.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, inv);
            using (Aes a = aes())
            using (ICryptoTransform c = a.CreateDecryptor())
                r = new UTF8Encoding(false, true).GetString(c.TransformFinalBlock(b, 0, b.Length));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
