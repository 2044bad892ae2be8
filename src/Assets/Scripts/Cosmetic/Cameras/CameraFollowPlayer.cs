/*
 * Moves the camera toward the player's ground position plus an offset each time
 * UpdateCameraPosition is called, and it moves faster the farther the camera lags behind. In
 * third-person mode, horizontal mouse movement orbits the offset around the player. Vertical
 * movement changes a look distance shared through InputLibrary, and the camera tilts toward a
 * point ahead of the player along the mouse direction. InitializeOffset must run before the
 * third-person path, because it seeds rotatedOffset and the shared mouse direction from the base
 * offset.
 */
using UnityEngine;

public class CameraFollowPlayer: OffsetBasedCamera
{
    public static CameraFollowPlayer instance;
    [SerializeField]
    float acceleration;
    [SerializeField]
    float minimumSpeed;
    float speed;

    Vector3 additionalOffset = Vector3.zero;
    float offsetRatio = 1000f;
    float maxOffsetLength = 4f;
    float deadzone = 0.7f/0.75f;
    float maxAngleDelta = 1f;
    float angleDeadzone = 15;
    Quaternion originalInverse;

    Vector3 rotatedOffset;
    /// <summary>
    /// Degrees of orbit per unit of the "Mouse X" axis.
    /// </summary>
    float mouseRotateFactor = 5;
    static float minimumRotateDistance = 1.5f;
    float mouseYFactor = 0.625f;
    float maxMouseOffset = 20;
    /// <summary>
    /// Together with maxMouseOffset this clamps the shared mouse magnitude to the range 1.5 to 20.
    /// </summary>
    float minMouseOffset = minimumRotateDistance;

    float lastMouseX;

    float lookDeadzone = 15;
    float lookMaxRatio = 0.75f;
    float lookMinRatio;
    void Awake()
    {
        // Only one instance is kept, so the camera that wakes last replaces any earlier one.
        instance = this;
        lastMouseX = Input.mousePosition.x;
    }

    public override void InitializeOffset()
    {
        base.InitializeOffset();
        originalInverse = Quaternion.Inverse(Quaternion.LookRotation(new Vector3(-offset.x, 0, -offset.z).normalized, Vector3.up));
        rotatedOffset = offset;
        // The mouse direction starts as the offset's horizontal part reversed, pointing from the
        // camera's side toward the player. For example, an offset of (0, 10, -8) gives (0, 0, 1).
        InputLibrary.gameplayMouseDirection = new Vector3(-offset.x, 0, -offset.z).normalized;
    }

    public void UpdateCameraPosition()
    {
        if (Main.player == null) {
            return;
        }
        if (Main.instance.thirdPersonCamera) {
            //Mouse vertical.
            //0.625f is the conversion factor between ground to screen positions, i.e. how many screen Ys is one ground X/Z.
            //divided by all that is the intended ratio.
            InputLibrary.gameplayMouseMagnitude = Mathf.Clamp(InputLibrary.gameplayMouseMagnitude + Input.GetAxis("Mouse Y")*mouseYFactor, 
                                                                minMouseOffset, maxMouseOffset);
            //Mouse horizontal.
            var centerToMouse = InputLibrary.GameplayMouseGroundPosition() - Main.player.Get2DPosition();
            var originalOffset = rotatedOffset;
            // Rotates the offset around the vertical axis by Mouse X times 5 degrees, so 0.4 gives
            // 2 degrees. The Pow(..., 0) term always equals 1, so the mouse's distance from the
            // player does not change the rate.
            rotatedOffset = Quaternion.Euler(0, Input.GetAxis("Mouse X")*mouseRotateFactor/Mathf.Pow(Mathf.Max(minimumRotateDistance, centerToMouse.magnitude), 0), 0) * rotatedOffset;
            // Shifting the position by the change in offset makes the camera swing with the orbit
            // at once, instead of easing toward the new spot.
            transform.position += rotatedOffset - originalOffset;
            InputLibrary.gameplayMouseDirection = new Vector3(-rotatedOffset.x, 0, -rotatedOffset.z).normalized;
            Vector3 target = new Vector3(Main.player.transform.position.x, 0, Main.player.transform.position.z) + rotatedOffset;
            // Speed grows with the remaining distance and shrinks with player speed. For example,
            // acceleration 5, distance 2 and player speed 10 give 2*5*2/10 = 2 units per second.
            speed = 2f*acceleration*Vector3.Distance(transform.position, target)/Main.player.speed;
			if (Main.player != null && !Main.player.Equals(null)) {
				// Uses unscaled time so the camera keeps following when the time scale is slowed
				// or set to zero.
				transform.position = Vector3.MoveTowards(transform.position, target, speed*Time.unscaledDeltaTime);
			}
            // The weight is 0 until the magnitude passes lookDeadzone (15), then rises linearly.
            // lookMinRatio is never assigned, so it stays 0, and at the maximum magnitude of 20
            // the weight is 5*0.75/5 = 0.75.
            float weight = Mathf.Max(0, InputLibrary.gameplayMouseMagnitude - lookDeadzone) * (lookMaxRatio - lookMinRatio) / (maxMouseOffset - lookDeadzone);
            // Blends the orbit centre with a point pushed along the mouse direction, which shifts
            // the look point by weight/2 times magnitude. At weight 0.75 and magnitude 20, it
            // looks 7.5 units ahead.
            Vector3 newLookingTarget = ((2-weight)*(transform.position - rotatedOffset) + weight*(transform.position - rotatedOffset + InputLibrary.gameplayMouseDirection*InputLibrary.gameplayMouseMagnitude))/2;
            transform.rotation = Quaternion.LookRotation((newLookingTarget - transform.position).normalized, Vector3.up);
        }
        else {
            // Outside third-person mode the fixed base offset is used, so the camera never orbits.
            Vector3 target = new Vector3(Main.player.transform.position.x, 0, Main.player.transform.position.z) + offset;
            speed = 2f*acceleration*Vector3.Distance(transform.position, target)/Main.player.speed;
			if (Main.player != null && !Main.player.Equals(null)) {
				transform.position = Vector3.MoveTowards(transform.position, target, speed*Time.unscaledDeltaTime);
			}
        }
    }
    /// <summary>
    /// Converts a pixel vector into half-screen units. For example, (960, 0) on a 1920-wide screen
    /// gives 1.
    /// </summary>
    float GetRawScreenMagnitude(Vector3 screenVec) {
        return new Vector3(screenVec.x/Screen.width*2, screenVec.y/Screen.height*2).magnitude;
    }
}
