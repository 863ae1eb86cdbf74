// The start: sets the prefs given with --pref key=value, registers the scenes, loads scene 0 and reads a person's
// commands from standard input, one a line (show, type, click, pick, tick, focus, key, screen, wait, quit).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        PlayerPrefs.path = "playerprefs.txt";
        for (int i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--pref" && args[i + 1].Split('=', 2) is var kv && kv.Length == 2) PlayerPrefs.SetString(kv[0], kv[1]);
        scenes.register();
        SceneManager.LoadScene(0);
        Engine.settle();
        // Standard input is read on its own thread, so frames go on (about every 20 ms) while the person types nothing.
        var lines = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        while (!lines.IsCompleted)
        {
            if (!lines.TryTake(out var line, 20)) { Engine.frame(); continue; }
            if (line.Trim() == "quit") break;
            Console.WriteLine("> " + line);
            var answer = commands.run(line);
            if (answer != "") Console.WriteLine(answer);
        }
    }
}
