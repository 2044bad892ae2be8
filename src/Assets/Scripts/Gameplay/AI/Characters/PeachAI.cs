/*
 * Builds the input source for Peach-controlled units in the same layout as the Apple AI. A
 * difficulty tier maps to a behaviour type, with a random pick among three types in tiers 3 and 4,
 * and each type becomes a Behavior over a subset of strategies wrapped in an EasedInputSource.
 * Besides the shared attack, hold, parry and positioning strategies, Peach adds strategies named
 * for charging, throwing, a charged secondary and a flip. Range bands measured against Main.player
 * gate these extra strategies.
 */
using UnityEngine;

public class PeachAI {
    public enum Type {
        Training,
        Basic,
        Charger,
        Thrower,
        Banger,
        Knight,
        Hoplite,
        Wrestler,
    }

    /// <summary>
    /// There is no Dead type here: Training maps to 1 and any unlisted value maps to 0.
    /// </summary>
    public static int GetDifficulty(Type AIType) {
        switch (AIType) {
            case Type.Training:
            return(1);
            case Type.Basic:
            return(2);
            case Type.Charger:
            case Type.Thrower:
            case Type.Banger:
            return(3);
            case Type.Knight:
            case Type.Hoplite:
            case Type.Wrestler:
            return(4);
        }
        return(0);
    }
    /// <summary>
    /// Difficulty 0 and 1 both land on Training, as does anything outside 2 to 4, so
    /// GetDifficulty(GetAIByDifficulty(0)) is 1, not 0.
    /// </summary>
    public static Type GetAIByDifficulty(int difficulty) {
        switch(difficulty) {
            case 1: break;
            case 2: return(Type.Basic);
            case 3: {
                // A first draw below 0.33 takes Charger. Otherwise a second, independent draw
                // splits the remaining 67% evenly, giving about 33.5% each to Thrower and Banger.
                if(UnityEngine.Random.value < 0.33f)
                    return(Type.Charger);
                if(UnityEngine.Random.value < 0.5f)
                    return(Type.Thrower);
                return(Type.Banger);
            }
            case 4: {
                if(UnityEngine.Random.value < 0.33f)
                    return(Type.Knight);
                if(UnityEngine.Random.value < 0.5f)
                    return(Type.Hoplite);
                return(Type.Wrestler);
            }
        }

        return(Type.Training);
    }

    public static InputSource CreateAI(Unit caster, PeachAI.Type type) {
        return(new EasedInputSource(CreateAIHelper(caster , type),10));
    }
    /// <summary>
    /// The distance between 2D positions must lie strictly between the primary range and the
    /// charged range; e.g. with ranges 3 and 8, a player 5 away qualifies but one at exactly 3 or 8
    /// does not.
    /// </summary>
    static bool PlayerInChargedRange(Unit caster) {
        float distance = Vector3.Distance(Main.player.Get2DPosition(), caster.Get2DPosition());
        return ((distance > Peach.AIPrimaryRange) && (distance < Peach.AIPrimaryChargedRange));
    }
    /// <summary>
    /// Uses the secondary at the player when it is ready; otherwise issues a primary with a zero
    /// vector as its target.
    /// </summary>
    static Command PrimaryCombo(Unit caster) {
        if(caster.SecondaryAction.Ready())
            return(new Command(Command.Type.Secondary, Main.player.Get2DPosition()));
        return(new Command(Command.Type.Primary, Vector3.zero));
    }

