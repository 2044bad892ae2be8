/*
 * Effects are what an action or missile does to each unit it reaches. OnImpact runs once per hit
 * and OnStay runs every frame a unit stays inside; OnStart, OnFinish and OnCancel follow the
 * owner's cast. DamageEffect can hold its hits until the cast finishes and drops them on cancel.
 * TriggerEffect fires an ITrigger once per start or at the finish. The last three move the target
 * each frame, along the ground or in the frame of another transform.
 */
using UnityEngine;
using System.Collections.Generic;

//what happens to a unit an action (or a missile) reaches; the owner calls OnStart/OnFinish/OnCancel with its own
public abstract class ActionEffect {
    public virtual void OnStart() {
    }
    public virtual void OnFinish() {
    }
    public virtual void OnCancel() {
    }
    public virtual void OnImpact(IActionEffectSource source, Unit target, Vector3 abilityLocation, Vector3 targetLocation) {
    }
    public virtual void OnStay(float timeDelta, IActionEffectSource source, Unit target, Vector3 abilityLocation, Vector3 targetLocation) {
    }
}

public class DamageEffect : ActionEffect {
    public enum PushType { ActionFacing, Radial };
    public enum DamageVisualType { None, Squish, Knockup };
    /// <summary>
    /// How hard and in which way a hit knocks the target; amount scales the normalized direction
    /// into a velocity.
    /// </summary>
    public struct Push {
        public float amount;
        public PushType type;
        public Push(float amount, PushType type) {
            this.amount = amount;
            this.type = type;
        }
    }
    private Push push;
    private int damage;
    private DamageVisualType damageType;
    private bool onFinish; //hold the hits until OnFinish (Peach's slam after carrying its catch)
    /// <summary>
    /// Stores the velocity as it was worked out at impact, so a held hit pushes along the direction
    /// from where the target stood when it was struck.
    /// </summary>
    private List<(IActionEffectSource source, Unit target, Vector3 velocity)> heldHits = new List<(IActionEffectSource, Unit, Vector3)>();
    /// <summary>
    /// A bare float push becomes a Radial push; hits from this constructor land at once, never
    /// held.
    /// </summary>
    public DamageEffect(float push, int damage, DamageVisualType damageType = DamageVisualType.None) : this(new Push(push, PushType.Radial), damage, damageType) {
    }
    public DamageEffect(Push push, int damage = 1, DamageVisualType damageType = DamageVisualType.None, bool onFinish = false) {
        this.push = push;
        this.damage = damage;
        this.damageType = damageType;
        this.onFinish = onFinish;
    }
    public override void OnImpact(IActionEffectSource source, Unit target, Vector3 abilityLocation, Vector3 targetLocation) {
        base.OnImpact(source, target, abilityLocation, targetLocation);
        // ActionFacing pushes along the source's facing; Radial pushes away from the ability.
        // Example: ability at (0,0,0) and target at (3,1,4) give (3,0,4) after y is cleared,
        // normalized (0.6,0,0.8); with amount 5 that is velocity (3,0,4). A target exactly on the
        // ability location gets a zero push.
        Vector3 direction = push.type == PushType.ActionFacing ? source.GetFacing() : targetLocation - abilityLocation;
        // Cleared so a target above or below the ability is pushed only along the ground.
        direction.y = 0;
        if (onFinish) {
            heldHits.Add((source, target, direction.normalized * push.amount));
        } else {
            Hit(source, target, direction.normalized * push.amount);
        }
    }
    public override void OnFinish() {
        base.OnFinish();
        // Loops over a copy, so a hit that leads back into OnImpact can add to heldHits without
        // breaking the loop; anything added that way is cleared next.
        foreach (var hit in heldHits.ToArray()) {
            Hit(hit.source, hit.target, hit.velocity);
        }
        heldHits.Clear();
    }
    public override void OnCancel() {
        base.OnCancel();
        heldHits.Clear(); //a canceled or parried cast lands none of its held hits
    }
    private void Hit(IActionEffectSource source, Unit target, Vector3 velocity) {
        Unit caster = source.GetCaster(); //a missile keeps the action that launched it, a unit hits during its current action
        // A missile reports the action that launched it; any other source counts as the caster's
        // current action.
        target.Damage(damage, source is Missile missile ? missile.GetAction() : caster.CurrentAction, caster, source.GetParryable(), velocity, damageType);
    }
}

