// The host's part: a person's commands, one a line, on the objects of the loaded scenes. After each command
// frames run until no request is in flight, as a person would wait.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using AwesomeCharts;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Maps one text command onto the loaded scene's objects and returns the line to print back; an
/// empty answer prints nothing.
/// </summary>
public static class commands
{
    public static string run(string line)
    {
        // Splits into at most three parts, so the argument keeps its spaces: "type
        // reservations/reserveprops/lastname Le Gall" gives cmd "type", the path, and arg "Le
        // Gall".
        var p = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (p.Length == 0) return "";
        string answer;
        // Any exception, from parsing or from the scripts called, becomes an "erreur:" answer.
        // Engine.settle runs after it as well, so replies to requests the command started are
        // handled before the next line is read.
        try { answer = exec(p[0], p.Length > 1 ? p[1] : "", p.Length > 2 ? p[2] : ""); }
        catch (Exception e) { answer = "erreur: " + e.Message; }
        Engine.settle();
        return answer;
    }

    static string exec(string cmd, string path, string arg)
    {
        switch (cmd)
        {
            case "show": return show();
            case "key": Input.press(Enum.Parse<KeyCode>(path)); return "";
            case "screen": Screen.width = int.Parse(path); Screen.height = int.Parse(arg); return "";
            case "wait":
                // The duration is seconds with a dot decimal and defaults to 1: "wait 0.5" runs
                // frames for 500 ms, sleeping 10 ms between them.
                var end = Environment.TickCount64 + (long)(1000 * double.Parse(path == "" ? "1" : path, CultureInfo.InvariantCulture));
                while (Environment.TickCount64 < end) { Engine.frame(); System.Threading.Thread.Sleep(10); }
                return "";
        }
        var g = find(path);
        if (g == null) return "introuvable: " + path;
        // Only commands past this point need an object, and a hidden one is refused, as a person
        // could not reach it.
        if (!g.activeInHierarchy) return "refusé: " + path + " est caché";
        switch (cmd)
        {
            case "click":
                var b = g.GetComponent<Button>();
                if (b == null || !b.interactable) return "refusé: " + path + " n'est pas un bouton actif";
                // Calls the listeners directly, without pointer events.
                b.onClick.Invoke();
                return "";
            case "type":
                // Calendar dates take dd/MM/yyyy and Time24 times take hh:mm:ss; neither has an
                // interactable check.
                if (g.GetComponent<UIWidgets.Calendar>() is UIWidgets.Calendar c) { c.Date = DateTime.ParseExact(arg, "dd/MM/yyyy", CultureInfo.InvariantCulture); return ""; }
                if (g.GetComponent<Time24>() is Time24 t) { t.Time = TimeSpan.ParseExact(arg, @"hh\:mm\:ss", CultureInfo.InvariantCulture); return ""; }
                var f = g.GetComponent<InputBase>();
                if (f == null || !f.interactable) return "refusé: " + path + " n'est pas une saisie active";
                f.text = arg;
                // onEndEdit is raised with the same text, as when a person leaves the field.
                f.onEndEdit.Invoke(arg);
                return "";
            case "pick":
                var n = int.Parse(arg);
                // A Unity Dropdown is tried first, then a TMP one; a non-interactable list of
                // either kind ends in the refusal.
                if (g.GetComponent<Dropdown>() is Dropdown d && d.interactable) d.value = n;
                else if (g.GetComponent<TMPro.TMP_Dropdown>() is TMPro.TMP_Dropdown td && td.interactable) td.value = n;
                else return "refusé: " + path + " n'est pas une liste active";
                return "";
            case "tick":
                var tg = g.GetComponent<Toggle>();
                if (tg == null || !tg.interactable) return "refusé: " + path + " n'est pas une case active";
                // Only the exact word "on" checks the box; anything else, even nothing, unchecks
                // it.
                tg.isOn = arg == "on";
                return "";
            case "focus":
                var i = g.GetComponent<InputBase>();
                if (i == null) return "refusé: " + path + " n'est pas une saisie";
                i.Select();
                return "";
        }
        return "commande inconnue: " + cmd;
    }

