/*
 * Drives an overhead player on a 3D Rigidbody with its own gravity: Update orbits the camera from
 * look input, and FixedUpdate runs the base controller's movement helpers. Each physics step
 * climbs the attached path or steers from stick input, then checks jumps, adds gravity when
 * airborne and refreshes the HUD. Grounded is then reset to the attach status, so the collision
 * callbacks must set it again before the next step.
 */
using UnityEngine;

/// <summary>
/// Overhead variant: the camera orbits around the player, and motion is driven by a rigidbody
/// with custom gravity.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlayerIsometricController : PlayerBaseController
{
    [Group("Camera Settings")]
    public Vector2 Sensitivity = new Vector2(15, 15);
    [Group("Camera Settings")]
    public Vector2 MinRotation = new Vector2(-360, -60);
    [Group("Camera Settings")]
    public Vector2 MaxRotation = new Vector2(360, 60);

    [Group("Camera Settings")]
    public Vector3 CameraOffset = new Vector3(0, 0, 0);
	[Group("Camera Settings")]
	public float CameraLookOffset = 0;
	[Group("Camera Settings")]
	public bool MoveWhileRotating = true;

    private Vector2 Rotation = new Vector2(0, 0);

    protected override void Awake()
    {
        base.Awake();

        // Physics may not tip the body over, and gravity is added by hand in FixedUpdate so that
        // Gravity controls it.
        baseBody.freezeRotation = true;
        baseBody.useGravity = false;
    }

    void Update()
    {
        if (!IsActive) return;

        // Look input accumulates once per frame, then is clamped; by default pitch stays within
        // ±60 degrees.
        Rotation += Vector2.Scale(LookAxis, Sensitivity);
        Rotation = PlayerBaseController.ClampRotation(Rotation, MinRotation, MaxRotation);

        var xRot = Quaternion.AngleAxis(Rotation.x, Vector3.up);
        var yRot = Quaternion.AngleAxis(Rotation.y, Vector3.left);
        var combinedRot = RotationBase * xRot * yRot;

        var cameraForward = combinedRot * Vector3.forward;
        var cameraRight = combinedRot * Vector3.right;
        var cameraPos = cameraForward * CameraOffset.z + Vector3.up * CameraOffset.y + cameraRight * CameraOffset.x;

        CameraTransform.localPosition = baseTransform.localPosition + cameraPos;
		// With a zero offset the camera sits on the player and has no direction to look, so its
		// rotation is left unchanged.
		if(Vector3.zero != cameraPos) {
			var lookAt = baseTransform.localPosition + (cameraRight * CameraLookOffset) - CameraTransform.localPosition;
			lookAt.Normalize();
			CameraTransform.localRotation = Quaternion.LookRotation(lookAt);
		}
    }

    void FixedUpdate()
    {
        if (!IsActive) return;

        bool applyGravity = true;

        if (IsAttached())
            UpdateAttachVelocity3d(out applyGravity);

        // Normal steering is suspended while climbing or knocked back.
        if (!IsAttached() && KnockbackTime <= Time.fixedTime)
        {
            if (Grounded || EnableAirAcceleration)
            {
                var vel = CalculateUpdatedVelocity(VelocityFlags.DisableY);
                var newRot = CalculateUpdatedVelRotation(MaxRotationChange, baseTransform.localRotation, vel);

				// With MoveWhileRotating off, the player turns in place until facing the input
				// direction.
				if(!MoveWhileRotating && baseTransform.localRotation != newRot) {
					vel = Vector3.zero;
				}
				
				baseTransform.localRotation = newRot;
                
                ClampAddVelocity3d(baseBody, vel);
            }
        }

        float jumpHeight;
        if (CheckJump(out jumpHeight))
        {
            baseBody.velocity = CalculateJumpVelocity(baseBody.velocity, jumpHeight);
            // Detach returns zero when not attached; from a climb, it adds a push of 0.25 × 15 =
            // 3.75 backward with defaults.
            baseBody.velocity += Detach(baseTransform.rotation, new Vector2(-0.25f,0));
        }

        if (applyGravity && !Grounded)
        {
            // Default force mode over one step gives a downward acceleration of Gravity, whatever
            // the mass.
            baseBody.AddForce(new Vector3(0, -Gravity * baseBody.mass, 0));
        }

        UpdateHUD();
		UpdateDebugHUD();

        Grounded = IsAttached();
    }
}
