// Level: level files, wall tiling, pathing around walls and holes, collisions and falling.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Checks level loading, wall tiling, pathing queries, collision pushes and falling. Tests use
/// either a full scene from Game.Start or a bare Level from LoadLevel, and the scenes are advanced
/// with Scene.Play or single Engine.Frame calls. Option reads a unit's selected level option, and
/// Text finds HUD text by object name. B turns a Blocker into a fixed-format string, so wall tiling
/// can be compared as lists of text.
/// </summary>
public class LevelTests
{
    private static string Option(Unit u)
    {
        ILevelLayerOptions o = (ILevelLayerOptions)u;
        // The cast throws for a unit that does not implement ILevelLayerOptions; the name returned
        // is the entry at the current option index.
        return o.GetOptions()[o.GetCurrentOption()];
    }

    private static string Text(string name)
    {
        // First throws when no Text object has that name.
        return Object.FindObjectsOfType<Text>().First(t => t.gameObject.name == name).text;
    }

    //a level on its own (no scene): ground and walls for the pathing and tiling rules
    private static Level LoadLevel(params string[] lines)
    {
        Engine.Reset();
        Level level = new Level();
        level.Load(string.Join("\n", lines));
        return level;
    }

    [Fact]
    public void LevelFileLoads_GroundWallsAndUnitsWhereItSays_WithTheirOptions()
    {
        Game.Start("ground -4 -4 2 2", "hole 2 2", "Wall 0 2", "Apple 0 -2 Player", "Pear 2 0 Training", "Peach -4 2 Knight", "Strawberry -2 -4 Sniper");
        // Layer 8 picks the ground tiles out of all level layer objects.
        Vector3[] ground = Object.FindObjectsOfType<LevelLayerObject>().Where(o => o.gameObject.layer == 8).Select(o => o.transform.position).ToArray();
        // Ground from -4 to 2 in steps of 2 gives 4 by 4 = 16 tiles; the hole at (2, 2) removes
        // one, and the wall at (0, 2) does not.
        Assert.Equal(15, ground.Length);
        // Ground tiles sit half a unit below y 0.
        Assert.Contains(new Vector3(-4, -0.5f, -4), ground);
        Assert.DoesNotContain(new Vector3(2, -0.5f, 2), ground);
        Assert.Equal(new Vector3(0, 0, 2), Object.FindObjectsOfType<WallObject>().Single().transform.position);
        Assert.Same(Game.Unit<Apple>(), Main.player);
        Assert.Equal(("Player", new Vector3(0, 0, -2)), (Option(Main.player), Main.player.transform.position));
        Assert.Equal(("Training", new Vector3(2, 0, 0)), (Option(Game.Unit<Pear>()), Game.Unit<Pear>().transform.position));
        Assert.Equal(("Knight", new Vector3(-4, 0, 2)), (Option(Game.Unit<Peach>()), Game.Unit<Peach>().transform.position));
        Assert.Equal(("Sniper", new Vector3(-2, 0, -4)), (Option(Game.Unit<Strawberry>()), Game.Unit<Strawberry>().transform.position));
        // Every unit except the player is an enemy.
        Assert.Equal(3, Main.allEnemies.Count);
    }

