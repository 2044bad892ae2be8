/*
 * Builds the decision-making input for Apple-controlled units from a behaviour type. Difficulty
 * tiers map to types and back, with a random pick among three types in tiers 3 and 4. CreateAI
 * builds one Behavior from a chosen subset of Strategy objects and wraps it in an
 * EasedInputSource. Every strategy closure captures the same caster and reads global state such as
 * Main.player, so all strategies of one behaviour judge that caster against the player. The
 * private helpers below are called from inside those closures.
 */
using UnityEngine;

public class AppleAI {
    public enum Type {
        Dead,
        Training,
        Basic,
        Holder,
        Aggressive,
        Parry,
        Beast,
        Followup,
        Duelist,
    }

    /// <summary>
    /// Inverse of GetAIByDifficulty for tiers 0 to 4: each type yields the tier that can produce
    /// it, e.g. Parry gives 3.
    /// </summary>
    public static int GetDifficulty(Type AIType) {
        switch (AIType) {
            case Type.Dead:return(0);
            // Training breaks out of the switch and takes the shared return of 1 below, which also
            // catches any value outside the enum.
            case Type.Training:break;
            case Type.Basic:return(2);
            case Type.Holder:
            case Type.Aggressive:
            case Type.Parry:return(3);
            case Type.Beast:
            case Type.Followup:
            case Type.Duelist:return(4);
        }
        return(1);
    }
    /// <summary>
    /// Tiers 3 and 4 draw Random.value up to twice. A first draw below 0.33 picks the first type
    /// (33%). Otherwise a fresh draw below 0.5 picks the second (0.67 × 0.5 ≈ 33.5%), and the rest
    /// go to the third, so the three types are close to equally likely.
    /// </summary>
    public static Type GetAIByDifficulty(int difficulty) {
        switch(difficulty) {
            case 0: return(Type.Dead);
            case 2: return(Type.Basic);
            case 3: {
                if(UnityEngine.Random.value < 0.33f)
                    return(Type.Holder);
                if(UnityEngine.Random.value < 0.5f)
                    return(Type.Aggressive);
                return(Type.Parry);
            }
            case 4: {
                if(UnityEngine.Random.value < 0.33f)
                    return(Type.Beast);
                if(UnityEngine.Random.value < 0.5f)
                    return(Type.Followup);
                return(Type.Duelist);
            }
        }
        // Tier 1 and every unlisted tier, such as 5 or -1, fall through to Training, so
        // GetDifficulty of the result is 1 for those inputs.
        return(Type.Training);
    }
    /// <summary>
    /// Secondary command aimed along whatever TryDirections returns when it is seeded with a
    /// heading away from the player and the secondary's full travel distance.
    /// </summary>
    static Command DefensiveSecondary(Unit caster) {
        float distance = Apple.secondaryTravelDistance;
        bool hitWall;
        Vector3 direction =  TargetLibrary.TryDirections(caster,
            TargetLibrary.TargetAwayFromPlayer(caster, 0.1f),
            5,
            distance,
            out hitWall);
        return(new Command(Command.Type.Secondary, direction, false));
    }
    /// <summary>
    /// Same shape as DefensiveSecondary but seeded with TargetSecondaryForBackstab, so only the
    /// starting direction differs.
    /// </summary>
    static Command FakeoutSecondary(Unit caster) {
        float distance = Apple.secondaryTravelDistance;
        bool hitWall;
        Vector3 direction =  TargetLibrary.TryDirections(caster, 
                                TargetLibrary.TargetSecondaryForBackstab(caster, 2.0f),
                                5,
                                distance,
                                out hitWall);
        return(new Command(Command.Type.Secondary, direction, false));
    }
    /// <summary>
    /// Falls back to a primary attack at the player while the secondary is not ready, so the
    /// strategy still produces a usable command.
    /// </summary>
    static Command AggressiveSecondary(Unit caster) {
        if(!caster.SecondaryAction.Ready()) {
            return(new Command(Command.Type.Primary, Main.player.Get2DPosition()));
        }
        return(new Command(Command.Type.Secondary, Main.player.Get2DPosition()));
    }
    static Command FollowupSecondary(Unit caster) {
        // Time budget for the secondary move plus two primary combo attacks; e.g. a move time of
        // 0.5 and an attack time of 0.3 give 0.5 + 2 × 0.3 = 1.1.
        float remainingTime = Apple.secondaryMoveTime + (2 * Apple.primaryComboAttackTime);
        // If the player cannot be reached within the secondary range plus 3 in that time, the unit
        // walks toward the player instead of committing the secondary.
        if(!AIConditionLibrary.CanReachPlayer(caster, Apple.secondaryTravelDistance + 3, remainingTime, true, false)) {
            return(CommandLibrary.MoveToPlayer(caster));
        }
        if(!caster.SecondaryAction.Ready()) {
            return(new Command(Command.Type.Primary, Main.player.Get2DPosition()));
        }
        // Aims at where the player is expected to be after remainingTime, not where they stand
        // now, so the roll leads a moving target.
        return(new Command(Command.Type.Secondary, Main.player.Get2DPosition() + Main.player.GetExpectedTravel(remainingTime)));

    }
    static Command SecondaryCombo(Unit caster) {
        return(new Command(Command.Type.Secondary, Main.player.Get2DPosition()));
    }

