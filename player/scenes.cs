// The host's part: the scenes 0 to 11 built in code, holding only the objects that the scripts' fields and
// events need, wired as the scenes would be. Row models are inactive and carry their list's reference.
using AwesomeCharts;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using static widgets;

public static class scenes
{
    /// <summary>
    /// Builders are keyed by the scene number that LoadScene uses; numbers 7 and 9 get no builder
    /// here.
    /// </summary>
    public static void register()
    {
        Engine.builders[0] = login;
        Engine.builders[1] = menu;
        Engine.builders[2] = reservations;
        Engine.builders[3] = users;
        Engine.builders[4] = planning;
        Engine.builders[5] = overlay;
        Engine.builders[6] = statistics;
        Engine.builders[8] = tools;
        Engine.builders[10] = debug;
        Engine.builders[11] = companies;
    }

    static void login()
    {
        // The canvas scaler and zoom are not needed on this screen.
        var root = canvas("login", out _, out _);
        var l = root.AddComponent<global::login>();
        l.cloud = cloud(root);
        // The wait icon starts hidden, and pcloud shows it while a channel-1 request sent with the
        // wait flag is in flight.
        l.cloud.waiticon = go("waiticon", root, false);
        l.cloud.waiticon.AddComponent<rotatewaiticon>();
        l.id = input("id", root, l.onidchange);
        l.password = input("password", root, l.onpasswordchange);
        // With this type set, show prints stars instead of the typed password.
        l.password.inputType = InputField.InputType.Password;
        button("showpassword", root, l.onvisiblepassword);
        // The remember-me toggle and the login button start hidden, so show does not list them
        // until the login script activates them.
        l.remembermetoggle = toggle("rememberme", root, null, false);
        l.loginbutton = button("loginbutton", root, l.onlogin, false);
        l.badcredential = text("badcredential", root, "Identifiant ou mot de passe incorrect").gameObject;
        l.badconnection = text("badconnection", root, "Connexion au serveur impossible").gameObject;
        // Both error messages are deactivated after their text is set, so they stay hidden until
        // the login script shows them.
        l.badcredential.SetActive(false);
        l.badconnection.SetActive(false);
        l.waitpanel = go("waitpanel", root, false);
        // Index 0 is "production" and 1 is "debug"; the caption starts on the first option.
        l.servermodedd = tmpdropdown("servermodedd", root, l.onserverconnectionchange, "production", "debug");
    }

    static void menu()
    {
        var root = canvas("menu", out _, out _);
        var m = root.AddComponent<mainmenu>();
        // Each menu button is kept as a GameObject, so mainmenu can show or hide it.
        m.reservbutton = button("reservations", root, m.onreservations).gameObject;
        m.planbutton = button("planning", root, m.onplaning).gameObject;
        m.userbutton = button("users", root, m.onusers).gameObject;
        m.companiesbutton = button("companies", root, m.oncompanies).gameObject;
        m.statsbutton = button("stats", root, m.onstats).gameObject;
        m.stats2button = button("stats2", root, m.onstats2).gameObject;
        m.maintbutton = button("tools", root, m.ontools).gameObject;
        m.scanbutton = button("scan", root, m.onscan).gameObject;
        button("home", root, m.onhome);
        button("setup", root, m.onsetup);
        // The setup panel starts hidden, and with it the printer mode list, the IP label and the
        // IP field inside it.
        m.setuppanel = go("setuppanel", root, false);
        m.printermode = tmpdropdown("printermode", m.setuppanel, m.onupdatemode, "Imprimante réseau", "Pas d'imprimante");
        m.ipadrtext = text("ipadrtext", m.setuppanel, "Adresse IP de l'imprimante").gameObject;
        m.printeripaddressif = input("printeripaddress", m.setuppanel, m.onupdateip);
        m.ipadrif = m.printeripaddressif.gameObject;
        button("close", m.setuppanel, m.onclosesetup);
    }

