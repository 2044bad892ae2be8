/*
 * Builds Strawberry AI input the same way the Pear AI does. Types map to difficulties 1 to 4 and
 * back, and CreateAIHelper assembles a Behavior from strategies bound to one caster, which
 * CreateAI wraps in an EasedInputSource. Many strategies here are derived from a base strategy
 * through Strategy's + and ^ operators, so one base serves several AI types. Every type's Behavior
 * includes the low-scoring wait strategy.
 */
using UnityEngine;

public class StrawberryAI {
    public enum Type {
        Training,
        Basic,
        Sniper,
        Kicker,
        Escaper,
        Artillery,
        Fighter,
        Ranger
    }
    
    /// <summary>
    /// Training and any unlisted value rate 1.
    /// </summary>
    public static int GetDifficulty( Type AIType ) {
        switch ( AIType ) {
            case Type.Training:
                return 1;
            case Type.Basic:
                return 2;
            case Type.Sniper:
            case Type.Kicker:
            case Type.Escaper:
                return 3;
            case Type.Artillery:
            case Type.Fighter:
            case Type.Ranger:
                return 4;
            default:
                return 1;
        }
    }

    /// <summary>
    /// 1 gives Training and 2 gives Basic. 3 and 4 each split three ways with two draws. A first
    /// draw below 0.33 picks the first type; otherwise a second draw below 0.5 picks the second,
    /// else the third. That comes to roughly 33%, 33.5% and 33.5%. 0 and other values give
    /// Training.
    /// </summary>
    public static Type GetAIByDifficulty( int difficulty )
    {
        switch ( difficulty ) {
            case 1:
                return Type.Training;
            case 2:
                return Type.Basic;
            case 3:
                if ( Random.value < 0.33f) {
                    return Type.Sniper;
                }
                if ( Random.value < 0.5f ) {
                    return Type.Kicker;
                }
                return Type.Escaper;
            case 4:
                if ( Random.value < 0.33f ) {
                    return Type.Artillery;
                }
                if ( Random.value < 0.5f ) {
                    return Type.Fighter;
                }
                return Type.Ranger;
            default:
                return Type.Training;
        }
    }

    /// <summary>
    /// True only strictly between AIPrimaryRange and AIPrimaryChargedRange; a distance equal to
    /// either bound counts as outside.
    /// </summary>
    private static bool PlayerInChargedRange( Unit caster ) {
        float checkDistance = Vector3.Distance( Main.player.Get2DPosition(), caster.Get2DPosition() );
        return ( checkDistance > Strawberry.AIPrimaryRange ) && ( checkDistance < Strawberry.AIPrimaryChargedRange );
    }

    public static InputSource CreateAI( Unit caster, Type type ) {
        return new EasedInputSource( CreateAIHelper( caster, type ) );
    }

    /// <summary>
    /// Aims the secondary at the furthest wall target within secondaryRange, found by TargetLibrary
    /// from the status.
    /// </summary>
    static Command EscapeSecondary( AIStatus status ) {
        return new Command( Command.Type.Secondary, TargetLibrary.GetFurthestWallTarget( status, Strawberry.secondaryRange ) );
    }




