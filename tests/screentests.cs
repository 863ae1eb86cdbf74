/*
 * Checks the menu, printer setup, users, companies, planning and status screens against the
 * harness server's JSON data. open logs in with the default account and opens one menu screen.
 * rows reads the first text of each list item, giving display order, and rec finds a record of the
 * first owner by field value. plain decrypts a stored password and fails the test if decryption
 * fails. buttons lists which of the eight menu buttons are shown, so each status can be compared
 * as a single string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class screentests
{
    const string U = "users/list/", P = "users/userprop/", S = "menu/setuppanel/", C = "companies/list/", CP = "companies/compagnieprop/";

    static app open(string screen)
    {
        var a = new app();
        a.logon();
        a.ok("click menu/" + screen);
        return a;
    }

    static string row(string list, int i) => list + "items/itemmodel(Clone)" + (i > 0 ? "#" + i : "") + "/";

    /// <summary>
    /// Walks the children of the items container in order, so the string follows on-screen order.
    /// </summary>
    static string rows(app a, string list) => string.Join(",", Enumerable.Range(0, commands.find(list + "items").transform.childCount)
        .Select(i => commands.find(list + "items").transform.GetChild(i).GetComponentInChildren<TMP_Text>().text));

    static JsonNode owner(app a) => JsonNode.Parse(a.data)["owners"][0];

    static JsonNode rec(app a, string kind, string field, string value) =>
        owner(a)[kind].AsArray().FirstOrDefault(x => (string)x[field] == value);

    static string plain(JsonNode u)
    {
        string r = null;
        Assert.True(pcloud.DecryptString((string)u["pw"], ref r));
        return r;
    }

    /// <summary>
    /// Menu buttons are always listed in this fixed order, whatever order they appear in.
    /// </summary>
    static string buttons(app a) => string.Join(",", new[] { "reservations", "planning", "users", "companies", "stats", "stats2", "tools", "scan" }.Where(b => a.shown("menu/" + b)));

    [Fact]
    public void the_menu_shows_the_buttons_of_the_status()
    {
        using var a = new app();
        // A narrow status shows only reservations and scan, while the default login shows all
        // eight buttons.
        a.logon("julie@theatre.example", "julie1234");
        Assert.Equal("reservations,scan", buttons(a));
        a.ok("click menu/home");
        a.logon();
        Assert.Equal("reservations,planning,users,companies,stats,stats2,tools,scan", buttons(a));
    }

    [Fact]
    public void printer_setup_is_saved_and_mode_1_hides_the_address()
    {
        using var a = new app();
        a.logon();
        a.ok("click menu/setup");
        // A fresh setup has an empty address and mode 0. Mode 1 hides the address field and its
        // label, and closing the panel saves both values to PlayerPrefs, which the next login
        // reloads.
        Assert.Equal(("", 0, true), (a.get<InputField>(S + "printeripaddress").text, a.get<TMP_Dropdown>(S + "printermode").value, a.shown(S + "printeripaddress")));
        a.ok($"type {S}printeripaddress 127.0.0.1", $"pick {S}printermode 1");
        Assert.Equal((false, false), (a.shown(S + "printeripaddress"), a.shown(S + "ipadrtext")));
        a.ok($"click {S}close");
        Assert.Equal((false, 1, "127.0.0.1"), (a.shown(S), PlayerPrefs.GetInt("printermode"), PlayerPrefs.GetString("printeripaddress")));
        a.ok("click menu/home");
        a.logon();
        a.ok("click menu/setup");
        Assert.Equal((1, false, "127.0.0.1"), (a.get<TMP_Dropdown>(S + "printermode").value, a.shown(S + "printeripaddress"), a.get<InputField>(S + "printeripaddress").text));
        a.ok($"pick {S}printermode 0");
        Assert.True(a.shown(S + "printeripaddress") && a.shown(S + "ipadrtext"));
    }

    [Fact]
    public void users_are_listed_sorted_and_added_with_status_codes_and_an_encrypted_password()
    {
        using var a = open("users");
        // The default sort is by first name, and infos joins email, phone and status.
        Assert.Equal(("Anne,Julie,Paul", "julie@theatre.example 0698765432 RRESA;REGIS"), (rows(a, U), a.get<TMP_Text>(row(U, 1) + "infos").text));
        a.ok($"click {U}sortlastname");
        Assert.Equal("Julie,Paul,Anne", rows(a, U));
        a.ok($"click {U}sortfirstname", $"click {U}add", $"type {P}props/firstname Zoé", $"type {P}props/lastname Martin");
        // OK stays hidden while only the names are filled in.
        Assert.False(a.shown(P + "ok"));
        // Ticked toggles become a semicolon list in toggle order. The password is stored encrypted
        // but decrypts back to the typed value.
        a.ok($"type {P}props/pw secret", $"type {P}props/email zoe@mail.example", $"tick {P}status/SRESA on", $"tick {P}status/STATS on", $"tick {P}status/ACTOR on", $"click {P}ok");
        Assert.Equal("Anne,Julie,Paul,Zoé", rows(a, U));
        var u = rec(a, "users", "email", "zoe@mail.example");
        Assert.Equal(("Martin", "SRESA;STATS;ACTOR", "secret"), ((string)u["lastname"], (string)u["status"], plain(u)));
        Assert.NotEqual("secret", (string)u["pw"]);
    }

    [Fact]
    public void users_are_edited_cloned_with_a_new_password_and_deleted_after_confirmation()
    {
        using var a = open("users");
        // Editing keeps the existing password.
        a.ok($"click {row(U, 2)}edit", $"type {P}props/phone 0711111111", $"click {P}ok");
        var paul = rec(a, "users", "id", "2");
        Assert.Equal(("0711111111", "ACTOR", "paul1234"), ((string)paul["phone"], (string)paul["status"], plain(paul)));
        // Cloning fills in a fresh six-digit password, copies fields such as last name and status,
        // gets a new id and leaves the source password unchanged.
        a.ok($"click {row(U, 2)}clone");
        string pw = a.get<InputField>(P + "props/pw").text;
        Assert.Matches("^[0-9]{6}$", pw);
        a.ok($"type {P}props/email pierre@mail.example", $"type {P}props/firstname Pierre", $"click {P}ok");
        var c = rec(a, "users", "email", "pierre@mail.example");
        Assert.Equal(("Durand", "ACTOR", pw), ((string)c["lastname"], (string)c["status"], plain(c)));
        Assert.NotEqual("2", (string)c["id"]);
        Assert.Equal("paul1234", plain(rec(a, "users", "id", "2")));
        // Delete asks for confirmation first, and cancel keeps the user.
        a.ok($"click {U}sortlastname", $"click {row(U, 0)}delete");
        Assert.True(a.shown("users/dlgcanvas/okcancel"));
        a.ok("click users/dlgcanvas/okcancel/annuler", $"click {row(U, 0)}delete", "click users/dlgcanvas/okcancel/ok");
        // The list had four users after the clone, so three remain after the delete.
        Assert.Equal((null, 3), (rec(a, "users", "id", "3"), owner(a)["users"].AsArray().Count));
        a.ok($"click {U}sortfirstname");
        Assert.Equal("Anne,Paul,Pierre", rows(a, U));
    }

    [Fact]
    public void a_cancelled_clone_leaves_the_source_password_alone()
    {
        using var a = open("users");
        // Cancelling a clone must not write the generated password back to the source user.
        a.ok($"click {row(U, 2)}clone", $"click {P}cancel", $"click {row(U, 2)}edit");
        Assert.Equal("paul1234", a.get<InputField>(P + "props/pw").text);
        a.ok($"click {P}ok");
        Assert.Equal("paul1234", plain(rec(a, "users", "id", "2")));
    }

    [Fact]
    public void the_sms_invitation_needs_a_phone_and_an_email_and_is_posted()
    {
        using var a = open("users");
        a.ok($"click {row(U, 2)}edit");
        Assert.True(a.shown(P + "sendsms"));
        // Each bad value hides sendsms: a nine-digit phone, an email without @, and an email with
        // nothing before @. The good values are restored after each.
        foreach (var (f, v) in new[] { ("phone", "061234567"), ("email", "paul.example"), ("email", "@theatre.example") })
        {
            a.ok($"type {P}props/{f} {v}");
            Assert.False(a.shown(P + "sendsms"));
            a.ok($"type {P}props/phone 0612345678", $"type {P}props/email paul@theatre.example");
        }
        a.ok($"click {P}sendsms");
        Assert.Equal((true, "SMS posté"), (a.shown("users/dlgcanvas/ok"), a.get<Text>("users/dlgcanvas/ok/text").text));
        // The harness server writes posted SMS to sms.log beside the data file. The message
        // contains the greeting, the email and the plain password.
        var log = File.ReadAllText(Path.Combine(Path.GetDirectoryName(a.srv.datafile), "sms.log"));
        Assert.Contains("SMS to 0612345678", log);
        Assert.Contains("Bonjour Paul", log);
        Assert.Contains("paul@theatre.example\nMot de passe:\npaul1234", log);
    }

    [Fact]
    public void companies_are_listed_sorted_added_edited_cloned_and_deleted()
    {
        using var a = open("companies");
        Assert.Equal("Compagnie du Soleil", rows(a, C));
        a.ok($"click {C}add");
        Assert.False(a.shown(CP + "ok"));
        // Once the form is filled, OK saves the company.
        a.ok($"type {CP}props/name Atelier Nord", $"type {CP}props/responsable Zoé Blanc", $"type {CP}props/ville Lille", $"click {CP}ok");
        Assert.Equal("Atelier Nord,Compagnie du Soleil", rows(a, C));
        a.ok($"click {C}sortresponsable");
        Assert.Equal("Compagnie du Soleil,Atelier Nord", rows(a, C));
        // Editing keeps the fields typed at creation and adds the postcode.
        a.ok($"click {row(C, 1)}edit", $"type {CP}props/cp 59000", $"click {CP}ok");
        var n = rec(a, "companies", "name", "Atelier Nord");
        Assert.Equal(("Zoé Blanc", "Lille", "59000"), ((string)n["responsable"], (string)n["town"], (string)n["cp"]));
        // A clone copies responsable and town but gets its own record, and the source keeps its
        // name.
        a.ok($"click {row(C, 0)}clone", $"type {CP}props/name Compagnie de la Lune", $"click {CP}ok");
        var l = rec(a, "companies", "name", "Compagnie de la Lune");
        Assert.Equal(("Marc Petit", "Lyon"), ((string)l["responsable"], (string)l["town"]));
        Assert.Equal("Compagnie du Soleil", (string)rec(a, "companies", "id", "1")["name"]);
        a.ok($"click {C}sortname", $"click {row(C, 0)}delete", "click companies/dlgcanvas/okcancel/ok");
        Assert.Null(rec(a, "companies", "name", "Atelier Nord"));
        Assert.Equal("Compagnie de la Lune,Compagnie du Soleil", rows(a, C));
    }

    [Fact]
    public void the_planning_lists_shows_by_date_with_room_and_team()
    {
        using var a = new app();
        a.logon();
        var j = JsonNode.Parse(a.data);
        // The show is deep-copied through a JSON round trip, so editing the copy leaves the source
        // show unchanged. The copy points at room 9 and lists an unknown person 99, an x entry and
        // person 3 with an empty role.
        var s = JsonNode.Parse(j["owners"][0]["shows"][1].ToJsonString());
        (s["id"], s["dt"], s["room"], s["showname"], s["peoples"]) = ("50", "2027-01-05 14:00:00", "9", "Atelier", "99:0:0:X:0;x;3:0:0::0");
        j["owners"][0]["shows"].AsArray().Add(s);
        File.WriteAllText(a.srv.datafile, j.ToJsonString());
        a.ok("click menu/planning");
        // Shows are sorted by date. The missing room is left out, the unknown and malformed people
        // entries are skipped, and a person with an empty role appears without brackets.
        Assert.Equal("05/01/2027 14:00 - Atelier - Julie Bernard,12/03/2027 20:30 - Le Malade imaginaire - GS - Paul Durand (Comédien), Julie Bernard (Régisseur),"
            + "02/04/2027 19:00 - Soirée impro - PS - Paul Durand (Comédien)", rows(a, "planning/plan/"));
    }

    /// <summary>
    /// Reads the toggles in child order as a 13-character bit string.
    /// </summary>
    static string bits(status st) => string.Concat(st.GetComponentsInChildren<Toggle>().Select(t => t.isOn ? '1' : '0'));

    [Fact]
    public void status_codes_tick_the_toggles_and_toggles_give_the_codes()
    {
        using var a = open("users");
        a.ok($"click {U}add");
        var st = a.get<status>(P + "status");
        // refresh turns codes into toggles, and a broad code also ticks the narrower ones it
        // covers: ALL ticks the first nine. Unknown codes and null tick nothing.
        foreach (var (codes, b) in new[] { ("SRESA;STATS", "0111000100000"), ("ALL", "1111111110000"), ("RRESA", "0101000000000"), ("ARESA", "0001000000000"),
            ("XRESA;ASHOW", "0111110000000"), ("XSHOW;STATS2;DIRECTOR", "0000011010001"), ("ACTOR;REGIS;AUTHOR", "0000000001110"), ("ALLX;STATS2X", "0000000000000"), (null, "0000000000000") })
        {
            st.refresh(codes);
            Assert.Equal((codes, b), (codes, bits(st)));
        }
        // getui goes the other way and picks the broadest code the ticked toggles cover. Three
        // reservation toggles give SRESA, and every toggle except AUTHOR gives ALL plus the
        // separate role codes.
        foreach (var (b, codes) in new[] { ("0111000000000", "SRESA"), ("0101000000000", "RRESA"), ("0100000000000", "RRESA"), ("0110100000000", "XRESA"),
            ("1111111111101", "ALL;ACTOR;REGIS;DIRECTOR"), ("0000011000000", "XSHOW"), ("0001010110010", "ARESA;ASHOW;STATS;STATS2;AUTHOR"), ("0000000000000", "") })
        {
            var t = st.GetComponentsInChildren<Toggle>();
            for (int i = 0; i < 13; i++) t[i].isOn = b[i] == '1';
            Assert.Equal((b, codes), (b, st.getui()));
        }
    }

    [Fact]
    public void each_menu_button_has_its_own_status_list()
    {
        using var a = new app();
        foreach (var (s, b) in new[] { ("ASHOW", "reservations,planning,companies"), ("XRESA", "reservations,scan"), ("STATS", "stats"), ("STATS2", "stats2,tools"), ("ACTOR;REGIS", "") })
        {
            // Setting the status directly and reloading scene 1 rebuilds the menu without a login.
            // Several codes combine their buttons, and role-only codes show none.
            login.loginstatus = s;
            SceneManager.LoadScene(1);
            Engine.settle();
            Assert.Equal((s, b), (s, buttons(a)));
        }
    }
}
