// Stands in for the booking server: serves the commands of pcloud over HTTP on 127.0.0.1 and keeps the
// data of each owner in a JSON file, created from seed.json when absent and rewritten after each change.
// Usage: dotnet run --project stubs/server -- [port] [datafile]   (defaults 8080 and data.json)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Web;

/// <summary>
/// Main reads the port (8080 when none is given), starts a server, blocks until Ctrl+C and then
/// stops it. The server's background thread takes one HTTP request at a time. It answers 404 for
/// any other path and 405 for anything but POST, and otherwise hands the form body to handle, whose
/// text becomes the reply; an exception there becomes a reply starting with *NO3. handle reads the
/// whole data file on every request, picks the owner from the owner field or from the user whose id
/// is loginid, dispatches on cmd, and writes the file back after each change. New ids come from one
/// counter shared by all owners and kinds, and reservation changes also append a hash-chained
/// journal record. Show locks are held in memory, not in the file, and another login's lock blocks
/// for 30 seconds.
/// </summary>
static class program
{
    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8080;
        server s = bookingserver.start(port, args.Length > 1 ? args[1] : "data.json");
        Console.WriteLine("listening on http://127.0.0.1:" + port + "/p_/_pxyz2.php, data in " + s.datafile + " (Ctrl+C stops)");
        var quit = new ManualResetEventSlim();
        Console.CancelKeyPress += (o, e) => { e.Cancel = true; quit.Set(); };
        quit.Wait();
        s.stop();
    }
}

public static class bookingserver
{
    /// <summary>Starts serving at once; the data file is created from seed.json when absent.</summary>
    public static server start(int port, string datafile) { return new server(port, datafile); }
}

public class server
{
    public readonly int port;
    public readonly string datafile;
    readonly HttpListener listener = new HttpListener();
    readonly Thread thread;
    readonly Dictionary<string, (string login, DateTime time)> locks = new Dictionary<string, (string, DateTime)>();

    class owner
    {
        public int id;
        public string name = "";
        public string eoudate = "";
        public List<Dictionary<string, string>> users = new(), companies = new(), rooms = new(), shows = new(), reserves = new(), journal = new();
    }
    class db
    {
        public int nextid = 1;
        public Dictionary<string, string> globals = new();
        public List<owner> owners = new();
    }

    static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly Dictionary<string, string[]> fields = new Dictionary<string, string[]>
    {
        ["users"] = "id firstname lastname email phone postaladd status pw".Split(' '),
        ["companies"] = "id name responsable emailaddress tel postaladdress town cp pays".Split(' '),
        ["rooms"] = "id name shortname".Split(' '),
        ["shows"] = "id owner room company showname dt prices tva dauteur frais shortdesc longdesc peoples duree infoforticket capacity".Split(' '),
        ["reserves"] = "id showid firstname lastname email phone comment types printed scanned refunded origin".Split(' '),
        ["journal"] = "id dt loginid action data md5 md5bis".Split(' '),
    };

    internal server(int port, string datafile)
    {
        this.port = port;
        this.datafile = Path.GetFullPath(datafile);
        if (!File.Exists(this.datafile))
            File.Copy(Path.Combine(AppContext.BaseDirectory, "seed.json"), this.datafile);
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        thread = new Thread(loop) { IsBackground = true };
        thread.Start();
    }

    public void stop()
    {
        listener.Close();
        thread.Join();
    }

    // Requests are served one at a time, so the data file needs no locking.
    void loop()
    {
        while (true)
        {
            HttpListenerContext c;
            try { c = listener.GetContext(); } catch (Exception) { return; }
            int code = 200;
            string reply;
            try
            {
                if (c.Request.Url.AbsolutePath != "/p_/_pxyz2.php") { code = 404; reply = "not found"; }
                else if (c.Request.HttpMethod != "POST") { code = 405; reply = "POST only"; }
                else
                {
                    using var r = new StreamReader(c.Request.InputStream, Encoding.UTF8);
                    reply = handle(HttpUtility.ParseQueryString(r.ReadToEnd()));
                }
            }
            catch (Exception e) { reply = "*NO3 " + e.Message; }
            try
            {
                byte[] b = Encoding.UTF8.GetBytes(reply);
                c.Response.StatusCode = code;
                c.Response.ContentType = "text/plain; charset=utf-8";
                c.Response.ContentLength64 = b.Length;
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }
            catch (Exception) { }
        }
    }

