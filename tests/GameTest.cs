using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the example's scene and plays it through Program's input lines, as a player would.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// The process id keeps each test run's saved settings apart from the others.
    /// </summary>
    protected static readonly string config = Path.Combine(Path.GetTempPath(), "flight-tests-" + Environment.ProcessId);
    protected NetworkRoomController room;
    protected readonly int port;

    static GameTest()
    {
        // This sends PlayerPrefs under the temporary folder, which is where the username test
        // reads them.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(config, true);
    }

    protected GameTest()
    {
        room = SceneBuilder.Build();
        PlayerLoop.Frame();
        // Port 0 lets the system pick a free port. The probe is stopped so the game's server can
        // bind that same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        room.portInput.text = port.ToString();
    }

    public void Dispose() => PlayerLoop.Clear();

    protected void Run(params string[] lines)
    {
        foreach (string line in lines) Program.Run(room, line);
    }

    protected static PlaneController Local => GameObject.FindGameObjectWithTag("LocalPlayer")?.GetComponent<PlaneController>();

    protected static PlaneController Remote => GameObject.FindGameObjectsWithTag("NonLocalPlayer").Select(g => g.GetComponent<PlaneController>()).FirstOrDefault(p => p != null);

    protected static T[] All<T>() => PlayerLoop.ActiveObjects().Select(g => g.GetComponent<T>()).Where(c => c != null).ToArray();

    protected PlaneController Host()
    {
        Run("click Host", "wait 0.1");
        return Local;
    }

    // Frames until the condition holds, for what crosses a socket (2 s of real time at the most).
    protected static void Until(Func<bool> condition)
    {
        // The short sleep gives socket work time to progress between frames. The assert after the
        // loop reports a timeout as a failure.
        for (Stopwatch watch = Stopwatch.StartNew(); !condition() && watch.ElapsedMilliseconds < 2000; System.Threading.Thread.Sleep(2)) PlayerLoop.Frame();
        Assert.True(condition());
    }

    // Another run of the game joining this one: the server spawns its plane.
    protected TcpClient Join()
    {
        // A bare TCP connection is enough to be another player, since the server only counts
        // connections.
        TcpClient other = new TcpClient("localhost", port);
        Until(() => Remote != null);
        Run("wait 0.1");
        return other;
    }

    protected static float Ground(PlaneController plane) =>
        plane.cameraController.GetClosestCurrentTerrain(plane.transform.position).SampleHeight(plane.transform.position);

    // Holds the plane still at a place, as the editor would while a test aims it.
    protected static void Hold(PlaneController plane, Vector3 position, Vector3 euler)
    {
        // The body is made kinematic so physics does not carry the plane off while a test aims it.
        plane.rb.isKinematic = true;
        plane.rb.velocity = Vector3.zero;
        plane.transform.position = position;
        plane.transform.eulerAngles = euler;
    }

    protected static string[] Indicators(PlaneController plane) =>
        plane.planeObjects.Select(part => part.GetComponent<PlaneCollisionController>().healthIndicatorsDict[part.name].text).ToArray();
}
