// Effects, damage, parry, interrupts and death, played through the units' own actions.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Builds small scenes from level lines with Game.Start, advances them with Scene.Play input
/// strings, and then checks health, position, stun, interrupt and death-screen state on the units.
/// Until steps one frame at a time so a test can line up with an action's stage. AttackerAt sets up
/// an aggressive Apple swinging at the player, and Field reads private fields by reflection so
/// health bars can be inspected. Each test starts its own scene.
/// Parry_FailsFromBehindAndAfterTheWindow and
/// Push_ActionFacingAlongTheAttack_RadialAwayFromItsCentre build a second scene partway through and
/// look their units up again afterwards.
/// </summary>
public class EffectTests
{
    //plays single frames with nothing held until the condition holds (at most 3 s)
    private static void Until(Func<bool> condition)
    {
        // The 180-frame cap, about 3 s at 0.0166 s a frame, ends the loop even if the condition
        // never holds; the caller's assertions then report the failure, not this helper.
        for (int i = 0; i < 180 && !condition(); i++)
        {
            Scene.Play("0.0166");
        }
    }

    private static T Field<T>(object owner, Type type, string name)
    {
        // Looks the field up on the given type rather than on owner.GetType(), so a private field
        // declared on a base class such as Unit can be read from a subclass; a wrong name gives a
        // null FieldInfo, and GetValue then throws.
        return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    //an Aggressive Apple at (0, 3) attacks the player at the origin; returns it once it reaches that Execute stage (1 = the swing)
    private static Apple AttackerAt(string player, int executeStage)
    {
        Game.Start("ground -8 -8 8 8", player + " 0 0 Player", "Apple 0 3 Aggressive");
        Apple attacker = (Apple)Main.allEnemies[0];
        // Aims the mouse at the attacker before waiting, so the player faces it; the parry tests
        // rely on this facing.
        Scene.Play("0.02 mouse 0 3");
        // Waits on the attacker's own action stage rather than a fixed time, so the timing does
        // not hang on when the AI decides to strike.
        Until(() => attacker.PrimaryAction.CheckStage(ActionStage.Type.Execute, executeStage));
        return attacker;
    }

    private static Text DeathText(string name)
    {
        // First throws if no Text object has that name.
        return UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.gameObject.name == name);
    }

    [Fact]
    public void Hit_DealsDamagePushesAndStuns_HPBarFollows()
    {
        Game.Start("ground -8 -8 8 8", "Apple 0 0 Player", "Apple 0 2 Dead");
        Apple target = Game.Unit<Apple>(1);
        Scene.Play("0.02 mouse 0 2");
        // A 0.35 s hold gives the plain slash; the knockup test holds 0.9 s for the charged one.
        Scene.Play("0.35 Mouse0");
        Scene.Play("0.6");
        // Units start on 3 health in these scenes, so 2 means exactly one point was taken.
        Assert.Equal(2, Scene.Health(target));
        // It started at z 2, so more than 3.5 means the hit pushed it over 1.5 units away.
        Assert.True(target.transform.position.z > 3.5f);
        Assert.True(target.Stunned());
        HPBar bar = Field<HPBar>(target, typeof(Unit), "hpBar");
        // 2 of 3 health left gives a fill of two thirds, compared to three decimals.
        Assert.Equal(2 / 3f, Field<Image>(bar, typeof(HPBar), "fill").fillAmount, 3);
        Assert.False(Field<Image>(bar, typeof(HPBar), "stun").gameObject.activeSelf); //no stun recovery here
        foreach (Unit u in new[] { target, Main.player })
        {
            // Each unit's bar sits 2 units above it, so after the push the target's bar has moved
            // with it.
            Assert.True(Vector3.Distance(u.transform.position + new Vector3(0, 2, 0), Field<HPBar>(u, typeof(Unit), "hpBar").transform.position) < 0.001f);
        }
    }