    /// <summary>
    /// Public entry point: the behaviour from CreateAIHelper is wrapped in an EasedInputSource with
    /// an argument of 10 before it is returned.
    /// </summary>
    public static InputSource CreateAI(Unit caster, Type type) {
        return(new EasedInputSource(CreateAIHelper(caster, type),10));
    }
    /// <summary>
    /// True only while a secondary combo is available and the primary action is in its cooldown
    /// stage.
    /// </summary>
    static bool SecondaryComboCondition(Unit caster) {
        return((caster.CanSecondaryCombo()) && (caster.PrimaryAction.CheckStageType(ActionStage.Type.Cooldown)));
    }
    /// <summary>
    /// Builds every candidate strategy up front and then picks the subset for the requested type.
    /// Each closes over caster, so every call creates a fresh set for that unit.
    /// </summary>
    public static InputSource CreateAIHelper(Unit caster, Type type) {
        Strategy pass = new Strategy("Wait", caster, (AIStatus status)=>{
            return(CommandLibrary.Wait());
        }, (AIStatus status)=>{
            return(ScoreLibrary.WaitScore(status,0.433f,0.1f,0.033f));
        });

        Strategy attack = new Strategy("Attack", () => {
            return(CommandLibrary.Attack(caster));
        }, () => {
            return(ScoreLibrary.AttackScore(caster,0.5f,0.125f));
        }, () => {
            return(AIConditionLibrary.CanAttack(caster, 5.0f, Apple.primaryTravelDistance, 0));
        }, () => {
            return(AIConditionLibrary.DontParry(caster));
        }, () => {
            return(!caster.CanPrimaryCombo());
        });

        // The ^ operator returns a copy of attack that keeps its name, output and predicates and
        // replaces only the score.
        Strategy conservativeAttack = attack ^ (() => {
            return(ScoreLibrary.ConservativeAttackScore(caster,0.5f));
        });

        // Another copy of attack; which member ^ replaces is chosen by the overload that matches
        // the lambda's return type, and attack itself stays unchanged.
        Strategy leadingAttack = attack ^ (() => {
            return(CommandLibrary.LeadingAttack(caster,Apple.primaryChannelTime,false));
        });

        Strategy holdAttack = new Strategy("HoldAttack",() => {
            return(CommandLibrary.HoldAttack(caster));
        },() => {
            return(ScoreLibrary.HoldAttackScore(caster,0.5f));
        },() => {
            return(AIConditionLibrary.HoldingAttack(caster));
        });

        // alwaysHoldAttack and alwaysHoldAttack2 use identical arguments, so Training and Basic
        // hold attacks score alike; alwaysHoldAttack3 lowers the second argument to 0.5.
        Strategy alwaysHoldAttack = holdAttack ^ (() => {
            return(ScoreLibrary.AlwaysHoldAttackScore(caster, 0.5f, 0.75f));
        });

        Strategy alwaysHoldAttack2 = holdAttack ^ (() => {
            return(ScoreLibrary.AlwaysHoldAttackScore(caster, 0.5f, 0.75f));
        });

        Strategy alwaysHoldAttack3 = holdAttack ^ (() => {
            return(ScoreLibrary.AlwaysHoldAttackScore(caster, 0.5f, 0.5f));
        });

        // Swaps holdAttack's score, then + appends one more predicate, so this only scores once
        // the primary's Hold stage time exceeds 0.02. The + operator builds a new predicate array,
        // leaving holdAttack's own predicates untouched.
        Strategy releaseAttack = (holdAttack ^ (() => {
            return(ScoreLibrary.HoldAttackScoreShorter(caster,0.5f));
        })) +
        (() => {
            return(caster.PrimaryAction.GetTime(ActionStage.Type.Hold) > 0.02f);
        });

        Strategy parry = new Strategy("Parry", () => {
            return(CommandLibrary.Parry(caster));
        }, () => {
            return(ScoreLibrary.ParryScore(caster, 0.8f, -1));
        }, () => {
            return(AIConditionLibrary.CanParry(caster));
        });

        Strategy advancedParry = parry ^ (() => {
            return(ScoreLibrary.AdvancedParryScore(caster, 0.8f, -1));
        });

        Strategy rollAway = new Strategy("RollAway", ()=>{ 
            return(DefensiveSecondary(caster));
        }, ()=>{
            return(ScoreLibrary.AvoidDangerScore(caster,0.75f,4,0));
        }, ()=>{
            return(AIConditionLibrary.CanSimpleSecondary(caster));
        });

        // Same move as rollAway. It differs in its score and in requiring the secondary to be
        // ready with no secondary combo or charged combo pending.
        Strategy advancedRollAway = new Strategy("AdvancedRollAway", ()=>{ 
            return(DefensiveSecondary(caster));
        }, ()=>{
            return(ScoreLibrary.AdvancedAvoidDangerScore(caster,0.75f,4,0));
        }, ()=>{
            return(caster.SecondaryAction.Ready());
        }, ()=>{
            return(!caster.CanSecondaryCombo() && !caster.CanSecondaryChargedCombo());
        });

        // Fixed score 0.7. It is offered only when a primary combo can be performed, no secondary
        // combo is pending, the player is reachable within the secondary range plus 3, and the
        // MinDistance check at 5 passes.
        Strategy aggressiveRollCombo = new Strategy("AggressiveRollCombo", ()=>{ 
            return(AggressiveSecondary(caster));
        }, () => {
            return(0.7f);
        },() => {
            return(AIConditionLibrary.CanPerformPrimaryCombo(caster));
        },() => {
            return(!caster.CanSecondaryCombo());
        },() => {
            return(AIConditionLibrary.CanReachPlayer(caster, Apple.secondaryTravelDistance + 3, 0, true, true));
        },() => {
            return(AIConditionLibrary.MinDistance(caster, 5));
        });

        Strategy fakeoutRoll = new Strategy("FakeoutRoll", ()=>{ 
            return(FakeoutSecondary(caster));
        }, () => {
            return(ScoreLibrary.AdvancedAvoidDangerScore(caster, 0.75f,5, 0f));
        },() => {
            return(caster.SecondaryAction.Ready());
        });

        // Also fixed at 0.7, but gated on Main.player being stunned, on top of the combo checks.
        Strategy followup = new Strategy("Followup", ()=>{ 
            return(FollowupSecondary(caster));
        }, () => {
            return(0.7f);
        },() => {
            return(AIConditionLibrary.CanPerformPrimaryCombo(caster));
        },() => {
            return(!caster.CanSecondaryCombo());
        },() => {
            return(Main.player.Stunned());
        });

        // Fixed 0.65, gated by SecondaryComboCondition and by the player lying within a 10 degree
        // sweep, converted to radians for TargetWithinSweep.
        Strategy secondaryCombo = new Strategy("SecondaryCombo", ()=>{ 
            return(SecondaryCombo(caster));
        }, () => {
            return(0.65f);
        },() => {
            return(SecondaryComboCondition(caster));
        },() => {
            return(AIConditionLibrary.TargetWithinSweep(caster,10f * Mathf.Deg2Rad));
        });

        // This constructor takes caster as its AIStatus, and the output and score receive that
        // stored value on each call.
        Strategy moveToPlayer = new Strategy("MoveToPlayer", caster, (AIStatus status) => {
            return(CommandLibrary.MoveToPlayer(status));
        }, (AIStatus status) => {
            return(ScoreLibrary.MoveToPlayerScore(status,0.66f,8f));
        });

        Strategy stayAtRange = new Strategy("StayAtRange", caster, (AIStatus status) => {
            return(CommandLibrary.StayAtRange(status,5));
        }, (AIStatus status) => {
            return(ScoreLibrary.StayAtRangeScore(status,0.4f));
        });

        Strategy stayAtRangeMain = new Strategy("StayAtRangeMain", caster, (AIStatus status) => {
            return(CommandLibrary.StayAtRange(status,4));
        }, (AIStatus status) => {
            return(ScoreLibrary.MoveToPlayerScore(status,0.66f,8f));
        });

        Strategy stayAtRangeFar = new Strategy("StayAtRangeFurther", caster, (AIStatus status) => {
            return(CommandLibrary.StayAtRange(status,6));
        }, (AIStatus status) => {
            return(ScoreLibrary.MoveToPlayerScore(status,0.66f,8f));
        });
        // Dead gets a DummyInput; every other case hands a set of the strategies above to a new
        // Behavior.
        switch(type) {
            case Type.Dead: {
                return(new DummyInput());
            }
            // default is stacked on the Training case, so any enum value not listed builds the
            // Training behaviour.
            default:
            case Type.Training: {
                return(new Behavior(new Strategy[]{attack,moveToPlayer,alwaysHoldAttack}));
            }
            case Type.Basic: {
                return(new Behavior(new Strategy[]{attack,moveToPlayer,stayAtRange,alwaysHoldAttack2}));
            }
            case Type.Holder: {
                return(new Behavior(new Strategy[]{attack,holdAttack,stayAtRangeMain,rollAway}));
            }
            case Type.Aggressive: {
                return(new Behavior(new Strategy[]{leadingAttack,moveToPlayer,aggressiveRollCombo,alwaysHoldAttack3}));
            }
            case Type.Parry: {
                return(new Behavior(new Strategy[]{conservativeAttack,moveToPlayer,stayAtRange,parry,alwaysHoldAttack3}));
            }
            case Type.Beast: {
                return(new Behavior(new Strategy[]{leadingAttack,releaseAttack,moveToPlayer,aggressiveRollCombo,parry,secondaryCombo}));
            }
            case Type.Followup: {
                return(new Behavior(new Strategy[]{leadingAttack,releaseAttack,stayAtRangeFar,advancedRollAway,advancedParry,followup}));
            }
            case Type.Duelist: {
                return(new Behavior(new Strategy[]{leadingAttack,releaseAttack,moveToPlayer,stayAtRange,fakeoutRoll,advancedParry,secondaryCombo}));
            }
            
        }
    }
}