    /// <summary>
    /// Strategies are built fresh on each call around this caster. The + operator pairs a strategy
    /// with a bool lambda, and ^ pairs it with a command or score lambda.
    /// </summary>
    public static InputSource CreateAIHelper( Unit caster, Type type ) {
        Strategy basicAttack = new Strategy(
            "Attack",
            () => CommandLibrary.Attack( caster ),
            () => ScoreLibrary.AttackScore( caster, 0.5f, 0.125f ),
            () => AIConditionLibrary.DontParry( caster ),
            () => !caster.CanPrimaryCombo()
        );

        // The cast requires the caster to be a Strawberry; the ranged check uses its carrot
        // missile's wall radius.
        Strategy sniperAttack = basicAttack + 
            ( () => AIConditionLibrary.CanRangedAttack( caster, Strawberry.AIPrimaryRange, 0f, ((Strawberry)caster).carrotMissileFromPrefab.GetWallRadius() )
        );

        Strategy kickerAttack = sniperAttack ^
            ( () => CommandLibrary.LeadingAttack( caster, Strawberry.primaryChannelTime ) );

        // Adds a check that passes when the player's primary cooldown time exceeds 0.5 or
        // MinDistance at 4 holds. Fighter and ranger attacks add the same check. Escaper and
        // ranger attacks also pass true to LeadingAttack.
        Strategy escaperAttack = ( sniperAttack ^
            ( () => CommandLibrary.LeadingAttack( caster, Strawberry.primaryChannelTime, true ) ) ) +
            ( () => Main.player.PrimaryAction.GetTime( ActionStage.Type.Cooldown ) > 0.5f || AIConditionLibrary.MinDistance( caster, 4f ) );

        Strategy fighterAttack = kickerAttack + 
            ( () => Main.player.PrimaryAction.GetTime( ActionStage.Type.Cooldown ) > 0.5f || AIConditionLibrary.MinDistance( caster, 4f ) );

        // Starts from basicAttack instead of sniperAttack, so its ranged check uses the charged
        // range rather than the normal range.
        Strategy artilleryAttack = ( basicAttack ^
            ( () => CommandLibrary.LeadingAttack( caster, Strawberry.primaryChannelTime ) ) ) +
            ( () => AIConditionLibrary.CanRangedAttack( caster, Strawberry.AIPrimaryChargedRange, 0f, ((Strawberry)caster).carrotMissileFromPrefab.GetWallRadius() ) );
        Strategy rangerAttack = ( artilleryAttack ^
            ( () => CommandLibrary.LeadingAttack( caster, Strawberry.primaryChannelTime, true ) ) ) +
            ( () => Main.player.PrimaryAction.GetTime( ActionStage.Type.Cooldown ) > 0.5f || AIConditionLibrary.MinDistance( caster, 4f ) );



        Strategy basicHold = new Strategy(
            "HoldAttack",
            () => CommandLibrary.HoldAttack( caster ),
            () => ScoreLibrary.HoldAttackScore( caster, 0.5f ),
            () => AIConditionLibrary.HoldingAttack( caster )
        );

        // Kicker and escaper holds use the same ratio, 0.75; fighterHold uses 0.5.
        Strategy kickerHold = basicHold ^
            ( () => ScoreLibrary.AlwaysHoldAttackScore( caster, 0.5f, 0.75f ) );

        Strategy escaperHold = basicHold ^
            ( () => ScoreLibrary.AlwaysHoldAttackScore( caster, 0.5f, 0.75f ) );

        Strategy fighterHold = basicHold ^
            ( () => ScoreLibrary.AlwaysHoldAttackScore( caster, 0.5f, 0.5f ) );

        // Also requires more than 0.02 of hold-stage time.
        Strategy shortHoldAttack = ( basicHold ^
            ( () => ScoreLibrary.HoldAttackScoreShorter( caster, 0.5f ) ) ) +
            ( () => caster.PrimaryAction.GetTime(ActionStage.Type.Hold) > 0.02f );

        // Fixed 0.66 while the hold is charging, the player is in the charged band and the player
        // is within a 10 degree sweep.
        Strategy chargedAttack = new Strategy(
            "ChargeAttack",
            () => CommandLibrary.HoldAttack( caster ),
            () => 0.66f,
            () => AIConditionLibrary.HoldingAttack( caster ),
            () => PlayerInChargedRange( caster ),
            () => AIConditionLibrary.TargetWithinSweep( caster, 10f * Mathf.Deg2Rad ),
            () => AIConditionLibrary.HoldingIsCharging( caster )
        );

        // Takes the caster, so its lambdas receive an AIStatus, though the score reads the caster
        // directly. It needs a possible simple secondary and a wall target within secondaryRange.
        // advancedEscapeSecondary swaps in AdvancedAvoidDangerScore with 0.33.
        Strategy escapeSecondary = new Strategy(
            "Escape",
            caster,
            EscapeSecondary,
            (AIStatus status) => ScoreLibrary.AvoidDangerScore( caster, 0.75f, 4f, 0.19f ),
            (AIStatus status) => AIConditionLibrary.CanSimpleSecondary( status ),
            (AIStatus status) => TargetLibrary.HasWallTarget( status, Strawberry.secondaryRange )
        );

        Strategy advancedEscapeSecondary = escapeSecondary ^
            ( (AIStatus status) => ScoreLibrary.AdvancedAvoidDangerScore( caster, 0.75f, 4f, 0.33f ) );
        // Scores 0.725, just above alwaysCombo's 0.7.
        Strategy alwaysChargedCombo = new Strategy(
            "AlwaysChargedCombo",
            () => new Command( Command.Type.Secondary, Vector3.zero ),
            () => 0.725f,
            () => caster.CanSecondaryChargedCombo()
        );

        // Requires the player within secondaryComboAttackLength and within a 2π/6, or 60 degree,
        // sweep.
        Strategy alwaysCombo = new Strategy(
            "SecondaryCombo",
            () => new Command( Command.Type.Secondary, Vector3.zero ),
            () => 0.7f,
            () => caster.CanSecondaryCombo(),
            () => AIConditionLibrary.MaxDistance( caster, Strawberry.secondaryComboAttackLength ),
            () => AIConditionLibrary.TargetWithinSweep( caster, 2f * Mathf.PI / 6f )
        );

        // The point primaryComboDistance ahead along actionFacing must not be a hole. It must also
        // lie further from the nearest hole than the caster's collider radius.
        Strategy primaryCombo = new Strategy(
            "PrimaryCombo",
            () => new Command( Command.Type.Primary, Vector3.zero ),
            () => 0.66f,
            () => caster.CanPrimaryCombo(),
            () => Pathing.CheckConditionOnPoint( caster.Get2DPosition() + caster.actionFacing * Strawberry.primaryComboDistance, ( PathingPoint P ) => !P.hole && P.distToHole > caster.GetCollisionAgent().GetColliderRadius() )
        );

        Strategy parry = new Strategy(
            "Parry",
            () => CommandLibrary.Parry( caster ),
            () => ScoreLibrary.ParryScore( caster, 0.8f ),
            () => AIConditionLibrary.CanParry( caster )
        );

        Strategy advancedParry = parry ^ 
            ( () => ScoreLibrary.AdvancedParryScore( caster, 0.8f ) );

        // Both range-keeping moves require MaxDistance at 4. They keep primaryRange or
        // primaryChargedRange, with MoveToPlayer scores of 0.4 at 10 and 12.
        Strategy stayAtRangeMain = new Strategy(
            "StayAtRangeMain",
            caster,
            (AIStatus status) => CommandLibrary.StayAtRange( status, Strawberry.primaryRange ),
            (AIStatus status) => ScoreLibrary.MoveToPlayerScore( status, 0.4f, 10.0f ),
            ( AIStatus status ) => AIConditionLibrary.MaxDistance( caster, 4f )
        );
        Strategy stayAtRangeFurther = new Strategy(
            "StayAtRangeFurther",
            caster,
            (AIStatus status) => CommandLibrary.StayAtRange( status, Strawberry.primaryChargedRange ),
            (AIStatus status) => ScoreLibrary.MoveToPlayerScore( status, 0.4f, 12.0f ),
            ( AIStatus status ) => AIConditionLibrary.MaxDistance( caster, 4f )
        );
        // Fixed 0.01, the lowest constant score in this method.
        Strategy wait = new Strategy(
            "Wait",
            CommandLibrary.Wait,
            () => 0.01f
        );
        // Training and the default build the same Behavior.
        switch ( type ) {
            case Type.Training:
                return new Behavior( sniperAttack, stayAtRangeMain, kickerHold, wait );
            case Type.Basic:
                return new Behavior( sniperAttack, stayAtRangeMain, escaperHold, wait );
            case Type.Sniper:
                return new Behavior( artilleryAttack, stayAtRangeFurther, fighterHold, chargedAttack, alwaysChargedCombo, wait );
            case Type.Kicker:
                return new Behavior( kickerAttack, stayAtRangeMain, fighterHold, alwaysCombo, wait );
            case Type.Escaper:
                return new Behavior( fighterAttack, stayAtRangeMain, fighterHold, parry, escapeSecondary, wait );
            case Type.Artillery:
                return new Behavior( rangerAttack, stayAtRangeFurther, chargedAttack, alwaysChargedCombo, advancedEscapeSecondary, advancedParry, wait );
            case Type.Fighter:
                return new Behavior( escaperAttack, stayAtRangeMain, alwaysCombo, advancedParry, wait );
            case Type.Ranger:
                return new Behavior( rangerAttack, stayAtRangeFurther, alwaysCombo, advancedParry, advancedEscapeSecondary, primaryCombo, wait );
            default:
                return new Behavior( sniperAttack, stayAtRangeMain, kickerHold, wait );
        }
    }
}
