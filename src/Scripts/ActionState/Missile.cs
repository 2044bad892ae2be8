/*
 * A pooled projectile that flies level along the ground and reports what happens to it to its
 * MissileComponents. SetProperties must run before Launch, which places the missile, resets the
 * distance traveled, the stop flag and the set of units hit, and then calls OnLaunch. Each frame
 * it moves until it has covered its distance, hits a unit of the other side, or hits a wall when
 * set to stop on walls. Once stopped, it stays for lingerTime and then recycles itself, which
 * tells the launcher and gives each component OnFinish.
 */
using System.Collections.Generic;
using UnityEngine;

public class Missile : PooledObject, IActionEffectSource
{
    [SerializeField] private Transform visualRoot;
    [SerializeField] private float radius = 0.25f; //reach for hitting units
    [SerializeField] private float wallRadius = 0.25f;
    [SerializeField] private float lingerTime; //how long it stays once stopped
    private Unit caster;
    private LaunchMissileComponent launcher;
    private MissileComponent[] components;
    private float speed;
    private float distance;
    private float traveled;
    private Action action;
    private bool stopOnUnits;
    private bool stopOnWalls;
    private bool stopped;
    private float lifetime;
    private Vector3 direction;
    private Vector3 visualOffset;
    private HashSet<Unit> hitUnits = new HashSet<Unit>();

    public void SetProperties(Unit caster, LaunchMissileComponent launcher, MissileComponent[] components, float speed, float distance, Action action, bool stopOnUnits, bool stopOnWalls)
    {
        this.caster = caster;
        this.launcher = launcher;
        this.components = components;
        this.speed = speed;
        this.distance = distance;
        this.action = action;
        this.stopOnUnits = stopOnUnits;
        this.stopOnWalls = stopOnWalls;
    }

    public void Launch(Vector3 position, Vector3 direction, bool useLaunchTransform, Vector3 launchPosition, Quaternion launchRotation)
    {
        // The y part is dropped before normalizing, so the flight stays level at any aim.
        this.direction = new Vector3(direction.x, 0, direction.z).normalized;
        transform.position = position;
        transform.rotation = Quaternion.LookRotation(this.direction, Vector3.up);
        // When a launch transform is given, the visual starts there and eases onto the real path;
        // otherwise it sits on the missile.
        visualOffset = useLaunchTransform ? launchPosition - position : Vector3.zero;
        visualRoot.rotation = useLaunchTransform ? launchRotation : transform.rotation;
        traveled = 0;
        stopped = false;
        hitUnits.Clear();
        UpdateVisual();
        foreach (MissileComponent component in components)
        {
            component.OnLaunch(this);
        }
    }

    private void Update()
    {
        // Components get OnUpdate in both states, including while lingering after a stop.
        float timeDelta = Time.deltaTime;
        if (stopped)
        {
            lifetime -= timeDelta;
        }
        else
        {
            Move(timeDelta);
        }
        foreach (MissileComponent component in components)
        {
            component.OnUpdate(this, timeDelta);
        }
        UpdateVisual();
        if (stopped && lifetime <= 0)
        {
            Recycle();
        }
    }

    private void Move(float timeDelta)
    {
        // The step is cut so the missile never passes its distance: speed 10, a 0.1 s frame and
        // distance 5 with 4.5 traveled give a step of 0.5.
        float step = Mathf.Min(speed * timeDelta, distance - traveled);
        transform.position += direction * step;
        traveled += step;
        Vector3 center = Get2DPosition() + Vector3.up * 0.5f;
        foreach (Collider C in Physics.OverlapSphere(center, radius))
        {
            Unit U = C.GetComponent<Unit>();
            // Units on the caster's own side are skipped, and hitUnits.Add returns false for a
            // unit already hit, so each unit is hit at most once per launch.
            if (U == null || U == caster || U.isPlayer == caster.isPlayer || !hitUnits.Add(U))
            {
                continue;
            }
            foreach (MissileComponent component in components)
            {
                component.OnHitUnit(this, U);
            }
            // Stopping on a unit returns at once, so the wall check is skipped that frame.
            if (stopOnUnits)
            {
                Stop();
                return;
            }
        }
        // Without stopOnWalls the missile keeps flying, and OnHitWall runs again on every frame
        // the sphere still overlaps a wall.
        if (Physics.OverlapSphere(center, wallRadius, LayerLibrary.wallLayer).Length > 0)
        {
            foreach (MissileComponent component in components)
            {
                component.OnHitWall(this);
            }
            if (stopOnWalls)
            {
                Stop();
            }
        }
        if (!stopped && traveled >= distance)
        {
            Stop();
        }
    }

    //the visual root eases from the launch transform onto the missile's path
    private void UpdateVisual()
    {
        // A quarter of the way along, three quarters of the launch offset remain; once stopped,
        // none remains.
        visualRoot.position = transform.position + visualOffset * (stopped ? 0 : 1 - Mathf.Clamp01(traveled / distance));
    }

    /// <summary>
    /// A second Stop does nothing, so components get OnStop once per launch.
    /// </summary>
    public void Stop()
    {
        if (stopped)
        {
            return;
        }
        stopped = true;
        lifetime = lingerTime;
        foreach (MissileComponent component in components)
        {
            component.OnStop(this);
        }
    }

    public override void OnRecycle()
    {
        base.OnRecycle();
        launcher.InvalidateLastMissile(this);
        foreach (MissileComponent component in components)
        {
            component.OnFinish(this);
        }
    }

    /// <summary>
    /// Stop resets lifetime to lingerTime, so time added before the stop is lost; after the stop,
    /// each call delays the recycle.
    /// </summary>
    public void ExtendLifetime(float time)
    {
        lifetime += time;
    }

    public Vector3 Get2DPosition()
    {
        return new Vector3(transform.position.x, 0, transform.position.z);
    }

    public Transform GetVisualRoot()
    {
        return visualRoot;
    }

    public float GetWallRadius()
    {
        return wallRadius;
    }

    public Action GetAction()
    {
        return action;
    }

    public Unit GetCaster()
    {
        return caster;
    }

    public Vector3 GetFacing()
    {
        return direction;
    }

    public IParryable GetParryable()
    {
        return null; //missiles can't be parried
    }
}
