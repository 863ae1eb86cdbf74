using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One player session, as a person runs it, against a booking server stand-in of its own on a free
/// loopback port, with its own data file and prefs.
/// </summary>
public sealed class app : IDisposable
{
    public readonly string dir = Path.Combine(Path.GetTempPath(), "theatre-" + Guid.NewGuid().ToString("N"));
    public readonly server srv;

    public app()
    {
        Directory.CreateDirectory(dir);
        Engine.reset();
        (Screen.width, Screen.height) = (1280, 800);
        (login.loginid, login.loginowner, login.loginstatus, login.statdisplay) = (-1, -1, null, false);
        pcloud.endpoint = "https://www.reservations.example/p_/_pxyz2.php";
        PlayerPrefs.path = Path.Combine(dir, "prefs.json");
        srv = bookingserver.start(freeport(), Path.Combine(dir, "data.json"));
        PlayerPrefs.SetString("debugendpoint", url);
        scenes.register();
        SceneManager.LoadScene(0);
        Engine.settle();
    }

    public string url => "http://127.0.0.1:" + srv.port + "/p_/_pxyz2.php";

    public static int freeport()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    /// <summary>Runs commands that a person may give; each must be taken and raise no script exception.</summary>
    public void ok(params string[] lines)
    {
        foreach (var line in lines)
        {
            Assert.Equal("", commands.run(line));
            Assert.Empty(Engine.exceptions);
        }
    }

    public string run(string line) => commands.run(line);
    public string show() => commands.show();
    public T get<T>(string path) => commands.find(path).GetComponent<T>();
    public bool shown(string path) => commands.find(path)?.activeInHierarchy == true;
    public string data => File.ReadAllText(srv.datafile);

    /// <summary>Logs in on the debug server entry and lands on the menu.</summary>
    public void logon(string email = "admin@theatre.example", string pw = "admin1234") =>
        ok("pick login/servermodedd 1", "type login/id " + email, "type login/password " + pw, "click login/loginbutton");

    public void Dispose()
    {
        srv.stop();
        Engine.reset();
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }
}