    static void reservations()
    {
        // The reservations screen holds a visible list panel and three hidden areas: the
        // reservation form, the show form and the date-time picker. The canvas scaler and zoom go
        // to both forms.
        var root = canvas("reservations", out var cs, out var tz);
        var rl = root.AddComponent<reservelist>();
        rl.cloud = cloud(root);
        rl.dlg = dialog(root);
        rl.listpanel = go("list", root);
        rl.showdd = dropdown("showdd", rl.listpanel, rl.onshowchange);
        rl.addreservebutton = button("addreserve", rl.listpanel, rl.onaddreserve).gameObject;
        rl.editshowbutton = button("editshow", rl.listpanel, rl.oneditshow).gameObject;
        button("addshow", rl.listpanel, rl.onaddshow);
        button("back", rl.listpanel, rl.onback);
        // Rows are placed under "items"; contentrc is the same transform.
        rl.itemsparent = go("items", rl.listpanel);
        rl.contentrc = (RectTransform)rl.itemsparent.transform;
        // The row model is inactive, so show does not list it; its buttons are bound to this
        // model's own itemrefs methods.
        rl.itemmodel = go("itemmodel", rl.listpanel, false);
        var ir = rl.itemmodel.AddComponent<itemrefs>();
        ir.rl = rl;
        ir.firstname = tmp("firstname", rl.itemmodel);
        ir.lastname = tmp("lastname", rl.itemmodel);
        ir.place = tmp("place", rl.itemmodel);
        ir.printedindicator = add<Image>("printed", rl.itemmodel);
        ir.scannedindicator = add<Image>("scanned", rl.itemmodel);
        ir.refundedindicator = add<Image>("refunded", rl.itemmodel);
        ir.editbutton = button("edit", rl.itemmodel, ir.onedit).gameObject;
        ir.printandpaybutton = button("print", rl.itemmodel, ir.onprint).gameObject;
        ir.deletebutton = button("delete", rl.itemmodel, ir.ondelete).gameObject;
        ir.refundbutton = button("refund", rl.itemmodel, ir.onrefund).gameObject;

        rl.reservepropsobj = go("reserveprops", root, false);
        // The reservation form shares the canvas scaler and zoom with the show form.
        var rp = rl.rp = rl.reservepropsobj.AddComponent<reserveprops>();
        (rp.cs, rp.tz) = (cs, tz);
        rp.lastname = input("lastname", rl.reservepropsobj);
        rp.rtfirstnametxt = (RectTransform)text("firstnametxt", rl.reservepropsobj, "Prénom").transform;
        rp.firstname = input("firstname", rl.reservepropsobj);
        rp.email = input("email", rl.reservepropsobj);
        rp.rtphonetxt = (RectTransform)text("phonetxt", rl.reservepropsobj, "Téléphone").transform;
        rp.phone = input("phone", rl.reservepropsobj);
        rp.comment = input("comment", rl.reservepropsobj);
        (rp.rtname, rp.rtfirstname, rp.rtemail, rp.rtphone) = ((RectTransform)rp.lastname.transform, (RectTransform)rp.firstname.transform, (RectTransform)rp.email.transform, (RectTransform)rp.phone.transform);
        rp.container = go("container", rl.reservepropsobj);
        // This list is its own items parent and content rect; its row model sits hidden under the
        // form, not under the list.
        var ril = rp.ril = add<reserveitemslist>("items", rp.container);
        (ril.cloud, ril.rp) = (rl.cloud, rp);
        ril.itemsparent = ril.gameObject;
        ril.contentrc = (RectTransform)ril.transform;
        ril.itemmodel = go("itemmodel", rl.reservepropsobj, false);
        var ri = ril.itemmodel.AddComponent<reseveitemref>();
        ri.background = ril.itemmodel.AddComponent<Image>();
        ri.name = tmp("name", ril.itemmodel);
        button("moins", ril.itemmodel, ri.ondec);
        ri.ifnumber = input("number", ril.itemmodel, ri.onnumberchange);
        button("plus", ril.itemmodel, ri.oninc);
        ri.total = tmp("total", ril.itemmodel);
        // Two objects are named "total": one in the row model and one directly under the form.
        // Only their paths tell them apart.
        rp.totalinfos = tmp("total", rl.reservepropsobj);
        button("ok", rl.reservepropsobj, rp.onok);
        button("printandpay", rl.reservepropsobj, rp.onokprintandpay);
        button("cancel", rl.reservepropsobj, rp.oncancel);

        rl.showpropsparent = go("showprops", root, false);
        rl.showpropsobj = go("form", rl.showpropsparent);
        var msp = rl.msp = rl.showpropsobj.AddComponent<mainshowprops>();
        (msp.cloud, msp.dlg, msp.cs, msp.tz, msp.reservationsobj) = (rl.cloud, rl.dlg, cs, tz, rl.listpanel);
        var f = msp.showpropobj = go("props", rl.showpropsobj);
        // The room list calls onchange(0) and the company list calls onchange(1).
        msp.roomdd = dropdown("room", f, () => msp.onchange(0));
        msp.companydd = dropdown("company", f, () => msp.onchange(1));
        msp.showname = input("showname", f);
        msp.dt = input("dt", f);
        button("pickdt", f, msp.onopendatetimepicker);
        msp.duration = input("duration", f);
        msp.dauteur = input("dauteur", f);
        msp.frais = input("frais", f);
        msp.shortdesc = input("shortdesc", f);
        msp.longdesc = input("longdesc", f);
        msp.infosfortickets = input("infosfortickets", f);

        msp.tl = add<tvaslist>("tvas", rl.showpropsobj);
        // The add button sits on the list object itself, next to its items and row model.
        msp.addtvaprcbutton = button("add", msp.tl.gameObject, msp.tl.onadd).gameObject;
        (msp.tl.itemsparent, msp.tl.itemmodel) = (go("items", msp.tl.gameObject), go("itemmodel", msp.tl.gameObject, false));
        msp.tl.contentrc = (RectTransform)msp.tl.itemsparent.transform;
        var tr = msp.tl.itemmodel.AddComponent<tvaitemref>();
        tr.tl = msp.tl;
        // onvalchange is wired to end of edit, not to each change.
        tr.ifatva = input("rate", tr.gameObject, null, tr.onvalchange);
        tr.deletebutton = button("delete", tr.gameObject, tr.ondelete).gameObject;

        msp.pl = add<priceslist>("prices", rl.showpropsobj);
        button("add", msp.pl.gameObject, msp.pl.onadd);
        (msp.pl.itemsparent, msp.pl.itemmodel) = (go("items", msp.pl.gameObject), go("itemmodel", msp.pl.gameObject, false));
        msp.pl.contentrc = (RectTransform)msp.pl.itemsparent.transform;
        var pr = msp.pl.itemmodel.AddComponent<priceitemref>();
        pr.pl = msp.pl;
        pr.ifname = input("name", pr.gameObject);
        pr.ifprice = input("price", pr.gameObject);
        pr.ddtva = dropdown("tva", pr.gameObject);
        pr.deletebutton = button("delete", pr.gameObject, pr.ondelete).gameObject;

        msp.tlist = add<teamlist>("team", rl.showpropsobj);
        msp.tlist.cloud = rl.cloud;
        button("add", msp.tlist.gameObject, msp.tlist.onadd);
        (msp.tlist.itemsparent, msp.tlist.itemmodel) = (go("items", msp.tlist.gameObject), go("itemmodel", msp.tlist.gameObject, false));
        msp.tlist.contentrc = (RectTransform)msp.tlist.itemsparent.transform;
        var te = msp.tlist.itemmodel.AddComponent<teamref>();
        te.tlist = msp.tlist;
        // The people list has two listeners, onuserselect and then onchange, added in that order.
        te.ddpeople = dropdown("people", te.gameObject, te.onuserselect);
        te.ddpeople.onValueChanged.AddListener(te.onchange);
        // Mode indices run from 0 "Cachet" to 4 "Invitation"; a change calls refresh.
        te.ddmode = dropdown("mode", te.gameObject, te.refresh, "Cachet", "Pourcentage", "Forfait", "Bénévole", "Invitation");
        // The amount field calls onchange only when editing ends.
        te.ifvalue = input("amount", te.gameObject, null, te.onchange);
        te.ddfunction = dropdown("function", te.gameObject, te.onchange);
        te.tgok = toggle("ok", te.gameObject, te.onchange);
        button("delete", te.gameObject, te.ondelete);
        msp.sendsmstoteambutton = button("sendsms", msp.tlist.gameObject, msp.sendsmstoteam).gameObject;

        msp.cacl = add<catandcapslist>("categories", rl.showpropsobj);
        button("add", msp.cacl.gameObject, msp.cacl.onadd);
        (msp.cacl.itemsparent, msp.cacl.itemmodel) = (go("items", msp.cacl.gameObject), go("itemmodel", msp.cacl.gameObject, false));
        msp.cacl.contentrc = (RectTransform)msp.cacl.itemsparent.transform;
        var cr = msp.cacl.itemmodel.AddComponent<catandcapitemref>();
        cr.cacl = msp.cacl;
        cr.ifname = input("name", cr.gameObject);
        cr.ifcapacity = input("capacity", cr.gameObject);
        button("delete", cr.gameObject, cr.ondelete);

        msp.okbutton = button("ok", rl.showpropsobj, msp.onok).gameObject;
        button("cancel", rl.showpropsobj, msp.oncancel);
        // The SMS wait text is created active inside the hidden form.
        msp.waitsendsmspanel = text("waitsendsms", rl.showpropsobj, "Envoi des SMS...").gameObject;
        // The picker starts hidden under the canvas with a default Style; its calendar and time
        // widgets sit side by side in a horizontal layout.
        msp.dtpicker = add<dtpicker>("dtpicker", root, false);
        msp.dtpicker.style = new UIWidgets.Styles.Style();
        msp.dtpicker.arrange = go("arrange", msp.dtpicker.gameObject);
        msp.dtpicker.arrange.AddComponent<HorizontalLayoutGroup>();
        msp.dtpicker.cal = add<UIWidgets.Calendar>("calendar", msp.dtpicker.arrange);
        msp.dtpicker.t24 = add<Time24>("time", msp.dtpicker.arrange);
        button("ok", msp.dtpicker.gameObject, msp.dtpicker.onok);
        // The picker's cancel button calls okcancel.
        button("cancel", msp.dtpicker.gameObject, msp.dtpicker.okcancel);
    }

