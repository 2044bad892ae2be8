// The action system as the player drives the units: stages, hold and charge, combos, cancels and cooldowns.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ActionTests
{
    //the player's unit at (0, 0) aiming at +z, one enemy Apple straight ahead; returns the enemy
    private static Unit Start(string unit, float enemyZ, string enemyAI = "Dead", float enemyX = 0)
    {
        // Invariant formatting keeps a decimal point in the enemy's coordinates whatever the
        // machine's locale.
        Game.Start("ground -8 -8 8 8", unit + " 0 0 Player", System.FormattableString.Invariant($"Apple {enemyX} {enemyZ} {enemyAI}"));
        // One short frame that only points the mouse, before any button is pressed.
        Scene.Play("0.02 mouse 0 9");
        return Main.allEnemies[0];
    }

    private static string Now()
    {
        return Scene.ActionName(Main.player);
    }

    //what an ability icon shows of its cooldown
    private static float Icon(AbilityIcon icon)
    {
        // Reads the private cooldown image by reflection: 0 means ready, and it starts near 1 when
        // a cooldown begins.
        return ((Image)typeof(AbilityIcon).GetField("cooldown", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(icon)).fillAmount;
    }

    [Fact]
    public void Primary_ChannelsHoldsWhileHeldExecutesAndCoolsDown_HittingTheEnemyInItsArc()
    {
        Unit enemy = Start("Apple", 2.5f);
        // Holding for 0.2 s is still in the channel, and the icon shows no cooldown yet.
        Scene.Play("0.2 Mouse0");
        Assert.Equal("Primary/Channel", Now());
        Assert.Equal(0, Icon(Main.instance.leftAbilityIcon));
        // Holding a further 0.5 s reaches the hold, which lasts while the button stays down.
        Scene.Play("0.5 Mouse0");
        Assert.Equal("Primary/Hold", Now());
        // Letting go starts the execute; 0.3 s later the action has ended and the enemy is down
        // from 3 health to 2.
        Scene.Play("0.3");
        Assert.Equal("Primary/Execute", Now());
        Scene.Play("0.3");
        Assert.Equal("-", Now());
        Assert.Equal(2, Scene.Health(enemy));
        Assert.True(Icon(Main.instance.leftAbilityIcon) > 0.5f);
        // Clicks during the cooldown start nothing.
        Scene.Play("0.2 Mouse0");
        Assert.Equal("-", Now());
        Scene.Play("0.5");
        Assert.True(Main.player.PrimaryAction.Ready());
        Assert.Equal(0, Icon(Main.instance.leftAbilityIcon));
        // Once ready again, a click starts a fresh channel.
        Scene.Play("0.1 Mouse0");
        Assert.Equal("Primary/Channel", Now());
    }

    [Fact]
    public void PrimaryHeldPastTheChargedPoint_SwitchesToTheChargedActionWithoutCooldown()
    {
        Unit enemy = Start("Apple", 2.5f);
        Scene.Play("1.2 Mouse0");
        Assert.Equal("Primary/Hold", Now());
        Scene.Play("0.05");
        // Held past the charged point, the primary turns into the charged action, and the primary
        // is left ready with no cooldown.
        Assert.Equal("PrimaryCharged/Execute", Now());
        Assert.True(Main.player.PrimaryAction.Ready());
        Scene.Play("0.5");
        Assert.Equal("-", Now());
        Assert.Equal(2, Scene.Health(enemy));
        Assert.True(enemy.Interrupted());
    }

    [Fact]
    public void Secondary_PeachShovesTheEnemiesOnceAndGoesOnCooldown()
    {
        // Two Dead Apples side by side ahead of the Peach, both inside the shove.
        Game.Start("ground -8 -8 8 8", "Peach 0 0 Player", "Apple -0.5 2.5 Dead", "Apple 0.5 2.5 Dead");
        Scene.Play("0.02 mouse 0 9");
        Scene.Play("0.017 Mouse1");
        Assert.Equal("Secondary/Execute", Now());
        Scene.Play("0.3");
        Assert.Equal("-", Now());
        foreach (Unit enemy in Main.allEnemies)
        {
            // Pushed from z 2.5 to beyond 4.
            Assert.True(enemy.transform.position.z > 4);
            Assert.True(enemy.Stunned());
        }
        Assert.True(Main.player.SecondaryAction.CheckStageType(ActionStage.Type.Cooldown));
        Assert.True(Icon(Main.instance.rightAbilityIcon) > 0.9f);
    }

    [Fact]
    public void PrimaryCombo_PrimaryDuringTheSecondarySlamsAndPutsThePrimaryOnCooldown()
    {
        Unit enemy = Start("Apple", 2.5f);
        Scene.Play("0.05 Mouse1");
        Assert.Equal("Secondary/Execute", Now());
        // The primary is pressed while the secondary is still executing.
        Scene.Play("0.15 Mouse0");
        Scene.Play("0.05");
        Assert.Equal("PrimaryCombo/Execute", Now());
        Scene.Play("0.3");
        Assert.Equal("-", Now());
        Assert.Equal(2, Scene.Health(enemy));
        // The combo puts the primary on cooldown, even though the plain primary never ran.
        Assert.True(Main.player.PrimaryAction.CheckStageType(ActionStage.Type.Cooldown));
    }

    //the enemy stands just past the primary's reach: only the stab hits it, pulls it back and stuns it when it ends
    [Fact]
    public void SecondaryCombo_SecondaryDuringThePrimaryStabsAndStunsWhoIsStillInTheSplat()
    {
        Unit enemy = Start("Apple", 5.6f);
        Scene.Play("0.1 Mouse0");
        Scene.Play("0.1 Mouse1");
        Scene.Play("0.7");
        Assert.Equal("SecondaryCombo/Execute", Now());
        // During the stab the enemy still has full health.
        Assert.Equal(3, Scene.Health(enemy));
        Scene.Play("1.2");
        Assert.Equal("-", Now());
        // 1.2 s later the stab has landed twice over, leaving 1 health.
        Assert.Equal(1, Scene.Health(enemy));
        Assert.True(enemy.Stunned());
        Assert.True(Main.player.SecondaryAction.CheckStageType(ActionStage.Type.Cooldown));
    }

    [Fact]
    public void SecondaryChargedCombo_SecondaryDuringTheChargedPrimaryThrowsTheEnemyBack()
    {
        Unit enemy = Start("Apple", 2.5f);
        Scene.Play("1.2 Mouse0");
        // The secondary is pressed during the charged primary.
        Scene.Play("0.2 Mouse1");
        Scene.Play("0.3");
        Assert.Equal("SecondaryChargedCombo/Execute", Now());
        Scene.Play("0.5");
        Assert.Equal("-", Now());
        // Thrown from z 2.5 to past 6.
        Assert.True(enemy.transform.position.z > 6);
        Assert.True(Main.player.SecondaryAction.CheckStageType(ActionStage.Type.Cooldown));
    }

    //the Training Apple strikes the player while it holds its primary with the secondary pressed
    [Fact]
    public void Interrupt_CancelsTheAction_NoComboFollows_CooldownRunsOnTheIcon()
    {
        Start("Apple", 2.5f, "Training");
        Unit player = Main.player;
        Scene.Play("0.5");
        // Holds both buttons frame by frame until the strike stuns the player, giving up after 150
        // frames.
        for (int i = 0; i < 150 && !player.Stunned(); i++)
        {
            Scene.Play("0.017 Mouse0 Mouse1");
        }
        Assert.True(player.Stunned());
        Scene.Play("0.05 Mouse1");
        // After the interrupt, pressing the secondary starts no combo and no action while stunned.
        Assert.Equal("-", Now());
        float fill = Icon(Main.instance.leftAbilityIcon);
        // The canceled primary is on cooldown, nearly full.
        Assert.True(fill > 0.8f);
        Scene.Play("0.3 Mouse1");
        // The cooldown keeps running during the stun, dropping by more than 0.3 in 0.3 s.
        Assert.True(Icon(Main.instance.leftAbilityIcon) < fill - 0.3f);
        // Waits out the stun, for at most 60 frames.
        for (int i = 0; i < 60 && player.Stunned(); i++)
        {
            Scene.Play("0.017 Mouse1");
        }
        Scene.Play("0.017 Mouse1");
        // Once the stun is over, the held secondary starts normally.
        Assert.Equal("Secondary/Execute", Now());
    }

    //a stun in mid-leap cancels the leap: the unit lands and can fall and collide again
    [Fact]
    public void Interrupt_InMidLeap_LandsTheUnit()
    {
        Start("Strawberry", 2.5f);
        Unit player = Main.player;
        Scene.Play("0.05 Mouse1");
        Scene.Play("0.4 Mouse0");
        Scene.Play("0.13");
        // Secondary, then primary, gives the Strawberry's leaping combo, which lifts it off the
        // ground.
        Assert.Equal("PrimaryCombo/Execute", Now());
        Assert.True(player.transform.position.y > 0.5f);
        player.AddStun();
        Scene.Play("0.05");
        // The stun brings the unit straight down to y = 0, with falling and collision on again.
        Assert.Equal(0, player.transform.position.y);
        Assert.True(player.canFall);
        Assert.False(player.GetCollisionAgent().disabled);
    }

    [Fact]
    public void Hold_HeldToItsEnd_ChargesWhileStillHeld()
    {
        Start("Apple", 6);
        // Held 1.4 s, past the end of the hold, the primary still turns into the charged action.
        Scene.Play("1.4 Mouse0");
        Assert.Equal("PrimaryCharged/Execute", Now());
    }

    //a finished action leaves a 0.2 s window for its combo
    [Fact]
    public void ComboWindow_SecondaryRightAfterThePrimaryCombos_LaterItDoesNot()
    {
        // A 0.1 s wait falls inside the 0.2 s combo window; 0.3 s is past it and gives the plain
        // secondary.
        foreach ((float wait, string expected) in new[] { (0.1f, "SecondaryCombo/Execute"), (0.3f, "Secondary/Execute") })
        {
            Start("Apple", 6);
            Scene.Play("0.05 Mouse0");
            // Steps frame by frame until the primary has finished, for at most 90 frames.
            for (int i = 0; i < 90 && Now() != "-"; i++)
            {
                Scene.Play("0.017");
            }
            Scene.Play(wait.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Scene.Play("0.05 Mouse1");
            Assert.Equal(expected, Now());
        }
    }

    //Apple's primary after a click: channel 0.3, a one-frame hold, executes 0.25 + 0.2, cooldown 0.75
    [Fact]
    public void StageTimes_EachStageRunsItsTime_AndGetTimeTellsPassedCurrentAndComing()
    {
        Start("Apple", 6);
        Action primary = Main.player.PrimaryAction;
        Dictionary<string, float> starts = new Dictionary<string, float>();
        for (int i = 0; i < 100; i++)
        {
            Scene.Play(i == 0 ? "0.017 Mouse0" : "0.017");
            // Labels like "Execute1" name the second Execute stage; "Ready" once the action is
            // free again.
            string stage = primary.Ready() ? "Ready" : primary.currentStage.type.ToString() + primary.GetStageIndexWithinType();
            if (!starts.ContainsKey(stage))
            {
                // Keeps the time of the first frame each stage was seen.
                starts[stage] = Time.time;
            }
            // In the first frame of the first execute: a passed stage reports 0, and coming stages
            // report their full length.
            if (stage == "Execute0" && Time.time - starts[stage] < 0.017f)
            {
                Assert.Equal(0, primary.GetTime(ActionStage.Type.Channel));
                Assert.Equal(0.2f, primary.GetTime(ActionStage.Type.Execute, 1));
                Assert.Equal(0.75f, primary.GetTime(ActionStage.Type.Cooldown));
            }
        }
        // Gaps between stage starts match the times above to within about two 0.017 s frames.
        Assert.Equal(0.3f, starts["Hold0"] - starts["Channel0"], 0.035f);
        Assert.Equal(0.25f, starts["Execute1"] - starts["Execute0"], 0.035f);
        Assert.Equal(0.2f, starts["Cooldown0"] - starts["Execute1"], 0.035f);
        Assert.Equal(0.75f, starts["Ready"] - starts["Cooldown0"], 0.035f);
        // Once ready, the cooldown has no time left.
        Assert.Equal(0, primary.GetTime(ActionStage.Type.Cooldown));
    }

    //Apple's arc spans 136 degrees; Pear's primary has a near zone (1 damage) and a far zone (2 damage) sharing one target list
    [Fact]
    public void PrimaryAreas_HitOnlyInsideTheirShape()
    {
        // Each case is unit, enemy x and z, and the enemy's health after a 0.6 s press and a 0.6 s
        // wait. It starts at 3: the Apple's arc misses the enemy at (2.5, 1.7), and the Pear deals
        // 1 at z 2.5 and 2 at z 4.3.
        foreach ((string unit, float x, float z, int health) in new[] { ("Apple", 2.5f, 1.7f, 3), ("Pear", 0, 2.5f, 2), ("Pear", 0, 4.3f, 1) })
        {
            Unit enemy = Start(unit, z, "Dead", x);
            Scene.Play("0.6 Mouse0");
            Scene.Play("0.6");
            Assert.Equal(health, Scene.Health(enemy));
        }
    }
}
