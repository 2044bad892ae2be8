/*
 * Turns a set of scored strategies into the InputSource that drives an AI unit. Once per game
 * frame, the first input query runs Think, which scores every strategy and keeps the Command of
 * the highest scorer. All further queries in that frame read the same planned command.
 */
using UnityEngine;
using System;

public class Behavior : InputSource {
    private float[] lastScores;
    private Strategy[] strategies;
    private Command plannedInput;
    private int lastFrameIndex;

    public Behavior(params Strategy[] strategies) {
        this.strategies = strategies;
    }

    public void Think() {
        float[] currentScores = new float[strategies.Length];
        for(int i = 0; i < strategies.Length; i++) {
            currentScores[i] = strategies[i].GetScore();
        }

        Strategy currentStrategy = null;
        // Starting at -1 with a strict comparison means ties go to the earlier strategy, and a
        // score must exceed -1 to be chosen.
        float highestScore = -1f;
        for(int i = 0; i < strategies.Length; i++) {
            float score = currentScores[i];
            if(score > highestScore) {
                highestScore = score;
                currentStrategy = strategies[i];
            }
        }

        lastScores = currentScores;
        plannedInput = currentStrategy.GetOutput();
    }

    /// <summary>
    /// The frame index gates Think, so the several getters called in one frame share one decision
    /// instead of re-scoring and re-rolling random values.
    /// </summary>
    private void TryThink() {
        if(lastFrameIndex != Main.instance.frameIndex) {
            Think();
        }
        lastFrameIndex = Main.instance.frameIndex;
    }

    public bool GetSpecialParryInput() {
        TryThink();
        return plannedInput.specialParryInput;
    }

    public bool GetPrimaryInput() {
        TryThink();
        return plannedInput.type == Command.Type.Primary;
    }

    public bool GetSecondaryInput() {
        TryThink();
        return plannedInput.type == Command.Type.Secondary;
    }

    public Vector3 GetControlAxes() {
        TryThink();
        // Only movement commands produce axes, so the unit stands still while an attack command's
        // target is read through GetActionTarget.
        if(plannedInput.type != Command.Type.Movement) {
            return Vector3.zero;
        }
        return plannedInput.target;
    }

    /// <summary>
    /// Returns the target for every command type, including a movement command's axes.
    /// </summary>
    public Vector3 GetActionTarget() {
        TryThink();
        return plannedInput.target;
    }

    public float[] GetLastScores() {
        return lastScores;
    }

    public Strategy[] GetStrategies() {
        return strategies;
    }

}

/// <summary>
/// A planned action. For Primary commands, target is an aim point from TargetLibrary; for Movement
/// commands, it is handed on as control axes.
/// </summary>
public struct Command {
    public Vector3 target;
    public Type type;
    public bool specialParryInput;

    public Command(Type type, Vector3 target, bool specialParryInput = false) {
        this.type = type;
        this.target = target;
        this.specialParryInput = specialParryInput;
    }

    public enum Type {
        Primary,
        Secondary,
        Movement
    }
}
