/*
 * Turns this transform each frame toward a target direction with a limited angular speed. The
 * speed builds up by acceleration per second, braking is four times faster, and the speed is
 * capped at maxSpeed. Near the target, when the speed is low, the angle creeps in by small steps
 * instead of integrating. The accumulated angle is turned into a rotation about the parent's up
 * axis, measured from world forward projected into that plane.
 */
using UnityEngine;

public class FacingPivot : MonoBehaviour {
    [SerializeField]
    private float acceleration = 1;
    [SerializeField]
    private float maxSpeed = 10; // Degrees/Second
    private Vector3 targetDirection = Vector3.forward;
    private float currentSpeed; // Degrees per second
    private float angleCutoff = 1;
    private float softAngleCutoff = 10;
    private float currentAngle; // Cummulative turn angle
    [SerializeField]
    private bool debug;

    private void Start() {
       
    }
    private void Update() {
        if (debug) { 
            Debug.Log("Transform rotation before: " + transform.rotation.eulerAngles);
        }

        var staticAcceleration = maxSpeed * 5 * Time.deltaTime;
        // Both limits grow with maxSpeed and the frame time. angleEps is the speed below which the
        // slow creep near the target takes over.
        var angleEps = maxSpeed * 20 * Time.deltaTime;

        //Apply acceleration until we reach MaxSpeed
        float angleToTarget = Vector3.SignedAngle(transform.forward, targetDirection, Vector3.up);
        if (Mathf.Abs(angleToTarget) >= angleCutoff) {
            var speeding = Mathf.Sign(angleToTarget) == Mathf.Sign(currentSpeed);
            // When the turn and the target are on opposite sides the speed is being reversed, so
            // the change is four times larger. Unity's Mathf.Sign(0) returns 1, so from rest a
            // target on the negative side counts as reversing.
            var deltaSpeed = acceleration * Time.deltaTime * Mathf.Sign(angleToTarget) * (speeding ? 1f : 4);
            if (currentSpeed == 0) {
                currentSpeed += deltaSpeed;
                currentSpeed = Mathf.Sign(currentSpeed) * Mathf.Min(Mathf.Abs(currentSpeed), maxSpeed);
            }
            else {
                // The clamp keeps the size of the speed in its current direction between 0 and
                // maxSpeed. Braking past zero stops at 0, and the next frame starts from the
                // branch above.
                currentSpeed = Mathf.Sign(currentSpeed) * Mathf.Clamp(Mathf.Sign(currentSpeed) * (currentSpeed + deltaSpeed), 0, maxSpeed);
            }
        }

        //Apply locked in angles
        if (Mathf.Abs(currentSpeed) < angleEps && Mathf.Abs(angleToTarget) < softAngleCutoff)
        {
            // The angle is set to the target's absolute angle, wrapped to 0..360. For example, a
            // target angle of -30 gives 330.
            this.currentAngle = (Vector3.SignedAngle(Vector3.forward, targetDirection, Vector3.up) + 360) % 360;
            if (Mathf.Abs(currentSpeed) >= staticAcceleration || Mathf.Abs(angleToTarget) > angleCutoff) {
                 // Backing off by the remaining angle less one small step,
                 // (maxSpeed/10)*deltaTime, leaves the facing one step closer to the target each
                 // frame. For example, with a maxSpeed of 10 at 60 fps the step is about 0.017
                 // degrees.
                 this.currentAngle -= Mathf.Sign(angleToTarget) * Mathf.Max(0, Mathf.Abs(angleToTarget) - (maxSpeed / 10) * Time.deltaTime);
            }
        }
        else {
            this.currentAngle += currentSpeed * Time.deltaTime;
        }
        transform.rotation = GetRotationFromAngle(this.currentAngle);
        if (debug) {
            Debug.Log("transform rotation after: " + transform.rotation.eulerAngles);
        }
    }

    public void SetTargetDirection(Vector3 newTarget) {
        if(debug) Debug.Log("SetTargetDirection to: " + newTarget.ToString());
        targetDirection = newTarget;
    }
    
    private Quaternion GetRotationFromAngle(float angle) {
        if (debug)
        {
            Debug.Log("Parent rotation: " + transform.parent.rotation.ToString());
        }
        Vector3 newUp = transform.parent.rotation * Vector3.up;
        if(debug) Debug.Log("New up: " + newUp);
        // World forward is projected into the plane at right angles to the parent's up, so angle 0
        // points the same way on a tilted parent.
        Vector3 reference = (Vector3.forward - newUp * Vector3.Dot(Vector3.forward, newUp)).normalized;
        Vector3 newForward = Quaternion.AngleAxis(angle, newUp) * reference;
        if(debug) Debug.Log("New forward: " + newForward);
        return Quaternion.LookRotation(newForward, newUp);
    }
}
