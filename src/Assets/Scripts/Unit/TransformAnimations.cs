/*
 * Procedural squash and knock-up motion for a unit's visual transform. StartSquish compresses the
 * y scale quickly, then lets it spring back more slowly. Knockup launches the transform upward and
 * turns off collision detection and falling until the time runs out, then snaps the height back.
 * OnFirstTimeLoadForPlay must run first to capture the base scale and height, and SetParent must
 * come before Knockup.
 */
using UnityEngine;

public class TransformAnimations : MonoBehaviour
{
    /// <summary>
    /// Squish can fall to -0.75, but the scale never drops below 0.2 of the base. Going down from 1
    /// takes about 0.07 s at speed 25. Coming back up at speed 3 takes about 0.58 s, and the first
    /// 0.32 s of that shows the floor scale.
    /// </summary>
    float visualMinSquish = 0.2f;
    //How far the legs can squish before bouncing back.
    float minSquish = -0.75f;
    float squish = 1;
    //The direction they're currently squishing.
    float squishDirection = 0;
    //The speed at which the legs compress, higher is faster.
    float squishDownSpeed = 25;
    //The speed at which the legs unsquish.
    float squishUpSpeed = 3;

    Vector3 baseScale;
    float baseYPosition;

    float yVelocity = 0;
    //The speed at which the character decelerates from knockup.
    float deceleration = 20;
    float yTimeLeft = 0;

    Unit parentUnit;

    // Update is called once per frame
    void Update()
    {
        if (squishDirection != 0) {
            // Compresses at squishDownSpeed and recovers at squishUpSpeed.
            squish = Mathf.Clamp(squish + squishDirection * (squishDirection > 0 ? squishUpSpeed : squishDownSpeed) * Time.deltaTime, minSquish, 1);
            if (squish == minSquish) {
                // At the lowest point it turns back upward; at full height it stops.
                squishDirection *= -1;
            }
            else if (squish == 1) {
                squishDirection = 0;
            }
            transform.localScale = new Vector3(baseScale.x, baseScale.y * Mathf.Max(squish, visualMinSquish), baseScale.z);
        }
        if (yTimeLeft > 0) {
            yTimeLeft -= Time.deltaTime;
            transform.position += Vector3.up*yVelocity*Time.deltaTime;
            yVelocity -= deceleration*Time.deltaTime;
            if (yTimeLeft <= 0) {
                yVelocity = 0;
                parentUnit.GetCollisionAgent().detectCollisions = true;
                parentUnit.canFall = true;
                // Snapping to the stored height removes any drift left by frame steps.
                transform.position = new Vector3(transform.position.x, baseYPosition, transform.position.z);
            }
        }
    }
    public void OnFirstTimeLoadForPlay() {
        baseScale = transform.localScale;
        baseYPosition = transform.position.y;
    }
    public void OnLoadForPlay() {
        squish = 1;
        squishDirection = 0;
        transform.localScale = baseScale;
        yVelocity = 0;
        if (yTimeLeft > 0) {
            yTimeLeft = 0;
            parentUnit.canFall = true;
            transform.position = new Vector3(transform.position.x, baseYPosition, transform.position.z);
        }
    }
    public void StartSquish() {
        squishDirection = -1;
    }
    public void Knockup(float duration) {
        // The velocity is set so deceleration stops it at half the duration. For example, duration
        // 1 adds 10 units per second, which peaks after 0.5 s at 2.5 units and returns near the
        // start at 1 s.
        yVelocity += deceleration*duration/2;
        yTimeLeft = duration;
        parentUnit.GetCollisionAgent().detectCollisions = false;
        parentUnit.canFall = false;
    }
    public void SetParent(Unit parentUnit) {
        this.parentUnit = parentUnit;
    }
}