    static void users()
    {
        // The users screen holds a visible list and a hidden user form, which share the cloud,
        // dialog, scaler and zoom.
        var root = canvas("users", out var cs, out var tz);
        var mp = root.AddComponent<mainpeople>();
        mp.cloud = cloud(root);
        mp.dlg = dialog(root);
        mp.users = go("list", root);
        // The arrow sprites are named, so show prints "[image up]" or "[image down]" once a header
        // shows one.
        mp.uparrow = new Sprite { name = "up" };
        mp.downarrow = new Sprite { name = "down" };
        mp.sortfirstname = add<Image>("sortfirstname", mp.users);
        // Each sort header is an image with a button added to it, so "click" works on it.
        mp.sortfirstname.gameObject.AddComponent<Button>().onClick.AddListener(mp.sortonfirstname);
        mp.sortlastname = add<Image>("sortlastname", mp.users);
        mp.sortlastname.gameObject.AddComponent<Button>().onClick.AddListener(mp.sortonlastname);
        button("add", mp.users, mp.add);
        button("back", mp.users, mp.onback);
        mp.itemsparent = go("items", mp.users);
        mp.contentrc = (RectTransform)mp.itemsparent.transform;
        mp.itemmodel = go("itemmodel", mp.users, false);
        var r = mp.itemmodel.AddComponent<userlistref>();
        r.mp = mp;
        r.firstname = tmp("firstname", mp.itemmodel);
        r.lastname = tmp("lastname", mp.itemmodel);
        r.infos = tmp("infos", mp.itemmodel);
        button("edit", mp.itemmodel, r.onedit);
        button("clone", mp.itemmodel, r.onclone);
        button("delete", mp.itemmodel, r.ondelete);

        mp.userprop = go("userprop", root, false);
        var up = mp.userprop.AddComponent<userprops>();
        (up.cloud, up.dlg, up.cs, up.tz, up.userprop, up.users) = (mp.cloud, mp.dlg, cs, tz, mp.userprop, mp.users);
        up.propsobj = go("props", mp.userprop);
        up.firstname = input("firstname", up.propsobj);
        up.lastname = input("lastname", up.propsobj);
        up.email = input("email", up.propsobj);
        up.phone = input("phone", up.propsobj);
        up.postaladdr = input("postaladdr", up.propsobj);
        up.pw = input("pw", up.propsobj);
        up.status = add<status>("status", mp.userprop);
        // One toggle per status code, named by the code, with no listener, all under the status
        // object.
        foreach (var code in new[] { "ALL", "RRESA", "SRESA", "ARESA", "XRESA", "ASHOW", "XSHOW", "STATS", "STATS2", "ACTOR", "REGIS", "AUTHOR", "DIRECTOR" })
            toggle(code, up.status.gameObject);
        up.okbutton = button("ok", mp.userprop, up.onok).gameObject;
        button("cancel", mp.userprop, up.oncancel);
        up.sendinvitationsmsbutton = button("sendsms", mp.userprop, up.sendsmsinvitation).gameObject;
    }

