/*
 * Covers the tools screen checks for journal integrity and duplicate web reservations, the debug
 * global buttons, dialog boxes, overlay text, the wait icon, orientation layouts, chart labels and
 * form tabbing. To change server data, tests parse app.data as JSON and write it back to the
 * server data file, so the next request sees the change. Long-running checks are awaited with
 * until, which pumps Engine.frame with a 1 ms sleep up to 3000 times. A condition that never holds
 * therefore ends the wait after roughly 3 s instead of hanging, and the following assertions fail.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using AwesomeCharts;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class misctests
{
    /// <summary>
    /// Logs in and opens the tools screen. The caller owns the returned app and disposes it with
    /// using.
    /// </summary>
    static app tools()
    {
        var a = new app();
        a.logon();
        a.ok("click menu/tools");
        return a;
    }

    static string res(app a) => a.get<TMP_InputField>("tools/results").text;

    static void refund(app a, int id)
    {
        // Refunds through the tools screen's own client and settles, so the journal record exists
        // before a check runs.
        a.get<pcloud>("tools/cloud").refundreserve(1, id, 1);
        Engine.settle();
    }

    static void doit(app a)
    {
        // Waiting for Terminé keeps later assertions from reading partial results.
        a.ok("click tools/doit");
        until(() => res(a).Contains("Terminé"));
    }

    /// <summary>
    /// Sets field k of entry i in the named list of the first owner. The write replaces the whole
    /// data file.
    /// </summary>
    static void set(app a, string list, int i, string k, string v)
    {
        var j = JsonNode.Parse(a.data);
        j["owners"][0][list][i][k] = v;
        File.WriteAllText(a.srv.datafile, j.ToJsonString());
    }

    static void until(Func<bool> f)
    {
        // Stops as soon as f returns true and otherwise gives up after 3000 frames.
        for (int i = 0; i < 3000 && !f(); i++) { Engine.frame(); Thread.Sleep(1); }
    }

    [Fact]
    public void journal_check_confirms_intact_records_and_counts_a_tampered_one()
    {
        using var a = tools();
        // The two refunds create the two journal records the check then analyses.
        refund(a, 4);
        refund(a, 3);
        doit(a);
        Assert.Contains("2 élément analysés, 0 éléments corrompus", res(a));
        Assert.Contains("intégrité de la liste des transactions confirmée", res(a));
        set(a, "journal", 1, "data", "4|2|0:9||");
        doit(a);
        Assert.Contains("2 élément analysés, 1 éléments corrompus", res(a));
        Assert.Contains("liste des transactions corrompue", res(a));
    }

    [Fact]
    public void duplicate_check_finds_the_web_reservations_until_one_is_refunded()
    {
        using var a = tools();
        // Picking entry 1 switches the tools check from the journal to duplicates.
        a.ok("pick tools/type 1");
        doit(a);
        Assert.Contains("Doublon trouvé (3,4) : Emma Roux Soirée impro PS 02/04/2027 19:00:00 [PAY-8841-A]", res(a));
        Assert.Contains("4 élément analysés, 1 doublons", res(a));
        // Once one reservation of the pair is refunded, the pair is no longer reported, so
        // refunded reservations are left out of the comparison.
        refund(a, 4);
        doit(a);
        Assert.Contains("4 élément analysés, 0 doublons", res(a));
        Assert.Contains("pas de doublon trouvé", res(a));
    }

    [Fact]
    public void duplicates_need_an_origin_prefix_the_same_types_and_the_same_show()
    {
        using var a = tools();
        a.ok("pick tools/type 1");
        int dups(int i, string k, string v)
        {
            set(a, "reserves", i, k, v);
            doit(a);
            return int.Parse(Regex.Match(res(a), @"(\d+) doublons").Groups[1].Value);
        }
        // dups edits one reservation entry and reruns the check. Extra types on entry 1 leave one
        // pair. Cutting entry 3's origin down to a prefix still pairs it. Different types or a
        // different show break the pair.
        Assert.Equal(1, dups(1, "types", "0:2;1:1"));
        Assert.Equal(1, dups(3, "origin", "PAY-8841"));
        Assert.Equal(0, dups(3, "types", "0:3"));
        set(a, "reserves", 3, "types", "0:2");
        Assert.Equal(0, dups(3, "showid", "1"));
    }

    [Fact]
    public void stop_ends_a_waiting_check_and_the_next_one_runs()
    {
        using var a = tools();
        // Invoking onClick directly returns at once, so the check is still running when until
        // starts polling.
        a.get<Button>("tools/doit").onClick.Invoke();
        until(() => res(a).Contains("journal"));
        // Stop ends the check with a red message and swaps the buttons back. A check started
        // afterwards still runs to completion.
        a.ok("click tools/stop");
        Assert.StartsWith("<color=#ff0000ff>Stoppé par l'utilisateur", res(a));
        Assert.Equal((true, false), (a.shown("tools/doit"), a.shown("tools/stop")));
        doit(a);
        Assert.Contains("confirmée", res(a));
        a.ok("pick tools/type 1");
        a.get<Button>("tools/doit").onClick.Invoke();
        until(() => res(a).Contains("Doublon trouvé"));
        a.ok("click tools/stop");
        Assert.StartsWith("<color=#ff0000ff>Stoppé par l'utilisateur", res(a));
    }

    [Fact]
    public void tools_report_a_lost_server_and_offer_doit_again()
    {
        using var a = tools();
        // With the server stopped, the first request, for the room list, fails. Its error replaces
        // the results and doit is offered again.
        a.srv.stop();
        a.ok("click tools/doit");
        Assert.Equal("Erreur à la récupération de la liste des salles", res(a));
        Assert.Equal((true, false), (a.shown("tools/doit"), a.shown("tools/stop")));
    }

    /// <summary>
    /// Captures console output while act runs and restores the previous writer even if act throws.
    /// It keeps only lines starting with onw or onr, with or without the ERREUR: prefix.
    /// </summary>
    static string[] logged(Action act)
    {
        var w = new StringWriter();
        var o = Console.Out;
        Console.SetOut(w);
        try { act(); } finally { Console.SetOut(o); }
        return w.ToString().Split('\n').Where(l => Regex.IsMatch(l, "^(ERREUR: )?on[wr]")).ToArray();
    }

    [Fact]
    public void debug_buttons_write_then_read_the_global()
    {
        using var a = new app();
        a.logon();
        var log = logged(() => a.ok("click debugcanvas/writeglobal", "click debugcanvas/readglobal"));
        // The write button stores the value under globals/toto in the server data, and the read
        // button logs the same value back.
        Assert.Equal("Abcd1234", (string)JsonNode.Parse(a.data)["globals"]["toto"]);
        Assert.Equal(new[] { "onwok:OK", "onrok:Abcd1234" }, log);
    }

    [Fact]
    public void debug_handlers_go_after_an_error_or_a_refused_call()
    {
        using var a = new app();
        a.logon();
        // The first read happens before any write, so it logs an unknown-global error.
        // ontestreadglobal is called while the write is still pending and logs nothing, so the one
        // onrok line comes from the final click after settle.
        var t = a.get<testpcloud>("debug");
        var log = logged(() =>
        {
            a.ok("click debugcanvas/readglobal");
            t.ontestwriteglobal();
            t.ontestreadglobal();
            Engine.settle();
            a.ok("click debugcanvas/readglobal");
        });
        Assert.Equal(new[] { "ERREUR: onrerr:*NO5 unknown global", "onwok:OK", "onrok:Abcd1234" }, log);
    }

    [Fact]
    public void debug_objects_outlive_the_login_and_go_with_the_production_entry()
    {
        using var a = new app();
        a.logon();
        // After login the debug canvas and debug object exist. Going home and picking server mode
        // 0 leaves no root object tagged ddol and sets the endpoint to the production address.
        Assert.True(a.shown("menu") && a.shown("debugcanvas/writeglobal") && a.shown("debug"));
        a.ok("click menu/home", "pick login/servermodedd 0");
        Assert.DoesNotContain(Engine.rootobjects, g => g.tag == "ddol");
        Assert.Equal("https://www.reservations.example/p_/_pxyz2.php", pcloud.endpoint);
    }

    [Fact]
    public void each_dialog_box_shows_its_text_and_closes_with_its_value()
    {
        using var a = new app();
        a.logon();
        a.ok("click menu/users");
        var d = a.get<dlgbox>("users/dlg");
        var got = "";
        d.OnDlgResult += r => got += r;
        // Each tuple pairs an opener with its panel name, the button to press and the value that
        // button must give. While a box is open, dlgresult is -1.
        foreach (var (open, box, b, v) in new (Action<string>, string, string, int)[] {
            (d.okbox, "ok", "ok", 0), (d.okcancelbox, "okcancel", "annuler", 1), (d.errbox, "err", "ok", 0), (d.yesnocancelbox, "yesnocancel", "annuler", 2) })
        {
            open("texte " + box);
            Assert.Equal(("texte " + box, -1, true), (a.get<Text>($"users/dlgcanvas/{box}/text").text, d.dlgresult, a.shown($"users/dlgcanvas/{box}")));
            a.ok($"click users/dlgcanvas/{box}/{b}");
            Assert.Equal((v, false), (d.dlgresult, a.shown("users/dlgcanvas")));
        }
        Assert.Equal("010", got);
        // A handler may open another box from inside OnDlgResult, and that box must stay shown
        // after the first one closes.
        d.OnDlgResult += r => { if (r == 1) d.errbox("encore"); };
        d.okcancelbox("x");
        a.ok("click users/dlgcanvas/okcancel/annuler");
        Assert.True(a.shown("users/dlgcanvas/err"));
    }

    [Fact]
    public void overlay_shows_the_version_and_a_french_clock()
    {
        using var a = new app();
        Assert.Equal(Application.productName + " " + Application.version, a.get<Text>("version").text);
        // The clock uses day-first format and must be no more than 5 seconds behind the current
        // time.
        var t = DateTime.ParseExact(a.get<TMP_Text>("clock").text, "dd/MM/yyyy HH:mm:ss", null);
        Assert.InRange((DateTime.Now - t).TotalSeconds, 0, 5);
    }

    [Fact]
    public void wait_icon_turns_while_the_login_is_in_flight()
    {
        using var a = new app();
        a.ok("pick login/servermodedd 1", "type login/id admin@theatre.example", "type login/password admin1234");
        var w = commands.find("login/waiticon");
        Assert.False(w.activeSelf);
        a.get<Button>("login/loginbutton").onClick.Invoke();
        int n = 0;
        // Counts frames until the icon hides; it must stay visible for at least one frame and hide
        // before 3000.
        for (; w.activeSelf && n < 3000; n++) { Engine.frame(); Thread.Sleep(1); }
        Assert.InRange(n, 1, 2999);
        Assert.Equal(-n % 360, w.transform.eulerAngles.z);
    }

    [Fact]
    public void screens_follow_the_orientation()
    {
        using var a = new app();
        a.logon();
        // both applies a portrait size and then a landscape size. For each, it appends the canvas
        // reference resolution and, when more is given, its extra value.
        string both(string c, Func<object> more)
        {
            var s = "";
            foreach (var sc in new[] { "screen 600 900", "screen 1280 800" })
            {
                a.ok(sc);
                s += a.get<CanvasScaler>(c).referenceResolution + "" + more?.Invoke();
            }
            return s;
        }
        a.ok("click menu/users", "click users/list/add");
        Assert.Equal("(600, 900)(1280, 800)", both("users", null));
        a.ok("click users/userprop/cancel", "click users/list/back", "click menu/companies", "click companies/list/add");
        Assert.Equal("(600, 900)(1280, 800)", both("companies", null));
        a.ok("click companies/compagnieprop/cancel", "click companies/list/back", "click menu/planning");
        // Planning uses 1280x600 as its landscape reference, while the other screens use 1280x800.
        Assert.Equal("(600, 900)(1280, 600)", both("planning", null));
        a.ok("click planning/back", "click menu/reservations", "wait 0.2", "click reservations/list/addreserve");
        var rp = a.get<reserveprops>("reservations/reserveprops");
        // The reservation form also moves its name field edges between orientations.
        Assert.Equal("(600, 900)(-310, 300)(1280, 800)(-650, 640)", both("reservations", () => (rp.rtname.offsetMax.x, rp.rtfirstname.offsetMin.x)));
        a.ok("click reservations/reserveprops/cancel", "click reservations/list/addshow", "click reservations/showprops/form/props/pickdt");
        var g = commands.find("reservations/dtpicker/arrange");
        // The date picker carries a vertical layout group in portrait and a horizontal one in
        // landscape.
        Assert.Equal("(600, 900)VerticalLayoutGroup(1280, 800)HorizontalLayoutGroup", both("reservations", () => string.Join(",", g.GetComponents<HorizontalOrVerticalLayoutGroup>().Select(x => x.GetType().Name))));
    }

    [Fact]
    public void statistics_chart_labels_are_rounded_prices()
    {
        using var a = new app();
        // With statdisplay set, loading scene 0 alone reaches a logged-in state and shows the
        // chart axis, without any UI commands.
        login.statdisplay = true;
        SceneManager.LoadScene(0);
        Engine.settle();
        Assert.Equal((1, 1), (login.loginid, login.loginowner));
        Assert.Contains("[axe: 0 $ | 25 $ | 50 $ | 75 $ | 100 $]", a.show());
        // With maxValue 50.4 the labels are quarter steps rounded to whole numbers: 12.6 becomes
        // 13, 25.2 becomes 25, 37.8 becomes 38 and 50.4 becomes 50.
        a.get<BarChart>("statistics/chart").maxValue = 50.4f;
        Assert.Equal(new[] { "0 $", "13 $", "25 $", "38 $", "50 $" }, a.get<BarChart>("statistics/chart").verticallabels());
    }

    [Fact]
    public void tab_in_a_form_moves_to_the_next_field_and_wraps()
    {
        using var a = new app();
        a.logon();
        // Tab with no field focused focuses nothing. From the pays field it wraps to the first
        // field and then moves on to the second.
        a.ok("click menu/companies", "click companies/list/add", "key Tab");
        var f = commands.find("companies/compagnieprop/props").GetComponentsInChildren<InputField>();
        Assert.DoesNotContain(f, x => x.isFocused);
        a.ok("focus companies/compagnieprop/props/pays", "key Tab");
        Assert.True(f[0].isFocused);
        a.ok("key Tab");
        Assert.True(f[1].isFocused);
    }
}
