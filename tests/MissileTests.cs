// Missiles and pools: Pear's pear (explosion, eating), Peach's asparagus, Strawberry's carrots and grapple, the pools under them.
using System.Linq;
using UnityEngine;
using Xunit;

public class MissileTests
{
    /// <summary>
    /// Level line laid first in every Game.Start here; all positions these tests use lie between
    /// -12 and 12 on x and z.
    /// </summary>
    const string Ground = "ground -12 -12 12 12";

    /// <summary>
    /// Matches x and z within 0.01, ignoring y; First throws on no match, so call it before
    /// anything pushes the apple.
    /// </summary>
    static Apple AppleAt(float x, float z)
    {
        return Object.FindObjectsOfType<Apple>().First(a => Mathf.Abs(a.transform.position.x - x) < 0.01f && Mathf.Abs(a.transform.position.z - z) < 0.01f);
    }

    /// <summary>
    /// FindObjectsOfType skips inactive objects, so recycled, deactivated missiles and effects drop
    /// out of the count.
    /// </summary>
    static int ActiveCount<T>() where T : Object
    {
        return Object.FindObjectsOfType<T>().Length;
    }

    [Fact]
    public void PearSecondary_FliesLandsAndExplodesPushingEnemiesInItsRadius_ImpactShowsAndGoes()
    {
        Game.Start(Ground, "Pear 0 0 Player", "Apple 1.2 8.9 Dead", "Apple -2.6 8.9 Dead");
        Apple near = AppleAt(1.2f, 8.9f), far = AppleAt(-2.6f, 8.9f);
        Scene.Play("0.1 mouse 0 8");
        Scene.Play("0.5 Mouse1");
        Assert.Equal(1, ActiveCount<Missile>());
        Assert.Equal(0, ActiveCount<AnimatedEffect>());
        // After 0.9 s the missile rests at z 8.9, not the cursor's 8; the apple 1.2 off the
        // landing point is pushed past x 2.5 while the one 2.6 off keeps its x.
        Scene.Play("0.4");
        Assert.Equal(8.9f, Object.FindObjectsOfType<Missile>().Single().transform.position.z, 1);
        Assert.Equal(1, ActiveCount<AnimatedEffect>());
        Assert.True(near.transform.position.x > 2.5f);
        Assert.Equal(-2.6f, far.transform.position.x, 2);
        Scene.Play("1");
        Assert.Equal(0, ActiveCount<AnimatedEffect>());
    }

    [Fact]
    public void PearExplosion_StopsOnTheEnemyItHits_PushesItButNotItsOwnSide()
    {
        // With no input played the Pear fires at the player 8 away; the missile staying above z
        // 0.5 shows it stopped on the player rather than flying through.
        Game.Start(Ground, "Pear 0 8 Testing", "Apple 0 0 Player", "Apple 1.2 0 Dead");
        Scene.Play("1.1");
        Assert.True(Main.player.transform.position.z < -2);
        Assert.Equal(new Vector3(1.2f, 0, 0), AppleAt(1.2f, 0).transform.position);
        Assert.True(Object.FindObjectsOfType<Missile>().Single().transform.position.z > 0.5f);
    }

    [Fact]
    public void PearPrimaryCombo_PullsPearToItsMissile_EatsItAndHealsOneUpToMaxPlusOne()
    {
        Game.Start(Ground, "Pear 0 0 Player");
        Pear pear = Game.Unit<Pear>();
        Scene.Play("0.1 mouse 0 8");
        Scene.Play("0.45 Mouse1");
        Scene.Play("0.1 Mouse0");
        Assert.Equal("PrimaryCombo/Execute", Scene.ActionName(pear));
        Scene.Play("0.5");
        Assert.Equal("-", Scene.ActionName(pear));
        // Health goes from 3 to 4 when the missile is eaten, and Heal(1) then leaves it at 4, the
        // cap.
        Assert.Equal(4, Scene.Health(pear));
        pear.Heal(1);
        Assert.Equal(4, Scene.Health(pear));
        Assert.True(pear.transform.position.z > 3);
        Assert.Equal(0, ActiveCount<Missile>());
    }

    [Fact]
    public void PearPrimaryCombo_WithNoMissileOut_Ends()
    {
        Game.Start(Ground, "Pear 0 0 Player");
        Pear pear = Game.Unit<Pear>();
        Scene.Play("0.1 mouse 0 8");
        Scene.Play("0.45 Mouse1");
        // With the missile recycled the combo has nothing to pull toward, so health stays at 3 and
        // the Pear gains no ground.
        Object.FindObjectsOfType<Missile>().Single().Recycle();
        Vector3 before = pear.transform.position;
        Scene.Play("0.1 Mouse0");
        Scene.Play("0.2");
        Assert.Equal("-", Scene.ActionName(pear));
        Assert.Equal(3, Scene.Health(pear));
        Assert.True(pear.transform.position.z <= before.z);
    }

    [Fact]
    public void PeachSecondaryCombo_ThrowsTheAsparagus_WhichHitsAndPushes()
    {
        Game.Start(Ground, "Peach 0 0 Player", "Apple 0 6 Dead");
        Apple apple = Game.Unit<Apple>();
        Scene.Play("0.1 mouse 0 6");
        Scene.Play("0.45 Mouse0");
        Scene.Play("0.5 Mouse1");
        Assert.Equal("SecondaryCombo/Execute", Scene.ActionName(Game.Unit<Peach>()));
        Assert.Equal(3, Scene.Health(apple));
        Scene.Play("0.8");
        Assert.Equal(2, Scene.Health(apple));
        Assert.True(apple.transform.position.z > 6.5f);
    }

