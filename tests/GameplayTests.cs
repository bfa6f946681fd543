/*
 * Each test drives the example through GameTest's helpers. Run feeds Program's input lines, and
 * Host clicks Host and returns the local plane. Join opens a real socket so the server spawns a
 * remote plane, and Until runs frames until what crossed the socket shows. The scene, the spawned
 * list and NetworkServer's state are static, so tests run one at a time, and each constructor
 * rebuilds the scene and takes a free port. Several tests split a wait around a limit, one just
 * short of it and one just past, so the timer must fall between them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

// What a player does in the game, one test each.
public class GameplayTests : GameTest
{
    [Fact]
    public void Username_is_kept_and_typing_it_starts_nothing()
    {
        Run("type Username Chris");
        Assert.False(NetworkServer.active);
        Assert.Null(Local);
        // PlayerPrefs land in a text file under the XDG_CONFIG_HOME folder that GameTest points at
        // a temp directory for this process.
        Assert.Contains("username=Chris", File.ReadAllText(Path.Combine(config, "Assembly-CSharp", "PlayerPrefs.txt")));
        // Building a fresh scene and running one frame must load the saved name back into the
        // field.
        room = SceneBuilder.Build();
        PlayerLoop.Frame();
        Assert.Equal("Chris", room.usernameInput.text);
    }

    [Fact]
    public void Hosting_spawns_the_own_plane_that_flies_and_starts_targets()
    {
        PlaneController plane = Host();
        Assert.False(room.mainScreen.gameObject.activeSelf);
        // The stop button shows while a session runs, and other tests read it as the sign that
        // networking is still up.
        Assert.True(room.serverStopButton.activeSelf);
        Assert.True(plane.isServer);
        string altitude = plane.altitudeText.text, speed = plane.speedText.text;
        Run("wait 3");
        // After three seconds the throttle reads 50, and the altitude and speed texts have both
        // moved, so the plane is flying.
        Assert.Equal("50", plane.throttleText.text);
        Assert.NotEqual(altitude, plane.altitudeText.text);
        Assert.NotEqual(speed, plane.speedText.text);
        Assert.Single(All<NetworkTargetController>());
    }

    [Fact]
    public void A_dedicated_server_spawns_targets_until_stopped()
    {
        Run("click Server", "wait 0.1");
        Assert.True(room.serverStopButton.activeSelf);
        Assert.Single(All<NetworkTargetController>());
        // A dedicated server has no local player, so only the plane that Join spawns is there to
        // shoot from.
        Assert.Null(Local);
        Join();
        Remote.CmdSpawnBullets(Remote.gameObject, 0, Vector3.zero, Time.time, Remote.netId); // a client's shot, as its server runs it
        Run("wait 0.1");
        // Four bullets come from the single shot.
        Assert.Equal(4, All<BulletController>().Length);
        Assert.All(All<BulletController>(), b => Assert.True(b.GetComponent<Rigidbody>().velocity.magnitude > 100));
        // X stops the session, and the targets are destroyed along with the other spawned objects.
        Run("X");
        Assert.False(room.serverStopButton.activeSelf);
        Assert.False(NetworkServer.active);
        Assert.Empty(All<NetworkTargetController>());
        // Starting and stopping again must release the port: binding a new listener to it would
        // throw if the old one still listened.
        Run("click Server", "click Stop");
        Assert.False(NetworkServer.active);
        TcpListener again = new TcpListener(IPAddress.Loopback, port);
        again.Start();
        again.Stop();
    }

    [Fact]
    public void A_client_joins_a_server_and_gets_the_menu_back_when_it_goes()
    {
        // A plain listener on the chosen port is enough for the client to connect, since nothing
        // is sent over it.
        TcpListener server = new TcpListener(IPAddress.Loopback, port);
        server.Start();
        Run("click Client");
        Until(() => Local != null);
        Assert.False(room.mainScreen.gameObject.activeSelf);
        Assert.False(Local.isServer);
        // Accepting the connection and closing it at once makes the client's socket read as
        // closed, so the next frames disconnect it and bring the menu back.
        server.AcceptTcpClient().Close();
        server.Stop();
        Until(() => room.mainScreen.gameObject.activeSelf);
        Assert.False(room.serverStopButton.activeSelf);
        Assert.Null(Local);
        // H hosts from the keyboard, showing the menu works again after the drop.
        Run("H", "wait 0.1");
        Assert.True(NetworkServer.active);
    }

    [Fact]
    public void A_client_with_no_server_times_out_after_five_seconds()
    {
        // GameTest freed the probed port, so nothing listens there; 4.8 s and then 0.2 s more
        // bracket the five-second limit.
        Run("click Client", "wait 4.8");
        Assert.True(room.serverStopButton.activeSelf);
        Run("wait 0.2");
        Assert.False(room.serverStopButton.activeSelf);
        Assert.True(room.mainScreen.gameObject.activeSelf);
        Assert.Null(Local);
    }

    [Fact]
    public void Stopping_a_host_brings_the_menu_back_and_ends_the_server()
    {
        Host();
        Run("X");
        Assert.True(room.mainScreen.gameObject.activeSelf);
        Assert.False(room.serverStopButton.activeSelf);
        Assert.False(NetworkServer.active);
        Assert.Null(Local);
        // Client followed by X checks that stopping also works while a client is still connecting.
        Run("click Client", "X");
        Assert.False(room.serverStopButton.activeSelf);
    }

    [Fact]
    public void Flying_sets_the_throttle_and_turns_the_plane_its_own_way()
    {
        PlaneController plane = Host();
        plane.transform.position = new Vector3(500, 900, 500); // clear of the ground wherever it spawned
        for (int i = 0; i < 6; i++) Run("UpArrow");
        Assert.Equal("100", plane.throttleText.text);
        for (int i = 0; i < 11; i++) Run("DownArrow");
        Assert.Equal(0, plane.throttle);
        // Each row holds a key, a local axis (0 is x, 1 is y, 2 is z), the sign the turn about
        // that axis must have, and a mesh name that one of the control surfaces must then show.
        var turns = new[] { (KeyCode.W, 2, -1f, "Elevator Down"), (KeyCode.S, 2, 1f, "Elevator Up"), (KeyCode.A, 0, 1f, "Wing Left"),
            (KeyCode.D, 0, -1f, "Wing Right"), (KeyCode.Q, 1, -1f, "Rudder Left"), (KeyCode.E, 1, 1f, "Rudder Right") };
        foreach ((KeyCode key, int axis, float sign, string mesh) in turns)
        {
            // Zeroing the spin first measures each key's turn alone, over 30 frames of holding it.
            plane.rb.angularVelocity = Vector3.zero;
            for (int i = 0; i < 30; i++) PlayerLoop.Frame(key);
            // Turning the world angular velocity into the plane's own axes makes the sign
            // independent of where the plane points.
            Vector3 turn = plane.transform.InverseTransformDirection(plane.rb.angularVelocity);
            Assert.True(sign * new[] { turn.x, turn.y, turn.z }[axis] > 0, key.ToString());
            Assert.Contains(mesh, new[] { plane.eL.mesh.name, plane.wing.mesh.name, plane.rudder.mesh.name });
        }
    }

    [Fact]
    public void Shooting_fires_four_bullets_a_shot_that_are_gone_after_ten_seconds()
    {
        // Holding the plane still keeps the firing position fixed over the many frames of firing.
        Hold(Host(), new Vector3(500, 900, 500), Vector3.zero);
        Run("Space 50");
        // 40 bullets are ten shots of four.
        Assert.Equal(40, All<BulletController>().Length);
        // 9.5 s and 10 s bracket the bullets' ten-second lifetime.
        Run("wait 9.5");
        Assert.NotEmpty(All<BulletController>());
        Run("wait 0.5");
        Assert.Empty(All<BulletController>());
    }

    [Fact]
    public void Targets_come_every_ten_seconds_fly_and_go_after_two_minutes()
    {
        // One target at the start and one every ten seconds give four by 30.1 s, spawned at 0, 10,
        // 20 and 30.
        Run("click Server", "wait 30.1");
        NetworkTargetController[] targets = All<NetworkTargetController>();
        Assert.Equal(4, targets.Length);
        // They fly near a height of 1000.
        Assert.All(targets, t => Assert.InRange(t.transform.position.y, 999, 1001));
        Assert.All(targets, t => Assert.True(t.rb.velocity.magnitude > 0.5f));
        targets[1].transform.position = targets[2].transform.position; // they collide, and so stay
        // At 119.9 s the first target, spawned at 0, is still there; at 120.2 s it is gone.
        Run("wait 89.8");
        Assert.True(targets[0]);
        Run("wait 0.3");
        Assert.False(targets[0]);
        // At 130.2 s the second target, spawned at 10, is past its two minutes, yet it stays
        // because it collided.
        Run("wait 10");
        Assert.True(targets[1]);
    }

    [Fact]
    public void A_bullet_hit_destroys_a_target_for_ten_points_each()
    {
        PlaneController plane = Host();
        NetworkTargetController target = All<NetworkTargetController>()[0];
        // A kinematic target stays in line with the guns, and the plane waits 100 units behind it
        // on x, facing along +x.
        target.rb.isKinematic = true;
        Hold(plane, target.transform.position - new Vector3(100, 0, 0), Vector3.zero);
        PlayerLoop.Frame(KeyCode.Space);
        Run("wait 0.5");
        Assert.False(target);
        // 40 points are four bullets at ten each.
        Assert.Equal("40", plane.scoreText.text);
        Assert.Contains(PlayerLoop.ActiveObjects(), g => g.name == "Particles(Clone)");
    }

    [Fact]
    public void A_bullet_hit_on_another_player_scores_five_a_hit()
    {
        PlaneController plane = Host();
        Join();
        Hold(plane, Remote.transform.position - new Vector3(100, 0, 0), Vector3.zero);
        PlayerLoop.Frame(KeyCode.Space);
        Run("wait 0.5");
        // Not all four bullets need to hit, so only a positive multiple of five is required.
        Assert.True(plane.scoreLocal > 0 && plane.scoreLocal % 5 == 0);
        Assert.Contains(PlayerLoop.ActiveObjects(), g => g.name == "Particles(Clone)");
    }

    [Fact]
    public void Hitting_the_ground_destroys_every_part_and_crashes_the_plane()
    {
        PlaneController plane = Host();
        // Placing the plane one unit above the sampled terrain height makes the next frames a
        // ground impact.
        plane.transform.position = new Vector3(plane.transform.position.x, Ground(plane) + 1, plane.transform.position.z);
        Run("wait 0.1");
        Assert.All(Indicators(plane), text => Assert.EndsWith(": 0", text));
        // Each part falls away as its own networked part, five of them, and the camera follows the
        // one named Net Body(Clone).
        Assert.Equal(5, All<NetworkPartController>().Length);
        Assert.True(plane.cameraController.isCrashed);
        Assert.Equal("Net Body(Clone)", plane.cameraController.plane.name);
        Assert.False(plane.isAlive);
        Assert.True(plane.respawnButton.interactable);
    }

    [Fact]
    public void Respawn_works_when_crashed_or_after_the_cooldown()
    {
        PlaneController plane = Host();
        // R with no crash and no cooldown done leaves the score at 0.
        Run("R");
        Assert.Equal(0, plane.scoreLocal);
        plane.transform.position = new Vector3(plane.transform.position.x, Ground(plane) + 1, plane.transform.position.z);
        Run("wait 0.1", "click Respawn");
        // Respawn puts the plane 74 to 151 units above the ground with full parts and costs 15
        // points.
        Assert.InRange(plane.transform.position.y - Ground(plane), 74, 151);
        Assert.All(Indicators(plane), text => Assert.EndsWith(": 10", text));
        Assert.False(plane.cameraController.isCrashed);
        Assert.False(plane.rb.isKinematic);
        Assert.Equal("-15", plane.scoreText.text);
        // R straight after a respawn does nothing, so the score stays at -15.
        Run("R");
        Assert.Equal(-15, plane.scoreLocal);
        Hold(plane, plane.transform.position, Vector3.zero);
        // After 60 s held still the button is usable again, and R costs another 15, giving -30.
        Run("wait 60");
        Assert.True(plane.respawnButton.interactable);
        Run("R");
        Assert.Equal(-30, plane.scoreLocal);
    }

    [Fact]
    public void The_camera_orbits_recentres_flips_and_stays_over_the_ground()
    {
        PlaneController plane = Host();
        Transform camera = plane.cameraController.transform;
        // This is the camera's position in the plane's frame, where a negative x is behind the
        // plane, since the plane flies along its own x.
        Func<Vector3> offset = () => plane.transform.InverseTransformPoint(camera.position);
        Vector3 start = offset();
        Assert.True(start.x < 0);
        // Holding Mouse1 with D orbits the camera, and C must return it to the start within 0.01.
        Run("Mouse1+D 20");
        Assert.True((offset() - start).magnitude > 0.1f);
        Run("C");
        Assert.True((offset() - start).magnitude < 0.01f);
        // F flips the camera to the front of the plane.
        PlayerLoop.Frame(KeyCode.F);
        Assert.True(offset().x > 0);
        // Rolled 90° only eight units up, the plane must not count as crashed, and the camera
        // stays at least 5 up.
        Hold(plane, new Vector3(500, 8, 500), new Vector3(0, 0, 90));
        Run("wait 0.1");
        Assert.False(plane.cameraController.isCrashed);
        Assert.True(camera.position.y >= 5 - 0.01f);
    }

    [Fact]
    public void The_radar_marks_planes_in_view_and_drops_them_when_gone()
    {
        PlaneController plane = Host();
        TcpClient other = Join();
        PlaneController remote = Remote;
        // Lists the names of the active marker sprites, leaving out sprites named Target, plus the
        // active text labels, sorted.
        Func<string[]> shown = () => plane.parentPanel.GetComponentsInChildren<Image>()
            .Where(i => i.gameObject.activeSelf && i.sprite != null && !i.sprite.name.StartsWith("Target")).Select(i => i.sprite.name)
            .Concat(plane.parentPanel.GetComponentsInChildren<Text>().Where(t => t.gameObject.activeSelf).Select(t => t.name)).OrderBy(n => n).ToArray();
        // From 200 units behind the remote and facing it, the marker, the lead marker and the name
        // tag show.
        Hold(plane, remote.transform.position - new Vector3(200, 0, 0), Vector3.zero);
        Run("wait 0.1");
        Assert.Equal(new[] { "Lead Marker", "Marker", "Name Tag(Clone)" }, shown());
        // Turned 180°, the remote is out of view.
        Hold(plane, remote.transform.position - new Vector3(200, 0, 0), new Vector3(0, 180, 0));
        Run("wait 0.1");
        Assert.Empty(shown());
        Hold(plane, remote.transform.position - new Vector3(200, 0, 0), Vector3.zero);
        // A dead plane is not marked even when in view.
        remote.isAlive = false;
        Run("wait 0.1");
        Assert.Empty(shown());
        remote.isAlive = true;
        // Closing the socket makes the server destroy the remote plane, and its markers must go
        // with it.
        other.Close();
        Until(() => !remote);
        Run("wait 0.1");
        Assert.Empty(shown());
    }

    [Fact]
    public void Settings_show_apply_and_are_kept()
    {
        PlaneController plane = Host();
        Run("click Settings");
        Assert.True(plane.settingsPanel.activeSelf);
        // Closing the panel applies the slider values.
        Run("slide Sensitivity 0.8", "slide Linearity 0.5", "click Close Settings");
        Assert.Equal(0.8f, plane.sensitivity);
        Assert.False(plane.settingsPanel.activeSelf);
        // A rebuilt scene and a new host must load both values back into the sliders.
        room = SceneBuilder.Build();
        plane = Host();
        Assert.Equal(0.8f, plane.sensSlider.value);
        Assert.Equal(0.5f, plane.linSlider.value);
    }

    [Fact]
    public void Player_stats_list_every_player_and_apply_to_that_plane()
    {
        PlaneController plane = Host();
        Join();
        PlaneController remote = Remote;
        ServerController server = plane.sC;
        // The server keeps one stats entry for each player.
        Assert.Contains(server._syncPlayerStats, s => s.playerID == plane.netId);
        Assert.Contains(server._syncPlayerStats, s => s.playerID == remote.netId);
        server.UpdatePlayerSettings(new ServerController.PlayerStatList { playerID = remote.netId, isAlive = true, eA = true, bA = true, pA = true, wC = 1, rA = true, score = -5 });
        // Sending an entry for a known id replaces that entry rather than adding another.
        Assert.Single(server._syncPlayerStats, s => s.playerID == remote.netId);
        Assert.Equal(-5, remote.scoreLocal);
        // wC = 1 detaches the wing and sets both its cut and its material cutoff to 1.
        Assert.False(remote.wing.GetComponent<PlaneCollisionController>().isAttached);
        Assert.Equal(1, remote.wing.GetComponent<PlaneCollisionController>().cut);
        Assert.Equal(1, remote.wing.GetComponent<Renderer>().material.GetFloat("_Cutoff"));
        // Only the id and score are set; the other fields keep their defaults, which leave the
        // plane dead with its wing attached.
        server.UpdatePlayerSettings(new ServerController.PlayerStatList { playerID = plane.netId, score = 7 });
        Assert.Equal(7, plane.scoreLocal);
        Assert.False(plane.isAlive);
        Assert.True(plane.wing.GetComponent<PlaneCollisionController>().isAttached);
    }

    [Fact]
    public void A_detached_part_waits_before_colliding_and_goes_after_a_hundred_seconds()
    {
        PlaneController plane = Host();
        plane.CmdSpawnObjects("Wing", plane.transform.position, plane.transform.rotation, false, plane.gameObject, 0.5f);
        NetworkPartController part = All<NetworkPartController>().Single();
        // The part records the plane that shed it and shows the given 0.5 cutoff.
        Assert.Equal(plane.netId, part.parentNetID);
        Assert.Equal(0.5f, part.GetComponent<Renderer>().material.GetFloat("_Cutoff"));
        // 1.9 s and 2.1 s bracket the wait before the part collides.
        Run("wait 1.9");
        Assert.False(part.selfColliding);
        Run("wait 0.2");
        Assert.True(part.selfColliding);
        // The part still exists 101.9 s after spawning and is gone by 102.2 s.
        Run("wait 99.8");
        Assert.True(part);
        Run("wait 0.3");
        Assert.False(part);
    }

    [Fact]
    public void The_waiting_room_quits_on_close_and_its_icon_turns()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        // The Loading icon's z angle must change within a second, compared to one decimal place.
        Transform icon = GameObject.Find("Loading").transform;
        float angle = icon.localEulerAngles.z;
        Run("wait 1");
        Assert.NotEqual(angle, icon.localEulerAngles.z, 1);
        Application.quitting += onQuit;
        // Clicking Close must raise Application.quitting, and the handler is removed straight
        // after so it does not outlive the test.
        Run("click Close");
        Application.quitting -= onQuit;
        Assert.True(quit);
    }
}