    [Fact]
    public void KnockupAndSquishHits_PlayTheirInterruptsInsteadOfAStun()
    {
        // The second target stands at the point the roll is later aimed at, so only the slam after
        // the roll reaches it.
        Game.Start("ground -8 -8 8 8", "Apple 0 0 Player", "Apple 0 3 Dead", "Apple -6.5 2.1 Dead");
        Apple knocked = Game.Unit<Apple>(1), squished = Game.Unit<Apple>(2);
        Scene.Play("0.02 mouse 0 3");
        Scene.Play("0.9 Mouse0"); //held past half the hold: the charged swing knocks up
        Until(() => knocked.Interrupted());
        Scene.Play("0.15");
        // The knockup shows as height on the animation transform, not on the unit's own transform.
        Assert.True(knocked.transformAnimations.transform.position.y > 0.5f);
        Assert.True(knocked.Interrupted() && !knocked.Stunned());
        Scene.Play("0.3 mouse -6.5 2.1");
        Scene.Play("0.05 Mouse1"); //roll, then slam: squish
        Scene.Play("0.2");
        Scene.Play("0.05 Mouse0");
        Scene.Play("0.1");
        Assert.Equal(2, Scene.Health(squished));
        // A squish shows as the animation transform shrinking below 0.9 in y.
        Assert.True(squished.transformAnimations.transform.localScale.y < 0.9f);
        Assert.True(squished.Interrupted() && !squished.Stunned());
    }

    [Fact]
    public void AppleRoll_IgnoresDamageWhileRolling()
    {
        Game.Start("ground -8 -8 8 8", "Apple 0 0 Player", "Apple 0 6 Dead");
        Unit player = Main.player, enemy = Main.allEnemies[0];
        Scene.Play("0.02 mouse 5 0");
        Scene.Play("0.05 Mouse1");
        Assert.True(player.IsInvulnerable());
        // Called while the roll is still running, so no health is lost.
        player.Damage(1, enemy.PrimaryAction, enemy, enemy, Vector3.forward);
        Assert.Equal(3, Scene.Health(player));
        // Lets the roll end, so the same call now takes one point.
        Scene.Play("0.3");
        player.Damage(1, enemy.PrimaryAction, enemy, enemy, Vector3.forward);
        Assert.Equal(2, Scene.Health(player));
    }

    [Fact]
    public void Parry_FrontHitInTheWindow_TakesNothing_AttackerPushedBackAndCancelled()
    {
        // Stage 1 is the swing, inside the parry window.
        Apple attacker = AttackerAt("Apple", 1);
        float z = attacker.transform.position.z;
        Scene.Play("0.15 Mouse0");
        Assert.Equal(3, Scene.Health(Main.player));
        // A parry ends the attacker's current action and interrupts it, and its primary action is
        // left in Cooldown.
        Assert.True(attacker.Interrupted() && attacker.CurrentAction == null);
        Assert.True(attacker.PrimaryAction.CheckStageType(ActionStage.Type.Cooldown));
        Scene.Play("0.3");
        // The attacker started 3 ahead on +z and is pushed more than one unit further away.
        Assert.True(attacker.transform.position.z > z + 1);
    }

    [Fact]
    public void Stun_AHitSoonAfterAStunEndsDoesNotStunAgain()
    {
        Game.Start("ground -8 -8 8 8", "Peach 0 0 Player", "Apple 0 2 Dead");
        Apple target = Game.Unit<Apple>();
        Scene.Play("0.02 mouse 0 5");
        Scene.Play("0.1 Mouse1"); //the shove stuns with no damage
        Assert.True(target.Stunned());
        Scene.Play("0.2");
        Scene.Play("0.1 Mouse0"); //the slash lands about 0.4 s after that stun ends
        Until(() => Scene.Health(target) < 3);
        // The slash still took health, but no new stun followed, so damage lands even when the
        // stun is refused.
        Assert.False(target.Stunned());
    }

    [Fact]
    public void PeachFlip_CatchesTheAttacker_CarriesItToTheTipAndSlams()
    {
        // The Dead Apple at (-1.5, 0) is where the shove is aimed, so the shove stops on it and
        // the flip comes next; the aggressive Apple at (0, 3) is the one caught.
        Game.Start("ground -8 -8 8 8", "Peach 0 0 Player", "Apple -1.5 0 Dead", "Apple 0 3 Aggressive");
        Apple attacker = Game.Unit<Apple>(1);
        Scene.Play("0.02 mouse -1.5 0");
        Until(() => attacker.PrimaryAction.CheckStage(ActionStage.Type.Execute, 0));
        Scene.Play("0.1");
        Scene.Play("0.0166 Mouse1"); //a shove (stopped by the unit beside), then the flip
        Scene.Play("0.1 Mouse0");
        Until(() => attacker.transform.position.x > 1);
        Assert.Equal(3, Scene.Health(attacker)); //carried first, slammed when the swing ends
        Scene.Play("0.4");
        Assert.Equal(3, Scene.Health(Main.player));
        // The slam took two of the attacker's three points.
        Assert.Equal(1, Scene.Health(attacker));
        Assert.True(attacker.transformAnimations.transform.localScale.y < 0.9f);
        Assert.True(Vector3.Distance(attacker.Get2DPosition(), new Vector3(2.66f, 0, 0)) < 0.5f); //the tip: behind Peach, facing -x
        // Peach itself has not moved from the origin.
        Assert.Equal(Vector3.zero, Main.player.Get2DPosition());
    }

