/*
 * Builds the decision-making input for a Pear unit, and maps each AI type to a difficulty rating
 * and a difficulty back to a type, partly at random. CreateAI wraps the result of CreateAIHelper
 * in an EasedInputSource. CreateAIHelper builds a set of Strategy objects whose lambdas close over
 * one caster and Main.player, then gives a type-specific subset to a Behavior. The private static
 * helpers supply the command and score lambdas those strategies call, reading live distances,
 * action stages and pathing each time they are invoked.
 */
using UnityEngine;

public class PearAI {
    public enum Type {
        Testing,
        Training,
        Basic,
        Aggressive,
        Defensive,
        Swinger,
        Followup,
        Sniper,
        Flanker
    }
    
    /// <summary>
    /// Rates an AI type from 1 to 4. Testing and any unlisted value fall to the default and rate 1,
    /// the same as Training.
    /// </summary>
    public static int GetDifficulty( Type AIType ) {
        switch ( AIType ) {
            case Type.Training:
                return 1;
            case Type.Basic:
                return 2;
            case Type.Aggressive:
            case Type.Defensive:
            case Type.Swinger:
                return 3;
            case Type.Followup:
            case Type.Sniper:
            case Type.Flanker:
                return 4;
            default:
                return 1;
        }
    }

    /// <summary>
    /// Not a strict inverse of GetDifficulty. 0 and 1 give Training, 2 gives Basic, 3 gives a
    /// random split between Aggressive and Defensive, 4 gives Followup, and anything else gives
    /// Training. Swinger, Sniper, Flanker and Testing are not returned here, so they are reached
    /// only by passing a type directly.
    /// </summary>
    public static Type GetAIByDifficulty( int difficulty )
    {
        switch ( difficulty ) {
            case 0:
            case 1:
                return Type.Training;
            case 2:
                return Type.Basic;
            case 3:
                // Random.value lies in [0,1], so a draw below 0.5 picks Aggressive about half the
                // time.
                return (Random.value < 0.5f) ? Type.Aggressive : Type.Defensive;
            case 4:
                return Type.Followup;
            default:
                return Type.Training;
        }
    }

    /// <summary>
    /// Returns the full weight only when every check passes. The caster must not be mid secondary
    /// combo and the player must be within 4.5 units. One minus the hold time ratio must be under
    /// Action.holdChargedRatio. The player must be inside a π/2 sweep but outside a 10 degree one.
    /// Otherwise it defers to AlwaysHoldAttackScore with the given ratio.
    /// </summary>
    static float SwingerHoldAttackScore( Unit caster, float weight, float alwaysHoldRatio ) {
        if ( !caster.secondaryCombo && Vector3.Distance( caster.Get2DPosition(), Main.player.Get2DPosition() ) < 4.5f && 1f - caster.PrimaryAction.GetTimeRatio( ActionStage.Type.Hold ) < Action.holdChargedRatio && !AIConditionLibrary.TargetWithinSweep( caster, 10f * Mathf.Deg2Rad ) && AIConditionLibrary.TargetWithinSweep( caster, Mathf.PI / 2f ) ) {
            return weight;
        }
        return ScoreLibrary.AlwaysHoldAttackScore( caster, weight, alwaysHoldRatio );
    }

