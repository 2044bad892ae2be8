/*
 * Parts a missile carries, each reacting to the missile's events; the base class does nothing on
 * every event. Subclasses pass hits on to action effects, set off a blast some time after the
 * missile stops, or turn a hook's landing point into a pull for the caster. State that belongs to
 * one missile is kept keyed by missile.
 */
using System.Collections.Generic;
using UnityEngine;

//What a missile tells the parts it carries; one component may serve several missiles at once
public class MissileComponent
{
    public virtual void OnLaunch(Missile missile)
    {
    }
    public virtual void OnUpdate(Missile missile, float timeDelta)
    {
    }
    public virtual void OnHitUnit(Missile missile, Unit target)
    {
    }
    public virtual void OnHitWall(Missile missile)
    {
    }
    public virtual void OnStop(Missile missile)
    {
    }
    public virtual void OnFinish(Missile missile)
    {
    }
}

public class EffectBasedMissileComponent : MissileComponent
{
    private ActionEffect[] effects;
    public EffectBasedMissileComponent(params ActionEffect[] effects)
    {
        this.effects = effects;
    }
    /// <summary>
    /// Effects are started on every launch and finished on every recycle, so effects shared by
    /// several missiles get these calls once per missile.
    /// </summary>
    public override void OnLaunch(Missile missile)
    {
        foreach (ActionEffect effect in effects)
        {
            effect.OnStart();
        }
    }
    public override void OnHitUnit(Missile missile, Unit target)
    {
        foreach (ActionEffect effect in effects)
        {
            effect.OnImpact(missile, target, missile.Get2DPosition(), target.Get2DPosition());
        }
    }
    public override void OnFinish(Missile missile)
    {
        foreach (ActionEffect effect in effects)
        {
            effect.OnFinish();
        }
    }
}

//Once the missile lands, waits, then pushes (and damages) the units of the other side around it
public class DelayedExplosionMissileComponent : MissileComponent
{
    private ObjectPool<AnimatedEffect> impactPool;
    private int damage;
    private float push;
    private float delay;
    private ISearchArea search;
    private Dictionary<Missile, float> timers = new Dictionary<Missile, float>();
    public DelayedExplosionMissileComponent(ObjectPool<AnimatedEffect> impactPool, int damage, float push, float delay, ISearchArea search)
    {
        this.impactPool = impactPool;
        this.damage = damage;
        this.push = push;
        this.delay = delay;
        this.search = search;
    }
    public override void OnStop(Missile missile)
    {
        // Stop runs inside the missile's Move, and components get OnUpdate later in that same
        // frame, so that frame's time already counts against the delay.
        timers[missile] = delay;
    }
    public override void OnUpdate(Missile missile, float timeDelta)
    {
        if (!timers.TryGetValue(missile, out float time))
        {
            return;
        }
        timers[missile] = time - timeDelta;
        // With delay 1 and 0.25 s frames, the fourth update, counting the frame of the stop,
        // explodes; removing the entry prevents a second explosion.
        if (time - timeDelta <= 0)
        {
            timers.Remove(missile);
            Explode(missile);
        }
    }
    public override void OnFinish(Missile missile)
    {
        // A missile recycled before its timer runs out drops its entry and never explodes.
        timers.Remove(missile);
    }
    private void Explode(Missile missile)
    {
        Vector3 position = missile.Get2DPosition();
        Unit caster = missile.GetCaster();
        impactPool.Give().transform.position = position;
        foreach (Unit U in search.GetTargets(position, missile.GetFacing(), 1))
        {
            if (U != caster && U.isPlayer != caster.isPlayer)
            {
                // The push points from the blast center out to the unit and is scaled by push; a
                // unit exactly at the center gets none, because a zero vector normalizes to zero.
                U.Damage(damage, missile.GetAction(), caster, missile.GetParryable(), (U.Get2DPosition() - position).normalized * push);
            }
        }
    }
}

//When the hook catches a unit or a wall, sets up the pull to it and moves the action on to the pulling stage
public class GrappleComponent : MissileComponent
{
    private MoveComponent move;
    private AdvanceStageTrigger trigger;
    private float time;
    public GrappleComponent(MoveComponent move, AdvanceStageTrigger trigger, float time)
    {
        this.move = move;
        this.trigger = trigger;
        this.time = time;
    }
    public override void OnHitUnit(Missile missile, Unit target)
    {
        Grapple(missile);
    }
    public override void OnHitWall(Missile missile)
    {
        // A wall hit stops the hook here; on a unit hit, the missile stops only if it was set to
        // stop on units.
        missile.Stop();
        Grapple(missile);
    }
    private void Grapple(Missile missile)
    {
        Unit caster = missile.GetCaster();
        Vector3 toHook = missile.Get2DPosition() - caster.Get2DPosition();
        // The pull covers the distance to the hook, minus the caster's collider radius, in exactly
        // time seconds: 6 units away with radius 0.5 and time 0.5 gives speed 11. A hook inside
        // the radius gives speed 0.
        move.SetMovement(Mathf.Max(0, toHook.magnitude - caster.GetCollisionAgent().GetColliderRadius()) / time, time);
        move.SetDirection(toHook);
        trigger.Trigger();
    }
}
