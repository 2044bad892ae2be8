/*
 * Supplies the building blocks that an action drives through its hooks: Activate resets per-use
 * state from a position and direction, then OnStart runs, then Update runs every tick with the
 * time delta plus current and maximum time, and the use ends in OnFinish or OnCancel. The
 * components move or lift the caster, launch or pull in pooled missiles, shake the camera, and run
 * search splats that find enemy units and apply ActionEffects through OnImpact and OnStay.
 * Components end an action early by setting CastingAction.result. Some depend on each other: one
 * reads the last missile of a LaunchMissileComponent, search components take over a previous
 * AttackComponent's splat, and several components can share one TargetTracker.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Pulls the missile most recently launched by missileSource back to the caster while also pushing
/// the caster toward it, then applies the effects to the caster when the two meet.
/// </summary>
public class EatMissileComponent : ActionComponent {
    private Unit caster;
    private float acceleration;
    private LaunchMissileComponent missileSource;
    private float speed;
    public EatMissileComponent(Unit caster, LaunchMissileComponent missileSource, float acceleration, ActionEffect[] effects) {
        this.caster = caster;
        this.acceleration = acceleration;
        this.effects = effects;
        this.missileSource = missileSource;
    }
    public override void Activate(Vector3 position, Vector3 direction) {
        base.Activate(position, direction);
        // Reset on each activation so every pull starts from rest and speeds up at the constant
        // acceleration rate.
        speed = 0;
    }
    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        Missile missile = missileSource.GetLastMissile();
        if (missile != null) {
            // The missile's lifetime grows by the same amount each tick, so it does not expire
            // while it is being pulled in.
            missile.ExtendLifetime(timeDelta);
            speed += acceleration * timeDelta;
            Vector3 targetRelative = missile.Get2DPosition() - caster.Get2DPosition();
            // The caster's pull uses a fixed extra 40 on top of acceleration, so the caster moves
            // even on the first tick, while the missile's own speed still starts at zero.
            caster.GetCollisionAgent().AddVelocity(targetRelative.normalized * (acceleration + 40) * timeDelta);
            // The step is capped at the remaining distance, so the missile never passes the
            // caster. For example, a step of 3 with 1.2 left moves it exactly 1.2.
            missile.transform.position += -targetRelative.normalized * Mathf.Min(speed * timeDelta, targetRelative.magnitude);
            // Once the missile is within 0.1 units it is recycled, the effects hit the caster, who
            // is both source and target, and the action completes.
            if(Vector3.Distance(missile.Get2DPosition(), caster.Get2DPosition()) < 0.1f) {
                missile.Recycle();
                if(effects != null) {
                    foreach (var effect in effects) {
                        effect.OnImpact(caster, caster, caster.transform.position, caster.transform.position);
                    }
                }
                CastingAction.result = Action.Result.Completed;
            }
        } else {
            // With no missile to pull, for example because it was already invalidated or never
            // launched, the action completes at once.
            CastingAction.result = Action.Result.Completed;
        }
    }
}

/// <summary>
/// Applies effects to units that other code hands in through AddTarget: OnImpact runs as each unit
/// arrives, and OnStay then runs every tick for every collected unit.
/// </summary>
public class ExecuteOnTargetsComponent : ActionComponent {
    private Unit caster;
    private HashSet<Unit> targets = new HashSet<Unit>();
    public ExecuteOnTargetsComponent(Unit caster, ActionEffect[] effects) {
        this.caster = caster;
        this.effects = effects;
    }
    public void AddTarget(Unit U) {
        targets.Add(U);
        // The impact effects run on each AddTarget call, even when the unit is already in the set.
        // The set only stops repeated OnStay calls for the same unit.
        foreach(var effect in effects) {
            effect.OnImpact(caster, U, caster.Get2DPosition(), U.Get2DPosition());
        }
    }
    public override void Activate(Vector3 position, Vector3 direction) {
        base.Activate(position, direction);
        // A fresh set per activation means targets from an earlier use get no OnStay calls.
        targets = new HashSet<Unit>();
    }
    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        foreach(var effect in effects) {
            foreach(var target in targets) {
                effect.OnStay(timeDelta, caster, target, caster.Get2DPosition(), target.Get2DPosition());
            }
        }
    }
    public bool HasTarget() {
        return targets.Count > 0;
    }
}

/// <summary>
/// Gives the caster an extra damage response only while the action runs. The response is added in
/// OnStart and removed in both OnCancel and OnFinish, so either ending takes it away again.
/// </summary>
public class GainDamageResponseComponent : ActionComponent {
    private Unit caster;
    private DamageResponse response;
    public GainDamageResponseComponent(Unit caster, DamageResponse response) {
        this.caster = caster;
        this.response = response;
    }
    public override void OnStart() {
        base.OnStart();
        caster.damageResponses.Add(response);
    }
    public override void OnCancel() {
        base.OnCancel();
        caster.damageResponses.Remove(response);
    }
    public override void OnFinish() {
        base.OnFinish();
        caster.damageResponses.Remove(response);
    }
}

/// <summary>
/// Lifts the caster along a parabola for the length of the action and turns off its collision agent
/// and falling while it is airborne.
/// </summary>
public class JumpComponent : ActionComponent {
    private float height;
    private Unit caster;

    public JumpComponent(Unit caster, float height) {
        this.height = height;
        this.caster = caster;
    }

    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        // The ratio runs from 0 to 1 across the action. offsetRatio maps that to -1..1, so
        // 1-offsetRatio² rises from 0 to 1 and falls back. For example, with a height of 2, a
        // ratio of 0.25 gives an offset of -0.5 and a height of 2*(1-0.25) = 1.5, and a ratio of
        // 0.5 gives the full height of 2.
        float elapsedRatio = (maxTime - currentTime) / maxTime;
        float offsetRatio = 2*elapsedRatio - 1;
        caster.transform.position = new Vector3(caster.transform.position.x, height*(1-offsetRatio*offsetRatio), caster.transform.position.z);
    }

    public override void OnStart() {
        base.OnStart();
        caster.GetCollisionAgent().disabled = true;
        caster.canFall = false;
    }

    /// <summary>
    /// Finishing and cancelling both restore collision and falling and drop the caster back to y =
    /// 0, so the caster lands the same way whichever way the action ends.
    /// </summary>
    public override void OnFinish() {
        base.OnFinish();
        caster.GetCollisionAgent().disabled = false;
        caster.canFall = true;
        caster.transform.position = new Vector3(caster.transform.position.x, 0, caster.transform.position.z);
    }

    public override void OnCancel() {
        base.OnCancel();
        caster.GetCollisionAgent().disabled = false;
        caster.canFall = true;
        caster.transform.position = new Vector3(caster.transform.position.x, 0, caster.transform.position.z);
    }
}

/// <summary>
/// Launches at most one pooled missile per activation: at once in OnStart when there is no delay,
/// in Update once the delay has built up, or in OnFinish as a last resort. It remembers that
/// missile so that other components can read it.
/// </summary>
public class LaunchMissileComponent : ActionComponent {
    //Requires an object pooler with Missile members
    private ObjectPool<Missile> missilePool;
    private MissileComponent[] components;
    private float timeDelay;
    private float currentTimeDelay;
    private bool missileLaunched;
    private Unit caster;
    private Vector3 direction;
    private Vector3 offset;
    private float speed;
    private float distance;
    private bool stopOnUnits;
    private bool stopOnWalls;
    private bool destroyOnCancel;
    private Missile lastMissile;
    private Transform launchTransform;
    private float rotationAngle;
    public LaunchMissileComponent(Unit caster, ObjectPool<Missile> missilePool, MissileComponent[] components, float speed, float distance, float timeDelay = 0,
        bool stopOnUnits = true, bool stopOnWalls = true, Transform launchTransform = null, bool destroyOnCancel = false, float rotationAngle = 0)
    {
        this.rotationAngle = rotationAngle;
        this.launchTransform = launchTransform;
        this.missilePool = missilePool;
        this.components = components;
        this.timeDelay = timeDelay;
        this.caster = caster;
        this.speed = speed;
        this.distance = distance;
        this.stopOnUnits = stopOnUnits;
        this.stopOnWalls = stopOnWalls;
        this.destroyOnCancel = destroyOnCancel;
    }

    public override void Activate(Vector3 offset, Vector3 direction) {
        base.Activate(offset, direction);
        // The offset and the direction are both turned about the vertical axis by rotationAngle,
        // so several launchers with different angles can fan missiles out from one cast.
        this.offset = Quaternion.Euler(0, rotationAngle, 0) * offset;
        this.direction = Quaternion.Euler(0, rotationAngle, 0) * direction;
        currentTimeDelay = 0;
        // Clearing the flag lets the next activation launch a new missile.
        missileLaunched = false;
    }

    public override void OnStart() {
        base.OnStart();
        if(timeDelay <= 0 && !missileLaunched) {
            LaunchMissile();
        }
    }

    private void UpdateTimeDelay(float timeDelta) {
        currentTimeDelay += timeDelta;
        // The check against missileLaunched stops the missile launched in OnStart, or by an
        // earlier tick, from being launched a second time.
        if(currentTimeDelay >= timeDelay && !missileLaunched) {
            LaunchMissile();
        }
    }

    private void LaunchMissile() {
        // The flag is set before the pool is used, so every later path treats this activation as
        // already launched.
        missileLaunched = true;
        Missile missile = missilePool.Give();
        //Set the missiles position and pass its stuff
        missile.SetProperties(caster, this, components, speed, distance, CastingAction, stopOnUnits, stopOnWalls);
        // When a launch transform is given, its position and rotation are passed along together
        // with a flag. Otherwise a zero position and the identity rotation are passed with the
        // flag false.
        missile.Launch(caster.transform.position + offset, direction, launchTransform != null, launchTransform != null ? launchTransform.position : Vector3.zero, launchTransform != null ? launchTransform.rotation : Quaternion.identity);
        lastMissile = missile;
    }

    public override void OnFinish() {
        base.OnFinish();
        // A short action can end before the delay has built up. This still launches the missile at
        // finish.
        if (!missileLaunched) {
            LaunchMissile();
        }
    }

    public override void Update(float timeDelta, float currentChannelTime, float maxChannelTime) {
        base.Update(timeDelta, currentChannelTime, maxChannelTime);
        UpdateTimeDelay(timeDelta);
    }

    /// <summary>
    /// The missile passes itself in. The reference is cleared only if it is still the latest
    /// missile, so an older missile finishing does not wipe out a newer one.
    /// </summary>
    public void InvalidateLastMissile(Missile caller) {
        if(lastMissile == caller) {
            lastMissile = null;
        }
    }

    public Missile GetLastMissile() {
        return lastMissile;
    }

    public override void OnCancel() {
        base.OnCancel();
        // Only the most recent missile is recycled on cancel, and only when destroyOnCancel was
        // asked for.
        if (destroyOnCancel && lastMissile != null) {
            lastMissile.Recycle();
        }
    }
}

/// <summary>
/// Moves the caster a set distance along a normalized direction after an optional delay. It follows
/// a distance-over-time curve that can ease in over the first 10% of the move time and ease out
/// over the last 10%.
/// </summary>
public class MoveComponent : ActionComponent {
    private float timeDelay;
    private float currentDelayTime;
    private float currentMoveTime;
    private Vector3 direction;
    private float moveSpeed; //move speed is off when easing is being used
    private float moveTime;
    private Unit caster;
    private bool easeIn = true;
    private bool easeOut = true;
    private const float easingInOutRatio = 0.1f;
    private float currentMove;
    private float totalMove;
    private bool disableFalling;
    public MoveComponent(Unit caster, float moveSpeed, float moveTime, float timeDelay = 0, bool easeIn = true, bool easeOut = true, bool disableFalling = false) {
        // The total is taken from the constructor arguments, before SetMovement scales the speed
        // up for easing. It equals the distance that the eased curve covers by the end.
        this.totalMove = moveSpeed * moveTime;
        this.easeIn = easeIn;
        this.easeOut = easeOut;
        this.caster = caster;
        this.timeDelay = timeDelay;
        this.disableFalling = disableFalling;
        SetMovement(moveSpeed, moveTime);
    }
    public override void Activate(Vector3 position, Vector3 direction) {
        base.Activate(position, direction);
        currentDelayTime = 0;
        currentMoveTime = 0;
        currentMove = 0;
        SetDirection(direction);
    }
    public override void OnStart() {
        base.OnStart();
        if (disableFalling) caster.canFall = false;
    }
    public override void OnCancel() {
        base.OnCancel();
        if (disableFalling) caster.canFall = true;
    }
    public override void OnFinish() {
        base.OnFinish();
        if (disableFalling) caster.canFall = true;
    }
    public override void Update(float timeDelta, float currentChannelTime, float maxChannelTime) {
        base.Update(timeDelta, currentChannelTime, maxChannelTime);
        float moveTimeDelta = timeDelta;
        //Use up the start delay first; only the time past it counts as movement
        if(currentDelayTime < timeDelay) {
            currentDelayTime += moveTimeDelta;
            // Example: with a delay of 0.5 already at 0.4 and a tick of 0.2, the delay time
            // reaches 0.6 and 0.1 of the tick is used for movement.
            moveTimeDelta = Mathf.Max(0, currentDelayTime - timeDelay);
        }
        if(moveTimeDelta > 0 && currentMoveTime < moveTime) {
            // The move time is capped at moveTime, so the last tick ends exactly on the curve's
            // end point.
            float nextMoveTime = Mathf.Min(moveTime, currentMoveTime + moveTimeDelta);
            //Calculate how much to move to end up at this point in the move
            float distanceFromOrigin;
            if (easeIn) {
                //If in the initial easing portion
                if (nextMoveTime < easingInOutRatio * moveTime) {
                    // Quadratic ease-in: at nextMoveTime = 0.1T it reaches 0.05*moveSpeed*T, the
                    // value where the linear part below starts, so the curve has no jump.
                    distanceFromOrigin = moveSpeed * nextMoveTime * nextMoveTime / (0.2f * moveTime);
                }
                //If in the constant speed portion
                else if (!easeOut || nextMoveTime < moveTime - easingInOutRatio * moveTime) {
                    // The linear part lags pure constant speed by the 0.05T lost to easing in. At
                    // 0.9T it gives 0.85*moveSpeed*T, which matches the ease-out formula at its
                    // start.
                    distanceFromOrigin = moveSpeed * (nextMoveTime - easingInOutRatio * moveTime / 2);
                }
                //If in the ending easing portion
                else {
                    float remainingTime = nextMoveTime - moveTime + easingInOutRatio * moveTime;
                    // At nextMoveTime = T the remaining time is 0.1T, so the distance is
                    // moveSpeed*(0.1T + 0.85T - 0.05T) = 0.9*moveSpeed*T. SetMovement's factor of
                    // 1/0.9 turns that into speed*T.
                    distanceFromOrigin = moveSpeed * (remainingTime + moveTime * 0.85f - remainingTime * remainingTime / (0.2f * moveTime));
                }
            }
            else {
                float activeTimeUpperBound = moveTime * 0.9f;
                //If in the constant speed portion
                if (!easeOut || nextMoveTime < activeTimeUpperBound) {
                    distanceFromOrigin = moveSpeed * nextMoveTime;
                }
                //If in the ending easing portion
                else {
                    float easingInOutTime = easingInOutRatio * moveTime;
                    float remainingTime = nextMoveTime - activeTimeUpperBound;
                    // Quadratic ease-out without ease-in ends at moveSpeed*0.95T, which the 1/0.95
                    // factor in SetMovement scales back to speed*T.
                    distanceFromOrigin = moveSpeed * (nextMoveTime - remainingTime * remainingTime / 2 / easingInOutTime);
                }
            }
            // The curve gives an absolute distance from the start, and only the difference from
            // the last tick is applied, so the rounding in each frame does not build up.
            caster.transform.position += direction * (distanceFromOrigin - currentMove);
            currentMove = distanceFromOrigin;
            currentMoveTime = nextMoveTime;
        }
    }
    public float GetRemainingMove() {
        return totalMove - currentMove;
    }
    /// <summary>
    /// The speed is raised to make up for the distance lost to easing: 1/0.9 for both eases and
    /// 1/0.95 for one, so that every mode covers speed*time by the end. For example, a speed of 9
    /// with both eases becomes a moveSpeed of 10.
    /// </summary>
    public void SetMovement(float speed, float time) {
        if(easeIn && easeOut) {
            moveSpeed = speed * (1 / 0.9f);
        } else if(easeIn || easeOut) {
            moveSpeed = speed * (1 / 0.95f);
        } else {
            moveSpeed = speed;
        }
        moveTime = time;
    }
    public void SetDirection(Vector3 direction) {
        this.direction = direction.normalized;
    }
}

/// <summary>
/// Adds one camera-shake force per activation, either in OnStart or after a delay timer runs out in
/// Update. OnFinish adds it if neither has happened yet.
/// </summary>
public class ScreenShakeComponent : ActionComponent {
    private Vector3 force;
    private float timeDelay;
    private Timer timer;
    private bool activated;
    public ScreenShakeComponent(Vector3 force, float timeDelay = 0) {
        this.force = force;
        this.timeDelay = timeDelay;
        // The timer exists only when there is a delay. Every use of it below is guarded by the
        // same timeDelay > 0 check.
        if(timeDelay > 0) {
            timer = new Timer(timeDelay, 0);
        }
    }
    public override void Activate(Vector3 position, Vector3 direction) {
        base.Activate(position, direction);
        activated = false;
    }
    public override void OnStart() {
        base.OnStart();
        if(timeDelay > 0) {
            timer.Activate(false);
        } else {
            CameraShake.instance.AddForce(force);
            activated = true;
        }
    }
    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        if(timeDelay > 0 && !timer.done) {
            timer.AddTime(-timeDelta);
            if(timer.done) {
                CameraShake.instance.AddForce(force);
                activated = true;
            }
        }
    }
    public override void OnFinish() {
        base.OnFinish();
        // A delayed shake that has not fired by the end of the action fires here instead, so it is
        // not skipped.
        if (!activated) {
            CameraShake.instance.AddForce(force);
        }
    }
}

/// <summary>
/// Shows a search splat during a channel. With waitForParry, the splat only appears and advances
/// its phase once maxChannelTime - currentChannelTime is at least the caster's parry duration.
/// </summary>
public class SearchChannelComponent : AttackComponent {
    private bool waitForParry;
    public SearchChannelComponent(Unit caster, ObjectPool<Splat> splatPool, ISearchArea searchArea, bool waitForParry = true, float offsetFactor = 1, bool follow = true, float rotationAngle = 0) :
        base(caster, splatPool, searchArea, offsetFactor, follow, rotationAngle) {
        this.waitForParry = waitForParry;
    }

    public override void OnStart() {
        base.OnStart();
        if(!waitForParry) {
            CreateSplat();
        }
    }
    public override void Update(float timeDelta, float currentChannelTime, float maxChannelTime) {
        base.Update(timeDelta, currentChannelTime, maxChannelTime);
        //Create splat if doesnt yet exist
        if(splat == null || !splat.gameObject.activeSelf) {
            // The splat is created again whenever it is missing or its object has gone inactive,
            // but only once the parry window has passed.
            if(maxChannelTime - currentChannelTime >= caster.parryDuration) {
                CreateSplat();
            }
        }
        //Check for targets
        if (!waitForParry) {
            splat.PhaseUpdate(maxChannelTime - currentChannelTime, maxChannelTime);
        } else {
            if (maxChannelTime - currentChannelTime >= caster.parryDuration) {
                // The phase runs on a timeline shifted by the parry duration. For example, with a
                // maximum of 1.0, a parry of 0.3 and a current time of 0.6, the difference 0.4
                // passes the check and PhaseUpdate gets (0.1, 0.7).
                splat.PhaseUpdate(maxChannelTime - currentChannelTime - Mathf.Max(0, caster.parryDuration), maxChannelTime - Mathf.Max(0, caster.parryDuration));
            }
        }
    }
}

/// <summary>
/// Each tick it searches an area for enemy units and applies effects to them. The type sets when
/// OnImpact fires: Regular and Fixed fire when a unit is first tracked, and Reverse fires when a
/// tracked unit leaves the area or is still in it at finish. OnStay runs every tick for every
/// tracked unit.
/// </summary>
public class SearchExecuteComponent : AttackComponent {
    public enum Type { Regular, Reverse, Fixed };
    private TargetTracker targets;
    private Vector3 noFollowTargetPos;
    private bool recycleOnFinish;
    private int advanceOnStart;
    private Type type;
    public SearchExecuteComponent(AttackComponent previousComponent, ActionEffect[] effects = null, TargetTracker targets = null, int advanceOnStart = 1, bool recycleOnFinish = true, Type type = Type.Regular) : base(previousComponent) {
        Initialize(effects, targets, advanceOnStart, recycleOnFinish, type);
    }
    public SearchExecuteComponent(Unit caster, ObjectPool<Splat> splatPool, ISearchArea searchArea, ActionEffect[] effects = null, TargetTracker targets = null, float offsetFactor = 1, float rotationAngle = 0, bool follow = true, int advanceOnStart = 1, bool recycleOnFinish = true, Type type = Type.Regular) :
        base(caster, splatPool, searchArea, offsetFactor, follow, rotationAngle) {
        Initialize(effects, targets, advanceOnStart, recycleOnFinish, type);
    }
    private void Initialize (ActionEffect[] effects = null, TargetTracker targets = null, int advanceOnStart = 1, bool recycleOnFinish = true, Type type = Type.Regular) {
        this.effects = effects;
        // Without a shared tracker each component gets its own. With a shared one, the targets
        // already hit by another component are not hit again.
        if(targets == null) {
            this.targets = new TargetTracker();
        }
        else {
            this.targets = targets;
        }
        this.advanceOnStart = advanceOnStart;
        this.recycleOnFinish = recycleOnFinish;
        this.type = type;
    }
    public override void Activate(Vector3 offset, Vector3 direction) {
        base.Activate(offset, direction);
        // Only the first component that ever resets a shared tracker really clears it, so later
        // components in a chain keep its targets.
        this.targets.ResetTargets(this);
        if (!follow) {
            // With follow off, the search origin is fixed at activation time, scaled by
            // offsetFactor, and does not move with the caster.
            noFollowTargetPos = caster.transform.position + offset*offsetFactor;
        }
    }
    public override void OnStart() {
        base.OnStart();
        //Reuse previous component's splat if possible
        if(previousComponent != null && previousComponent.HasSplat()) {
            splat = previousComponent.GetSplat();
        } else {
            CreateSplat();
        }
        // Each advance moves both the splat's phase and its base phase forward. The default of 1
        // moves a splat taken over from the previous component on to its next phase.
        for(int i = 0; i < advanceOnStart; i ++) {
            splat.AdvancePhase();
            splat.AdvanceBasePhase();
        }
    }
    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        // Regular uses maxTime - currentTime and Reverse uses currentTime itself. Fixed always
        // passes maxTime, so the search always gets a ratio of 1.
        float remainingTime = 0;
        switch (type) {
        case Type.Regular:
            remainingTime = maxTime - currentTime;
            break;
        case Type.Fixed:
            remainingTime = maxTime;
            break;
        case Type.Reverse:
            remainingTime = currentTime;
            break;
        }
        splat.PhaseUpdate(remainingTime, maxTime);
        //Set origin point
        Vector3 originPoint = follow ? caster.transform.position + offset : noFollowTargetPos;
        //Search
        List<Unit> units = search.GetTargets(originPoint, direction, remainingTime/maxTime);
        //Units found by this search, needed for the reverse case
        HashSet<Unit> searchedTargets = new HashSet<Unit>();
        foreach (Unit U in units) {
            // The caster is skipped, and so is any unit on the same side, judged by isPlayer.
            if (U != caster && U.isPlayer != caster.isPlayer) {
                searchedTargets.Add(U);
                if (targets.CheckTarget(U)) {
                    targets.AddTarget(U);
                    // Attack if its a single execution or hit on start
                    if (type == Type.Regular || type == Type.Fixed) {
                        if (effects != null) {
                            for (int i = 0; i < effects.Length; i++) {
                                effects[i].OnImpact(caster, U, originPoint, U.transform.position);
                                // An effect can end the action. Every effect loop stops the tick
                                // as soon as the result is no longer Unfinished, so no effect runs
                                // after the action has ended.
                                if (CastingAction.result != Action.Result.Unfinished) {
                                    //EXIT
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
        //Deal with special reverse case where units should be damaged for leaving the splat
        if(type == Type.Reverse) {
            // GetCurrentTargets returns an array copy, so RemoveTarget inside this loop does not
            // disturb the loop.
            foreach(var target in targets.GetCurrentTargets()) {
                if(searchedTargets.Contains(target)) {
                    continue;
                } else {
                    targets.RemoveTarget(target);
                    if (effects != null) {
                        for (int i = 0; i < effects.Length; i++) {
                            effects[i].OnImpact(caster, target, originPoint, target.transform.position);
                            if (CastingAction.result != Action.Result.Unfinished) {
                                //EXIT
                                return;
                            }
                        }
                    }
                }
            }
        }
        // Repeated Execution
        if (effects != null) {
            foreach (Unit U in targets.GetCurrentTargets()) {
                for (int i = 0; i < effects.Length; i++) {
                    effects[i].OnStay(timeDelta, caster, U, originPoint, U.transform.position);
                    if (CastingAction.result != Action.Result.Unfinished) {
                        //EXIT
                        return;
                    }
                }
            }
        }
    }
    public override void OnFinish() {
        //Special Case reverse for anyone still in the splat
        if (type == Type.Reverse) {
            // In Reverse mode, units still inside at the end get their impact now, measured from
            // the caster's position, before the base finish runs.
            foreach (var target in targets.GetCurrentTargets()) {
                if (effects != null) {
                    for (int i = 0; i < effects.Length; i++) {
                        effects[i].OnImpact(caster, target, caster.transform.position, target.transform.position);
                    }
                }
            }
        }
        base.OnFinish();
        // The splat fades and is released only when recycling is on. Otherwise a later component
        // can take it over.
        if (recycleOnFinish) {
            splat.StartFade();
            splat = null;
        }
    }
    public bool HitTargets() {
        return targets.GetCurrentTargets().Length != 0;
    }
}

/// <summary>
/// Takes over the previous component's splat during a hold. For player casters it flashes yellow
/// and switches the flash colour once the hold passes Action.holdChargedRatio, and it stops the
/// flashing when the hold ends.
/// </summary>
public class SearchHoldComponent : AttackComponent {
    private bool colorChanged;
    private bool recycleOnFinish;
    public SearchHoldComponent(AttackComponent previousComponent, bool recycleOnFinish = false) : base(previousComponent) {
        this.recycleOnFinish = recycleOnFinish;
    }
    public override void OnStart() {
        base.OnStart();
        splat = previousComponent.GetSplat();
        //start color flash effect
        if (caster.isPlayer) {
            splat.StartFlashing(10, new Color(1, 1, 0));
        }
        colorChanged = false;
    }
    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        // colorChanged makes the colour switch happen once per use. OnStart resets it.
        if (!colorChanged && (maxTime - currentTime) / maxTime > Action.holdChargedRatio) {
            colorChanged = true;
            //change flash effect
            if (caster.isPlayer) {
                splat.ChangeFlashColor(new ColorHSV(0, 0.6f, 1, 1));
            }
        }
    }
    public override void OnCancel() {
        base.OnCancel();
        // Cancel checks for a splat first, while OnFinish expects the splat taken over in OnStart
        // to still be there.
        if (splat != null) {
            splat.StopFlashing();
            if (recycleOnFinish) {
                splat.Recycle();
            }
        }
    }
    public override void OnFinish() {
        base.OnFinish();
        splat.StopFlashing();
        if (recycleOnFinish) {
            splat.Recycle();
        }
    }
}

/// <summary>
/// Turns the unit's pivotManagerRotation by yAngle about the vertical axis, either when the action
/// starts or when it finishes.
/// </summary>
public class SetFacingDirectionComponent : ActionComponent {
    private Unit unit;
    private float yAngle;
    private bool onFinish;

    public SetFacingDirectionComponent(Unit unit, float yAngle, bool onFinish = false) {
        this.unit = unit;
        this.yAngle = yAngle;
        this.onFinish = onFinish;
    }

    public override void OnStart() {
        base.OnStart();
        if (!onFinish) {
            unit.pivotManagerRotation = Quaternion.Euler(0, yAngle, 0) * unit.pivotManagerRotation;
        }
    }

    public override void OnFinish() {
        base.OnFinish();
        if (onFinish) {
            unit.pivotManagerRotation = Quaternion.Euler(0, yAngle, 0) * unit.pivotManagerRotation;
        }
    }

    public override void OnCancel() {
        base.OnCancel();
        // A cancel only undoes a turn that OnStart made. With onFinish set, no turn has happened
        // yet, so there is nothing to undo. For example, a turn of 90 at start is undone by a turn
        // of -90.
        if (!onFinish) {
            unit.pivotManagerRotation = Quaternion.Inverse(Quaternion.Euler(0, yAngle, 0)) * unit.pivotManagerRotation;
        }
    }
}
/// <summary>
/// Collects every unit that an effect hit during the action and stuns each one once, for
/// stunDuration, when the action finishes.
/// </summary>
public class StunOnFinish : ActionEffect {
    private HashSet<Unit> unitsToStun;
    float stunDuration;
    public StunOnFinish(float stunDuration) {
        this.stunDuration = stunDuration;
    }

    public override void OnStart() {
        base.OnStart();
        // A new set each start means units from an earlier use are not stunned again.
        unitsToStun = new HashSet<Unit>();
    }
    // Remember each unit hit so it can be stunned when the action finishes
    public override void OnImpact(IActionEffectSource source, Unit target, Vector3 abilityLocation, Vector3 targetLocation) {
        base.OnImpact(source, target, abilityLocation, targetLocation);
        if (!unitsToStun.Contains(target)) {
            unitsToStun.Add(target);
        }
    }
    public override void OnFinish() {
        base.OnFinish();
        foreach (Unit U in unitsToStun) {
            U.AddStun(stunDuration);
        }
    }
}

/// <summary>
/// Keeps the set of units already hit so they are not hit again. When a tracker is shared, the
/// first component to call ResetTargets owns it, and resets from every other caller are ignored.
/// ResetTargets must run before the other methods, because the set is only created there.
/// </summary>
public class TargetTracker {
    private bool ignoreSecondResets = true;
    private ActionComponent firstCaller;
    private HashSet<Unit> targets;
    public TargetTracker () {
    }

    public void ResetTargets(ActionComponent caller) {
        if (firstCaller == null) {
            firstCaller = caller;
        }
        if (ignoreSecondResets && caller != firstCaller) {
            return;
        }
        targets = new HashSet<Unit>();
    }
    public void AddTarget(Unit U) {
        targets.Add(U);
    }
    public Unit[] GetCurrentTargets() {
        return targets.ToArray();
    }
    public void RemoveTarget(Unit U) {
        targets.Remove(U);
    }
    public bool CheckTarget(Unit U) {
        return !targets.Contains(U);
    }
}

/// <summary>
/// Fires its trigger from exactly one hook, the one chosen by type. With Update it fires on every
/// tick.
/// </summary>
public class TriggerComponent : ActionComponent {
    public enum Type {Activate, Update, Start, Cancel, Finish, Parry};
    Type type;
    ITrigger trigger;
    public TriggerComponent(Type type, ITrigger trigger) {
        this.type = type;
        this.trigger = trigger;
    }
    public override void Activate(Vector3 position, Vector3 direction) {
        base.Activate(position, direction);
        if (type == Type.Activate) {
            trigger.Trigger();
        }
    }
    public override void Update(float timeDelta, float currentTime, float maxTime) {
        base.Update(timeDelta, currentTime, maxTime);
        if (type == Type.Update) { 
            trigger.Trigger();
        }
    }
    public override void OnStart() {
        base.OnStart();
        if (type == Type.Start) {
            trigger.Trigger();
        }
    }
    public override void OnFinish() {
        base.OnFinish();
        if (type == Type.Finish) {
            trigger.Trigger();
        }
    }
    public override void OnCancel() {
        base.OnCancel();
        if (type == Type.Cancel) {
            trigger.Trigger();
        }
    }
    public override void OnParry() {
        base.OnParry();
        if(type == Type.Parry) {
            trigger.Trigger();
        }
    }
}
