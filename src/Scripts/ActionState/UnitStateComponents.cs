/*
 * Stage components that change the casting unit while a stage runs: choosing between two
 * components, firing an animation trigger, granting invulnerability, and switching off pivot
 * tracking or falling. Each reacts to the stage calls the Action makes (OnStart, Update, OnFinish,
 * OnCancel). The ones that switch something off turn it back on in both OnFinish and OnCancel.
 */
using UnityEngine;

//Picks one of two components when the action is activated and passes everything on to it
public class ConditionalComponent : ActionComponent {
    public delegate bool Condition(Unit caster);
    private Unit caster;
    private ActionComponent ifTrue;
    private ActionComponent ifFalse;
    private Condition condition;
    private ActionComponent active;

    public ConditionalComponent(Unit caster, ActionComponent ifTrue, ActionComponent ifFalse, Condition condition) {
        this.caster = caster;
        this.ifTrue = ifTrue;
        this.ifFalse = ifFalse;
        this.condition = condition;
        // Until the first Activate, calls go to ifFalse.
        active = ifFalse;
    }
    public ActionComponent GetActiveComponent() {
        return active;
    }
    public override void Activate(Vector3 offset, Vector3 direction) {
        base.Activate(offset, direction);
        // The condition is checked once per activation. The chosen component gets CastingAction
        // here because the Action sets it only on the components listed in its stages.
        active = condition(caster) ? ifTrue : ifFalse;
        active.CastingAction = CastingAction;
        active.Activate(offset, direction);
    }
    public override void OnStart() {
        base.OnStart();
        active.OnStart();
    }
    public override void OnFinish() {
        base.OnFinish();
        active.OnFinish();
    }
    public override void OnCancel() {
        base.OnCancel();
        active.OnCancel();
    }
    public override void OnParry() {
        base.OnParry();
        active.OnParry();
    }
    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        active.Update(timeDelta, currentTime, maxTime);
    }
    public override void Recycle() {
        base.Recycle();
        active.Recycle();
    }
}

//Sets an animation trigger when the stage starts, or once the delay has passed in it
public class AnimationTriggerComponent : ActionComponent {
    private Unit unit;
    private string trigger;
    private bool arms;
    private float delay;
    private float elapsed;
    private bool triggered;

    public AnimationTriggerComponent(Unit unit, string trigger, bool arms = true, float delay = 0) {
        this.unit = unit;
        this.trigger = trigger;
        this.arms = arms;
        this.delay = delay;
    }
    public override void OnStart() {
        base.OnStart();
        elapsed = 0;
        triggered = false;
        if (delay <= 0) {
            Trigger();
        }
    }
    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        elapsed += timeDelta;
        // triggered limits it to one trigger per stage start. With delay 0.2 and 0.1 s frames it
        // fires on the second Update; with no delay, OnStart has already fired it.
        if (!triggered && elapsed >= delay) {
            Trigger();
        }
    }
    private void Trigger() {
        triggered = true;
        unit.animations.SetTrigger(trigger, arms);
    }
}

public class AddInvulnerabilityComponent : ActionComponent {
    private Unit unit;
    private float time;

    public AddInvulnerabilityComponent(Unit unit, float time) {
        this.unit = unit;
        this.time = time;
    }
    public override void OnStart() {
        base.OnStart();
        // Invulnerability is added each time the stage starts, whatever the stage's own length.
        unit.AddInvulnerability(time);
    }
}

//Pivots stop tracking for the stage, or for the given time within it
public class DisablePivotsComponent : ActionComponent {
    private Unit unit;
    private float time;
    private float elapsed;

    /// <summary>
    /// The default infinite time keeps pivots off until the stage finishes or is canceled.
    /// </summary>
    public DisablePivotsComponent(Unit unit, float time = float.PositiveInfinity) {
        this.unit = unit;
        this.time = time;
    }
    public override void OnStart() {
        base.OnStart();
        elapsed = 0;
        unit.pivotManager.SetPivotsEnabled(false);
    }
    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        elapsed += timeDelta;
        if (elapsed >= time) {
            // Once time has passed, pivots are switched on again on every later Update of the
            // stage.
            unit.pivotManager.SetPivotsEnabled(true);
        }
    }
    public override void OnFinish() {
        base.OnFinish();
        unit.pivotManager.SetPivotsEnabled(true);
    }
    public override void OnCancel() {
        base.OnCancel();
        unit.pivotManager.SetPivotsEnabled(true);
    }
}

public class DisableFallingComponent : ActionComponent {
    private Unit unit;

    public DisableFallingComponent(Unit unit) {
        this.unit = unit;
    }
    public override void OnStart() {
        base.OnStart();
        // Falling is restored on both finish and cancel, so an interrupted stage does not leave it
        // switched off.
        unit.canFall = false;
    }
    public override void OnFinish() {
        base.OnFinish();
        unit.canFall = true;
    }
    public override void OnCancel() {
        base.OnCancel();
        unit.canFall = true;
    }
}