    [Fact]
    public void WallsOfOneGroupConnectTowardNeighbours_LoseThemWhenOneGoes_AndPathingAvoidsThem()
    {
        Level level = LoadLevel("ground -4 -4 4 4", "Wall 0 0", "Wall 2 0", "Wall 0 2", "Wall -2 -2");
        // layers[1] holds the walls, keyed by integer grid position.
        WallObject wall = (WallObject)level.layers[1][Vector3Int.zero], right = (WallObject)level.layers[1][new Vector3Int(2, 0, 0)];
        // Each string is x, z, sizeX, sizeZ. The origin wall has neighbours at (0, 2) and (2, 0),
        // so besides its own 2 by 2 block it gets a 1 by 1 connector half a unit toward each.
        Assert.Equal(new[] { "0.00 0.50 1.00 1.00", "0.50 0.00 1.00 1.00", "0.00 0.00 2.00 2.00" }, wall.GetBlockers().Select(B));
        // The wall at (2, 0) has one connector, at 1.5, toward the origin.
        Assert.Equal(new[] { "1.50 0.00 1.00 1.00", "2.00 0.00 2.00 2.00" }, right.GetBlockers().Select(B));
        Assert.Equal(new[] { "-2.00 -2.00 2.00 2.00" }, ((WallObject)level.layers[1][new Vector3Int(-2, 0, -2)]).GetBlockers().Select(B)); //a diagonal is no neighbour
        // One object per connector: two on the origin wall and one on each neighbour.
        Assert.Equal(4, Object.FindObjectsOfType<WallConnector>().Length);
        // A path at z 0.5 runs through the walls at x 0 and 2.
        Assert.False(Pathing.DirectPathHasNoWalls(new Vector3(-3, 0, 0.5f), new Vector3(3, 0, 0.5f), 0.5f));

        // The wall is taken out of the layer and recycled; Tile then rebuilds the origin wall's
        // connectors from the neighbours that remain.
        level.layers[1].Remove(right.key);
        right.Recycle();
        wall.Tile();
        Assert.Equal(new[] { "0.00 0.50 1.00 1.00", "0.00 0.00 2.00 2.00" }, wall.GetBlockers().Select(B));
        // Only the pair on the link between the origin and (0, 2) is left.
        Assert.Equal(2, Object.FindObjectsOfType<WallConnector>().Length);
    }

    [Fact]
    public void AIWalksToThePlayerAroundAWallAndAHole()
    {
        // The wall at (0, 2) and the hole at (0, -2) both lie on the straight line from the Pear
        // at (0, 4) to the player at (0, -5).
        Game.Start("ground -4 -6 4 4", "Wall 0 2", "hole 0 -2", "Pear 0 4 Basic", "Apple 0 -5 Player");
        Pear pear = Game.Unit<Pear>();
        float widest = 0;
        // At most 200 frames; the loop stops once the Pear is within 2.5 units.
        for (int i = 0; i < 200 && Vector3.Distance(pear.transform.position, Main.player.transform.position) > 2.5f; i++)
        {
            Engine.Frame();
            widest = Mathf.Max(widest, Mathf.Abs(pear.transform.position.x));
            // y stays 0 on every frame, so the Pear never drops into the hole.
            Assert.Equal(0, pear.transform.position.y);
        }
        Assert.True(Vector3.Distance(pear.transform.position, Main.player.transform.position) <= 2.5f);
        // Reaching 1.4 or more from x 0 shows it went around the obstacles, not straight through.
        Assert.True(widest >= 1.4f, "went through, widest " + widest);
    }

    [Fact]
    public void OverlappingUnitsArePushedApartAndOutOfWalls_PushesSlowAndStop()
    {
        // The Apple at x 1.2 overlaps the wall at the origin, and the two at 4 and 4.9 overlap
        // each other.
        Game.Start("ground -4 -4 16 4", "Wall 0 0", "Apple 1.2 0 Dead", "Apple 4 0 Dead", "Apple 4.9 0 Dead", "Apple 16 0 Player");
        Apple inWall = Game.Unit<Apple>(0), a = Game.Unit<Apple>(1), b = Game.Unit<Apple>(2);
        Engine.Frame();
        // The wall face at x 1 plus half a unit puts it at 1.5.
        Assert.Equal(1.5f, inWall.transform.position.x, 3);
        Assert.Equal(1, Vector3.Distance(a.transform.position, b.transform.position), 3);

        // Each frame's z is recorded after the push.
        a.GetCollisionAgent().AddVelocity(new Vector3(0, 0, -10));
        float[] z = new float[40];
        for (int i = 0; i < z.Length; i++)
        {
            Engine.Frame();
            z[i] = a.transform.position.z;
        }
        // The step per frame shrinks but is still nonzero at frame 10, so the push slows down.
        Assert.True(z[0] - z[1] > z[10] - z[11] && z[10] - z[11] > 0);
        Assert.Equal(z[20], z[39]);
        // The push has stopped by frame 20; with v 10, the range 1.25 to 1.4 means a deceleration
        // of about 36 to 40.
        Assert.InRange(-z[39], 1.25f, 1.4f); //v^2 / 2 / deceleration
    }

