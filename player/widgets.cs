// The host's part: small helpers that create objects and widgets as a scene holds them, with their events wired.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class widgets
{
    /// <summary>
    /// The parent is set before SetActive, so active false hides this object and, through
    /// activeInHierarchy, every child added later.
    /// </summary>
    public static GameObject go(string name, GameObject parent = null, bool active = true)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent.transform);
        g.SetActive(active);
        return g;
    }

    /// <summary>
    /// Returns the new component, not the object; reach the object through its gameObject property.
    /// </summary>
    public static T add<T>(string name, GameObject parent, bool active = true) where T : Component => go(name, parent, active).AddComponent<T>();

    /// <summary>
    /// Every scene canvas root carries a Canvas, a CanvasScaler and a thezoom; the last two are
    /// handed out for the forms.
    /// </summary>
    public static GameObject canvas(string name, out CanvasScaler cs, out thezoom tz)
    {
        var g = go(name);
        g.AddComponent<Canvas>();
        cs = g.AddComponent<CanvasScaler>();
        tz = g.AddComponent<thezoom>();
        return g;
    }

    /// <summary>
    /// Both text helpers put an empty text on the new object unless a text is given.
    /// </summary>
    public static Text text(string name, GameObject parent, string t = "")
    {
        var x = add<Text>(name, parent);
        x.text = t;
        return x;
    }

    public static TMP_Text tmp(string name, GameObject parent, string t = "")
    {
        var x = add<TextMeshProUGUI>(name, parent);
        x.text = t;
        return x;
    }

    public static Button button(string name, GameObject parent, UnityAction click, bool active = true)
    {
        var b = add<Button>(name, parent, active);
        b.onClick.AddListener(click);
        return b;
    }

    /// <summary>
    /// changed runs on each text change and endedit once when editing ends; either may be left out.
    /// </summary>
    public static InputField input(string name, GameObject parent, UnityAction changed = null, UnityAction endedit = null)
    {
        var f = add<InputField>(name, parent);
        if (changed != null) f.onValueChanged.AddListener(changed);
        if (endedit != null) f.onEndEdit.AddListener(endedit);
        return f;
    }

    /// <summary>
    /// The toggle starts unchecked; active false hides it as for buttons.
    /// </summary>
    public static Toggle toggle(string name, GameObject parent, UnityAction changed = null, bool active = true)
    {
        var t = add<Toggle>(name, parent, active);
        if (changed != null) t.onValueChanged.AddListener(changed);
        return t;
    }

    public static Dropdown dropdown(string name, GameObject parent, UnityAction changed = null, params string[] options)
    {
        var d = add<Dropdown>(name, parent);
        // The caption child is named "caption" and shows the first option. With no options the
        // list is empty and the caption is "".
        d.captionText = text("caption", d.gameObject, options.Length > 0 ? options[0] : "");
        foreach (var o in options) d.options.Add(new Dropdown.OptionData(o));
        if (changed != null) d.onValueChanged.AddListener(changed);
        return d;
    }

    public static TMP_Dropdown tmpdropdown(string name, GameObject parent, UnityAction changed = null, params string[] options)
    {
        var d = add<TMP_Dropdown>(name, parent);
        // Same steps as dropdown, with TMP caption and option types.
        d.captionText = tmp("caption", d.gameObject, options.Length > 0 ? options[0] : "");
        foreach (var o in options) d.options.Add(new TMP_Dropdown.OptionData(o));
        if (changed != null) d.onValueChanged.AddListener(changed);
        return d;
    }

    /// <summary>
    /// Each scene builds its own pcloud named "cloud" under the given parent.
    /// </summary>
    public static pcloud cloud(GameObject parent) => add<pcloud>("cloud", parent);

    /// <summary>The shared dialog canvas with its four boxes; each button gives its value to the box's result method.</summary>
    public static dlgbox dialog(GameObject parent)
    {
        var d = add<dlgbox>("dlg", parent);
        // The dialog canvas and all four boxes start hidden; each box has a "text" child and its
        // buttons.
        d.dlgcanvas = go("dlgcanvas", parent, false);
        d.okcanceldlg = go("okcancel", d.dlgcanvas, false);
        d.okcanceldlgtxt = text("text", d.okcanceldlg);
        button("ok", d.okcanceldlg, () => d.onokcancelresult(0));
        button("annuler", d.okcanceldlg, () => d.onokcancelresult(1));
        d.okdlg = go("ok", d.dlgcanvas, false);
        d.okdlgtxt = text("text", d.okdlg);
        button("ok", d.okdlg, () => d.onokresult(0));
        d.errdlg = go("err", d.dlgcanvas, false);
        d.errdlgtxt = text("text", d.errdlg);
        button("ok", d.errdlg, () => d.onerrresult(0));
        d.yesnocanceldlg = go("yesnocancel", d.dlgcanvas, false);
        d.yesnocanceldlgtxt = text("text", d.yesnocanceldlg);
        // For yes/no/cancel, "oui" gives 0, "non" 1 and "annuler" 2; for ok/cancel, "ok" gives 0
        // and "annuler" 1.
        button("oui", d.yesnocanceldlg, () => d.ontyesnocancelresult(0));
        button("non", d.yesnocanceldlg, () => d.ontyesnocancelresult(1));
        button("annuler", d.yesnocanceldlg, () => d.ontyesnocancelresult(2));
        return d;
    }
}