    /// <summary>Finds an object by the '/'-joined names that show prints; name#2 is the third of that name.</summary>
    public static GameObject find(string path)
    {
        GameObject cur = null;
        foreach (var seg in path.Split('/'))
        {
            var k = seg.Split('#');
            int idx = k.Length > 1 ? int.Parse(k[1]) : 0;
            var level = cur == null ? Engine.rootobjects.ToList() : Enumerable.Range(0, cur.transform.childCount).Select(j => cur.transform.GetChild(j).gameObject).ToList();
            var all = level.Where(x => x.name == k[0]).ToList();
            var active = all.Where(x => x.activeInHierarchy).ToList();
            // Counting is done among visible siblings first, matching the numbers show prints. If
            // the index is beyond them, all siblings with that name are counted, so hidden objects
            // can still be found; exec then refuses them.
            var list = active.Count > idx ? active : all;
            if (list.Count <= idx) return null;
            cur = list[idx];
        }
        return cur;
    }

    public static string show()
    {
        var sb = new StringBuilder();
        foreach (var g in named(Engine.rootobjects.ToList())) print(sb, g.Item1, g.Item2, 0);
        return sb.ToString().TrimEnd();
    }

    static (GameObject, string)[] named(System.Collections.Generic.List<GameObject> level)
    {
        var act = level.Where(x => x.activeInHierarchy).ToList();
        // The suffix is the position among visible siblings with the same name: the first "ok"
        // prints as "ok", the second as "ok#1".
        return act.Select(x => (x, x.name + (act.Where(y => y.name == x.name).ToList().IndexOf(x) is int n && n > 0 ? "#" + n : ""))).ToArray();
    }

    static void print(StringBuilder sb, GameObject g, string name, int depth)
    {
        sb.Append(new string(' ', depth * 2)).Append(name);
        foreach (var c in g.GetComponents<Component>()) sb.Append(describe(c));
        sb.AppendLine();
        var children = Enumerable.Range(0, g.transform.childCount).Select(j => g.transform.GetChild(j).gameObject).ToList();
        foreach (var (x, n) in named(children)) print(sb, x, n, depth + 1);
    }

    /// <summary>
    /// The first matching case wins, so a password field prints one star per character before the
    /// general input case applies; components with no case add nothing.
    /// </summary>
    static string describe(Component c) => c switch
    {
        InputField f when f.inputType == InputField.InputType.Password => $" [saisie \"{new string('*', f.text.Length)}\"{off(f)}]",
        InputBase f => $" [saisie \"{f.text}\"{off(f)}]",
        TextGraphic t => $" \"{t.text}\"",
        Button b => $" [bouton{off(b)}]",
        Toggle t => (t.isOn ? " [x]" : " [ ]") + off(t),
        Dropdown d => $" [liste {d.value}: {string.Join(" | ", d.options.Select(o => o.text))}{off(d)}]",
        TMPro.TMP_Dropdown d => $" [liste {d.value}: {string.Join(" | ", d.options.Select(o => o.text))}{off(d)}]",
        Image i => i.sprite != null ? $" [image {i.sprite.name}]" : "",
        UIWidgets.Calendar k => $" [date {k.Date:dd/MM/yyyy}]",
        Time24 t => $" [heure {t.Time:hh\\:mm\\:ss}]",
        BarChart b => $" [axe: {string.Join(" | ", b.verticallabels())}]",
        CanvasScaler s => $" [référence {s.referenceResolution}]",
        HorizontalLayoutGroup => " [horizontal]",
        VerticalLayoutGroup => " [vertical]",
        _ => ""
    };

    /// <summary>
    /// Appends " inactif" to widgets a person cannot use.
    /// </summary>
    static string off(Selectable s) => s.interactable ? "" : " inactif";
}