    [Fact]
    public void WalkingOffTheGroundFalls_ThePlayerIsRemoved_TheDeathScreenShows_AndEnemiesStop()
    {
        Game.Start("ground -8 -2 2 2", "Apple 2 0 Player", "Pear -7 0 Basic", "Apple -2 2 Dead");
        Unit player = Main.player, pear = Game.Unit<Pear>(), knocked = Game.Unit<Apple>(1);
        // Pushing along +z carries the Apple off the ground edge at z 2.
        knocked.GetCollisionAgent().AddVelocity(new Vector3(0, 0, 12));
        Scene.Play("0.6");
        // The fallen enemy is unloaded, deactivated and dropped from the enemy list, while the
        // death text stays empty because it was not the player.
        Assert.False(knocked.LoadedForPlay || knocked.gameObject.activeSelf);
        Assert.DoesNotContain(knocked, Main.allEnemies);
        Assert.Equal("", Text("deathCasterText"));
        // Holding D walks the player off the +x edge at x 2.
        Scene.Play("0.9 D");
        Assert.False(player.LoadedForPlay);
        Assert.Equal(("You didn't", "fall far from the tree."), (Text("deathCasterText"), Text("deathActionText")));
        Vector3 stopped = pear.transform.position;
        Scene.Play("0.3");
        // After the player's death the Pear is disabled and stays where it was.
        Assert.True(pear.disabled);
        Assert.Equal(stopped, pear.transform.position);
    }

    [Fact]
    public void AJumpingUnitDoesNotFallOverAHole()
    {
        // A line of holes at x 2 crosses the whole strip between the player at -1 and the mouse at
        // 8.
        Game.Start("ground -4 -2 8 2", "hole 2 -2", "hole 2 0", "hole 2 2", "Pear -1 0 Player", "Apple -4 2 Dead");
        Scene.Play("0.1 mouse 8 0");
        Scene.Play("0.1 Mouse0");
        // Mouse1 after Mouse0 starts the Pear's leap across the holes.
        Scene.Play("0.1 Mouse0 Mouse1");
        Scene.Play("1.2");
        Assert.True(Main.player.LoadedForPlay);
        // Still loaded, at y 0 and beyond x 3.5, so it landed past the holes.
        Assert.Equal(0, Main.player.transform.position.y);
        Assert.True(Main.player.transform.position.x > 3.5f);
    }