    [Fact]
    public void PeachFlip_CanceledAfterTheCatch_TheNextFlipSlamsNoOne()
    {
        Game.Start("ground -8 -8 8 8", "Peach 0 0 Player", "Apple 0 1.5 Dead");
        Unit peach = Main.player;
        Apple caught = Game.Unit<Apple>();
        Scene.Play("0.02 mouse 0 5");
        Scene.Play("0.0166 Mouse1");
        Scene.Play("0.1 Mouse0");
        peach.Damage(1, caught.PrimaryAction, caught, caught, Vector3.zero); //caught as it strikes
        // After the catch Peach is still in its swing (Execute stage 1), so the stun that follows
        // cancels it mid-carry.
        Assert.True(peach.PrimaryCombo.CheckStage(ActionStage.Type.Execute, 1));
        peach.AddStun(); //a hit from elsewhere cancels the swing
        Scene.Play("5"); //the shove's cooldown
        Scene.Play("0.0166 Mouse1");
        Scene.Play("0.1 Mouse0");
        Until(() => peach.CurrentAction == null);
        // Both still on 3 health: the cancelled catch does not carry over into the next flip.
        Assert.Equal(3, Scene.Health(caught));
        Assert.Equal(3, Scene.Health(peach));
    }

    [Fact]
    public void AppleStab_PullsPushesAndStunsOnFinish()
    {
        // The 0.3 offset in x lets the test check that the stab also lines the target up.
        Game.Start("ground -8 -8 8 8", "Apple 0 0 Player", "Apple 0.3 5.5 Dead");
        Apple target = Game.Unit<Apple>(1);
        Scene.Play("0.02 mouse 0 6");
        Scene.Play("0.35 Mouse0"); //a slash out of reach, then the stab
        Scene.Play("0.1 Mouse1");
        // The target first goes out beyond z 6.3; afterwards it ends nearer than 5.6 with x near
        // 0, pulled back onto the stab's line.
        Until(() => target.transform.position.z > 6.3f);
        Until(() => Main.player.CurrentAction == null);
        Assert.True(target.transform.position.z < 5.6f);
        Assert.True(Mathf.Abs(target.transform.position.x) < 0.1f);
        Assert.Equal(1, Scene.Health(target));
        // The stun is checked only after a further wait, since it comes when the action finishes.
        Scene.Play("0.5");
        Assert.True(target.Stunned());
    }

    [Fact]
    public void Death_AtZeroHealth_CauseOnTheDeathScreen_RemovedThreeSecondsLater()
    {
        // Stage 0 is before the swing lands.
        Apple attacker = AttackerAt("Apple", 0);
        Unit player = Main.player;
        // Two points with no cause given leave the player on 1 of 3; the asserts still expect the
        // Apple and its Slash as the cause on the death screen.
        player.Damage(2, null, null, null, Vector3.zero);
        Scene.Play("0.5");
        Assert.True(player.dead && !Main.ingame);
        Assert.Equal(("Apple", new Color(1, 0.25f, 0.2f)), (DeathText("deathCasterText").text, DeathText("deathCasterText").color));
        Assert.Equal(("Slash", Color.white), (DeathText("deathActionText").text, DeathText("deathActionText").color));
        // Still loaded 3.0 s after the hit (0.5 + 2.5) and unloaded by 3.6 s, so removal falls
        // between the two.
        Scene.Play("2.5");
        Assert.True(player.LoadedForPlay);
        Scene.Play("0.6");
        Assert.False(player.LoadedForPlay);
    }

