/*
 * Score functions that strategies return for Behavior to compare. Most return a fixed weight when
 * a condition holds and -1 otherwise, which keeps the option below any real score. The distance
 * and timing ones map a measurement through CurveLibrary and AIScore into 0..1. WaitScore keeps a
 * random walk in the AIStatus under the "Wait" key.
 */
using UnityEngine;
using System;

public class ScoreLibrary {
    public static float WaitScore(AIStatus status, float middle, float range, float change) {
        // Each call moves the value by a uniform random step within ±change, seeded at middle and
        // clamped to middle ± range.
        return status.StochasticAdd("Wait", middle, UnityEngine.Random.Range(-change, change), middle - range, middle + range);
    }

    public static float AttackScore(Unit caster, float weight, float weightBonus = 0.125f) {
        // The bonus while channelling lets an attack already under way keep winning over rivals of
        // similar weight.
        return weight + (caster.PrimaryAction.CheckStageType(ActionStage.Type.Channel) ? weightBonus : 0f);
    }

    /// <summary>
    /// Scores only when the attack is already channelling or the player cannot attack.
    /// </summary>
    public static float ConservativeAttackScore(Unit caster, float weight) {
        if(caster.PrimaryAction.CheckStageType(ActionStage.Type.Channel)) {
            return AttackScore(caster, weight);
        }
        if(!Main.player.CanAttack()) {
            return AttackScore(caster, weight);
        }
        return -1f;
    }

    public static float AttackScoreNoCombo(Unit caster, float weight) {
        if(caster.CurrentAction == caster.SecondaryAction) {
            return -1f;
        }
        return AttackScore(caster, weight);
    }

    public static float AvoidDangerScore(Unit caster, float weight, float distance = 4f, float leadTime = 0f) {
        // Fires when the player's time to danger is at most 0.1 s plus leadTime and the caster is
        // within distance; the advanced variant below uses AdvancedTimeToDanger instead.
        if(Main.player.TimeToDanger() <= 0.1f + leadTime && Vector3.Distance(caster.transform.position, Main.player.Get2DPosition()) < distance) {
            return weight;
        }
        return -1f;
    }

    public static float AdvancedAvoidDangerScore(Unit caster, float weight, float distance = 4f, float leadTime = 0f) {
        if(Main.player.AdvancedTimeToDanger() <= 0.1f + leadTime && Vector3.Distance(caster.transform.position, Main.player.Get2DPosition()) < distance) {
            return weight;
        }
        return -1f;
    }

    private static float ParryScoreInternal(Unit caster, float weight, float timeToDanger, float specialParryDuration) {
        // The window is specialParryDuration when positive, otherwise parryDuration divided by
        // 100. The caster must also be inside the player's danger range.
        if(timeToDanger < (specialParryDuration > 0f ? specialParryDuration : caster.parryDuration / 100f) && Vector3.Distance(caster.transform.position, Main.player.Get2DPosition()) < Main.player.DangerRange()) {
            return weight;
        }
        return -1f;
    }

    public static float ParryScore(Unit caster, float weight, float specialParryDuration = -1) {
        return ParryScoreInternal(caster, weight, Main.player.TimeToDanger(), specialParryDuration);
    }

    public static float AdvancedParryScore(Unit caster, float weight, float specialParryDuration = -1) {
        return ParryScoreInternal(caster, weight, Main.player.AdvancedTimeToDanger(), specialParryDuration);
    }

    public static float AlwaysHoldAttackScore(Unit caster, float weight, float ratio = 1f) {
        // Elapsed hold time, less 0.02 and floored at 0, as a fraction of the maximum hold must
        // exceed 1 − ratio × holdChargedRatio. With a 2 s maximum and a threshold of 0.75, this
        // passes once the hold exceeds 1.52 s.
        if(Mathf.Max(0f, caster.PrimaryAction.GetTime(ActionStage.Type.Hold)-0.02f) / caster.PrimaryAction.GetMaxTime(ActionStage.Type.Hold) > 1f-ratio*Action.holdChargedRatio) {
            return weight;
        }
        return -1f;
    }

    public static float HoldAttackScore(Unit caster, float weight) {
        // Raising the base to Time.deltaTime makes the chance of passing every frame for t seconds
        // equal to the base raised to t, whatever the frame rate. When the roll passes, both
        // entries have value 1, so the result is weight clamped to 0..1.
        if(caster.PrimaryAction.CheckStageType(ActionStage.Type.Hold) && UnityEngine.Random.value < Mathf.Pow(0.13079906f, Time.deltaTime)) {
            return AIScore.Score(weight,
                new AIScoreEntry(1f, AIConditionLibrary.WontBeParried(caster) ? 1 : 0),
                new AIScoreEntry(1f, 1f)
                );
        }
        return -1f;
    }

    public static float HoldAttackScoreShorter(Unit caster, float weight) {
        // The same frame-rate independent roll with a smaller base, so this score falls to -1
        // sooner. When the player can parry, the result is weight clamped to 0..1.
        if(caster.PrimaryAction.CheckStageType(ActionStage.Type.Hold) && UnityEngine.Random.value < Mathf.Pow(0.015929664f, Time.deltaTime)) {
            return AIScore.Score(weight,
                new AIScoreEntry(1f, Main.player.CanParry() ? 1 : 0)
                );
        }
        return -1f;
    }

    public static float MoveToPlayerScore(AIStatus status, float weight, float targetValue = 8f) {
        // The value is (distance − targetValue)/4 + 1, clamped. With the default 8 it is 0 at 4
        // units or closer, 0.5 at 6 and 1 at 8 or more.
        return AIScore.Score(weight,
            new AIScoreEntry(CurveLibrary.Linear(Vector3.Distance(status.caster.Get2DPosition(), Main.player.Get2DPosition()), 1f/4f, 1f-targetValue/4f), 1f)
            );
    }

    public static float StayAtRangeScore(AIStatus status, float weight) {
        // The value is 0.1 + 3 × (caster's time to danger − player's), clamped. A 0.3 s margin
        // already gives 1, and a margin of about −0.033 s or less gives 0.
        return AIScore.Score(weight,
            new AIScoreEntry(CurveLibrary.Linear(status.caster.TimeToDanger()-Main.player.TimeToDanger(), 3f, 0.1f), 1f)
            );
    }

}