    /// <summary>
    /// Aims the secondary at the player while the primary is neither ready nor channelling, then
    /// the primary once it is. Across successive evaluations this one command drives both halves of
    /// the combo. Shared by the aggressive and follow-up combo strategies.
    /// </summary>
    static Command AggressiveSecondaryCombo( Unit caster ) {
        Vector3 playerPos = Main.player.Get2DPosition();
        if ( !caster.PrimaryAction.ReadyOrChannel() ) {
            return new Command( Command.Type.Secondary, playerPos );
        }
        return new Command( Command.Type.Primary, playerPos );
    }
    /// <summary>
    /// Gives the weight only when the player is more than 5 units away but within the combo offset
    /// plus radius. The spot one jump length from the caster toward the player must also be
    /// pathable for the caster's collider; otherwise the score is -1. The distance uses the
    /// transform position, while the direction uses the 2D position.
    /// </summary>
    static float AggressiveSecondaryComboScore( Unit caster, float weight ) {
        Vector3 targetPos = Main.player.Get2DPosition();
        Vector3 casterPos = caster.transform.position;
        if ( Vector3.Distance( casterPos, targetPos ) <= Pear.secondaryComboOffsetDist + Pear.secondaryComboRadius
            && Vector3.Distance( casterPos, targetPos ) > 5.0f
            && Pathing.IsPathable( casterPos + ( ( targetPos - caster.Get2DPosition() ).normalized * Pear.secondaryComboJumpDistance ), caster.GetCollisionAgent().GetColliderRadius() ) )
                return weight;
        return -1f;
    }
    /// <summary>
    /// Gives the weight only when three checks pass; otherwise -1. The primary must be ready,
    /// channelling or executing. The jump landing point toward the player must be pathable. The
    /// player must be stunned.
    /// </summary>
    static float FollowupSecondaryComboScore( Unit caster, float weight ) {
        Vector3 targetPos = Main.player.Get2DPosition();
        Vector3 casterPos = caster.transform.position;
        if ( ( caster.PrimaryAction.ReadyOrChannel() || caster.PrimaryAction.CheckStageType( ActionStage.Type.Execute ) ) && Pathing.IsPathable( casterPos + ( ( targetPos - caster.Get2DPosition() ).normalized * Pear.secondaryComboJumpDistance ), caster.GetCollisionAgent().GetColliderRadius() ) && Main.player.Stunned() )
            return weight;
        return -1f;
    }

    /// <summary>
    /// Takes no caster; the aim comes from TargetLibrary.TargetPlayer with 0.25.
    /// </summary>
    static Command DefensiveSecondary() {
        Vector3 targetVal;
        targetVal = TargetLibrary.TargetPlayer( 0.25f );
        return new Command( Command.Type.Secondary, targetVal );
    }
    /// <summary>
    /// Lead time is the travel time at missile speed. For example, 8 units at a speed of 16 gives
    /// 0.5, which is passed along with a jitter of 1.
    /// </summary>
    static Command SniperSecondary( Unit caster ) {
        Vector3 targetVal;
        Vector3 playerPos = Main.player.Get2DPosition();
        targetVal = TargetLibrary.TargetPlayerWithJitter( Vector3.Distance( caster.Get2DPosition(), playerPos ) / Pear.secondaryMissileSpeed, 1f );
        return new Command( Command.Type.Secondary, targetVal );
    }
    /// <summary>
    /// True only when the secondary is ready or channelling and the straight path has no holes. The
    /// path runs from the caster to a point secondaryMoveDistance directly away from forwardTarget.
    /// With the caster at the origin and the player at (3,0,0), the checked end point is
    /// (-secondaryMoveDistance,0,0), behind the caster.
    /// </summary>
    static bool SecondaryIsAvailableAndSafe( Unit caster, Vector3 forwardTarget ) {
        if ( caster.SecondaryAction.ReadyOrChannel() ) {
            Vector3 casterPosition = caster.Get2DPosition();
            Vector3 targetPosition = casterPosition + ( ( casterPosition - forwardTarget ).normalized * Pear.secondaryMoveDistance );
            return Pathing.DirectPathHasNoHoles( casterPosition, targetPosition, caster.GetCollisionAgent().GetColliderRadius() );
        }
        return false;
    }
    /// <summary>
    /// Returns -1 while the retreat path fails the check or the caster's current action is its
    /// primary. Otherwise the weight is scaled by CurveLibrary.Linear over the caster-to-player
    /// distance, using -0.5 and 3.
    /// </summary>
    static float DefensiveSecondaryScore( Unit caster, float weight ) {
        if ( !SecondaryIsAvailableAndSafe( caster, Main.player.Get2DPosition() ) || caster.CurrentAction == caster.PrimaryAction ) {
            return -1f;
        }
        return weight * ( CurveLibrary.Linear( Vector3.Distance( Main.player.Get2DPosition(), caster.Get2DPosition() ), -0.5f, 3f ) );
    }
    /// <summary>
    /// Target is the zero vector; no aim is computed for the charged combo.
    /// </summary>
    static Command SecondaryChargedCombo() {
        return new Command( Command.Type.Secondary, Vector3.zero );
    }
    /// <summary>
    /// Issues a plain primary while the secondary is not ready. Otherwise it aims the secondary at
    /// a backstab point, letting TryDirections try alternatives with 5 and 8.
    /// </summary>
    static Command PrimaryCombo( Unit caster ) {
        if ( !caster.SecondaryAction.Ready() ) {
            return new Command( Command.Type.Primary, Vector3.zero );
        }
        bool success;
        return new Command( Command.Type.Secondary, TargetLibrary.TryDirections( caster, TargetLibrary.TargetSecondaryForBackstab( caster ), 5, 8f, out success ) );
    }

