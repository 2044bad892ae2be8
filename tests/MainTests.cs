// Main and the player's side: walking and firing, the HUD, the camera, the transfer, the AI tracker, the death screen.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Runs scenes through Game.Start and Scene.Play to check the player's controls, the mouse target,
/// the camera, the transfer to another unit, the AI tracker, debug squares, the enemy-in-front test
/// and the level timer. Field reads a named field by reflection, moving to base types when it is
/// not found. Hud, TransferBar and Near build on Field or on Vector3 distance. Some tests set state
/// directly, such as thirdPersonCamera, Input.mousePosition, actionFacing and dead, to reach cases
/// that no level line gives.
/// </summary>
public class MainTests
{
    private const string Ground = "ground -10 -10 10 10";

    private static T Field<T>(object owner, string name, System.Type type = null)
    {
        FieldInfo f = (type ?? owner.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        // On a miss it retries on the base type, so fields declared on a base class such as Unit
        // are found from a subclass.
        return f != null ? (T)f.GetValue(owner) : Field<T>(owner, name, (type ?? owner.GetType()).BaseType);
    }

    private static Text Hud(string textField)
    {
        return Field<Text>(Main.instance, textField);
    }

    private static Image[] TransferBar()
    {
        // segments is the bar singleton's private Image array.
        return Field<Image[]>(PlayerTransferBar.instance, "segments");
    }

    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
    {
        // The failure message shows both vectors.
        Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " vs " + actual);
    }

    [Fact]
    public void WasdWalks_TheMouseAims_Mouse0AndMouse1Fire()
    {
        Game.Start(Ground, "Apple 0 0 Player", "Apple 0 3.5 Dead");
        Unit player = Main.player;
        // Holding Mouse0 with the mouse ahead at (0, 4) starts the primary action facing +z.
        Scene.Play("0.1 Mouse0 mouse 0 4");
        Assert.Same(player.PrimaryAction, player.CurrentAction);
        Near(Vector3.forward, player.actionFacing);
        Scene.Play("1");
        // The enemy 3.5 ahead loses one point.
        Assert.Equal(2, Scene.Health(Game.Unit<Apple>(1)));
        Vector3 before = player.transform.position;
        Scene.Play("0.1 Mouse1 mouse 6 0");
        Assert.Same(player.SecondaryAction, player.CurrentAction);
        Scene.Play("0.3");
        Vector3 move = player.transform.position - before;
        // The Mouse1 action aimed at +x carries the player over 3 units along x in 0.3 s with
        // little drift in z.
        Assert.True(move.x > 3 && Mathf.Abs(move.z) < 1.5f, move.ToString());
        before = player.transform.position;
        Scene.Play("0.5 A");
        move = player.transform.position - before;
        // A on its own walks the player along -x.
        Assert.True(move.x < -1.5f && Mathf.Abs(move.z) < 0.1f, move.ToString());
    }

    [Fact]
    public void MouseTargetColour_ShowsHoldingChargedAndComboReady()
    {
        Game.Start(Ground, "Apple 0 0 Player");
        SpriteRenderer target = Field<SpriteRenderer>(Main.mouseTarget, "sr");
        Scene.Play("0.1 mouse 3 3");
        Assert.Equal(Color.white, target.color);
        Near(new Vector3(3, 0, 3), Main.mouseTarget.transform.position, 0.2f);
        // The target is white at rest, yellowish while Mouse0 is held, and reddish once the hold
        // reaches 1.0 s in total (0.4 + 0.6).
        Scene.Play("0.4 Mouse0");
        Assert.Equal(new Color(1, 1, 0.4f), target.color);
        Scene.Play("0.6 Mouse0");
        Assert.Equal(new Color(1, 0.66f, 0.66f), target.color);
        Scene.Play("0.1");
        Assert.Same(Main.player.PrimaryChargedAction, Main.player.CurrentAction);
        // Cyan while the charged action runs, then white again once it ends.
        Assert.Equal(new Color(0.5f, 1, 1), target.color);
        Scene.Play("0.8");
        Assert.Equal(Color.white, target.color);
    }

