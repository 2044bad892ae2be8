/*
 * Gives triggers that action components can fire. One pushes the unit's current action forward by
 * a number of stages, and the other wraps a plain method.
 */
using UnityEngine;

public class AdvanceStageTrigger : ITrigger {
    public delegate bool Predicate(Unit unit);

    private Unit unit; //Unit with current action
    private bool triggerOnFinish;
    private int numStages;
    private Predicate predicate;

    public AdvanceStageTrigger(Unit unit, bool triggerOnFinish, int numStages = 1, Predicate predicate = null) {
        this.unit = unit;
        this.triggerOnFinish = triggerOnFinish;
        this.numStages = numStages;
        this.predicate = predicate;
    }

    /// <summary>
    /// Does nothing when the predicate rejects the unit or the unit has no action. Otherwise it
    /// marks the current stage Interrupted and then advances numStages times, passing
    /// triggerOnFinish to each advance. A numStages of 0 does nothing.
    /// </summary>
    public void Trigger() {
        //Only procc the trigger if the predicate is null or if its evaluation returns true
        if(predicate != null && !predicate(unit)) {
            return;
        }
        if (unit.CurrentAction == null) {
            return;
        }
        if (numStages > 0) {
            unit.CurrentAction.currentStage.result = ActionStage.Result.Interrupted;
        }
        for (int i = 0; i < numStages; i++) {
            unit.CurrentAction.AdvanceStage(triggerOnFinish);
        }
    }
}

public class DelegateTrigger : ITrigger {
    public delegate void TriggerDelegate();
    private TriggerDelegate triggerDelegate;
    /// <summary>
    /// The implicit conversion lets a method that takes no arguments be passed directly wherever a
    /// DelegateTrigger is expected.
    /// </summary>
    public static implicit operator DelegateTrigger(TriggerDelegate triggerDelegate) {
        return new DelegateTrigger(triggerDelegate);
    }
    public DelegateTrigger(TriggerDelegate triggerDelegate) {
        this.triggerDelegate = triggerDelegate;
    }

    public void Trigger() {
        triggerDelegate();
    }
}