    [Fact]
    public void StrawberryPrimary_CarrotHitsTheFirstEnemyOnly()
    {
        // The first apple is 0.65 off the aim line yet still hit, and it shields the second one
        // straight ahead.
        Game.Start(Ground, "Strawberry 0 0 Player", "Apple 0.65 3 Dead", "Apple 0 5 Dead");
        Apple first = AppleAt(0.65f, 3), second = AppleAt(0, 5);
        Scene.Play("0.1 mouse 0 6");
        Scene.Play("0.7 Mouse0");
        Scene.Play("0.5");
        Assert.Equal(2, Scene.Health(first));
        Assert.True(first.transform.position.z > 3.5f);
        Assert.Equal(3, Scene.Health(second));
        Assert.Equal(0, ActiveCount<Missile>());
    }

    [Fact]
    public void StrawberryChargedPrimaryThenTripleCarrot_HitAt0AndPlus20_StopAtAWallAtMinus20()
    {
        // Worked angles: the right apple at (2.05, 5.64) lies about 6 away at atan(2.05/5.64) ≈
        // 20°, and the walled apple at (-2.4, 6.6) near -20°, behind the wall at (-2, 4).
        Game.Start(Ground, "Strawberry 0 0 Player", "Apple 0 6 Dead", "Apple 0 9 Dead", "Apple 2.05 5.64 Dead", "Wall -2 4", "Apple -2.4 6.6 Dead");
        Apple center = AppleAt(0, 6), behind = AppleAt(0, 9), right = AppleAt(2.05f, 5.64f), walled = AppleAt(-2.4f, 6.6f);
        Strawberry strawberry = Game.Unit<Strawberry>();
        Scene.Play("0.1 mouse 0 6");
        Scene.Play("1.2 Mouse0");
        Scene.Play("0.1");
        Assert.Equal("PrimaryCharged/Channel", Scene.ActionName(strawberry));
        Scene.Play("0.3 Mouse1");
        Scene.Play("0.3");
        Assert.Equal(2, Scene.Health(center));
        Assert.Equal("SecondaryChargedCombo/Execute", Scene.ActionName(strawberry));
        Scene.Play("1");
        // The charged shot took center from 3 to 2 and the middle carrot takes it to 1; the apple
        // behind it takes nothing.
        Assert.Equal(new[] { 1, 2, 3, 3 }, new[] { center, right, walled, behind }.Select(Scene.Health));
    }

    /// <summary>
    /// The last value is the expected distance from the origin after the pull: 7.1 toward the apple
    /// 8 away, 6.4 toward the wall 8 away, 0 on a miss.
    /// </summary>
    [Theory]
    [InlineData(0, 8, 7.1f)]  //the hook catches the Apple
    [InlineData(-8, 0, 6.4f)] //the hook catches the wall
    [InlineData(8, 0, 0f)]    //a miss
    public void StrawberryGrapple_PullsToWhatTheHookCatches_AMissSkipsThePull_StringShowsWhileTheHookIsOut(float x, float z, float pulled)
    {
        Game.Start(Ground, "Strawberry 0 0 Player", "Apple 0 8 Dead", "Wall -8 0");
        Strawberry strawberry = Game.Unit<Strawberry>();
        Scene.Play("0.1 mouse " + x + " " + z);
        Assert.Equal(0, ActiveCount<FacingTargetConstraint>());
        Scene.Play("0.25 Mouse1");
        Assert.Equal(1, ActiveCount<Missile>());
        Assert.Equal(1, ActiveCount<FacingTargetConstraint>());
        // Steps at most 45 frames until the action ends, noting whether the Strawberry was over
        // 0.5 from the origin during Execute stage 2.
        bool pulledInStage = false;
        for (int i = 0; i < 45 && strawberry.CurrentAction != null; i++)
        {
            Engine.Frame();
            pulledInStage |= strawberry.SecondaryAction.CheckStage(ActionStage.Type.Execute, 2) && strawberry.transform.position.magnitude > 0.5f;
        }
        Assert.Equal(pulled > 0, pulledInStage);
        // Precision 0 rounds both sides to whole numbers, so 7.1 expects 7 and 6.4 expects 6.
        Assert.Equal(pulled, strawberry.transform.position.magnitude, 0);
        Assert.Equal(0, ActiveCount<Missile>());
        Assert.Equal(0, ActiveCount<FacingTargetConstraint>());
    }

    [Fact]
    public void ObjectPool_GivesRecycledObjectsBack_MakesMoreWhenAllAreOut()
    {
        Game.Start(Ground);
        // With 1 as the second argument, a second Give still hands out a distinct effect.
        ObjectPool<AnimatedEffect> pool = new ObjectPool<AnimatedEffect>("PearSecondaryMissileImpact", 1);
        AnimatedEffect first = pool.Give();
        AnimatedEffect second = pool.Give();
        Assert.NotSame(first, second);
        first.Recycle();
        Assert.False(first.gameObject.activeSelf);
        Assert.Same(first, pool.Give());
        // The effect handed out again recycles itself within 1.1 s, like the Pear impact in the
        // first test, so the pool returns it once more.
        Scene.Play("1.1");
        Assert.False(first.gameObject.activeSelf);
        Assert.Same(first, pool.Give());
    }
}