    [Fact]
    public void CameraFollowsThePlayerInBothModes_AndShakesWhenThePlayerIsHit()
    {
        Game.Start(Ground, "Apple 0 0 Player");
        Transform rig = CameraFollowPlayer.instance.transform;
        Scene.Play("1 D");
        // With D held the rig trails the player along x, at height 10 and z -6.
        Assert.InRange(rig.position.x, 1, Main.player.transform.position.x);
        Near(new Vector3(rig.position.x, 10, -6), rig.position);

        Main.instance.thirdPersonCamera = true; //no level line or flag sets it: a Main field
        Input.mousePosition = new Vector3(100, 0, 0); //the mouse moves right: the camera turns right around the player
        Scene.Play("0.5");
        // The rig's forward direction flattened onto the ground.
        Vector3 forward = new Vector3(rig.forward.x, 0, rig.forward.z).normalized;
        Assert.True(forward.x > 0.5f, forward.ToString());
        Vector3 before = Main.player.transform.position;
        Scene.Play("0.5 W");
        Scene.Play("0.5");
        // W walks along the camera's flattened forward, and the rig sits behind the player on that
        // line.
        Near(forward, (Main.player.transform.position - before).normalized);
        Vector3 offset = rig.position - Main.player.Get2DPosition();
        Near(forward, -new Vector3(offset.x, 0, offset.z).normalized);

        Game.Start(Ground, "Apple 0 0 Player", "Pear 0 2 Training");
        Scene.Play("1");
        // In this fresh scene the Training Pear has not struck after 1 s, so there is no shake.
        Assert.Equal(Vector3.zero, CameraShake.instance.transform.localPosition);
        Scene.Play("0.3");
        Assert.Equal(2, Scene.Health(Main.player));
        // After its hit the player is on 2 health and the shake has moved left by more than 0.1.
        Assert.True(CameraShake.instance.transform.localPosition.x < -0.1f);
    }

    [Fact]
    public void Transfer_HitsFillTheBar_SpaceSlowsTime_ReleasingMakesTheHighlightedEnemyThePlayer()
    {
        // Three Dead Apples and a Training Pear stand about 3 ahead, in reach of one swing.
        Game.Start(Ground, "Apple 0 0 Player", "Apple -1.5 3 Dead", "Apple -0.5 3.4 Dead", "Apple 0.5 3.4 Dead", "Pear 1.5 3 Training");
        Unit apple = Main.player;
        Pear pear = Game.Unit<Pear>();
        Scene.Play("0.1 Mouse0 mouse 0 3");
        Scene.Play("0.9");
        Assert.All(TransferBar(), s => Assert.Equal(1, s.fillAmount));
        // Exactly one segment shows the sprite of the Pear's full health bar.
        Assert.Equal(1, TransferBar().Count(s => s.sprite == Field<HPBar>(pear, "hpBar").fullSprite));
        Scene.Play("0.1 mouse 6 6");
        // The mouse at (6, 6) is nearest the Pear, so the Pear is highlighted and the marker sits
        // on it.
        Assert.Same(pear, PlayerTransferTarget.instance.currentHighlight);
        Near(pear.Get2DPosition(), PlayerTransferTarget.instance.transform.position);
        Scene.Play("0.2 Space");
        // While Space is held, time runs at a tenth.
        Assert.Equal(0.1f, Time.timeScale);
        Assert.Equal(2, Scene.Health(pear));
        float appleDistance = Vector3.Distance(apple.Get2DPosition(), pear.Get2DPosition());
        Scene.Play("0.4");
        Assert.Equal(1, Time.timeScale);
        // After release the Pear is the player, on 3 health with both actions ready, and the Apple
        // has joined the enemies, pushed more than 0.5 further away.
        Assert.Same(pear, Main.player);
        Assert.True(pear.isPlayer && !apple.isPlayer && Main.allEnemies.Contains(apple));
        Assert.Equal(3, Scene.Health(pear));
        Assert.True(pear.PrimaryAction.Ready() && pear.SecondaryAction.Ready());
        Assert.True(Vector3.Distance(apple.Get2DPosition(), pear.Get2DPosition()) > appleDistance + 0.5f);
    }

    [Fact]
    public void HoveringAUnit_ShowsItsAIStrategiesAndScoresInTheTracker()
    {
        Game.Start(Ground, "Apple 0 0 Player", "Pear 4 4 Training");
        Scene.Play("0.2 mouse 4 4");
        // The Pear's AI is an EasedInputSource around a Behavior, whose strategies the tracker
        // lists.
        Behavior behavior = (Behavior)((EasedInputSource)Game.Unit<Pear>().GetAI()).GetBaseInput();
        AITrackerBar[] bars = Object.FindObjectsOfType<AITrackerBar>();
        // There is one bar per strategy, with titles in the same order.
        Assert.Equal(behavior.GetStrategies().Select(s => s.name), bars.Select(b => Field<Text>(b, "titleText").text));
        //the tracker reads the scores a frame before the unit thinks again
        Assert.All(bars.Zip(behavior.GetLastScores()), p => Assert.Equal(p.Second, float.Parse(Field<Text>(p.First, "valueText").text), 1));
        Assert.Contains("[Title] MoveToPlayer", Scene.Snapshot());
    }

