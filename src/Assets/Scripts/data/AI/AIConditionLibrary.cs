/*
 * Boolean tests that AI strategies combine to decide whether a unit may attack, parry, combo or
 * reach the player, always measured against Main.player. Each method reads the caster's action
 * state and flattened positions. Where a path matters, it asks Pathing or TargetLibrary whether
 * walls or holes lie between caster and player. Nothing is stored, so the tests can be called in
 * any order and as often as needed within a frame.
 */
using UnityEngine;
using System;

public class AIConditionLibrary {
    /// <summary>
    /// Passes only if the primary action is ready or channelling, the player is within range and
    /// the travel path has no holes. readyBonusDist widens the range only while the action is not
    /// Ready, which here means channelling. For example, range 3 and bonus 1 allow 4 units
    /// mid-channel but 3 when ready.
    /// </summary>
    public static bool CanAttack(Unit caster, float range, float primaryTravelDistance, float readyBonusDist = 0f) {
        return caster.PrimaryAction.ReadyOrChannel() && Vector3.Distance(caster.Get2DPosition(), Main.player.Get2DPosition()) < range + ((caster.PrimaryAction.Ready()) ? 0f : readyBonusDist) && CheckPrimaryTravelPath(caster, primaryTravelDistance) ;
    }

    public static bool CanRangedAttack(Unit caster, float range, float primaryTravelDistance, float missileRadius) {
        // Adds a wall check along the straight line to the player, sized by the missile radius
        // rather than the caster's collider.
        return CanAttack(caster, range, primaryTravelDistance) && TargetLibrary.CheckStraightPathToPlayerWallsOnly(caster, range, missileRadius);
    }

    /// <summary>
    /// A travel distance within 0.01 of zero means the attack does not move the caster, so the hole
    /// check is skipped and the path counts as clear.
    /// </summary>
    private static bool CheckPrimaryTravelPath(Unit caster, float primaryTravelDistance) {
        if(Mathf.Abs(primaryTravelDistance) <= 0.01f) {
            return true;
        }
        return TargetLibrary.CheckStraightPathToPlayerHolesOnly(caster, primaryTravelDistance);
    }

    public static bool WontBeParried(Unit caster) {
        return !caster.CanBeParried() || !Main.player.CanParry();
    }
        
    public static bool CanParry(Unit caster) {
        return caster.PrimaryAction.ReadyOrChannel() && caster.CanParry() && Main.player.CanBeParried() && !caster.CanPrimaryCombo();
    }

    /// <summary>
    /// The player is judged at the position predicted timeHorizon seconds ahead, or the current
    /// position for zero. Walls are checked by default and holes only on request, both along the
    /// direct segment using the caster's collider radius.
    /// </summary>
    public static bool CanReachPlayer(Unit caster, float distance, float timeHorizon = 0f, bool walls = true, bool holes = false) {
        Vector3 playerPos = Main.player.Get2DPosition() + Main.player.GetExpectedTravel(timeHorizon);
        if(Vector3.Distance(caster.Get2DPosition(), playerPos) > distance) {
            return false;
        }
        if(walls && !Pathing.DirectPathHasNoWalls(caster.Get2DPosition(), playerPos, caster.GetCollisionAgent().GetColliderRadius())) {
            return false;
        }
        if(holes && !Pathing.DirectPathHasNoHoles(caster.Get2DPosition(), playerPos, caster.GetCollisionAgent().GetColliderRadius())) {
            return false;
        }
        return true;
    }

    public static bool CanSimpleSecondary(AIStatus status) {
        return status.caster.SecondaryAction.Ready() && !status.caster.CanSecondaryCombo() && !status.caster.CanSecondaryChargedCombo();
    }

    public static bool HoldingAttack(Unit caster) {
        return caster.PrimaryAction.CheckStageType(ActionStage.Type.Hold);
    }

    public static bool HoldingIsCharging(Unit caster) {
        // True when the hold time ratio is exactly zero, or when one minus it is at most
        // Action.holdChargedRatio.
        return caster.PrimaryAction.GetTimeRatio(ActionStage.Type.Hold) == 0f || 1f - caster.PrimaryAction.GetTimeRatio(ActionStage.Type.Hold) <= Action.holdChargedRatio;
    }

    /// <summary>
    /// True as soon as any reason against parrying holds. The caster cannot parry, the player
    /// cannot be parried, the player is farther than its danger range plus twice the caster's
    /// collider radius, or the player's advanced time to danger exceeds parryDuration.
    /// </summary>
    public static bool DontParry(Unit caster) {
        return !caster.CanParry() || !Main.player.CanBeParried() || Vector3.Distance(caster.Get2DPosition(), Main.player.Get2DPosition()) > Main.player.DangerRange() + caster.GetCollisionAgent().GetColliderRadius()*2 || Main.player.AdvancedTimeToDanger() > caster.parryDuration;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads as (primary Ready and secondary ready or
    /// channelling) or a primary combo is already available. The secondary variant below has the
    /// same shape.
    /// </summary>
    public static bool CanPerformPrimaryCombo(Unit caster) {
        return caster.PrimaryAction.Ready() && caster.SecondaryAction.ReadyOrChannel() || caster.CanPrimaryCombo();
    }

    public static bool CanPerformSecondaryCombo(Unit caster) {
        return caster.SecondaryAction.Ready() && caster.PrimaryAction.ReadyOrChannel() || caster.CanSecondaryCombo();
    }

    /// <summary>
    /// Mathf.Acos returns radians, so a sweep of Mathf.PI/4 accepts a player within 45 degrees of
    /// actionFacing.
    /// </summary>
    public static bool TargetWithinSweep(Unit caster, float sweep) {
        return Mathf.Acos(Vector3.Dot((Main.player.Get2DPosition() - caster.Get2DPosition()).normalized, caster.actionFacing)) < sweep;
    }

    public static float GetTargetSweep(Unit caster) {
        return Mathf.Acos(Vector3.Dot((Main.player.Get2DPosition() - caster.Get2DPosition()).normalized, caster.actionFacing));
    }

    /// <summary>
    /// MinDistance is inclusive and MaxDistance exclusive, so with the same threshold exactly one
    /// of the two is true.
    /// </summary>
    public static bool MinDistance(Unit caster, float distance) {
        return (Vector3.Distance(caster.Get2DPosition(), Main.player.Get2DPosition()) >= distance);
    }
    
    public static bool MaxDistance(Unit caster, float distance) {
        return (Vector3.Distance(caster.Get2DPosition(), Main.player.Get2DPosition()) < distance);
    }

    public static bool NoHolesOnPath(Unit caster, Vector3 targetLocation) {
        return Pathing.DirectPathHasNoHoles(caster.Get2DPosition(), targetLocation, caster.GetCollisionAgent().GetColliderRadius());
    }
}