    public static InputSource CreateAIHelper(Unit caster, PeachAI.Type type) {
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
            // Peach's move distance is passed to CanAttack both as is and negated, where Apple
            // passes its travel distance and 0.
            return(AIConditionLibrary.CanAttack(caster, Peach.AIPrimaryRange, Peach.primaryMoveDistance, -Peach.primaryMoveDistance));
        }, () => {
            return(AIConditionLibrary.DontParry(caster));
        }, () => {
            return(!caster.CanPrimaryCombo());
        });

        Strategy conservativeAttack = attack ^ (() => {
            return(ScoreLibrary.ConservativeAttackScore(caster,0.5f));
        });

        Strategy leadingAttack = attack ^ (() => {
            return(CommandLibrary.LeadingAttack(caster,Peach.primaryChannelTime,false));
        });

        // Built identically to leadingAttack. The tier 4 behaviours use this copy and the tier 3
        // behaviours use the first.
        Strategy leadingAttack2 = attack ^ (() => {
            return(CommandLibrary.LeadingAttack(caster,Peach.primaryChannelTime,false));
        });

        Strategy holdAttack = new Strategy("HoldAttack",() => {
            return(CommandLibrary.HoldAttack(caster));
        },() => {
            return(ScoreLibrary.HoldAttackScore(caster,0.5f));
        },() => {
            return(AIConditionLibrary.HoldingAttack(caster));
        });

        Strategy alwaysHoldAttack = holdAttack ^ (() => {
            return(ScoreLibrary.AlwaysHoldAttackScore(caster, 0.5f, 0.75f));
        });

        Strategy alwaysHoldAttack2 = holdAttack ^ (() => {
            return(ScoreLibrary.AlwaysHoldAttackScore(caster, 0.5f, 0.75f));
        });

        Strategy alwaysHoldAttack3 = holdAttack ^ (() => {
            return(ScoreLibrary.AlwaysHoldAttackScore(caster, 0.5f, 0.5f));
        });

        // A hold strategy with a shorter-hold score and one appended predicate, so it only scores
        // after the primary's Hold stage time passes 0.02.
        Strategy releaseAttack = (holdAttack ^ (() => {
            return(ScoreLibrary.HoldAttackScoreShorter(caster,0.5f));
        })) +
        (() => {
            return(caster.PrimaryAction.GetTime(ActionStage.Type.Hold) > 0.02f);
        });

        // Same command as holdAttack at a fixed 0.66, but four checks must pass: an attack is
        // held, the player is in the charged band, the player is within a 10 degree sweep, and the
        // hold is charging.
        Strategy chargeAttack = new Strategy("ChargeAttack",() => {
            return(CommandLibrary.HoldAttack(caster));
        },() => {
            return(0.66f);
        },() => {
            return(AIConditionLibrary.HoldingAttack(caster));
        },() => {
            return(PlayerInChargedRange(caster));
        },() => {
            return(AIConditionLibrary.TargetWithinSweep(caster,10f * Mathf.Deg2Rad));
        },() => {
            return(AIConditionLibrary.HoldingIsCharging(caster));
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

        // Built with caster as its AIStatus. It fires the secondary at the player's transform
        // position at a fixed 0.7 while the simple secondary is available, the player is within
        // the secondary range and the player is not invulnerable.
        Strategy bam = new Strategy("Bam", caster, (AIStatus status) => {
            return(new Command(Command.Type.Secondary, Main.player.transform.position));
        }, (AIStatus status) => {
            return(0.7f);
        }, (AIStatus status) => {
            return(AIConditionLibrary.CanSimpleSecondary(status));
        }, (AIStatus status) => {
            return(AIConditionLibrary.MaxDistance(caster, Peach.AISecondaryRange));
        }, (AIStatus status) => {
            return(!Main.player.IsInvulnerable());
        });

        // Issues the secondary with a zero vector at a fixed 0.675 when a secondary combo is open.
        // It needs the player inside the charged range and within a 12.5 degree sweep, about 0.218
        // radians.
        Strategy throwStrategy = new Strategy("Throw", () => {
            return(new Command(Command.Type.Secondary, Vector3.zero));
        }, () => {
            return(0.675f);
        }, () => {
            return(caster.CanSecondaryCombo());
        }, () => {
            return(AIConditionLibrary.MaxDistance(caster, Peach.AIPrimaryChargedRange));
        }, () => {
            return(AIConditionLibrary.TargetWithinSweep(caster, 12.5f * Mathf.Deg2Rad));
        });

        // Same command and score as throwStrategy, but keyed to a charged secondary combo, with
        // the shorter primary range and a wide sweep of PI/2, i.e. 90 degrees.
        Strategy secondaryCharged = new Strategy("SecondaryCharged", () => {
            return(new Command(Command.Type.Secondary, Vector3.zero));
        }, () => {
            return(0.675f);
        }, () => {
            return(caster.CanSecondaryChargedCombo());
        }, () => {
            return(AIConditionLibrary.MaxDistance(caster, Peach.AIPrimaryRange));
        }, () => {
            return(AIConditionLibrary.TargetWithinSweep(caster, Mathf.PI / 2f));
        });

        // Scores through AdvancedParryScore with Peach's combo lead time rather than a fixed
        // value. It is offered only where both the MaxDistance 9 and MinDistance 3 checks pass,
        // and its command comes from PrimaryCombo.
        Strategy flip = new Strategy("Flip", () => {
            return(PrimaryCombo(caster));
        }, () => {
            return(ScoreLibrary.AdvancedParryScore(caster, 0.9f, Peach.AIPrimaryComboLeadTime));
        }, () => {
            return(AIConditionLibrary.CanPerformPrimaryCombo(caster));
        }, () => {
            return(AIConditionLibrary.MaxDistance(caster, 9));
        }, () => {
            return(AIConditionLibrary.MinDistance(caster, 3));
        });

        Strategy moveToPlayer = new Strategy("MoveToPlayer", caster, (AIStatus status) => {
            return(CommandLibrary.MoveToPlayer(status));
        }, (AIStatus status) => {
            return(ScoreLibrary.MoveToPlayerScore(status,0.66f,8f));
        });

        Strategy stayAtRange = new Strategy("StayAtRange", caster, (AIStatus status) => {
            return(CommandLibrary.StayAtRange(status,5.5f));
        }, (AIStatus status) => {
            return(ScoreLibrary.StayAtRangeScore(status,0.4f));
        });

        Strategy stayAtRangeMain = new Strategy("StayAtRangeMain", caster, (AIStatus status) => {
            return(CommandLibrary.StayAtRange(status,4));
        }, (AIStatus status) => {
            return(ScoreLibrary.MoveToPlayerScore(status,0.66f,8f));
        });

        Strategy stayAtRangeFar = new Strategy("StayAtRangeFurther", caster, (AIStatus status) => {
            return(CommandLibrary.StayAtRange(status,6.5f));
        }, (AIStatus status) => {
            return(ScoreLibrary.MoveToPlayerScore(status,0.66f,8f));
        });
        switch(type) {
            // default is stacked on Training, so any unlisted value builds the Training behaviour.
            // Each tier 3 type adds one extra strategy to a shared base set.
            default:
            case Type.Training: {
                return(new Behavior(new Strategy[]{attack,moveToPlayer,alwaysHoldAttack}));
            }
            case Type.Basic: {
                return(new Behavior(new Strategy[]{attack,moveToPlayer,stayAtRange,alwaysHoldAttack2}));
            }
            case Type.Charger: {
                return(new Behavior(new Strategy[]{leadingAttack,stayAtRange,alwaysHoldAttack3,chargeAttack,parry}));
            }
            case Type.Thrower: {
                return(new Behavior(new Strategy[]{leadingAttack,stayAtRange,alwaysHoldAttack3,throwStrategy}));
            }
            case Type.Banger: {
                return(new Behavior(new Strategy[]{leadingAttack,stayAtRange,alwaysHoldAttack3,bam}));
            }
            case Type.Knight: {
                return(new Behavior(new Strategy[]{leadingAttack2,stayAtRange,releaseAttack,chargeAttack,advancedParry,secondaryCharged,bam}));
            }
            case Type.Hoplite: {
                return(new Behavior(new Strategy[]{leadingAttack2,stayAtRange,releaseAttack,throwStrategy,advancedParry,bam}));
            }
            case Type.Wrestler: {
                // Wrestler is the only Peach behaviour that includes the Wait strategy alongside
                // its attacks.
                return(new Behavior(new Strategy[]{leadingAttack2,stayAtRange,releaseAttack,secondaryCharged,chargeAttack,flip,advancedParry,pass}));
            }
        }
    }
}
