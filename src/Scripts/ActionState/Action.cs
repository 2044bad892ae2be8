/*
 * Runs an ability as an ordered list of stages, one at a time, and hands each stage's components
 * their lifecycle calls. Activate prepares every component of every stage and starts stage 0. The
 * owner then calls Update each frame with an input flag; Update counts the current stage's time
 * down and moves to the next stage when it runs out. Components may call AdvanceStage or Cancel
 * from inside their own callbacks, so the loops here recheck the stage index after each call and
 * stop once it has moved. Past the last stage the action goes idle (index -1), which is what Ready
 * reports.
 */
using UnityEngine;

public class Action {
    /// <summary>
    /// Unfinished has the same value as None, so a result of None reads as the action still
    /// running.
    /// </summary>
    public enum Result { None, Unfinished = None, Completed, Charged, Failed };
    public static readonly float holdChargedRatio = 0.5f; //share of the hold time past which releasing gives a charged result

    public Result result;
    public string killText;
    public Color killTextColor;
    private Unit caster;
    private ActionStage[] stages;
    private int index = -1; //current stage, -1 when idle
    /// <summary>
    /// Set when Cancel interrupts a running stage and cleared by Activate; a cancel from idle or
    /// during the cooldown stage leaves it unchanged.
    /// </summary>
    private bool canceled;

    public ActionStage currentStage { get { return index < 0 ? null : stages[index]; } }

    public Action(Unit caster, params ActionStage[] stages) {
        this.caster = caster;
        this.stages = stages;
    }

    /// <summary>
    /// Every component of every stage is activated here, not just those of the first stage, so
    /// later stages get the same offset and direction.
    /// </summary>
    public void Activate(Vector3 offset, Vector3 direction) {
        result = Result.None;
        canceled = false;
        foreach (ActionStage stage in stages) {
            foreach (ActionComponent component in stage.components) {
                component.CastingAction = this;
                component.Activate(offset, direction);
            }
        }
        StartStage(0);
    }

    public void Update(bool input) {
        if (index < 0) {
            return;
        }
        ActionStage stage = stages[index];
        // A Hold stage ends on release. If more than holdChargedRatio of its time was held, the
        // result becomes Charged; otherwise the stage completes and the next one begins. With
        // maxTime 1, releasing at 0.3 remaining means 0.7 was held, which gives Charged; releasing
        // at 0.8 remaining means 0.2 was held, and the action moves on.
        if (stage.type == ActionStage.Type.Hold) {
            if (result != Result.None) {
                return; //charged: waits for the unit to switch actions
            }
            if (!input) {
                if (1 - stage.currentTime / stage.maxTime > holdChargedRatio) {
                    result = Result.Charged;
                } else {
                    AdvanceStage(true);
                }
                return;
            }
        }
        float timeDelta = Time.deltaTime;
        // Remaining time is clamped at 0 so components never see a negative value.
        stage.currentTime = Mathf.Max(0, stage.currentTime - timeDelta);
        foreach (ActionComponent component in stage.components) {
            component.Update(timeDelta, stage.currentTime, stage.maxTime);
            if (currentStage != stage) {
                return; //a component moved the action on
            }
        }
        // Reaching zero while still held gives Charged without leaving the stage; every other
        // stage type moves on to the next stage.
        if (stage.currentTime <= 0) {
            if (stage.type == ActionStage.Type.Hold) {
                result = Result.Charged; //held to the end
            } else {
                AdvanceStage(true);
            }
        }
    }

    /// <summary>
    /// Going past the last stage sets index to -1, which leaves the action idle and Ready.
    /// Otherwise the stage's time and result are reset and its components get OnStart in order; if
    /// one of them moves the action on, the rest of this stage's components are skipped.
    /// </summary>
    private void StartStage(int i) {
        index = i < stages.Length ? i : -1;
        if (index < 0) {
            return;
        }
        stages[i].currentTime = stages[i].maxTime;
        stages[i].result = ActionStage.Result.None;
        foreach (ActionComponent component in stages[i].components) {
            component.OnStart();
            if (index != i) {
                return;
            }
        }
    }

    /// <summary>
    /// finish chooses Completed with OnFinish, or Interrupted with OnCancel; a result that a
    /// component already set on the stage is kept. The next stage starts only if no callback has
    /// moved the action itself.
    /// </summary>
    public void AdvanceStage(bool finish) {
        int i = index;
        if (i < 0) {
            return;
        }
        ActionStage stage = stages[i];
        if (stage.result == ActionStage.Result.None) {
            stage.result = finish ? ActionStage.Result.Completed : ActionStage.Result.Interrupted;
        }
        foreach (ActionComponent component in stage.components) {
            if (finish) {
                component.OnFinish();
            } else {
                component.OnCancel();
            }
        }
        if (index == i) {
            StartStage(i + 1);
        }
    }

