/*
 * These xUnit tests drive the reservations show editor through a scripted app instance and check
 * widget state and the saved JSON data. Each test builds its own app with open, which logs on,
 * picks a show from the list dropdown and presses a list button. The tests then read the result
 * back in three ways: txt, opts and on read widgets; rec reads the saved show record; post sends
 * lock commands straight to the server as another login. The using declarations dispose each app
 * when its test ends, so the tests share no state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class showtests
{
    /// <summary>
    /// Each prefix ends with "/" so child names can be appended directly, and F[..^1] drops that
    /// slash to address the form object itself.
    /// </summary>
    const string F = "reservations/showprops/form/", P = F + "props/", D = "reservations/dtpicker/";

    /// <summary>
    /// The first cloned row has no suffix and later rows take "#i", so row("tvas", 1) yields F +
    /// "tvas/items/itemmodel(Clone)#1/".
    /// </summary>
    static string row(string list, int i = 0) => F + list + "/items/itemmodel(Clone)" + (i > 0 ? "#" + i : "") + "/";

    static app open(string button, int show = 0)
    {
        var a = new app();
        a.logon();
        // The dropdown is set before the button is clicked, so "editshow" opens the show at index
        // show.
        a.ok("click menu/reservations", "pick reservations/list/showdd " + show, "click reservations/list/" + button);
        return a;
    }

    /// <summary>
    /// Takes the first owner's shows, turns each into a string dictionary and returns the first
    /// whose id or showname matches the key. First throws when nothing matches, which fails the
    /// test.
    /// </summary>
    static Dictionary<string, string> rec(app a, string key) =>
        JsonDocument.Parse(a.data).RootElement.GetProperty("owners")[0].GetProperty("shows").EnumerateArray()
            .Select(e => e.Deserialize<Dictionary<string, string>>()).First(s => s["id"] == key || s["showname"] == key);

    /// <summary>
    /// Blocks on Result and returns the raw response body, which lets a test act as a second login
    /// against the lock on show id (default 2).
    /// </summary>
    static string post(app a, string cmd, int login, int id = 2) =>
        new HttpClient().PostAsync(a.url, new FormUrlEncodedContent(new Dictionary<string, string>
            { ["cmd"] = cmd, ["loginid"] = login + "", ["id"] = id + "", ["owner"] = "1" })).Result.Content.ReadAsStringAsync().Result;

    static string txt(app a, string p) => a.get<InputField>(p).text;
    /// <summary>
    /// Joins the option labels with "|" so a whole option list can be compared as one string.
    /// </summary>
    static string opts(app a, string p) => string.Join("|", a.get<Dropdown>(p).options.Select(o => o.text));
    static bool on(app a, string p) => a.get<Selectable>(p).interactable;

    [Fact]
    public void a_new_show_is_saved_with_room_company_picked_date_and_lists()
    {
        using var a = open("addshow");
        // The form's ok button stays hidden until the required fields are valid.
        Assert.False(a.shown(F + "ok"));
        a.ok($"pick {P}room 2", $"pick {P}company 1", $"type {P}showname Cyrano", $"click {P}pickdt",
            $"type {D}arrange/calendar 24/12/2027", $"type {D}arrange/time 20:30:00", $"click {D}ok",
            $"click {F}tvas/add", $"type {row("tvas")}rate 5.5", $"click {F}prices/add", $"type {row("prices")}name Plein", $"type {row("prices")}price 18",
            $"click {F}categories/add", $"type {row("categories")}name Parterre", $"type {row("categories")}capacity 100",
            $"click {F}team/add", $"pick {row("team")}people 1", $"type {row("team")}amount 50");
        Assert.Equal(("24/12/2027 20:30:00", false), (txt(a, P + "dt"), a.shown(D)));
        a.ok($"click {F}ok");
        Assert.Equal((true, false), (a.shown("reservations/list"), a.shown(F[..^1])));
        Assert.Equal("Cyrano 24/12/2027 20:30 Petite salle", a.get<Dropdown>("reservations/list/showdd").captionText.text);
        var s = rec(a, "Cyrano");
        // Dates are saved as yyyy-MM-dd HH:mm:ss while the UI shows dd/MM/yyyy. Each list row is
        // saved as colon-joined fields, with the rows joined by semicolons.
        Assert.Equal(("2", "1", "2027-12-24 20:30:00", "Plein:18:0", "5.5", "Parterre:100", "3:0:50:Régisseur:0"),
            (s["room"], s["company"], s["dt"], s["prices"], s["tva"], s["capacity"], s["peoples"]));
    }

    [Fact]
    public void editing_saves_prices_tva_team_and_categories_while_holding_the_lock()
    {
        using var a = open("editshow", 1);
        // While this app holds the lock on show 2, a lock request from login 2 is refused and
        // names login 1.
        Assert.StartsWith("*NO2 show locked by login 1", post(a, "lockshow", 2));
        a.ok($"type {P}showname Impro!", $"click {F}tvas/add", $"type {row("tvas", 1)}rate 20", $"type {row("prices")}price 16", $"pick {row("prices")}tva 1", $"pick {row("team")}mode 2", $"type {row("team")}amount 200",
            $"click {F}categories/add", $"type {row("categories", 1)}name Mezzanine", $"type {row("categories", 1)}capacity 20", $"click {F}ok");
        Assert.True(a.shown("reservations/list"));
        var s = rec(a, "2");
        Assert.Equal(("Impro!", "Plein tarif:16:1;Enfant:8:0", "5.5;20", "2:2:200:Comédien:0", "Salle:60;Mezzanine:20"),
            (s["showname"], s["prices"], s["tva"], s["peoples"], s["capacity"]));
        // Once the editor is closed with ok, the lock is free again and login 2 can take it.
        Assert.Equal("OK", post(a, "lockshow", 2));
    }

    [Fact]
    public void ok_needs_room_name_and_parsable_date_frais_and_duration()
    {
        using var a = open("addshow");
        // C# evaluates tuple elements from left to right, so each element records whether ok is
        // visible right after that step.
        bool ok(string cmd) { a.ok(cmd); return a.shown(F + "ok"); }
        // Choosing a room alone, or a room and a duration, is not enough. Adding a name makes the
        // form valid.
        Assert.Equal((false, false, true), (ok($"pick {P}room 1"), ok($"type {P}duration 90,0"), ok($"type {P}showname X")));
        // The impossible date 31/02 and the trailing "x" in frais each hide ok, and both fields
        // accept a comma as the decimal separator.
        Assert.Equal((false, true, false, true), (ok($"type {P}dt 31/02/2027 20:00:00"), ok($"type {P}dt 01/02/2027 20:00:00"), ok($"type {P}frais 1,5x"), ok($"type {P}frais 1,5")));
        // A fractional duration is rejected, a whole duration is accepted, and room index 0 counts
        // as no room.
        Assert.Equal((false, true, false), (ok($"type {P}duration 90,5"), ok($"type {P}duration 90"), ok($"pick {P}room 0")));
        // Cancelling the picker leaves the previously typed date untouched.
        a.ok($"pick {P}room 1", $"click {P}pickdt", $"type {D}arrange/calendar 24/12/2027", $"click {D}cancel");
        Assert.Equal("01/02/2027 20:00:00", txt(a, P + "dt"));
        // Here an unparsable dauteur does not hide ok, but clicking it keeps the form open and
        // saves nothing.
        a.ok($"type {P}dauteur dix", $"click {F}ok");
        Assert.True(a.shown(F[..^1]));
        Assert.DoesNotContain("\"X\"", a.data);
        a.ok($"type {P}dauteur 10,5", $"click {F}ok");
        var s = rec(a, "X");
        // Comma decimals are saved with a dot, so "1,5" becomes "1.5".
        Assert.Equal(("1.5", "10.5", "90", "2027-02-01 20:00:00"), (s["frais"], s["dauteur"], s["duree"], s["dt"]));
    }

    [Fact]
    public void a_lock_lost_to_another_login_cancels_the_editor_back_to_the_list()
    {
        using var a = open("editshow", 1);
        int n = 0;
        a.get<mainshowprops>(F[..^1]).OnCancel += () => n++;
        // Login 1 releases the lock and login 2 takes it, so the editor no longer holds it.
        Assert.Equal(("OK", "OK"), (post(a, "unlockshow", 1), post(a, "lockshow", 2)));
        a.ok("wait 9");
        // Losing the lock raises OnCancel exactly once.
        Assert.Equal((true, false, 1), (a.shown("reservations/list"), a.shown(F[..^1]), n));
    }

    [Fact]
    public void sms_go_to_unconfirmed_team_members_once_the_team_is_saved()
    {
        using var a = open("editshow");
        // With an unsaved amount change, the SMS button shows a dialog asking for validation first
        // instead of sending.
        a.ok($"type {row("team")}amount 151", $"click {F}team/sendsms");
        Assert.StartsWith("Vous devez valider", a.get<Text>("reservations/dlgcanvas/ok/text").text);
        // Typing back the saved amount, 150, clears the pending change, so sending can go ahead.
        a.ok("click reservations/dlgcanvas/ok/ok", $"type {row("team")}amount 150", $"click {F}team/sendsms");
        Assert.Equal("Envoi à Paul Durand.\nDéjà confirmé pour Julie Bernard.\n\n1 SMS à envoyer.\nContinuer ?", a.get<Text>("reservations/dlgcanvas/okcancel/text").text);
        a.ok("click reservations/dlgcanvas/okcancel/ok");
        var log = File.ReadAllText(Path.Combine(a.dir, "sms.log"));
        Assert.Equal(3, log.Split("SMS to 0612345678").Length - 1);
        Assert.Contains("Bonjour Paul", log);
        Assert.Contains("\"Le Malade imaginaire\"\nDate et heure vendredi 12 mars 2027 20:30\nLieu Grande salle", log);
        Assert.Contains("_pxyz.php?r=", log);
        Assert.False(a.shown(F + "waitsendsms"));
        // Shortening the stored phone number in the data file makes the next opening see a member
        // without a usable number.
        File.WriteAllText(a.srv.datafile, a.data.Replace("0612345678", "06"));
        a.ok($"click {F}cancel", "click reservations/list/editshow", $"click {F}team/sendsms");
        Assert.Contains("Paul Durand ne possède pas de numéro de téléphone.\nDéjà confirmé pour Julie Bernard.\n\nRien à envoyer", a.get<Text>("reservations/dlgcanvas/ok/text").text);
        a.ok("click reservations/dlgcanvas/ok/ok", $"click {F}cancel", "click reservations/list/addshow", $"click {F}team/sendsms");
        // A new show has no team, so there is no one to notify.
        Assert.Equal("Aucun équipier concerné", a.get<Text>("reservations/dlgcanvas/ok/text").text);
    }

    [Fact]
    public void a_printed_unrefunded_reservation_makes_the_show_read_only()
    {
        using var a = open("editshow");
        // Because the show has a printed reservation that is not refunded, these fields are
        // disabled, though price names stay editable.
        Assert.DoesNotContain(true, new[] { P + "room", P + "company", P + "showname", P + "dt", row("prices") + "price", row("prices") + "tva", row("tvas") + "rate" }.Select(p => on(a, p)));
        Assert.True(on(a, row("prices") + "name"));
        Assert.Equal((false, false), (a.shown(row("prices") + "delete"), a.shown(row("tvas") + "delete")));
        int n = 0;
        a.get<mainshowprops>(F[..^1]).OnCancel += () => n++;
        a.ok($"click {F}cancel");
        Assert.Equal(1, n);
        a.ok("click reservations/list/back");
        // Stamping a refund date on the reservation lifts the restriction the next time the editor
        // opens.
        File.WriteAllText(a.srv.datafile, a.data.Replace("\"refunded\": \"\"", "\"refunded\": \"2026-12-02 10:00:00\""));
        a.ok("click menu/reservations", "click reservations/list/editshow");
        Assert.Equal((true, true, true), (on(a, P + "room"), on(a, row("prices") + "price"), a.shown(row("tvas") + "delete")));
    }

    [Fact]
    public void prices_clamp_rates_and_add_or_delete_keeping_typed_rows()
    {
        using var a = open("editshow", 1);
        var pl = a.get<priceslist>(F + "prices");
        // B's tva index 7 is beyond the two rates, so it clamps to the last index, 1. The bare "C"
        // is filled in as price 0 and tva 0.
        pl.publishprices("A:10:1;B:5:7;C", "5.5;20");
        Engine.settle();
        Assert.Equal(("A:10:1;B:5:1;C:0:0", "20"), (pl.getuis(), a.get<Dropdown>(row("prices", 1) + "tva").captionText.text));
        // After a row is added and row 0 deleted, the text typed into the surviving rows is kept.
        a.ok($"type {row("prices", 2)}name D", $"click {F}prices/add", $"click {row("prices")}delete");
        Assert.Equal("B:5:1;D:0:0;:0:0", pl.getuis());
        // Deleting an index beyond the rows is ignored.
        pl.delete(3);
        Assert.Equal("B:5:1;D:0:0;:0:0", pl.getuis());
        // A null publish empties the list, so the following add leaves a single blank row.
        pl.publishprices(null, null);
        pl.onadd();
        Assert.Equal(":0:0", pl.getuis());
    }

    [Fact]
    public void tva_changes_republish_the_prices_keeping_what_was_typed()
    {
        using var a = open("editshow", 1);
        var (tl, pl, n) = (a.get<tvaslist>(F + "tvas"), a.get<priceslist>(F + "prices"), 0);
        tl.OnTvasChange += _ => n++;
        a.ok($"click {F}tvas/add");
        // The added rate row starts at 0 and is offered at once to the prices' tva dropdown.
        Assert.Equal(("5.5|0", 1), (opts(a, row("prices") + "tva"), n));
        // Typing the same rate twice fires the change event only once, which leaves n at 2.
        a.ok($"type {row("prices")}price 16", $"type {row("tvas", 1)}rate 20", $"type {row("tvas", 1)}rate 20");
        Assert.Equal(("5.5;20", 2), (tl.saves, n));
        Assert.Equal("5.5|20", opts(a, row("prices") + "tva"));
        Assert.Equal("Plein tarif:16:0;Enfant:8:0", pl.getuis());
        a.ok($"pick {row("prices")}tva 1", $"click {row("tvas")}delete");
        // Deleting an index beyond the rates is ignored.
        tl.delete(5);
        Assert.Equal(("20", "20"), (tl.saves, opts(a, row("prices") + "tva")));
    }

    [Fact]
    public void categories_skip_bad_entries_and_add_or_delete_keeping_typed_rows()
    {
        using var a = open("editshow", 1);
        var c = a.get<catandcapslist>(F + "categories");
        // Entries without a name:capacity form are dropped, and the content height follows the
        // remaining two rows.
        c.publish("A:10;bad;B:5");
        Engine.settle();
        Assert.Equal(("A:10;B:5", 120f), (c.getuis(), c.contentrc.sizeDelta.y));
        a.ok($"type {row("categories")}capacity 150", $"click {row("categories", 1)}delete", $"click {F}categories/add");
        // The out-of-range delete and, unlike on the prices list, the null publish both leave the
        // typed rows as they are.
        c.delete(9);
        c.publish(null);
        Assert.Equal("A:150;:0", c.getuis());
    }

    [Fact]
    public void team_round_trips_and_modes_3_and_4_force_a_locked_zero()
    {
        using var a = open("editshow");
        var t = a.get<teamlist>(F + "team");
        Assert.Equal(("2:0:150:Comédien:0;3:0:100:Régisseur:1", "2:0:150:Comédien:0;3:0:100:Régisseur:1"), (t.saves, t.getuis()));
        // Modes 3 and 4 set the amount to 0 and lock its field.
        a.ok($"pick {row("team")}mode 3");
        Assert.Equal(("0", false), (txt(a, row("team") + "amount"), on(a, row("team") + "amount")));
        // The locked field refuses typed input.
        Assert.StartsWith("refusé", a.run($"type {row("team")}amount 5"));
        a.ok($"pick {row("team")}mode 1", $"type {row("team")}amount 12", $"pick {row("team")}mode 4");
        Assert.Equal(("2:4:0:Comédien:0;3:0:100:Régisseur:1", false), (t.saves, on(a, row("team") + "amount")));
        // Row 0 takes person 1 and the confirmed tick, then row 1 is deleted, which leaves the
        // single row "3:4:0:Régisseur:1".
        a.ok($"pick {row("team")}people 1", $"tick {row("team")}ok on", $"click {row("team", 1)}delete");
        t.delete(4);
        Assert.Equal("3:4:0:Régisseur:1", t.saves);
        // After the user's status changes, the republished rows keep the roles they were given.
        t.cloud.p_users[2].status = "ACTOR;REGIS";
        t.publishpeoples("3:2:40:Régisseur:0;2:0:9:Comédien:1");
        Engine.settle();
        Assert.Equal("3:2:40:Régisseur:0;2:0:9:Comédien:1", t.getuis());
        // Picking person 0 in row 0 replaces both its person id and its role text.
        a.ok($"pick {row("team")}people 0");
        Assert.Equal("2:2:40:Comédien:0;2:0:9:Comédien:1", t.saves);
    }
}
