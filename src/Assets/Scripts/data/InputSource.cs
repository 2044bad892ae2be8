/*
 * Sources of per-frame control input: movement axes, an aim target, primary and secondary buttons
 * and a special-parry flag. Behavior implements it for AI, PlayerInput reads keyboard and mouse,
 * and DummyInput reports nothing. EasedInputSource wraps another source, smoothing its movement
 * axes and passing the rest through. The shared player instance is PlayerInput wrapped in that
 * easing.
 */
using UnityEngine;
using System;

public interface InputSource {

    Vector3 GetControlAxes();
    
    Vector3 GetActionTarget();

    bool GetPrimaryInput();

    bool GetSecondaryInput();

    bool GetSpecialParryInput();
}

/// <summary>
/// Members are implemented explicitly, so they are reachable only through an InputSource reference.
/// </summary>
public class EasedInputSource : InputSource {
    private InputSource baseInput;
    private float acceleration;
    private DateTime lastTime;
    private Vector3 lastAxes;

    public EasedInputSource(InputSource baseInput, float acceleration = 10) {
        this.baseInput = baseInput;
        this.acceleration = acceleration;
        lastTime = DateTime.UtcNow;
        lastAxes = Vector3.zero;
    }

    Vector3 InputSource.GetControlAxes() {
        DateTime time = DateTime.UtcNow;
        // Elapsed time comes from the system clock between calls, not from Time.deltaTime.
        float deltaTime = (float)(time - lastTime).TotalSeconds;
        lastTime = time;
        Vector3 difference = baseInput.GetControlAxes() - lastAxes;

        // Moves toward the base axes by at most acceleration × elapsed seconds per call. At 10 and
        // 0.016 s the step is 0.16, so going from rest to a full unit axis takes about a tenth of
        // a second.
        lastAxes += difference.normalized * Mathf.Min(difference.magnitude, acceleration * deltaTime);

        return lastAxes;
    }

    Vector3 InputSource.GetActionTarget() {
        return baseInput.GetActionTarget();
    }

    bool InputSource.GetPrimaryInput() {
        return baseInput.GetPrimaryInput();
    }

    bool InputSource.GetSecondaryInput() {
        return baseInput.GetSecondaryInput();
    }

    public InputSource GetBaseInput() {
        return baseInput;
    }

    bool InputSource.GetSpecialParryInput() {
        return baseInput.GetSpecialParryInput();
    }
}

public class DummyInput : InputSource {

    public Vector3 GetControlAxes() {
        return Vector3.zero;
    }
    
    public Vector3 GetActionTarget() {
        return Vector3.zero;
    }

    public bool GetPrimaryInput() {
        return false;
    }

    public bool GetSecondaryInput() {
        return false;
    }

    public bool GetSpecialParryInput() {
        return false;
    }

}

public class PlayerInput : InputSource {

    public Vector3 GetControlAxes() {
        // Movement, primary and secondary input are all suppressed while PlayerRing has a transfer
        // target.
        if(PlayerRing.instance.transferTarget!= null) {
            return Vector3.zero;
        }

        Vector3 controlAxes = Vector3.zero;
        // Opposite keys cancel, and the sum is normalized below so diagonal movement is no faster
        // than straight movement.
        if(Input.GetKey(KeyCode.W)) {
            controlAxes += Vector3.forward;
        }
        if(Input.GetKey(KeyCode.S)) {
            controlAxes += Vector3.back;
        }
        if(Input.GetKey(KeyCode.A)) {
            controlAxes += Vector3.left;
        }
        if(Input.GetKey(KeyCode.D)) {
            controlAxes += Vector3.right;
        }

        // USE THE EXPRESSION ORDER!!!! DON'T REORDER!
        Vector3 cameraFlattenedForward = CameraFollowPlayer.instance.transform.forward;
        // Removing the camera's vertical tilt and renormalizing leaves only its yaw, so W moves
        // along the camera's facing across the ground.
        cameraFlattenedForward = new Vector3(cameraFlattenedForward.x, 0, cameraFlattenedForward.z).normalized;
        return Quaternion.LookRotation(cameraFlattenedForward, Vector3.up) * controlAxes.normalized;
    }
    
    public Vector3 GetActionTarget() {
        return InputLibrary.GameplayMouseGroundPosition();
    }

    public bool GetPrimaryInput() {
        if(PlayerRing.instance.transferTarget != null) {
            return false;
        }
        return Input.GetMouseButton(0);
    }

    public bool GetSecondaryInput() {
        if(PlayerRing.instance.transferTarget != null) {
            return false;
        }
        return Input.GetMouseButton(1);
    }

    public bool GetSpecialParryInput() {
        // Always true for the player.
        return true;
    }

    /// <summary>
    /// One shared eased wrapper with acceleration 10, so all callers see the same smoothed axes.
    /// </summary>
    public static InputSource instance = new EasedInputSource(new PlayerInput(), 10f);

}