public class HealEffect : ActionEffect {
    private int healing;
    public HealEffect(int healing) {
        this.healing = healing;
    }
    public override void OnImpact(IActionEffectSource source, Unit target, Vector3 abilityLocation, Vector3 targetLocation) {
        base.OnImpact(source, target, abilityLocation, targetLocation);
        // Heals every unit reached, each by the same amount.
        target.Heal(healing);
    }
}

public class TriggerEffect : ActionEffect {
    public enum Type { Impact, Finish };
    private Type type;
    private ITrigger trigger;
    private bool triggered; //an Impact trigger fires once per start, however many units are hit
    public TriggerEffect(Type type, ITrigger trigger) {
        this.type = type;
        this.trigger = trigger;
    }
    public override void OnStart() {
        base.OnStart();
        // Reset on each start so the next cast can fire its Impact trigger again.
        triggered = false;
    }
    public override void OnImpact(IActionEffectSource source, Unit target, Vector3 abilityLocation, Vector3 targetLocation) {
        base.OnImpact(source, target, abilityLocation, targetLocation);
        // A Finish trigger ignores impacts and fires only when the cast ends normally, never on
        // cancel.
        if (type == Type.Impact && !triggered) {
            triggered = true;
            trigger.Trigger();
        }
    }
    public override void OnFinish() {
        base.OnFinish();
        if (type == Type.Finish) {
            trigger.Trigger();
        }
    }
}

//carries the target to a transform (over the ground), closing the gap in about lerpTime
public class LerpToTransformEffect : ActionEffect {
    private Transform destination;
    private float lerpTime;
    public LerpToTransformEffect(Transform destination, float lerpTime) {
        this.destination = destination;
        this.lerpTime = lerpTime;
    }
    public override void OnStay(float timeDelta, IActionEffectSource source, Unit target, Vector3 abilityLocation, Vector3 targetLocation) {
        base.OnStay(timeDelta, source, target, abilityLocation, targetLocation);
        // Only the ground gap counts, so the target keeps its height.
        Vector3 gap = destination.position - target.transform.position;
        gap.y = 0;
        // Each frame closes the fraction timeDelta / lerpTime of what is left, capped at all of
        // it. Example: gap 4, lerpTime 0.5 and timeDelta 0.1 move it 0.8, leaving 3.2; the gap
        // shrinks without reaching zero unless a frame is at least lerpTime long.
        target.transform.position += gap * Mathf.Min(1, timeDelta / lerpTime);
    }
}

//pulls the target (at speed units/s) onto the line through origin along which axis (in space's frame) is zero
public class PersistentMagnetEffect : ActionEffect {
    private float speed;
    private Transform origin;
    private Transform space;
    private Vector3 axis;
    public PersistentMagnetEffect(float speed, Transform origin, Transform space, Vector3 axis) {
        this.speed = speed;
        this.origin = origin;
        this.space = space;
        this.axis = axis;
    }
    public override void OnStay(float timeDelta, IActionEffectSource source, Unit target, Vector3 abilityLocation, Vector3 targetLocation) {
        base.OnStay(timeDelta, source, target, abilityLocation, targetLocation);
        Vector3 worldAxis = space.rotation * axis;
        // Signed distance of the target from the line along the world axis (for a unit-length
        // axis).
        float offset = Vector3.Dot(target.transform.position - origin.position, worldAxis);
        // Steps back toward the line by at most speed * timeDelta and never past it. Example: 3
        // off, speed 10, timeDelta 0.1 moves 1, leaving 2.
        target.transform.position -= worldAxis * Mathf.Clamp(offset, -speed * timeDelta, speed * timeDelta);
    }
}

//moves the target at speed units/s along direction (in space's frame)
public class PersistentPushEffect : ActionEffect {
    private float speed;
    private Vector3 direction;
    private Transform space;
    public PersistentPushEffect(float speed, Vector3 direction, Transform space) {
        this.speed = speed;
        this.direction = direction;
        this.space = space;
    }
    public override void OnStay(float timeDelta, IActionEffectSource source, Unit target, Vector3 abilityLocation, Vector3 targetLocation) {
        base.OnStay(timeDelta, source, target, abilityLocation, targetLocation);
        // The direction is not normalized, so its length scales the speed, and nothing keeps the
        // move on the ground.
        target.transform.position += space.rotation * direction * speed * timeDelta;
    }
}