    [Fact]
    public void Parry_FailsFromBehindAndAfterTheWindow()
    {
        AttackerAt("Apple", 1);
        // The mouse moves behind the player as it presses, so it faces away and the front-only
        // parry fails, costing one point.
        Scene.Play("0.15 Mouse0 mouse 0 -3");
        Assert.Equal(2, Scene.Health(Main.player));
        // A fresh scene: pressing at stage 0, before the swing, means the parry window has closed
        // by the time the hit lands.
        AttackerAt("Apple", 0);
        Scene.Play("0.05 Mouse0");
        Scene.Play("0.4");
        Assert.Equal(2, Scene.Health(Main.player));
    }

    [Fact]
    public void Interrupts_TheHighestPriorityPlays()
    {
        Game.Start("ground -8 -8 8 8", "Apple 0 -6 Player", "Apple -4 4 Dead", "Apple 0 4 Dead", "Apple 4 4 Dead");
        Apple stunned = Game.Unit<Apple>(1), knockedFirst = Game.Unit<Apple>(2), squishedFirst = Game.Unit<Apple>(3);
        // The stun is added first, then a squish on the same unit.
        stunned.AddStun(1);
        stunned.Damage(0, null, null, null, Vector3.zero, DamageEffect.DamageVisualType.Squish);
        // The last two units receive the same pair in opposite order, so the result depends on
        // priority, not on arrival.
        knockedFirst.Damage(0, null, null, null, Vector3.zero, DamageEffect.DamageVisualType.Knockup);
        knockedFirst.Damage(0, null, null, null, Vector3.zero, DamageEffect.DamageVisualType.Squish);
        squishedFirst.Damage(0, null, null, null, Vector3.zero, DamageEffect.DamageVisualType.Squish);
        squishedFirst.Damage(0, null, null, null, Vector3.zero, DamageEffect.DamageVisualType.Knockup);
        Scene.Play("0.1");
        Assert.Equal(1, stunned.transformAnimations.transform.localScale.y); //stun 100 over squish 6
        Assert.True(knockedFirst.transformAnimations.transform.localScale.y < 0.9f); //squish 6 over knockup 3
        // The knockup lost to the squish, so there is no height.
        Assert.Equal(0, squishedFirst.transformAnimations.transform.position.y);
    }

    [Fact]
    public void Invulnerability_PearLeapAndTheTransferSpawn()
    {
        Game.Start("ground -8 -8 8 8", "Pear 0 0 Player", "Apple 6 0 Dead");
        Unit pear = Main.player, apple = Main.allEnemies[0];
        Scene.Play("0.02 mouse 0 5");
        Scene.Play("0.05 Mouse0");
        Scene.Play("0.3 Mouse1");
        // Waits until the leap has lifted the Pear above y 1, where damage must be ignored.
        Until(() => pear.transform.position.y > 1);
        pear.Damage(1, null, null, null, Vector3.zero);
        Assert.Equal(3, Scene.Health(pear));
        Until(() => pear.CurrentAction == null);
        // Four charges fill the bar, so Space can start a transfer toward the Apple.
        pear.AddPlayerTransferCharge(4, null);
        Scene.Play("0.1 Space mouse 6 0");
        Scene.Play("0.0166");
        Assert.True(pear.IsInvulnerable());
        pear.Damage(1, null, null, null, Vector3.zero);
        Assert.Equal(3, Scene.Health(pear));
        Until(() => Main.player == apple);
        // Once the Apple is the player, the Pear it left can be hurt again.
        Assert.False(pear.IsInvulnerable());
    }

    [Fact]
    public void Push_ActionFacingAlongTheAttack_RadialAwayFromItsCentre()
    {
        Game.Start("ground -8 -8 8 8", "Peach 0 0 Player", "Apple 0.7 3 Dead");
        Apple target = Game.Unit<Apple>(0);
        Scene.Play("0.02 mouse 0 5");
        Scene.Play("0.45 Mouse0");
        Scene.Play("0.8");
        // Peach's swing pushes along its action facing (+z) and leaves x at 0.7.
        Assert.True(target.transform.position.z > 3.8f);
        Assert.Equal(0.7f, target.transform.position.x, 2);
        // A fresh scene: the Apple's swing pushes out from its centre, so a target at x 1.2 is
        // thrown sideways past 2.5.
        Game.Start("ground -8 -8 8 8", "Apple 0 0 Player", "Apple 1.2 3 Dead");
        target = Game.Unit<Apple>(1);
        Scene.Play("0.02 mouse 0 3");
        Scene.Play("0.35 Mouse0");
        Scene.Play("0.8");
        Assert.True(target.transform.position.x > 2.5f);
    }
}
