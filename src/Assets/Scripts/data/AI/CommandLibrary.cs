/*
 * Builds Commands for AI strategies: attacks and parries aimed at the player, and movement. While
 * the player CanBeRanged, movement may be replaced by timed sideways strafes. Strafing is a
 * two-phase cycle kept under the "Strafe" key of the AIStatus. A meter charges toward 1 while no
 * strafe vector is set; then a vector is chosen and the meter drains to 0, at which point the
 * vector is cleared.
 */
using UnityEngine;
using System;

public class CommandLibrary {
    public static Command Wait() {
        return new Command(Command.Type.Movement, Vector3.zero, false);
    }

    /// <summary>
    /// Falls back to a zero movement command, i.e. standing still, when the primary action is
    /// neither ready nor channelling.
    /// </summary>
    public static Command Attack(Unit caster) {
        if(!caster.PrimaryAction.ReadyOrChannel()) {
            return new Command(Command.Type.Movement, Vector3.zero, false);
        }
        return new Command(Command.Type.Primary, TargetLibrary.PlayerPos(), false);
    }

    /// <summary>
    /// Unlike Attack, there is no readiness check; the true flag sets specialParryInput.
    /// </summary>
    public static Command Parry(Unit caster) {
        return new Command(Command.Type.Primary, TargetLibrary.PlayerPos(), true);
    }

    public static Command LeadingAttack(Unit caster, float timeHorizon, bool random = false) {
        if(!caster.PrimaryAction.ReadyOrChannel()) {
            return new Command(Command.Type.Movement, Vector3.zero, false);
        }
        return new Command(Command.Type.Primary, TargetLibrary.TargetPlayer(timeHorizon, random), false);
    }

    public static Command HoldAttack(Unit caster) {
        return new Command(Command.Type.Primary, TargetLibrary.PlayerPos(), false);
    }

    /// <summary>
    /// Charging takes 1/(0.5 × factor) seconds, 2 s at factor 1. A strafe lasts factor/1.4 seconds,
    /// about 0.71 s at factor 1.
    /// </summary>
    private static float strafeChargeRate = 0.5f;
    private static float strafeDecayRate = 1.4f;

    public static Command MoveToPlayer(AIStatus status) {
        Command command = new Command(Command.Type.Movement, TargetLibrary.MoveToPlayerPos(status), false);
        return GetStrafeAdjustedMovement(status, command);
    }

    public static Command StayAtRange(AIStatus status, float range = 5f) {
        Command command = new Command(Command.Type.Movement, TargetLibrary.StayAtRange(status, range, 0.33f), false);
        return GetStrafeAdjustedMovement(status, command);
    }

    public static Command StayAtRangeSurround(AIStatus status) {
        Command command = new Command(Command.Type.Movement, TargetLibrary.StayAtRangeSurround(status, 6f, 0.33f), false);
        return GetStrafeAdjustedMovement(status, command);
    }


    private static Command GetStrafeAdjustedMovement(AIStatus status, Command inCommand) {
        if(!Main.player.CanBeRanged()) {
            return inCommand;
        }
        // Higher difficulty raises the factor, so level 4 gives 1.3, which charges faster and
        // makes each strafe last longer.
        UpdateStrafeStatus(status, 1f + status.AIDifficultyLevel * 0.075f);
        Vector3 strafeVector = status.GetStochasticVector("Strafe");
        // A squared magnitude at or below 0.1 means no strafe is active, so the planned movement
        // passes through unchanged.
        if(strafeVector.sqrMagnitude <= 0.1f) {
            return inCommand;
        }
        return new Command(Command.Type.Movement, strafeVector.normalized, false);
    }

    private static void UpdateStrafeStatus(AIStatus status, float strafeFactor = 1f) {
        if(status.GetStochasticVector("Strafe").sqrMagnitude < 0.1f) {
            // When the meter reaches 1, a direction is picked. If none is found the vector stays
            // zero and the meter stays clamped at 1, so the pick is retried next frame.
            if(status.StochasticAdd("Strafe", 0f, Time.deltaTime * strafeChargeRate * strafeFactor, 0f, 1f) >= 1f) {
                status.stochasticVectors["Strafe"] = GetStrafeVector(status, strafeFactor);
            }
        } else if(status.StochasticAdd("Strafe", 0f, -Time.deltaTime * strafeDecayRate / strafeFactor, 0f, 1f) <= 0f) {
            status.stochasticVectors["Strafe"] = Vector3.zero;
        }
    }

    private static Vector3 GetStrafeVector(AIStatus status, float strafeFactor) {
        Vector3 baseVector = (Main.player.Get2DPosition() - status.caster.Get2DPosition()).normalized;
        // Perpendicular to the line to the player, on a randomly chosen side.
        Vector3 strafeDir = Vector3.Cross(baseVector, Vector3.up) * (UnityEngine.Random.value < 0.5f ? 1 : -1);

        bool foundResult;
        // 1f / strafeDecayRate * strafeFactor evaluates as factor/1.4, the strafe duration, so the
        // search distance is a quarter more than the ground covered in one strafe. baseVector
        // rules out directions leading away from the player. TryDirections returns an end point,
        // so the caster position is subtracted to get a direction.
        Vector3 result = TargetLibrary.TryDirections(
            status.caster,
            status.caster.Get2DPosition() + strafeDir,
            4,
            status.caster.speed * (1f / strafeDecayRate * strafeFactor) * 1.25f,
            out foundResult,
            baseVector) - status.caster.Get2DPosition();

        if(!foundResult) {
            return Vector3.zero;
        }
        return result.normalized;
    }


}
