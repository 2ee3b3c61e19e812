/*
 * Runs the game scene in-process and routes the scene's HTTP traffic to a loopback server started
 * once per process, whose reply is whatever the static VersionText holds when a request arrives.
 * Each test's constructor resets that text, and Dispose resets the ad, username and purchase
 * state, so tests start from the same baseline. Subclasses call Start first, because it fills the
 * scene map that Send and Component read. Start and Run let queued engine work settle afterwards,
 * while Send only delivers the typed lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Tests of the game's scripts in the scene example's scene, driven by the example's own lines.
/// The version check's web requests go, through http_proxy, to a local server that answers
/// VersionText (404 when null).
/// </summary>
public abstract class SceneTest : EngineTest
{
    /// <summary>
    /// Read by the server thread on each request, so a test can change the reply between calls
    /// without restarting anything.
    /// </summary>
    public static string VersionText;
    /// <summary>
    /// Only the first line of the latest request, such as its method and URL, is kept.
    /// </summary>
    public static string LastRequest;
    protected Dictionary<string, GameObject> scene;

    static SceneTest()
    {
        // Port 0 lets the operating system pick a free port, which is then written into
        // http_proxy.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        // Empty no_proxy lists in both spellings mean no host bypasses the proxy, so even loopback
        // requests reach this server.
        Environment.SetEnvironmentVariable("no_proxy", "");
        Environment.SetEnvironmentVariable("NO_PROXY", "");
        new Thread(() =>
        {
            // Clients are served one at a time; each connection is closed after a single reply, as
            // its header announces.
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var request = new StringBuilder();
                    var buffer = new byte[4096];
                    // Starting at 1 lets the loop run once; a read of 0 bytes means the peer
                    // closed, which ends the loop even without a blank line.
                    int n = 1;
                    while (!request.ToString().Contains("\r\n\r\n") && n > 0)
                        request.Append(Encoding.ASCII.GetString(buffer, 0, n = stream.Read(buffer, 0, buffer.Length)));
                    LastRequest = request.ToString().Split("\r\n")[0];
                    string body = VersionText ?? "not found";
                    // Content-Length uses the character count, which matches the byte count only
                    // because the body is sent as ASCII.
                    string head = (VersionText == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(head + body));
                }
            }
        }) { IsBackground = true }.Start();
    }

    protected SceneTest()
    {
        VersionText = "|VERSION:1.2.0|UPDATETYPE:flexible|UPDATETYPEFROMVERSION:1.0|";
    }

    public override void Dispose()
    {
        base.Dispose();
        // Static switches outlive the test instance, so they are put back to defaults here after
        // the base cleanup.
        GoogleMobileAd.NoFill = false;
        OnlinePlay.username = string.Empty;
        foreach (var id in new[] { "removeads", "unlockpremiumboards", "unlockall", "fox" })
            SIS.DBManager.SetPurchasedForTest(GameScene.BundleIdentifier + "." + id, false);
    }

    /// <summary>
    /// Builds and starts the scene; returns what it printed.
    /// </summary>
    protected string Start()
    {
        return Capture(() =>
        {
            scene = GameScene.Build();
            EngineHost.RunUntilIdle(10);
        });
    }

    /// <summary>
    /// Delivers typed lines as the example does; returns what they printed.
    /// </summary>
    protected string Send(params string[] lines)
    {
        return Capture(() =>
        {
            foreach (var line in lines)
                Program.Deliver(line, scene);
        });
    }

    protected string Run(Action action)
    {
        return Capture(() =>
        {
            action();
            EngineHost.RunUntilIdle(10);
        });
    }

    /// <summary>
    /// Throws KeyNotFoundException if the name is not in the map that Start built.
    /// </summary>
    protected T Component<T>(string name) where T : Component
    {
        return scene[name].GetComponent<T>();
    }

    /// <summary>
    /// Counts non-overlapping matches: "a,b,a" split on "a" gives three pieces, so the result is 2.
    /// </summary>
    protected static int Count(string text, string part)
    {
        return text.Split(part).Length - 1;
    }
}
