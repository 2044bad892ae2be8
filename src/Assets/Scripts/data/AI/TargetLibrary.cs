/*
 * Computes aim points and movement for AI units relative to Main.player: leading and jittered
 * targets, range keeping and circling through the unit's PathingAgent, and straight-line hole and
 * wall checks. It also offers a fan search for a clear direction and a cache of nearby wall
 * colliders. Circling is used only once the unit is inside its range band. The wall cache sits in
 * the AIStatus keyed slots and refreshes at most every 0.25 s per range.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class TargetLibrary {
    public static Vector3 TargetAwayFromPlayer(Unit caster, float jitterRange) {
        // Mirrors the player's position through the caster, giving a point as far beyond the
        // caster as the player is on the near side. It then adds up to half of jitterRange on each
        // of x and z.
        return caster.transform.position + (caster.transform.position - Main.player.Get2DPosition()) + new Vector3(UnityEngine.Random.value - 0.5f, 0f, UnityEngine.Random.value - 0.5f) * jitterRange;
    }

    public static Vector3 TargetSecondaryForBackstab(Unit caster, float sideRange = 2f) {
        Vector3 toPlayer = Main.player.Get2DPosition() - caster.transform.position;
        // A point sideRange from the player, perpendicular to the caster-to-player line, on a
        // random side.
        return Main.player.Get2DPosition() + Vector3.Cross(toPlayer, Vector3.up).normalized * (UnityEngine.Random.value < 0.5f ? 1 : -1) * sideRange;
    }

    public static Vector3 PlayerPos() {
        return Main.player.Get2DPosition();
    }

    public static Vector3 MoveToPlayerPos(AIStatus status) {
        return status.agent.GetPathingMovement(Main.player.transform);
    }

    /// <summary>
    /// Keeps distance within range ± buffer. With 6 and 0.33, beyond 6.33 it paths toward the
    /// player and under 5.67 it paths to a point one unit directly away. In between it returns
    /// zero, which StayAtRangeSurround reads as being in band.
    /// </summary>
    public static Vector3 StayAtRange(AIStatus status, float range = 6f, float buffer = 0.33f) {
        float distance = Vector3.Distance(Main.player.Get2DPosition(), status.caster.transform.position);
        if(distance > range + buffer) {
            return MoveToPlayerPos(status);
        }
        if(distance < range - buffer) {
            return status.agent.GetPathingMovement(status.caster.transform.position + (status.caster.transform.position - PlayerPos()).normalized);
        }
        return Vector3.zero;
    }

    public static Vector3 SurroundPressureVector(Unit caster) {
        List<Unit> others = Main.FilterEnemiesByDistance(caster.transform.position, 30f);

        Vector3 val = Vector3.zero;
        foreach (Unit other in others) {
            if (other != caster) {
                // Each difference is divided by its own length, so every neighbour within 30 units
                // pushes with the same unit strength however close it is.
                val += (caster.transform.position - other.transform.position)  / Vector3.Distance(caster.transform.position, other.transform.position);
            }
        }
        return val.normalized;
    }

    public static Vector3 SurroundMovementVector(AIStatus status) {
        Vector3 vector = SurroundPressureVector(status.caster);
        Vector3 perpVec = Vector3.Cross(status.caster.transform.position - Main.player.Get2DPosition(), Vector3.up).normalized;
        // Projecting onto the tangent of the circle around the player keeps only the sideways part
        // of the push, so the unit spreads around the player without changing its range.
        return Vector3.Dot(vector, perpVec) * perpVec;
    }

    public static Vector3 StayAtRangeSurround(AIStatus status, float range = 6f, float buffer = 0.33f) {
        Vector3 result = StayAtRange(status, range, buffer);
        if(Vector3.Magnitude(result) > 0) {
            return result;
        }
        Vector3 surroundMove = SurroundMovementVector(status);

        // The pressure vector is unit length or zero, so this magnitude is at most 1, and below
        // 0.15 the unit holds still.
        if(Vector3.Magnitude(surroundMove) <= 0.15f) {
            return Vector3.zero;
        }

        return status.agent.GetPathingMovement(status.caster.transform.position + surroundMove.normalized);
    }

    public static Vector3 TargetPlayerWithJitter(float timeHorizon, float jitterRange) {
        return TargetPlayer(timeHorizon) + new Vector3(UnityEngine.Random.value - 0.5f, 0f, UnityEngine.Random.value - 0.5f) * jitterRange;
    }

    public static Vector3 GetClosestPathable(Unit caster, Vector3 pos) {
        return Pathing.instance.GetClosestPoint(pos, caster.GetCollisionAgent().GetColliderRadius()).pos;
    }

    public static bool CheckStraightPathToPlayerHolesOnly(Unit caster, float distance, float radius = -1f) {
        Vector3 delta = Main.player.Get2DPosition() - caster.Get2DPosition();
        // A negative radius selects the caster's own collider radius.
        float matchedRadius = radius >= 0f ? radius : caster.GetCollisionAgent().GetColliderRadius();
        // The checked segment stops where the two colliders would touch, capped at distance and
        // never negative. A 5-unit gap, radii of 0.5 each and a distance of 10 give a 4-unit
        // segment.
        return Pathing.DirectPathHasNoHoles(
            caster.transform.position,
            caster.transform.position + delta.normalized * Mathf.Max(0f, Mathf.Min(distance, delta.magnitude - matchedRadius - Main.player.GetCollisionAgent().GetColliderRadius())),
            matchedRadius
            );
    }

    public static bool CheckStraightPathToPlayerWallsOnly(Unit caster, float distance, float radius = -1f) {
        Vector3 delta = Main.player.Get2DPosition() - caster.Get2DPosition();
        float matchedRadius = radius >= 0f ? radius : caster.GetCollisionAgent().GetColliderRadius();
        // Uses the same segment as the hole check above, tested for walls instead.
        return Pathing.DirectPathHasNoWalls(
            caster.transform.position,
            caster.transform.position + delta.normalized * Mathf.Max(0f, Mathf.Min(distance, delta.magnitude - matchedRadius - Main.player.GetCollisionAgent().GetColliderRadius())),
            matchedRadius
            );
    }

    public static Vector3 TargetPlayer(float timeHorizon, bool random = false) {
        // With random set, the lead time is a uniform fraction of timeHorizon, so aim points
        // spread between the current and the fully predicted position.
        return Main.player.Get2DPosition() + Main.player.GetExpectedTravel((random ? UnityEngine.Random.value : 1f) * timeHorizon);
    }

    /// <summary>
    /// Fans out from the direction toward startPos, testing a left and a right candidate per step.
    /// It returns the end point of the first hole-free segment of the given length. If no candidate
    /// passes, it returns startPos with foundResult false.
    /// </summary>
    public static Vector3 TryDirections(Unit caster, Vector3 startPos, int numDirectionsEachSide, float distance, out bool foundResult, Vector3 referenceVector = default(Vector3)) {
        Vector3 dirLeft = (startPos - caster.Get2DPosition()).normalized;
        Vector3 dirRight = dirLeft;
        // The angle is 180/(n−1), so 4 per side gives 60° steps covering 0, ±60, ±120 and 180°;
        // the first step tests the same direction twice.
        float rotationAngle = 180f / (numDirectionsEachSide - 1);

        bool checkReference = referenceVector.sqrMagnitude >= 0.1f;
        float radius = caster.GetCollisionAgent().GetColliderRadius();
        for(int i = 0; i < numDirectionsEachSide; i++) {
            Vector3 leftResult = caster.transform.position + dirLeft * distance;
            // With a reference vector, directions whose dot product with it is below −0.1 are
            // skipped.
            if((!checkReference || Vector3.Dot(referenceVector, dirLeft) >= -0.1f) && Pathing.DirectPathHasNoHoles(caster.transform.position, leftResult, radius)) {
                foundResult = true;
                return leftResult;
            }
            Vector3 rightResult = caster.transform.position + dirRight * distance;
            if((!checkReference || Vector3.Dot(referenceVector, dirRight) >= -0.1f) && Pathing.DirectPathHasNoHoles(caster.transform.position, rightResult, radius)) {
                foundResult = true;
                return rightResult;
            }
            dirLeft = Quaternion.Euler(0f, rotationAngle, 0f) * dirLeft;
            dirRight = Quaternion.Euler(0f, -rotationAngle, 0f) * dirRight;
        }

        foundResult = false;
        return startPos;
    }

    private static float wallCacheUpdatePeriod = 0.25f;

    private static string CheckCachedWallTargets(AIStatus status, float range) {
        // Keys embed the range to two decimals, so each range keeps its own timestamp and collider
        // array.
        string wallAgeString = "CachedWallTime"+range.ToString("F2");
        string wallResultString = "CachedWallTargets"+range.ToString("F2");
        // The cache is refreshed by an OverlapSphere on the wall layer when it is missing or older
        // than wallCacheUpdatePeriod in Time.time.
        if(!status.stochasticValues.ContainsKey(wallAgeString) || Time.time-status.stochasticValues[wallAgeString] > wallCacheUpdatePeriod) {
            status.stochasticValues[wallAgeString] = Time.time;
            Collider[] wallTargets = Physics.OverlapSphere(status.caster.Get2DPosition(), range, LayerLibrary.wallLayer);
            status.stochasticReferences[wallResultString] = wallTargets;
        }
        return wallResultString;
    }

    public static bool HasWallTarget(AIStatus status, float range) {
        string wallResultString = CheckCachedWallTargets(status, range);
        // CheckCachedWallTargets makes sure the entry exists before this cast.
        Collider[] wallTargets = (Collider[])status.stochasticReferences[wallResultString];
        return wallTargets.Length != 0;
    }

    public static Vector3 GetFurthestWallTarget(AIStatus status, float range) {
        string wallResultString = CheckCachedWallTargets(status, range);
        Collider[] wallTargets = (Collider[])status.stochasticReferences[wallResultString];
        // Starting from the caster's own position means an empty result returns that position.
        Vector3 furthest = status.caster.Get2DPosition();
        for(int i = 0; i < wallTargets.Length; i++) {
            Vector3 dest = wallTargets[i].gameObject.transform.position;
            // Collider positions are flattened to y = 0 before distances are compared.
            dest = new Vector3(dest.x, 0, dest.z);
            if(Vector3.Distance(status.caster.Get2DPosition(), dest) > Vector3.Distance(status.caster.Get2DPosition(), furthest)) {
                furthest = dest;
            }
        }
        return furthest;
    }

}