    //cooldown: go into the cooldown stage (also from idle, e.g. a finished combo puts its starter on cooldown)
    public void Cancel(bool cooldown) {
        if (index >= 0 && stages[index].type != ActionStage.Type.Cooldown) {
            ActionStage stage = stages[index];
            // index goes to -1 before the OnCancel calls, so components that query the action
            // during them see it idle.
            index = -1;
            canceled = true;
            stage.result = ActionStage.Result.Interrupted;
            // A canceled action still reports Completed unless it already had a result such as
            // Charged.
            if (result == Result.None) {
                result = Result.Completed;
            }
            foreach (ActionComponent component in stage.components) {
                component.OnCancel();
            }
        }
        // The first stage of type Cooldown is used; with none, the action stays idle. A cancel
        // during the cooldown stage skips both blocks and keeps the cooldown running.
        if (cooldown && index < 0) {
            int cooldownIndex = System.Array.FindIndex(stages, s => s.type == ActionStage.Type.Cooldown);
            if (cooldownIndex >= 0) {
                StartStage(cooldownIndex);
            }
        }
    }

    public bool WasCanceled() {
        return canceled;
    }

    /// <summary>
    /// The current stage's components get OnParry before the cancel, and then both actions are put
    /// on cooldown.
    /// </summary>
    public void Parry(Action alsoCancel) {
        if (index >= 0) {
            foreach (ActionComponent component in stages[index].components) {
                component.OnParry();
            }
        }
        Cancel(true);
        if (alsoCancel != null) {
            alsoCancel.Cancel(true);
        }
    }

    //back to ready at once, without cooldown, with its splats put away
    public void Recycle() {
        Cancel(false);
        // Forced to idle because Cancel leaves a running cooldown stage alone.
        index = -1;
        foreach (ActionStage stage in stages) {
            foreach (ActionComponent component in stage.components) {
                component.Recycle();
            }
        }
    }

    /// <summary>
    /// Unlike Ready, this is also true during the cooldown stage.
    /// </summary>
    public bool Done() {
        return index < 0 || stages[index].type == ActionStage.Type.Cooldown;
    }

    public bool Ready() {
        return index < 0;
    }

    public bool ReadyOrChannel() {
        return Ready() || CheckStageType(ActionStage.Type.Channel);
    }

    public bool CheckStageType(ActionStage.Type type) {
        return index >= 0 && stages[index].type == type;
    }

    public bool CheckStage(ActionStage.Type type, int indexWithinType) {
        return CheckStageType(type) && GetStageIndexWithinType() == indexWithinType;
    }

    /// <summary>
    /// Counts the earlier stages of the current type: with stages Execute, Channel, Execute, being
    /// in the third stage gives 1. When idle, the loop doesn't run and 0 is returned.
    /// </summary>
    public int GetStageIndexWithinType() {
        int count = 0;
        for (int i = 0; i < index; i++) {
            if (stages[i].type == stages[index].type) {
                count++;
            }
        }
        return count;
    }

    //remaining time of a stage: the current one's remaining, full if not reached, 0 if passed (idle: cooldown passed, the rest not reached)
    private float GetStageTime(int i) {
        if (index < 0) {
            return stages[i].type == ActionStage.Type.Cooldown ? 0 : stages[i].maxTime;
        }
        // With stages Execute (0.5) and Cooldown (2) and 1.5 left in cooldown, the Execute stage
        // gives 0 and the Cooldown stage gives 1.5; when idle they give 0.5 and 0.
        return i < index ? 0 : (i > index ? stages[i].maxTime : stages[i].currentTime);
    }

    //summed over all stages of that type
    public float GetTime(ActionStage.Type type) {
        float time = 0;
        for (int i = 0; i < stages.Length; i++) {
            if (stages[i].type == type) {
                time += GetStageTime(i);
            }
        }
        return time;
    }

    //the indexWithinType-th stage of that type
    public float GetTime(ActionStage.Type type, int indexWithinType) {
        for (int i = 0; i < stages.Length; i++) {
            // The post-decrement counts matching stages down, so the stage taken is the one where
            // indexWithinType reaches 0; if there is no such stage, the result is 0.
            if (stages[i].type == type && indexWithinType-- == 0) {
                return GetStageTime(i);
            }
        }
        return 0;
    }

    public float GetMaxTime(ActionStage.Type type) {
        float time = 0;
        foreach (ActionStage stage in stages) {
            if (stage.type == type) {
                time += stage.maxTime;
            }
        }
        return time;
    }

    public float GetTimeRatio(ActionStage.Type type) {
        // The fraction of the current stage still left, from 1 at its start down to 0; the result
        // is 0 when idle or in another type of stage.
        return CheckStageType(type) ? stages[index].currentTime / stages[index].maxTime : 0;
    }
}