    static void companies()
    {
        // Built like the users screen: a sortable list and a hidden form that shares its services.
        var root = canvas("companies", out var cs, out var tz);
        var mc = root.AddComponent<maincompagnies>();
        mc.cloud = cloud(root);
        mc.dlg = dialog(root);
        mc.compagnies = go("list", root);
        mc.uparrow = new Sprite { name = "up" };
        mc.downarrow = new Sprite { name = "down" };
        mc.sortname = add<Image>("sortname", mc.compagnies);
        mc.sortname.gameObject.AddComponent<Button>().onClick.AddListener(mc.sortonname);
        mc.sortresponsable = add<Image>("sortresponsable", mc.compagnies);
        mc.sortresponsable.gameObject.AddComponent<Button>().onClick.AddListener(mc.sortonresponsable);
        button("add", mc.compagnies, mc.add);
        button("back", mc.compagnies, mc.onback);
        mc.itemsparent = go("items", mc.compagnies);
        mc.contentrc = (RectTransform)mc.itemsparent.transform;
        mc.itemmodel = go("itemmodel", mc.compagnies, false);
        var r = mc.itemmodel.AddComponent<compagnielistref>();
        r.mc = mc;
        r.name = tmp("name", mc.itemmodel);
        r.responsable = tmp("responsable", mc.itemmodel);
        r.infos = tmp("infos", mc.itemmodel);
        button("edit", mc.itemmodel, r.onedit);
        button("clone", mc.itemmodel, r.onclone);
        button("delete", mc.itemmodel, r.ondelete);

        mc.compagnieprop = go("compagnieprop", root, false);
        var cp = mc.compagnieprop.AddComponent<compagnieprops>();
        (cp.cloud, cp.dlg, cp.cs, cp.tz, cp.compagnieprop, cp.compagnies) = (mc.cloud, mc.dlg, cs, tz, mc.compagnieprop, mc.compagnies);
        cp.propsobj = go("props", mc.compagnieprop);
        cp.name = input("name", cp.propsobj);
        cp.responsable = input("responsable", cp.propsobj);
        cp.email = input("email", cp.propsobj);
        cp.phone = input("phone", cp.propsobj);
        cp.postaladdr = input("postaladdr", cp.propsobj);
        cp.ville = input("ville", cp.propsobj);
        cp.cp = input("cp", cp.propsobj);
        cp.pays = input("pays", cp.propsobj);
        cp.okbutton = button("ok", mc.compagnieprop, cp.onok).gameObject;
        button("cancel", mc.compagnieprop, cp.oncancel);
    }