    /// <summary>
    /// Public entry point; the Behavior from CreateAIHelper is wrapped in an EasedInputSource.
    /// </summary>
    public static InputSource CreateAI( Unit caster, Type type ) {
        return new EasedInputSource( CreateAIHelper( caster, type ) );
    }

    /// <summary>
    /// Each call builds a fresh set of strategies bound to this caster and returns a Behavior made
    /// of those the type uses. Strategies built from a name and closures read caster state
    /// directly. Those that also take the caster get an AIStatus passed into their lambdas. Boolean
    /// lambdas after the score lambda are further checks given to the Strategy.
    /// </summary>
    public static InputSource CreateAIHelper( Unit caster, Type type ) {
        
        // Fires the defensive secondary at a constant score of 1; only the Testing type uses it.
        Strategy testingMissile = new Strategy(
            "TestingMissile",
            () => DefensiveSecondary(),
            () => 1
        );

        // The attack variants share the CanAttack check at 5 units and the primary travel
        // distance. They are all off while a primary combo is possible, leaving that moment to
        // eatPea.
        Strategy attack = new Strategy(
            "Attack",
            () => CommandLibrary.Attack( caster ),
            () => ScoreLibrary.AttackScore( caster, 0.5f, 0.125f ),
            () => AIConditionLibrary.CanAttack( caster, 5f, Pear.primaryTravelDistance ),
            () => !caster.CanPrimaryCombo()
        );

        Strategy cAttack = new Strategy(
            "CAttack",
            () => CommandLibrary.Attack( caster ),
            () => ScoreLibrary.ConservativeAttackScore( caster, 0.5f ),
            () => AIConditionLibrary.CanAttack( caster, 5f, Pear.primaryTravelDistance ),
            () => !caster.CanPrimaryCombo()
        );

        Strategy leadingAttack = new Strategy(
            "LeadingAttack",
            () => CommandLibrary.LeadingAttack( caster, Pear.primaryChannelTime ),
            () => ScoreLibrary.AttackScore( caster, 0.5f, 0.125f ),
            () => AIConditionLibrary.CanAttack( caster, 5f, Pear.primaryTravelDistance ),
            () => !caster.CanPrimaryCombo()
        );

        // The three always-hold variants differ only in the ratio passed to AlwaysHoldAttackScore:
        // 0.99, 0.75 and 0.5.
        Strategy alwaysHoldAttack = new Strategy(
            "AlwaysHoldAttack",
            () => CommandLibrary.HoldAttack( caster ),
            () => ScoreLibrary.AlwaysHoldAttackScore( caster, 0.5f, 0.99f ),
            () => AIConditionLibrary.HoldingAttack( caster )
        );

        Strategy alwaysHoldAttack2 = new Strategy(
            "AlwaysHoldAttack2",
            () => CommandLibrary.HoldAttack( caster ),
            () => ScoreLibrary.AlwaysHoldAttackScore( caster, 0.5f, 0.75f ),
            () => AIConditionLibrary.HoldingAttack( caster )
        );

        Strategy alwaysHoldAttack3 = new Strategy(
            "AlwaysHoldAttack3",
            () => CommandLibrary.HoldAttack( caster ),
            () => ScoreLibrary.AlwaysHoldAttackScore( caster, 0.5f, 0.5f ),
            () => AIConditionLibrary.HoldingAttack( caster )
        );

        Strategy holdAttack = new Strategy(
            "HoldAttack",
            () => CommandLibrary.HoldAttack( caster ),
            () => ScoreLibrary.HoldAttackScore( caster, 0.5f ),
            () => AIConditionLibrary.HoldingAttack( caster )
        );

        // Requires the hold-stage time to exceed the current Time.deltaTime, so a hold that has
        // barely begun does not qualify.
        Strategy shortHoldAttack = new Strategy(
            "ShortHoldAttack",
            () => CommandLibrary.HoldAttack( caster ),
            () => ScoreLibrary.HoldAttackScoreShorter( caster, 0.5f ),
            () => AIConditionLibrary.HoldingAttack( caster ),
            () => caster.PrimaryAction.GetTime( ActionStage.Type.Hold ) > Time.deltaTime
        );

        Strategy swingingHoldAttack = new Strategy(
            "SwingingHoldAttack3",
            () => CommandLibrary.HoldAttack( caster ),
            () => SwingerHoldAttackScore( caster, 0.5f, 0.5f ),
            () => AIConditionLibrary.HoldingAttack( caster )
        );

        Strategy swingingHoldAttack2 = new Strategy(
            "SwingingHoldAttack",
            () => CommandLibrary.HoldAttack( caster ),
            () => SwingerHoldAttackScore( caster, 0.5f, 0f ),
            () => AIConditionLibrary.HoldingAttack( caster )
        );

        // Both defensive secondaries stay off while either a secondary combo or a secondary
        // charged combo is possible.
        Strategy defensiveSecondary = new Strategy(
            "DefensiveSecondary",
            () => DefensiveSecondary(),
            () => DefensiveSecondaryScore( caster, 0.4f ),
            () => !caster.CanSecondaryCombo() && !caster.CanSecondaryChargedCombo()
        );

        // Constant score 0.4. Besides the combo checks, only SecondaryIsAvailableAndSafe gates it.
        Strategy alwaysSecondary = new Strategy(
            "AlwaysSecondary",
            () => DefensiveSecondary(),
            () => 0.4f,
            () => !caster.CanSecondaryCombo() && !caster.CanSecondaryChargedCombo(),
            () => SecondaryIsAvailableAndSafe( caster, Main.player.Get2DPosition() )
        );

        // Same checks and score as alwaysSecondary, and the same name string, but it aims with
        // SniperSecondary's leading, jittered target.
        Strategy alwaysSnipe = new Strategy(
            "AlwaysSecondary",
            () => SniperSecondary( caster ),
            () => 0.4f,
            () => !caster.CanSecondaryCombo() && !caster.CanSecondaryChargedCombo(),
            () => SecondaryIsAvailableAndSafe( caster, Main.player.Get2DPosition() )
        );

        // Scores 0.75 when a primary combo is possible and the player passes MaxDistance at 5.5.
        Strategy eatPea = new Strategy(
            "EatPea",
            () => PrimaryCombo( caster ),
            () => 0.75f,
            () => AIConditionLibrary.CanPerformPrimaryCombo( caster ),
            () => AIConditionLibrary.MaxDistance( caster, 5.5f )
            
        );

        // The second check lets the secondary fire while the primary is unavailable. Once the
        // primary is ready or channelling, it demands a straight path to the player, checked for
        // holes only, over the primary travel distance. The third check looks for holes along
        // actionFacing over primary travel plus jump distance combined.
        Strategy aggressiveSecondaryCombo = new Strategy(
            "AggressiveSecondaryCombo",
            () => AggressiveSecondaryCombo( caster ),
            () => AggressiveSecondaryComboScore( caster, 0.7f ),
            () => AIConditionLibrary.TargetWithinSweep( caster, 20f * Mathf.Deg2Rad ),
            () => !caster.PrimaryAction.ReadyOrChannel() || TargetLibrary.CheckStraightPathToPlayerHolesOnly( caster, Pear.primaryTravelDistance ),
            () => AIConditionLibrary.NoHolesOnPath( caster, caster.Get2DPosition() + caster.actionFacing * ( Pear.primaryTravelDistance + Pear.secondaryComboJumpDistance ) ),
            () => AIConditionLibrary.CanPerformSecondaryCombo( caster )
        );

        // Has no checks of its own, so FollowupSecondaryComboScore alone decides. It stays at -1
        // unless the player is stunned.
        Strategy followupSecondaryCombo = new Strategy(
            "FollowupSecondaryCombo",
            () => AggressiveSecondaryCombo( caster ),
            () => FollowupSecondaryComboScore( caster, 0.7f )
        );

        // Fires the charged combo when the player passes MaxDistance at 4.5 but is outside the π/2
        // sweep, that is, not ahead of the caster.
        Strategy secondaryChargedCombo = new Strategy(
            "SecondaryChargedCombo",
            () => SecondaryChargedCombo(),
            () => 0.7f,
            () => !AIConditionLibrary.TargetWithinSweep( caster, Mathf.PI / 2f ),
            () => AIConditionLibrary.MaxDistance( caster, 4.5f ),
            () => caster.CanSecondaryChargedCombo()
        );
        // Movement strategies take the caster and receive an AIStatus. stayAtRange keeps 5 units
        // with its own 0.2 score. stayAtRangeMain and stayAtRangeFurther keep 4 and 6 units and
        // reuse the MoveToPlayer score of 0.66 and 8.
        Strategy moveToPlayer = new Strategy(
            "MoveToPlayer",
            caster,
            (AIStatus status) => CommandLibrary.MoveToPlayer( status ),
            (AIStatus status) => ScoreLibrary.MoveToPlayerScore( status, 0.66f, 8.0f )
        );
        Strategy stayAtRange = new Strategy(
            "StayAtRange",
            caster,
            (AIStatus status) => CommandLibrary.StayAtRange( status, 5f ),
            (AIStatus status) => ScoreLibrary.StayAtRangeScore( status, 0.2f )
        );
        Strategy stayAtRangeMain = new Strategy(
            "StayAtRangeMain",
            caster,
            (AIStatus status) => CommandLibrary.StayAtRange( status, 4f ),
            (AIStatus status) => ScoreLibrary.MoveToPlayerScore( status, 0.66f, 8.0f )
        );
        Strategy stayAtRangeFurther = new Strategy(
            "StayAtRangeFurther",
            caster,
            (AIStatus status) => CommandLibrary.StayAtRange( status, 6f ),
            (AIStatus status) => ScoreLibrary.MoveToPlayerScore( status, 0.66f, 8.0f )
        );
        // Testing returns before the switch, so its Behavior holds only testingMissile.
        if ( type == Type.Testing ) {
            return new Behavior( testingMissile );
        }
        // Fallback set for types without a case below, which includes Training.
        Strategy[] common = new Strategy[3] { attack, moveToPlayer, alwaysHoldAttack };
        switch ( type ) {
            case Type.Basic:
                return new Behavior( attack, moveToPlayer, stayAtRange, alwaysHoldAttack2 );
            case Type.Aggressive:
                return new Behavior( leadingAttack, moveToPlayer, aggressiveSecondaryCombo, alwaysHoldAttack3 );
            case Type.Defensive:
                return new Behavior( attack, stayAtRangeMain, defensiveSecondary, holdAttack );
            case Type.Swinger:
                return new Behavior( attack, moveToPlayer, stayAtRange, alwaysSecondary, swingingHoldAttack );
            case Type.Followup:
                return new Behavior( leadingAttack, stayAtRangeFurther, followupSecondaryCombo, defensiveSecondary, swingingHoldAttack2 );
            case Type.Sniper:
                return new Behavior( leadingAttack, stayAtRangeFurther, alwaysSnipe, swingingHoldAttack2, secondaryChargedCombo );
            case Type.Flanker:
                return new Behavior( leadingAttack, moveToPlayer, stayAtRange, swingingHoldAttack2, secondaryChargedCombo, eatPea );
            default:
                return new Behavior( common );
        }
    }
}