    [Fact]
    public void DebugSquares_ShowTheMouseAndPrimaryInputInGame()
    {
        Game.Start(Ground, "Apple 0 0 Player");
        Image[] squares = Object.FindObjectsOfType<DebugSquare>().Select(d => Field<Image>(d, "image")).ToArray();
        // There are two squares: green while input is held in game, grey once it is released.
        Assert.Equal(2, squares.Length);
        Scene.Play("0.1 Mouse0 mouse 0 3");
        Assert.All(squares, s => Assert.Equal(new Color(0, 1, 0), s.color));
        Scene.Play("0.1");
        Assert.All(squares, s => Assert.Equal(new Color(0.3f, 0.3f, 0.3f), s.color));
    }

    [Fact]
    public void TransferCharge_IsTheHealthThePlayersHitsTake_UpToFour()
    {
        Game.Start(Ground, "Apple 0 0 Player", "Pear 5 0 Training");
        Unit player = Main.player, pear = Game.Unit<Pear>();
        player.Damage(1, pear.PrimaryAction, pear, null, Vector3.zero); //an AI's hit gives nothing
        pear.Damage(5, player.PrimaryAction, player, null, Vector3.zero); //three health: three charges
        // Five damage on a 3-health Pear counts as three charges, which is not enough; two more
        // make a transfer possible.
        Assert.False(player.CanTransfer());
        player.AddPlayerTransferCharge(2, null);
        Assert.True(player.CanTransfer());
    }

    [Fact]
    public void TransferHighlight_IsTheLivingEnemyNearestTheMouse_OnlyWhenTheBarIsFull()
    {
        Game.Start(Ground, "Apple 0 0 Player", "Apple -4 4 Dead", "Apple 4 4 Dead");
        Scene.Play("0.1 mouse 5 5");
        // Nothing is highlighted while the bar is empty.
        Assert.Null(PlayerTransferTarget.instance.currentHighlight);
        Main.player.AddPlayerTransferCharge(4, null);
        // Killing the Apple at (4, 4), nearest the mouse, passes the highlight to the living one
        // at (-4, 4), even though it is further away.
        Game.Unit<Apple>(2).Damage(3, Main.player.PrimaryAction, Main.player, null, Vector3.zero);
        Scene.Play("0.1");
        Assert.Same(Game.Unit<Apple>(1), PlayerTransferTarget.instance.currentHighlight);
    }

    [Fact]
    public void EnemyInFront_WithinTheDistanceAndTheAngleOfTheActionFacing()
    {
        Game.Start(Ground, "Apple 0 0 Player", "Apple 1 1 Dead");
        Unit player = Main.player, enemy = Game.Unit<Apple>(1);
        player.actionFacing = Vector3.forward; //the enemy is 45 degrees off, 1.41 away
        // The enemy is 1.41 away at 45 degrees, inside 1.75 and π/3 but outside 1.3 and π/5.
        Assert.True(Main.instance.UnitHasEnemyInFront(player, 1.75f, Mathf.PI / 3));
        Assert.False(Main.instance.UnitHasEnemyInFront(player, 1.3f, Mathf.PI / 3));
        Assert.False(Main.instance.UnitHasEnemyInFront(player, 1.75f, Mathf.PI / 5));
        enemy.actionFacing = new Vector3(-1, 0, -1).normalized; //an AI's enemy is the player
        Assert.True(Main.instance.UnitHasEnemyInFront(enemy, 1.75f, Mathf.PI / 3));
        enemy.dead = true;
        // A dead enemy no longer counts.
        Assert.False(Main.instance.UnitHasEnemyInFront(player, 1.75f, Mathf.PI / 3));
    }

    [Fact]
    public void LevelTime_RunsDownOnTheHUD_LosesTwoSecondsAPointOfDamage_ShowsMinutesAndSeconds_StopsAtZero()
    {
        Game.Start(Ground, "Apple 0 0 Player");
        // 120 s minus a moment reads 1:59.
        Assert.Equal("1:59", Hud("levelTimeText").text);
        Scene.Play("1");
        Assert.Equal("1:58", Hud("levelTimeText").text);
        Main.player.Damage(1, null, null, null, Vector3.zero);
        // One point of damage takes 2 s off: 120 minus the elapsed time minus 2.
        Assert.Equal(120 - Time.time - 2, Field<float>(Main.instance, "levelTime"), 3);
        Main.instance.ShortenLevelTime(52);
        Scene.Play("0.1");
        // About 117 s less 52 and the 0.1 s played leaves about 64.9, shown as 1:04.
        Assert.Equal("1:04", Hud("levelTimeText").text);
        Main.instance.ShortenLevelTime(500);
        Scene.Play("0.1");
        // Shortening past zero shows 0:00, not a negative time.
        Assert.Equal("0:00", Hud("levelTimeText").text);
    }
}
