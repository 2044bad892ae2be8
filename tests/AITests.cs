// The AI: Apple and Pear behaviours play from a level against the player; strategy choice, aggro and the difficulty mapping.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class AITests : System.IDisposable
{
    private static TextWriter consoleError; //the writer CatchErrors replaced

    //plays the level in steps with the player standing still; returns the best strategies seen and the closest approach of the AI
    internal static HashSet<string> Fight(Unit ai, int steps, out float closest, float span = 0.4f)
    {
        // Names of the best strategies seen in any step; a name repeated over steps counts once.
        HashSet<string> seen = new HashSet<string>();
        closest = float.MaxValue;
        for (int i = 0; i < steps; i++)
        {
            // Each step plays span seconds with no keys held; the invariant culture keeps the
            // decimal point whatever the machine's locale.
            Scene.Play(span.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Only the first word of the best strategy is kept.
            seen.Add(Scene.BestStrategy(ai).Split(' ')[0]);
            // Measured on the ground, so height differences don't count.
            closest = Mathf.Min(closest, Vector3.Distance(ai.Get2DPosition(), Main.player.Get2DPosition()));
        }
        return seen;
    }

    internal static StringWriter CatchErrors()
    {
        // Keeps only the first writer, so a second CatchErrors never saves a StringWriter as the
        // one to put back.
        consoleError = consoleError ?? System.Console.Error;
        StringWriter errors = new StringWriter();
        // Anything written to Console.Error now lands in errors; the tests expect it to stay
        // empty.
        System.Console.SetError(errors);
        return errors;
    }

    //xunit disposes the test class when each test ends: the writer goes back
    public void Dispose()
    {
        PutErrorsBack();
    }

    internal static void PutErrorsBack()
    {
        // Null until CatchErrors has run once; then there is nothing to put back.
        if (consoleError != null)
        {
            System.Console.SetError(consoleError);
        }
    }

    [Fact]
    public void AppleAI_ClosesIn_ChangesStrategy_AttacksTheStillPlayer_DeadStandsStill()
    {
        StringWriter errors = CatchErrors();
        // A ground rectangle, then units as type, x, z and AI option. Game.Unit<T>(n) counts units
        // of that type in level order, so here the Aggressive Apple is 1 and the Dead one 2.
        Game.Start("ground -10 -10 10 10", "Apple 0 -4 Player", "Apple 0 4 Aggressive", "Apple -6 -4 Dead");
        Apple ai = Game.Unit<Apple>(1), dead = Game.Unit<Apple>(2);
        HashSet<string> seen = Fight(ai, 6, out float closest);
        Assert.True(closest < 3, "closest " + closest);
        Assert.True(seen.Count >= 2, string.Join(",", seen));
        Assert.True(Scene.Health(Main.player) < 3);
        Assert.Equal(new Vector3(-6, 0, -4), dead.transform.position);
        // "-" is what BestStrategy gives a unit that has no strategy to run.
        Assert.Equal("-", Scene.BestStrategy(dead));
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void PearAI_ClosesIn_ChangesStrategy_AttacksTheStillPlayer_TestingFiresMissiles()
    {
        StringWriter errors = CatchErrors();
        Game.Start("ground -10 -14 10 10", "Apple 0 -4 Player", "Pear 0 4 Aggressive", "Pear 0 -9 Testing");
        Pear ai = Game.Unit<Pear>(0), testing = Game.Unit<Pear>(1);
        HashSet<string> seen = Fight(ai, 6, out float closest);
        Assert.True(closest < 5, "closest " + closest);
        Assert.True(seen.Count >= 2, string.Join(",", seen));
        Assert.True(Scene.Health(Main.player) < 3);
        // The Testing Pear has fired, so its secondary is no longer ready.
        Assert.StartsWith("TestingMissile", Scene.BestStrategy(testing));
        Assert.False(testing.SecondaryAction.Ready());
        Assert.Equal("", errors.ToString());
    }

    [Fact]
    public void Behavior_PicksTheHighestScore_AmongStrategiesWhosePredicatesHold()
    {
        string chosen = null;
        bool open = false;
        Strategy low = new Strategy("Low", () => { chosen = "Low"; return CommandLibrary.Wait(); }, () => 0.2f);
        Strategy high = new Strategy("High", () => { chosen = "High"; return CommandLibrary.Wait(); }, () => 0.9f, () => open);
        // Built from low with a score of 0.95 and the extra predicate !open; its action is still
        // low's, which sets "Low".
        Strategy higher = (low ^ (() => 0.95f)) + (() => !open);
        Behavior behavior = new Behavior(low, high, higher);
        behavior.Think();
        // A strategy whose predicate fails scores -1. With open false, high is out and higher wins
        // at 0.95, running low's action, so "Low" is chosen.
        Assert.Equal(new[] { 0.2f, -1f, 0.95f }, behavior.GetLastScores());
        Assert.Equal("Low", chosen);
        open = true;
        behavior.Think();
        // With open true, higher's predicate fails and high wins at 0.9.
        Assert.Equal(new[] { 0.2f, 0.9f, -1f }, behavior.GetLastScores());
        Assert.Equal("High", chosen);
    }

    [Fact]
    public void AI_WaitsOutsideItsAggroRadius_UntilThePlayerComesClose_OrItIsHit()
    {
        Game.Start("ground -14 -14 14 14", "Apple 0 0 Player", "Pear 0 11 Basic", "Pear 11 0 Basic");
        Pear far = Game.Unit<Pear>(0), hit = Game.Unit<Pear>(1);
        Scene.Play("0.5");
        // Both Pears are 11 from the player and haven't moved.
        Assert.Equal(new Vector3(0, 0, 11), far.transform.position);
        Assert.Equal(new Vector3(11, 0, 0), hit.transform.position);
        // A 0-damage hit from the player is enough to wake this Pear.
        hit.Damage(0, null, Main.player, null, Vector3.zero);
        Scene.Play("1");
        Assert.True(hit.transform.position.x < 10.5f);
        Assert.Equal(new Vector3(0, 0, 11), far.transform.position);
        // Holding W moves the player toward +z and brings it close enough to wake the far Pear.
        Scene.Play("0.3 W");
        Scene.Play("0.3");
        Assert.True(far.transform.position.z < 10.5f);
    }

    [Fact]
    public void Transfer_LeavesTheOldPlayerAnAIOfTheNewUnitsDifficulty()
    {
        for (int d = 0; d <= 4; d++)
        {
            // Difficulty to AI and back gives the same number; for Pear, Peach and Strawberry a 0
            // comes back as 1.
            Assert.Equal(d, AppleAI.GetDifficulty(AppleAI.GetAIByDifficulty(d)));
            Assert.Equal(d == 0 ? 1 : d, PearAI.GetDifficulty(PearAI.GetAIByDifficulty(d)));
            Assert.Equal(d == 0 ? 1 : d, PeachAI.GetDifficulty(PeachAI.GetAIByDifficulty(d)));
            Assert.Equal(d == 0 ? 1 : d, StrawberryAI.GetDifficulty(StrawberryAI.GetAIByDifficulty(d)));
        }
        Game.Start("ground -6 -6 6 6", "Apple 0 0 Player", "Pear 0 4 Basic");
        Apple apple = Game.Unit<Apple>();
        Pear pear = Game.Unit<Pear>();
        Assert.Equal(2, pear.GetAIDifficulty());
        // Called directly, skipping the ring's travel.
        pear.FinishTransfer();
        Assert.Same(pear, Main.player);
        Assert.False(apple.isPlayer);
        // The old player takes the AI option that matches the new unit's difficulty, here Basic at
        // 2.
        Assert.Equal("Basic", apple.GetOptions()[apple.GetCurrentOption()]);
        Assert.Equal(2, apple.GetAIDifficulty());
        Scene.Play("0.3");
        Assert.NotEqual("-", Scene.BestStrategy(apple));
    }
}
