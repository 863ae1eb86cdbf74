/*
 * Exercises the reservations screen: the list per show, adding and editing with quantity rows and
 * totals, delete and refund confirmations, ticket printing, quantity bounds and which row buttons
 * appear. open sets printer preferences and applies put edits before login, so the first fetch
 * already sees them, then opens the screen. Rows and quantity lines are addressed by clone name,
 * the first one bare and later ones suffixed #i. Server state is read back through val, which
 * returns null once a reservation is gone. Printing tests start a local ticket printer on port
 * 9100 and stop it in finally, so a failed assertion does not leave the port bound.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using QRCoder;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class reservationtests
{
    /// <summary>
    /// Path prefixes for the list, the reservation form and its dialog canvas.
    /// </summary>
    const string L = "reservations/list/", R = "reservations/reserveprops/", D = "reservations/dlgcanvas/";

    static string row(int i) => L + "items/itemmodel(Clone)" + (i > 0 ? "#" + i : "") + "/";
    static string qty(int i) => R + "container/items/itemmodel(Clone)" + (i > 0 ? "#" + i : "") + "/";
    static string tx(app a, string p) => a.get<TMP_Text>(p).text;
    static string num(app a, int i) => a.get<InputField>(qty(i) + "number").text;

    static app open(params (string id, string k, string v)[] set)
    {
        var a = new app();
        PlayerPrefs.SetInt("printermode", 0);
        PlayerPrefs.SetString("printeripaddress", "127.0.0.1");
        foreach (var s in set) put(a, s.id, s.k, s.v);
        a.logon();
        a.ok("click menu/reservations");
        return a;
    }

    /// <summary>
    /// Finds a reservation of the first owner by id, or returns null.
    /// </summary>
    static JsonNode res(JsonNode d, string id) => d["owners"][0]["reserves"].AsArray().FirstOrDefault(x => (string)x["id"] == id);
    static string val(app a, string id, string k) => (string)res(JsonNode.Parse(a.data), id)?[k];
    static void put(app a, string id, string k, string v)
    {
        var d = JsonNode.Parse(a.data);
        res(d, id)[k] = v;
        File.WriteAllText(a.srv.datafile, d.ToJsonString());
    }

    /// <summary>
    /// Renders s as a small ASCII QR code at low error correction. Tests look for this exact text
    /// inside a printed job.
    /// </summary>
    static string qr(string s)
    {
        using var g = new QRCodeGenerator();
        using var d = g.CreateQrCode(s, QRCodeGenerator.ECCLevel.L);
        using var q = new AsciiQRCode(d);
        return q.GetGraphicSmall();
    }

    [Fact]
    public void the_list_shows_the_reservations_of_the_chosen_show()
    {
        using var a = open();
        // The default show lists two reservations. Picking entry 1 switches to a show with just
        // one.
        Assert.Equal(("Claire", "2 Plein tarif, 1 Réduit", "Hugo", false), (tx(a, row(0) + "firstname"), tx(a, row(0) + "place"), tx(a, row(1) + "firstname"), a.shown(row(2).TrimEnd('/'))));
        a.ok("pick " + L + "showdd 1");
        Assert.Equal(("Emma", "2 Plein tarif", true, false), (tx(a, row(0) + "firstname"), tx(a, row(0) + "place"), a.shown(row(1).TrimEnd('/')), a.shown(row(2).TrimEnd('/'))));
    }

    [Fact]
    public void a_reservation_is_added_with_its_quantities_and_total()
    {
        using var a = open();
        a.ok("click " + L + "addreserve", "type " + R + "lastname Petit", "type " + R + "firstname Léa", "type " + R + "email lea@mail.example",
            "click " + qty(0) + "plus", "click " + qty(0) + "plus", "type " + qty(1) + "number 3");
        // Worked totals: two clicks on plus give 2 × 20€ = 40€, and typing 3 gives 3 × 12€ = 36€,
        // so the form shows 76€ for 5 items.
        Assert.Equal(("40€", "36€", "Contenu: 76€ (5 éléments)"), (tx(a, qty(0) + "total"), tx(a, qty(1) + "total"), tx(a, R + "total")));
        a.ok("click " + R + "ok");
        // The new reservation gets id 100, its types are stored as type:count pairs joined by
        // semicolons, and printed is empty.
        Assert.Equal(("1", "Léa", "0:2;1:3", "", "lea@mail.example"), (val(a, "100", "showid"), val(a, "100", "firstname"), val(a, "100", "types"), val(a, "100", "printed"), val(a, "100", "email")));
        Assert.Equal(("Léa", "2 Plein tarif, 3 Réduit"), (tx(a, row(2) + "firstname"), tx(a, row(2) + "place")));
    }

    [Fact]
    public void editing_keeps_printed_only_while_the_content_is_unchanged()
    {
        // The stored types hold an x entry and a reversed order, yet the form reads 2 and 1, and
        // saving rewrites them as 0:2;1:1.
        using var a = open(("2", "types", "1:1;x;0:2"));
        a.ok("click " + row(1) + "edit");
        // 2 × 20€ + 1 × 12€ = 52€.
        Assert.Equal(("2", "1", "Contenu: 52€ (3 éléments)"), (num(a, 0), num(a, 1), tx(a, R + "total")));
        a.ok("type " + R + "firstname Hugues", "click " + R + "ok");
        // Changing only the name keeps the printed date.
        Assert.Equal(("Hugues", "0:2;1:1", "2026-12-01 18:00:00"), (val(a, "2", "firstname"), val(a, "2", "types"), val(a, "2", "printed")));
        // Cancel drops the typed name, so reopening shows the saved value.
        a.ok("click " + row(1) + "edit", "type " + R + "firstname X", "click " + R + "cancel", "click " + row(1) + "edit");
        Assert.Equal("Hugues", a.get<InputField>(R + "firstname").text);
        // Lowering a quantity clears printed, and the delete button appears again.
        a.ok("click " + qty(1) + "moins", "click " + R + "ok");
        Assert.Equal(("0:2", ""), (val(a, "2", "types"), val(a, "2", "printed")));
        Assert.True(a.shown(row(1) + "delete"));
    }

    [Fact]
    public void delete_asks_first_and_is_refused_once_printed()
    {
        using var a = open();
        a.ok("click " + row(0) + "delete");
        Assert.Contains("supprimer", a.get<Text>(D + "okcancel/text").text);
        a.ok("click " + D + "okcancel/annuler");
        Assert.Equal("Claire", val(a, "1", "firstname"));
        a.ok("click " + row(0) + "delete", "click " + D + "okcancel/ok");
        Assert.Null(val(a, "1", "id"));
        Assert.Equal(("Hugo", false), (tx(a, row(0) + "firstname"), a.shown(row(1).TrimEnd('/'))));
        // The remaining row is printed, so its delete button is hidden and the harness refuses the
        // click.
        Assert.StartsWith("refusé", a.run("click " + row(0) + "delete"));
        a.ok("pick " + L + "showdd 1");
        // The reservation is marked printed only on the server while the list still offers delete.
        // The server refusal then shows in the error box, and the refreshed row shows printed.
        put(a, "3", "printed", "2026-12-02 10:00:00");
        a.ok("click " + row(0) + "delete", "click " + D + "okcancel/ok");
        Assert.Contains("*NO4", a.get<Text>(D + "err/text").text);
        Assert.Equal(("3", true, false), (val(a, "3", "id"), a.shown(row(0) + "printed"), a.shown(row(0) + "delete")));
    }

    [Fact]
    public void refund_after_confirmation_marks_the_reservation()
    {
        using var a = open();
        // Cancelling leaves refunded empty. Confirming sets it and swaps the refund button for the
        // refunded mark.
        a.ok("click " + row(1) + "refund", "click " + D + "okcancel/annuler");
        Assert.Equal("", val(a, "2", "refunded"));
        a.ok("click " + row(1) + "refund", "click " + D + "okcancel/ok");
        Assert.NotEqual("", val(a, "2", "refunded"));
        Assert.Equal(("Hugo", true, false), (tx(a, row(1) + "firstname"), a.shown(row(1) + "refunded"), a.shown(row(1) + "refund")));
    }

    [Fact]
    public void print_sends_one_ticket_per_seat_and_marks_it_printed()
    {
        var p = ticketprinter.start(9100);
        try
        {
            using var a = open();
            a.ok("click " + row(0) + "print");
            // Three seats, two full-price and one reduced, give three jobs. Each job carries a QR
            // code of reservation id and seat number counted from 1, and the third job is the
            // reduced fare.
            Assert.True(p.waitjobs(3, 5000));
            var j = p.jobs();
            Assert.StartsWith("Le Malade imaginaire\nvendredi 12 mars 2027 20:30\nSalle : Grande salle\nTarif : Plein tarif 20€\nRéservation n°1 : Claire Moreau\nPlacement libre\n", j[0]);
            Assert.Equal(3, j.Count);
            for (int i = 0; i < 3; i++)
                Assert.True(j[i].Contains("n°1 : Claire") && j[i].Contains(qr("1:" + (i + 1))), j[i]);
            Assert.Contains("Tarif : Réduit 12€", j[2]);
            Assert.NotEqual("", val(a, "1", "printed"));
            Assert.Equal((true, false), (a.shown(row(0) + "printed"), a.shown(row(0) + "delete")));
        }
        finally { p.stop(); }
    }

    [Fact]
    public void print_and_pay_saves_then_prints_the_new_reservation()
    {
        var p = ticketprinter.start(9100);
        try
        {
            using var a = open();
            // printandpay saves first, so the ticket carries the new id 100 and the QR code 100:1.
            a.ok("click " + L + "addreserve", "type " + R + "lastname Petit", "click " + qty(1) + "plus", "click " + R + "printandpay");
            Assert.True(p.waitjobs(1, 5000));
            Assert.Contains("Réservation n°100 : ", p.jobs().Single());
            Assert.Contains(qr("100:1"), p.jobs()[0]);
            Assert.Equal(("1:1", true), (val(a, "100", "types"), val(a, "100", "printed") != ""));
        }
        finally { p.stop(); }
    }

    [Fact]
    public void a_down_printer_marks_nothing_and_mode_1_marks_without_sending()
    {
        using var a = open();
        // With nothing listening on 9100, printing fails and printed stays empty.
        a.ok("click " + row(0) + "print");
        Assert.Contains("imprimante", a.get<Text>(D + "err/text").text);
        Assert.Equal((true, ""), (a.shown(D + "err"), val(a, "1", "printed")));
        a.ok("click " + D + "err/ok");
        PlayerPrefs.SetInt("printermode", 1);
        var p = ticketprinter.start(9100);
        try
        {
            // In mode 1 printed is set, but no job reaches the printer within 300 ms.
            a.ok("click " + row(0) + "print");
            Assert.NotEqual("", val(a, "1", "printed"));
            Assert.False(p.waitjobs(1, 300));
        }
        finally { p.stop(); }
    }

    [Fact]
    public void quantity_buttons_and_typed_numbers_stay_in_bounds()
    {
        using var a = open();
        // Minus at 0 keeps the quantity at 0.
        a.ok("click " + L + "addreserve", "click " + qty(0) + "moins");
        Assert.Equal("0", num(a, 0));
        a.ok("type " + qty(0) + "number 97", "click " + qty(0) + "plus", "click " + qty(0) + "plus");
        Assert.Equal(("98", "1960€"), (num(a, 0), tx(a, qty(0) + "total")));
        // Typing 150 is capped at 99, giving 99 × 20€ = 1980€.
        a.ok("type " + qty(0) + "number 150");
        Assert.Equal(("99", "1980€", "Contenu: 1980€ (99 éléments)"), (num(a, 0), tx(a, qty(0) + "total"), tx(a, R + "total")));
        // Non-numeric text counts as 0, so one plus gives 1.
        a.ok("type " + qty(1) + "number abc", "click " + qty(1) + "plus");
        Assert.Equal("1", num(a, 1));
    }

    [Fact]
    public void row_buttons_follow_printed_and_refunded()
    {
        using var a = open(("3", "refunded", "2026-12-03 10:00:00"), ("4", "refunded", "2026-12-03 10:00:00"), ("4", "printed", "2026-12-02 10:00:00"));
        // b writes each row's six buttons as their first letter when shown, or - when hidden.
        string b(int r) => string.Concat(new[] { "edit", "print", "delete", "refund", "printed", "refunded" }.Select(x => a.shown(row(r) + x) ? x[0] : '-'));
        // An unprinted row offers edit, print and delete. A printed row offers edit, print and
        // refund and shows printed.
        Assert.Equal(("epd---", "ep-rp-"), (b(0), b(1)));
        a.ok("pick " + L + "showdd 1");
        // Refunded rows lose edit and print. A refunded, printed row shows only the two marks.
        Assert.Equal(("--d--r", "----pr"), (b(0), b(1)));
    }
}
