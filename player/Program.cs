// The start: sets the prefs given with --pref key=value, registers the scenes, loads scene 0 and reads a person's
// commands from standard input, one a line (show, type, click, pick, tick, focus, key, screen, wait, quit).
using System;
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
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line);
            var answer = commands.run(line);
            if (answer != "") Console.WriteLine(answer);
        }
    }
}
