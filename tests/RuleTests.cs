/*
 * Checks the numbers that play rests on: the lift-loss curve, the altitude and speed colour
 * thresholds, the terrain tile lookup, bullet bounces, and which hits damage parts. Most tests
 * hold the hosted plane still, set one value, then run a frame and read the result.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The rules that play rests on.
public class RuleTests : GameTest
{
    [Fact]
    public void Elevation_losses_halve_at_the_inflection_and_warnings_change_colour_at_their_thresholds()
    {
        PlaneController plane = Host();
        // The curve falls from near 1 at 500, through 0.5 at 1060.9, to near 0 at 1600.
        Assert.Equal(0.5f, plane.ElevationLosses(1060.9f, 10.3f), 3);
        Assert.True(plane.ElevationLosses(500, 10.3f) > 0.99f);
        Assert.True(plane.ElevationLosses(1600, 10.3f) < 0.01f);
        Hold(plane, new Vector3(0, 999, 0), Vector3.zero);
        // Each height sits on a colour break or just below one: white under 1000, yellow from
        // 1000, red from 1150.
        foreach ((float height, Color colour) in new[] { (999f, Color.white), (1000f, Color.yellow), (1149f, Color.yellow), (1150f, Color.red) })
        {
            plane.transform.position = new Vector3(0, height, 0);
            PlayerLoop.Frame();
            Assert.Equal(colour, plane.altitudeText.color);
        }
        // Each speed sits just past a break, with white only between about 20 and 80; velocity is
        // set along transform.right, the plane's forward.
        foreach ((float speed, Color colour) in new[] { (14.9f, Color.red), (19.9f, Color.yellow), (20.1f, Color.white), (80.1f, Color.yellow), (110.1f, Color.red) })
        {
            plane.rb.velocity = plane.transform.right * speed;
            PlayerLoop.Frame();
            Assert.Equal(colour, plane.speedText.color);
        }
    }

    [Fact]
    public void The_closest_terrain_is_found_in_each_quadrant_and_on_the_origin_tile()
    {
        // The prefab's controller works with no spawned plane. Tiles are 1000 wide and named by
        // their lowest corner, except the origin tile: (-1500, -2500) floors to (-2000, -3000),
        // and 9000 lies past every tile, giving null.
        CameraController camera = room.playerPrefab.GetComponentsInChildren<CameraController>()[0];
        Assert.Equal("Terrain", camera.GetClosestCurrentTerrain(new Vector3(0, 0, 0)).name);
        Assert.Equal("Terrain", camera.GetClosestCurrentTerrain(new Vector3(500, 0, 999)).name);
        Assert.Equal("Terrain_(-1000.0, 0.0, 0.0)", camera.GetClosestCurrentTerrain(new Vector3(-500, 0, 500)).name);
        Assert.Equal("Terrain_(0.0, 0.0, -1000.0)", camera.GetClosestCurrentTerrain(new Vector3(500, 0, -500)).name);
        Assert.Equal("Terrain_(-2000.0, 0.0, -3000.0)", camera.GetClosestCurrentTerrain(new Vector3(-1500, 0, -2500)).name);
        Assert.Equal("Terrain_(1000.0, 0.0, 2000.0)", camera.GetClosestCurrentTerrain(new Vector3(1500, 0, 2500)).name);
        Assert.Null(camera.GetClosestCurrentTerrain(new Vector3(9000, 0, 0)));
    }

    [Fact]
    public void A_bullet_bounces_until_its_bounces_run_out()
    {
        PlaneController plane = Host();
        // Rolled -90° at 30 units up, the guns point down, so the bullets reach the ground and
        // bounce once.
        Hold(plane, new Vector3(500, 30, 500), new Vector3(0, 0, -90));
        PlayerLoop.Frame(KeyCode.Space);
        Run("wait 0.1");
        Assert.All(All<BulletController>(), bullet => Assert.Equal(1, bullet.bouncesAllowed));
        // After netBullet's bounce count is set to 0, the next shot must still leave only four
        // bullets in all.
        plane.netBullet.GetComponent<BulletController>().bouncesAllowed = 0;
        PlayerLoop.Frame(KeyCode.Space);
        Run("wait 0.1");
        Assert.Equal(4, All<BulletController>().Length);
    }

    [Fact]
    public void Shots_damage_a_part_other_hits_destroy_it_and_the_planes_own_bullets_and_new_parts_do_not()
    {
        PlaneController plane = Host();
        Join();
        PlaneController remote = Remote;
        // Placed 40 units ahead of the remote on x, the plane is in the remote's line of fire.
        Hold(plane, remote.transform.position + new Vector3(40, 0, 0), Vector3.zero);
        remote.CmdSpawnBullets(remote.gameObject, 0, Vector3.zero, 0, remote.netId);
        Run("wait 0.2");
        Assert.All(plane.planeObjects, part => Assert.True(part.GetComponent<PlaneCollisionController>().isAttached));
        Assert.Contains(Indicators(plane), text => !text.EndsWith(": 10"));
        Assert.True(plane.liftMultiplier < plane.initLift);
        string[] damaged = Indicators(plane);

        // The plane's own shots and a part it sheds now must leave its indicators and score
        // unchanged.
        plane.bulletForce = new Vector3(-500, 0, 0);
        Hold(plane, plane.transform.position, new Vector3(0, 90, 0));
        PlayerLoop.Frame(KeyCode.Space);
        plane.CmdSpawnObjects("Wing", plane.transform.position, plane.transform.rotation, false, plane.gameObject, 0);
        Run("wait 0.2");
        Assert.Equal(damaged, Indicators(plane));
        Assert.Equal(0, plane.scoreLocal);

        // A part shed by another plane at this plane's position destroys the body and crashes the
        // plane.
        remote.CmdSpawnObjects("Rudder", plane.transform.position, plane.transform.rotation, false, remote.gameObject, 0);
        Run("wait 0.1");
        Assert.Equal("Body: 0", Indicators(plane)[0]);
        Assert.True(plane.cameraController.isCrashed);
    }
}