    static string hash(string s) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant(); }

    static string list(IEnumerable<Dictionary<string, string>> l, string kind)
    {
        return string.Join("\u0002", l.Select(r => string.Join("\u0001", fields[kind].Select(k => r.GetValueOrDefault(k, "")))));
    }

    static Dictionary<string, string> find(List<Dictionary<string, string>> l, string id) { return l.Find(r => r["id"] == id); }

    // Every field of the kind but the id is taken from the form when it is there.
    static Dictionary<string, string> copy(Dictionary<string, string> r, NameValueCollection q, string kind)
    {
        foreach (string k in fields[kind])
            if (k != "id" && q[k] != null) r[k] = q[k];
            else if (!r.ContainsKey(k)) r[k] = "";
        return r;
    }

    void save(db d) { File.WriteAllText(datafile, JsonSerializer.Serialize(d, json)); }

    // Appends a journal record chained to the previous one: md5 of its fields, md5bis of the previous md5bis + md5.
    static void journal(owner o, string login, string action, Dictionary<string, string> r, string now)
    {
        string id = o.journal.Count.ToString(CultureInfo.InvariantCulture);
        string data = string.Join("|", r["id"], r["showid"], r["types"], r["printed"], r["refunded"]);
        string md5 = hash(string.Join("\u0001", id, now, login, action, data));
        string bis = o.journal.Count == 0 ? md5 : hash(o.journal[^1]["md5bis"] + md5);
        o.journal.Add(new Dictionary<string, string> { ["id"] = id, ["dt"] = now, ["loginid"] = login, ["action"] = action, ["data"] = data, ["md5"] = md5, ["md5bis"] = bis });
    }

    string handle(NameValueCollection q)
    {
        db d = JsonSerializer.Deserialize<db>(File.ReadAllText(datafile), json);
        string cmd = q["cmd"] ?? "", login = q["loginid"] ?? "", id = q["id"] ?? "";
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        if (cmd == "login")
        {
            foreach (owner w in d.owners)
                foreach (var u in w.users)
                    if (string.Equals(u["email"], q["email"], StringComparison.OrdinalIgnoreCase) && u["pw"] != "" && u["pw"] == q["pw"])
                    {
                        u["lastlogin"] = now;
                        save(d);
                        return string.Join("\u0001", u["id"], u["status"], u.GetValueOrDefault("created", ""), now, w.eoudate,
                            string.Join(";", w.companies.Select(x => x["name"])), w.name, string.Join(";", w.rooms.Select(x => x["name"])), w.id);
                    }
            return "*NO1 bad login";
        }
        if (cmd == "setglobal")
        {
            d.globals[q["name"] ?? ""] = q["value"] ?? "";
            save(d);
            return "OK";
        }
        if (cmd == "getglobal")
            return d.globals.TryGetValue(q["name"] ?? "", out string v) ? v : "*NO5 unknown global";
        // updateuser and deleteuser give no owner: it is the login's.
        owner o = q["owner"] != null ? d.owners.Find(x => x.id.ToString(CultureInfo.InvariantCulture) == q["owner"])
            : d.owners.Find(x => find(x.users, login) != null);
        if (o == null)
            return "*NO3 unknown owner";
        string kind = cmd switch
        {
            "getusers" or "adduser" or "updateuser" or "deleteuser" => "users",
            "getcompanies" or "addcompany" or "updatecompany" or "deletecompany" => "companies",
            "getrooms" => "rooms",
            "getshows" or "addshow" or "updateshow" or "lockshow" or "unlockshow" => "shows",
            "getreserves" or "addreserve" or "updatereserve" or "deletereserve" or "refundreserve" or "printreserve" => "reserves",
            "gettransactions" => "journal",
            "sendsms" => "",
            _ => null
        };
        if (kind == null)
            return "*NO3 unknown command";
        if (cmd == "sendsms")
        {
            string sms = now + " SMS to " + q["phone"] + " (owner " + o.id + ", login " + login + "):\n" + q["text"] + "\n";
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(datafile), "sms.log"), sms);
            Console.Write(sms);
            return "OK";
        }
        var l = kind switch { "users" => o.users, "companies" => o.companies, "rooms" => o.rooms, "shows" => o.shows, "reserves" => o.reserves, _ => o.journal };
        if (cmd.StartsWith("get"))
            return list(kind == "reserves" && q["withrefunded"] != "true" ? l.FindAll(r => r["refunded"] == "") : l, kind);
        if (cmd.StartsWith("add"))
        {
            var r = copy(new Dictionary<string, string>(), q, kind);
            if (kind == "reserves" && find(o.shows, r["showid"]) == null)
                return "*NO3 unknown show";
            r["id"] = (d.nextid++).ToString(CultureInfo.InvariantCulture);
            if (kind == "users") r["created"] = now;
            if (kind == "shows") r["owner"] = o.id.ToString(CultureInfo.InvariantCulture);
            l.Add(r);
            if (kind == "reserves") journal(o, login, "add", r, now);
            save(d);
            return r["id"];
        }
        var rec = find(l, id);
        if (rec == null)
            return "*NO3 unknown id " + id;
        switch (cmd)
        {
            case "lockshow":
            case "unlockshow":
                string key = o.id + ":" + id;
                if (locks.TryGetValue(key, out var lk) && lk.login != login && (DateTime.UtcNow - lk.time).TotalSeconds < 30)
                    return "*NO2 show locked by login " + lk.login;
                if (cmd == "lockshow") locks[key] = (login, DateTime.UtcNow);
                else locks.Remove(key);
                return "OK";
            case "deletereserve":
                if (rec["printed"] != "")
                    return "*NO4 printed reservation";
                l.Remove(rec);
                journal(o, login, "delete", rec, now);
                break;
            case "refundreserve":
            case "printreserve":
                rec[cmd == "printreserve" ? "printed" : "refunded"] = now;
                journal(o, login, cmd.Substring(0, cmd.Length - 7), rec, now);
                break;
            default:
                if (cmd.StartsWith("delete")) l.Remove(rec);
                else
                {
                    copy(rec, q, kind);
                    if (kind == "shows") rec["owner"] = o.id.ToString(CultureInfo.InvariantCulture);
                    if (kind == "reserves") journal(o, login, "update", rec, now);
                }
                break;
        }
        save(d);
        return "OK";
    }
}