    static void planning()
    {
        var root = canvas("planning", out var cs, out var tz);
        var mp = root.AddComponent<mainplanning>();
        (mp.cloud, mp.cs, mp.tz) = (cloud(root), cs, tz);
        button("back", root, mp.onback);
        mp.plan = add<theplaning>("plan", root);
        mp.plan.cloud = mp.cloud;
        // Plan rows are cloned from a hidden model holding a single text.
        mp.plan.itemsparent = go("items", mp.plan.gameObject);
        mp.plan.contentrc = (RectTransform)mp.plan.itemsparent.transform;
        mp.plan.itemmodel = go("itemmodel", mp.plan.gameObject, false);
        tmp("text", mp.plan.itemmodel);
    }

    static void overlay()
    {
        // No canvas here: the version text and the clock are root objects.
        text("version", null).gameObject.AddComponent<updateversion>();
        var clock = tmp("clock", null);
        // The clock's dt component writes into the clock's own text.
        clock.gameObject.AddComponent<dt>().dttext = clock;
    }

    static void statistics()
    {
        var root = canvas("statistics", out _, out _);
        // The formatter is given the chart; show prints the chart's vertical labels.
        add<CustomAxisValueFormatterExample>("formatter", root).barChart = add<BarChart>("chart", root);
    }

    static void tools()
    {
        var root = canvas("tools", out _, out _);
        var t = root.AddComponent<global::tools>();
        t.cloud = cloud(root);
        // The type list has no listener; the stop button starts hidden.
        t.type = tmpdropdown("type", root, null, "Intégrité du journal des transactions", "Doublons dans les réservations");
        t.doitbutton = button("doit", root, t.doit).gameObject;
        t.stopbutton = button("stop", root, t.stop, false).gameObject;
        button("back", root, t.onback);
        t.results = add<TMPro.TMP_InputField>("results", root);
    }

    static void debug()
    {
        // Two separate roots, both tagged "ddol"; the dontdestroy component on the debug root gets
        // the panel as its canvas.
        var panel = go("debugcanvas");
        var root = go("debug");
        panel.tag = root.tag = "ddol";
        root.AddComponent<dontdestroy>()._canvas = panel;
        var t = root.AddComponent<testpcloud>();
        t.cloud = cloud(root);
        // The test buttons live on the panel, while the component they call sits on the other
        // root.
        button("writeglobal", panel, t.ontestwriteglobal);
        button("readglobal", panel, t.ontestreadglobal);
    }
}
