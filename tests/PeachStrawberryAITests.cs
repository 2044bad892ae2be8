// Peach and Strawberry AI: each plays from a level against a still player, plus the rules of their own.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class PeachStrawberryAITests : IDisposable
{
    /// <summary>
    /// xUnit disposes the class after each test, which puts back the error output that Watch
    /// redirects.
    /// </summary>
    public void Dispose()
    {
        AITests.PutErrorsBack();
    }

    //plays spans of nothing held, collecting the unit's best strategy after each; fails on an exception printed by the frame loop
    private static HashSet<string> Watch(Unit ai, int spans, float span = 0.25f)
    {
        StringWriter errors = AITests.CatchErrors();
        HashSet<string> best = AITests.Fight(ai, spans, out _, span);
        // An empty capture means the frame loop printed nothing.
        Assert.Equal("", errors.ToString());
        return best;
    }

    [Fact]
    public void PeachKnight_ClosesIn_SwitchesStrategies_AndHitsAStillPlayer()
    {
        Game.Start("ground -10 -10 10 10", "Apple 0 0 Player", "Peach 0 6 Knight");
        Peach peach = Game.Unit<Peach>();
        // Twelve quarter-second spans give three seconds of play.
        HashSet<string> best = Watch(peach, 12);
        Assert.True(Scene.Health(Main.player) < 3);
        Assert.True(best.Count >= 3, string.Join(",", best));
        // Peach started at z 6, so it has moved in toward the player.
        Assert.True(peach.transform.position.z < 5);
    }

    [Fact]
    public void StrawberryArtillery_KeepsItsRange_SwitchesStrategies_AndShootsAStillPlayer()
    {
        Game.Start("ground -10 -10 10 10", "Apple 0 0 Player", "Strawberry 0 9 Artillery");
        Strawberry strawberry = Game.Unit<Strawberry>();
        HashSet<string> best = Watch(strawberry, 10);
        Assert.True(Scene.Health(Main.player) < 3);
        Assert.True(best.Count >= 3, string.Join(",", best));
        // Rounded to one decimal it stays at z 9, keeping its range instead of closing in.
        Assert.Equal(9, strawberry.transform.position.z, 1);
    }

    //the jab steps back only when the ground behind holds (the path check once looked at (x, 0, 0) instead)
    [Fact]
    public void PeachJab_DoesNotStepBackIntoAHoleBehind()
    {
        Game.Start("ground -6 -6 6 12", "hole 0 6", "Apple 0 0 Player", "Peach 0 4.6 Training");
        Peach peach = Game.Unit<Peach>();
        Scene.Play("0.5");
        // Peach holds the jab 4.6 from the player, with the hole at z 6 behind it.
        Assert.Equal("Primary/Hold", Scene.ActionName(peach));
        Assert.False(peach.dead);
        Assert.Equal(4.6f, peach.transform.position.z, 1);
    }

    //a wall blocks its shot; when the player swings within 4 it grapples off to the furthest wall
    [Fact]
    public void StrawberryEscaper_GrapplesToTheFurthestWall_WhenThePlayerSwingsClose()
    {
        Game.Start("ground -10 -10 10 10", "Wall 2 0", "Wall 8 8", "Apple 0.2 0 Player", "Strawberry 4 0 Escaper");
        Strawberry strawberry = Game.Unit<Strawberry>();
        Scene.Play("0.3 mouse 4 0");
        // The wall at x 2 blocks the shot, and Strawberry holds its place.
        Assert.Equal(new Vector3(4, 0, 0), strawberry.transform.position);
        Scene.Play("0.4 Mouse0");
        // A player swing within 4 starts the grapple.
        Assert.StartsWith("Secondary/", Scene.ActionName(strawberry));
        Scene.Play("0.5");
        // It heads to the wall at (8, 8), about 8.9 away, not the one at (2, 0), 2 away.
        Assert.True(strawberry.transform.position.x > 6 && strawberry.transform.position.z > 5);
    }
}
