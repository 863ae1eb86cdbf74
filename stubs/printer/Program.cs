// Stands in for a network ticket printer (raw printing on TCP port 9100): every connection is one
// job, read to its end and printed to the console as UTF-8 text.
// Usage: printer [port]   (default 9100, listens on 127.0.0.1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

int port = 9100;
if (args.Length > 0 && !int.TryParse(args[0], out port))
{
    Console.Error.WriteLine("usage: printer [port]");
    return 1;
}
ticketprinter p = ticketprinter.start(port);
Console.WriteLine("printer listening on 127.0.0.1:" + p.port);
Thread.Sleep(Timeout.Infinite);
return 0;

/// <summary>
/// The printer, usable in-process by tests: start(port) (0 picks a free port, see port), jobs()
/// for the texts received so far, waitjobs to wait for them, stop() to close.
/// </summary>
public class ticketprinter
{
    TcpListener listener;
    Thread thread;
    volatile bool stopping;
    readonly List<string> received = new List<string>();

    public int port;

    public static ticketprinter start(int port)
    {
        ticketprinter p = new ticketprinter();
        p.listener = new TcpListener(IPAddress.Loopback, port);
        p.listener.Start();
        p.port = ((IPEndPoint)p.listener.LocalEndpoint).Port;
        p.thread = new Thread(p.run) { IsBackground = true, Name = "printer" };
        p.thread.Start();
        return p;
    }

    /// <summary>A copy of the jobs received, in order.</summary>
    public List<string> jobs()
    {
        lock (received)
            return new List<string>(received);
    }

    /// <summary>Waits until at least count jobs were received; false after timeoutms.</summary>
    public bool waitjobs(int count, int timeoutms)
    {
        DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutms);
        lock (received)
        {
            while (received.Count < count)
            {
                int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0 || !Monitor.Wait(received, left))
                    return received.Count >= count;
            }
            return true;
        }
    }

    public void stop()
    {
        stopping = true;
        listener.Stop();
        thread.Join(2000);
    }

    // Jobs are taken one at a time, in the order they connect, as a printer does.
    void run()
    {
        while (!stopping)
        {
            TcpClient c;
            try
            {
                c = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                break;
            }
            using (c)
            {
                MemoryStream ms = new MemoryStream();
                try
                {
                    c.ReceiveTimeout = 10000;
                    c.GetStream().CopyTo(ms);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("printer: " + e.Message);
                }
                string job = Encoding.UTF8.GetString(ms.ToArray());
                int n;
                lock (received)
                {
                    received.Add(job);
                    n = received.Count;
                    Monitor.PulseAll(received);
                }
                Console.WriteLine("----- job " + n + " (" + ms.Length + " bytes) -----");
                Console.WriteLine(job);
                Console.WriteLine("----- end of job " + n + " -----");
            }
        }
    }
}
