using UnityEngine;

public class AdvanceStageTrigger : ITrigger {
    public delegate bool Predicate(Unit U);

    private Unit U; //Unit with current action
    private bool triggerOnFinish;
    private int numStages;
    private Predicate P;

    public AdvanceStageTrigger(Unit U, bool triggerOnFinish, int numStages = 1, Predicate P = null) {
        this.U = U;
        this.triggerOnFinish = triggerOnFinish;
        this.numStages = numStages;
        this.P = P;
    }

    public void Trigger() {
        //Only procc the trigger if the predicate is null or if its evaluation returns true
        if(P != null && !P(U)) {
            return;
        }
        if (U.CurrentAction == null) {
            return;
        }
        if (numStages > 0) {
            U.CurrentAction.currentStage.result = ActionStage.Result.Interrupted;
        }
        for (int i = 0; i < numStages; i++) {
            U.CurrentAction.AdvanceStage(triggerOnFinish);
        }
    }
}

public class DelegateTrigger : ITrigger {
    public delegate void TriggerDelegate();
    private TriggerDelegate D;
    public static implicit operator DelegateTrigger(TriggerDelegate D) {
        return new DelegateTrigger(D);
    }
    public DelegateTrigger(TriggerDelegate D) {
        this.D = D;
    }

    public void Trigger() {
        D();
    }
}