    //no Main, no level: the scene holds the camera, the HUD, the collision manager and a ground tile; the unit is a prefab copy
    //with loadForTesting ticked (as in Unity's inspector) and loads itself in its Start
    [Fact]
    public void AUnitWithLoadForTestingLoadsItselfWithoutALevel()
    {
        // Without Game.Start, the objects a unit needs are made by hand from Resources.
        Engine.Reset();
        Object.Instantiate(Resources.Load<GameObject>("CameraRig"));
        Object.Instantiate(Resources.Load<GameObject>("HUD"));
        new GameObject("CollisionManager").AddComponent<CollisionManager>();
        Object.Instantiate(Resources.Load<LevelLayerObject>("Ground"));
        Apple apple = Object.Instantiate(Resources.Load<Apple>("Apple"));
        apple.isPlayer = true;
        // loadForTesting is non-public, so reflection sets it before the first frame runs the
        // unit's Start.
        typeof(Unit).GetField("loadForTesting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(apple, true);
        Engine.Frame();
        Assert.True(apple.LoadedForPlay);
        Assert.Same(apple, Main.player);
        Scene.Play("0.2 W");
        // Holding W for 0.2 s moves it between 0.2 and 1 along +z.
        Assert.InRange(apple.transform.position.z, 0.2f, 1);
    }

    [Fact]
    public void HolesAndWallsOnAPath_DependOnTheRadius_AndAUnitAtAnEdgeCanWalkAway()
    {
        LoadLevel("ground -6 -6 6 6", "hole 0 0", "Wall 0 4");
        // The hole at (0, 0) covers -1 to 1. A path is blocked when its radius band touches that
        // square: at z -1.2, a radius of 0.5 reaches -0.7, while at z -2 it stops at -1.5.
        Assert.False(Pathing.DirectPathHasNoHoles(new Vector3(-4, 0, 0), new Vector3(4, 0, 0), 0.5f));
        Assert.True(Pathing.DirectPathHasNoHoles(new Vector3(-4, 0, -2), new Vector3(4, 0, -2), 0.5f));
        Assert.False(Pathing.DirectPathHasNoHoles(new Vector3(-4, 0, -1.2f), new Vector3(4, 0, -1.2f), 0.5f));
        // Starting at z -1.1, already inside the radius, a path away from the hole is clear and
        // one toward it is not.
        Assert.True(Pathing.DirectPathHasNoHoles(new Vector3(0, 0, -1.1f), new Vector3(0, 0, -4), 0.5f));
        Assert.False(Pathing.DirectPathHasNoHoles(new Vector3(0, 0, -1.1f), new Vector3(0, 0, 4), 0.5f));
        // The wall at (0, 4) covers z 3 to 5: at z 5.3 the band reaches 4.8, while at 5.5 it only
        // touches 5.0, which still counts as clear.
        Assert.False(Pathing.DirectPathHasNoWalls(new Vector3(-4, 0, 5.3f), new Vector3(4, 0, 5.3f), 0.5f));
        Assert.True(Pathing.DirectPathHasNoWalls(new Vector3(-4, 0, 5.5f), new Vector3(4, 0, 5.5f), 0.5f));
        // This diagonal passes over the hole at the origin, yet it is clear here because only
        // walls are checked.
        Assert.True(Pathing.DirectPathHasNoWalls(new Vector3(-4, 0, 2), new Vector3(4, 0, -2), 0.5f));
    }

    [Fact]
    public void ClosestPathablePoint_IsRadiusClearOfHolesAndWalls()
    {
        LoadLevel("ground -6 -6 6 6", "hole 0 0", "Wall 0 4");
        // From the hole's centre, the nearest pathable point is the edge at 1 plus the radius;
        // with radius 0 it is the edge itself.
        Assert.Equal(1.5f, Pathing.instance.GetClosestPoint(Vector3.zero, 0.5f).pos.magnitude);
        Assert.Equal(1, Pathing.instance.GetClosestPoint(Vector3.zero, 0).pos.magnitude);
        Assert.Equal(1.5f, Vector3.Distance(new Vector3(0, 0, 4), Pathing.instance.GetClosestPoint(new Vector3(0, 0, 4), 0.5f).pos));
        // A pathable point near (-3, -3) comes back as exactly (-3, 0, -3).
        Assert.Equal(new Vector3(-3, 0, -3), Pathing.instance.GetClosestPoint(new Vector3(-3.1f, 0, -2.9f), 0.5f).pos);
        Assert.True(Pathing.CheckConditionOnPoint(new Vector3(0.5f, 0, 0.5f), p => p.hole));
        // The point is only 0.2 from the hole's edge, less than the radius.
        Assert.False(Pathing.IsPathable(new Vector3(-1.2f, 0, 0), 0.5f));
    }

    [Fact]
    public void AUnitPastAWallCornerIsPushedFromTheCorner_ElseStraightOutOfTheNearerFace()
    {
        Game.Start("ground -4 -4 4 4", "Wall 0 0", "Apple 1.3 1.3 Dead", "Apple 0.3 -1.2 Dead", "Apple -4 -4 Player");
        Engine.Frame();
        // The Apple past the corner at (1, 1) is pushed along the diagonal to 0.5 from it.
        Assert.Equal(0.5f, Vector3.Distance(new Vector3(1, 0, 1), Game.Unit<Apple>(0).transform.position), 3);
        // This Apple overlaps only the -z face, so it moves straight out to z -1.5 with x
        // unchanged.
        Assert.Equal(new Vector3(0.3f, 0, -1.5f), Game.Unit<Apple>(1).transform.position);
    }

    private static string B(Blocker b)
    {
        // Positions are rounded to hundredths and the invariant culture is used, so the strings do
        // not depend on the machine's decimal separator.
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2} {1:F2} {2:F2} {3:F2}", Mathf.RoundToInt(b.x * 100) / 100f, Mathf.RoundToInt(b.z * 100) / 100f, b.sizeX, b.sizeZ);
    }
}
