/*
 * Drives the login screen through the app test harness and also calls the cloud client directly,
 * covering login outcomes, field rules, keyboard navigation, refused concurrent calls, status
 * matching, string encryption, reply parsing and journal checksums. Each UI test starts a fresh
 * app and runs textual commands through its ok helper. Client tests build a component against the
 * harness server URL and call Engine.settle, so queued requests finish before their events are
 * inspected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class logintests
{
    [Fact]
    public void login_reaches_the_menu_and_remember_me_restores_the_fields()
    {
        using var a = new app();
        // Remember-me is ticked before the click so the credentials are stored. The next
        // assertions check that the stored password is not kept as typed, and that going home
        // refills both fields and the toggle from what was stored.
        a.ok("pick login/servermodedd 1", "type login/id admin@theatre.example", "type login/password admin1234",
            "tick login/rememberme on", "click login/loginbutton");
        Assert.True(a.shown("menu/users"));
        // A successful login publishes the account id, owner, status and first owner name through
        // static fields on login, which later screens read.
        Assert.Equal((1, 1, "ALL", "Théâtre de la Gare"), (login.loginid, login.loginowner, login.loginstatus, login.owners[0]));
        Assert.NotEqual("admin1234", PlayerPrefs.GetString("loginpw"));
        a.ok("click menu/home");
        Assert.Equal("admin1234", a.get<InputField>("login/password").text);
        Assert.Equal("admin@theatre.example", a.get<InputField>("login/id").text);
        Assert.True(a.get<Toggle>("login/rememberme").isOn);
    }

    [Fact]
    public void wrong_password_and_stopped_server_show_their_messages()
    {
        using var a = new app();
        // With a wrong password only the credential error is shown, and retyping the password
        // hides it again.
        a.logon(pw: "wrong");
        Assert.True(a.shown("login/badcredential"));
        Assert.False(a.shown("login/badconnection"));
        a.ok("type login/password admin1234");
        Assert.False(a.shown("login/badcredential"));
        // Stopping the harness server turns the next attempt into a connection error. The wait
        // panel must be hidden again rather than left up.
        a.srv.stop();
        a.ok("click login/loginbutton");
        Assert.True(a.shown("login/badconnection"));
        Assert.False(a.shown("login/waitpanel"));
    }

    [Fact]
    public void login_button_needs_both_fields_and_show_password_switches_the_type()
    {
        using var a = new app();
        a.ok("type login/id admin@theatre.example");
        // The login button stays hidden until both the identifier and the password hold text.
        Assert.False(a.shown("login/loginbutton"));
        // Show password switches the input type between Standard and Password and leaves the text
        // unchanged.
        a.ok("type login/password secret", "click login/showpassword");
        Assert.True(a.shown("login/loginbutton"));
        Assert.Equal(InputField.InputType.Standard, a.get<InputField>("login/password").inputType);
        Assert.Equal("secret", a.get<InputField>("login/password").text);
        a.ok("click login/showpassword");
        Assert.Equal(InputField.InputType.Password, a.get<InputField>("login/password").inputType);
    }

    [Fact]
    public void tab_moves_between_the_fields_and_return_logs_in()
    {
        using var a = new app();
        // Tab moves focus between the two fields in both directions, and Return then logs in from
        // the keyboard.
        a.ok("pick login/servermodedd 1", "type login/id admin@theatre.example", "type login/password admin1234", "focus login/id", "key Tab");
        Assert.True(a.get<InputField>("login/password").isFocused);
        a.ok("key Tab");
        Assert.True(a.get<InputField>("login/id").isFocused);
        a.ok("key Return");
        Assert.True(a.shown("menu"));
    }

    /// <summary>
    /// Sets the static endpoint before AddComponent, so the address is already in place when the
    /// component is created.
    /// </summary>
    static pcloud newcloud(string endpoint)
    {
        pcloud.endpoint = endpoint;
        return new GameObject("cloud").AddComponent<pcloud>();
    }

    [Fact]
    public void a_busy_channel_refuses_and_replies_go_to_the_right_event()
    {
        using var a = new app();
        var c = newcloud(a.url);
        var got = new List<string>();
        c.OnSuccess += s => got.Add("ok " + s.Length);
        c.OnError += s => got.Add("err " + s);
        c.OnSuccess2 += s => got.Add("ok2 " + s);
        // A return of 0 means the call was accepted and -1 means it was refused. getusers is
        // refused while logmein is still pending, but lockashow is still accepted and its reply
        // arrives on OnSuccess2. The rejected login arrives on OnError.
        Assert.Equal(0, c.logmein("admin@theatre.example", "bad"));
        Assert.Equal(-1, c.getusers());
        Assert.Equal(0, c.lockashow(1, 1, 1));
        Engine.settle();
        Assert.Contains(got, g => g.StartsWith("err *NO1"));
        Assert.Contains("ok2 OK", got);
        // Nothing listens on a freshly found free port, so the transport failure itself is
        // reported through OnError and is the last entry.
        pcloud.endpoint = "http://127.0.0.1:" + app.freeport() + "/p_/_pxyz2.php";
        Assert.Equal(0, c.getglobal("x"));
        Engine.settle();
        Assert.Equal("err err", got[^1]);
    }

    [Fact]
    public void checkstatus_matches_whole_codes()
    {
        // The status is split on semicolons and each code is compared whole against the allowed
        // list. STATS matches in the first case, but STATS2 does not match STATS, and empty or
        // null statuses never match.
        Assert.True(pcloud.checkstatus("SRESA;STATS", new[] { "XRESA", "STATS" }));
        Assert.False(pcloud.checkstatus("STATS2", new[] { "STATS" }));
        Assert.False(pcloud.checkstatus("", new[] { "" }));
        Assert.False(pcloud.checkstatus(null, new[] { "ALL" }));
    }

    [Fact]
    public void crypt_is_deterministic_hex_and_decrypts_back()
    {
        var c = new pcloud();
        string r1 = "", r2 = "", back = "";
        // The optional third argument makes no difference here: both calls give the same lowercase
        // hex. DecryptString returns false for input such as zz that is not hex.
        Assert.True(c.CryptString("Mot de passe é", ref r1, 0));
        c.CryptString("Mot de passe é", ref r2);
        Assert.Equal(r1, r2);
        Assert.Matches("^[0-9a-f]+$", r1);
        Assert.True(pcloud.DecryptString(r1, ref back));
        Assert.Equal("Mot de passe é", back);
        Assert.False(pcloud.DecryptString("zz", ref back));
    }

    [Fact]
    public void parse_fills_each_list_and_finds_positions()
    {
        var c = new pcloud();
        c.parseusers("7\u0001Anne\u0001L\u0001a@x\u00010601\u0001rue\u0001ALL\u0001ab\u00028\u0001Bob");
        c.parsecompanies("3\u0001Cie\u0001Resp\u0001m@x\u0001tel\u0001adr\u0001Lyon\u000169001\u0001France");
        c.parserooms("5\u0001Grande\u0001GS");
        // A company of -1 is kept as -1, the date string becomes a DateTime, and the last field
        // ends up in capacity.
        c.parseshows("9\u00011\u00015\u0001-1\u0001Show\u00012027-03-12 20:30:00\u0001A:10:0\u00015.5\u00011.5\u00012\u0001s\u0001l\u00012:0:1:Comédien:0\u000190\u0001info\u0001S:60");
        c.parsereserves("4\u00019\u0001C\u0001M\u0001e\u0001p\u0001co\u00010:2\u0001\u0001\u0001\u0001PAY");
        // The position helpers return the list index for an id, or -1 when the id is absent, as
        // for room 6.
        Assert.Equal(("Bob", "", 1), (c.p_users[1].firstname, c.p_users[1].status, c.getuserposfromid(8)));
        Assert.Equal(("Lyon", 0), (c.p_companies[0].town, c.getcompanyposfromid(3)));
        Assert.Equal(("GS", -1), (c.p_rooms[0].shortname, c.getroomposfromid(6)));
        var sh = c.p_shows[0];
        Assert.Equal((5, -1, new System.DateTime(2027, 3, 12, 20, 30, 0), 1.5, 90, "S:60"), (sh.room, sh.company, sh.dt, sh.dauteur, sh.duree, sh.capacity));
        Assert.Equal(("0:2", "", "PAY", 0), (c.p_reserves[0].types, c.p_reserves[0].printed, c.p_reserves[0].origin, c.getshowposfromid(9)));
        // An empty reply empties the list instead of leaving the previous rooms.
        c.parserooms("");
        Assert.Empty(c.p_rooms);
    }

    [Fact]
    public void the_journal_check_finds_intact_and_tampered_records()
    {
        using var a = new app();
        var c = newcloud(a.url);
        string reply = "";
        c.OnSuccess += s => reply = s;
        // Each request is settled before the next one, because the client refuses a call while
        // another is pending.
        c.deletereserve(1, 1, 1);
        Engine.settle();
        c.refundreserve(1, 2, 1);
        Engine.settle();
        c.gettransactions(1);
        Engine.settle();
        // The parsed journal holds three entries, and each stored md5 pair equals the pair
        // recomputed locally.
        c.parsejournaux(reply);
        Assert.Equal(3, c.p_journaux.Count);
        Assert.All(c.p_journaux, j => Assert.Equal((j.md5, j.md5bis), (j.computedmd5, j.computedmd5bis)));
        // Changing 1|1| to 1|2| alters the second record's data, so both of its checksums stop
        // matching. The third record still matches, which shows that records are checked one by
        // one.
        c.parsejournaux(reply.Replace("1|1|", "1|2|"));
        Assert.NotEqual(c.p_journaux[1].md5, c.p_journaux[1].computedmd5);
        Assert.NotEqual(c.p_journaux[1].md5bis, c.p_journaux[1].computedmd5bis);
        Assert.Equal((c.p_journaux[2].md5, c.p_journaux[2].md5bis), (c.p_journaux[2].computedmd5, c.p_journaux[2].computedmd5bis));
    }
}
