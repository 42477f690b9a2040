/*
 * Third-person player built on PlayerBaseController, with the same FixedUpdate movement, jump and
 * gravity step as the first-person controller. Update turns look input into a clamped yaw and
 * pitch, places the camera at an offset built from the view's axes, mirrors that offset sideways
 * with the E key, and aims the camera back at a point near the player.
 */
using UnityEngine;

[RequireComponent( typeof( Rigidbody ) )]
public class Player3rdPersonController : PlayerBaseController {
    [Group( "Camera Settings" )]
    public Vector3 CameraOffset = new Vector3( 0, 0, 0 );
    [Group( "Camera Settings" )]
    public Vector2 CameraLookOffset = new Vector2( 0, 0 );
    [Group( "Camera Settings" )]
    public Vector2 Sensitivity = new Vector2( 15, 15 );
    [Group( "Camera Settings" )]
	public Vector2 MinRotation = new Vector2( -360.0f, -60.0f );
	[Group( "Camera Settings" )]
	public Vector2 MaxRotation = new Vector2( 360.0f, 60.0f );

	private Vector2 Rotation = new Vector2( 0, 0 );
    /// <summary>
    /// 1 or -1; multiplies the sideways camera and look offsets to switch shoulders.
    /// </summary>
    private float SwapSides = 1.0f;

    private bool CanSwapSides = true;
		
	protected override void Awake() {
        base.Awake();

        baseBody.freezeRotation = true;
        baseBody.useGravity = false;

    }

	void Update() {
	
        if ( !IsActive ) { return; }

        // CanSwapSides allows one flip per press and is re-armed on the next frame in which the
        // key is not newly pressed.
        if ( CanSwapSides && Input.GetKeyDown( KeyCode.E ) ) {
            CanSwapSides = false;
            SwapSides *= -1;
        } else if ( !CanSwapSides && !Input.GetKeyDown( KeyCode.E ) ) {
            CanSwapSides = true;
        }

		Quaternion viewRot;
		if ( !IsAttached() ) {
			Rotation += Vector2.Scale( LookAxis, Sensitivity );
			
			// Clamp rotation relative to base rotation
			Rotation = ClampRotation( Rotation, MinRotation, MaxRotation );
			
			Quaternion xRot = Quaternion.AngleAxis( Rotation.x, Vector3.up );
			Quaternion yRot = Quaternion.AngleAxis( Rotation.y, Vector3.left );
			viewRot = RotationBase * xRot * yRot;
			baseTransform.localRotation = RotationBase * xRot;
			
		} else {
			
			RotationBase = viewRot = baseTransform.localRotation;
			Rotation = Vector2.zero;
		}

	    Vector3 f = viewRot * Vector3.forward;
	    Vector3 r = viewRot * Vector3.right;
	    Vector3 u = viewRot * Vector3.up;
	
	    // Forward and side offsets follow the view including pitch, while height uses world up.
	    // Example: CameraOffset (1, 2, -5) puts the camera 5 back along the view, 2 up and 1 to
	    // the right, or to the left after a swap.
	    Vector3 cameraOffset = f * CameraOffset.z + Vector3.up * CameraOffset.y + r * CameraOffset.x * SwapSides;
	    CameraTransform.localPosition = baseTransform.localPosition + cameraOffset;
	
	    // With a zero offset the camera sits on the player and the look direction below would be
	    // zero, so it returns before setting any rotation.
	    if ( Vector3.zero == cameraOffset ) { return; }
	
	    // Aims from the camera at the player position shifted by CameraLookOffset along the view's
	    // right and up axes.
	    Vector3 forward = baseTransform.localPosition + ( r * CameraLookOffset.x * SwapSides ) + ( u * CameraLookOffset.y ) - CameraTransform.localPosition;
	    forward.Normalize();

	    CameraTransform.localRotation = Quaternion.LookRotation( forward );
    }
	
	void FixedUpdate() {
		
        if ( !IsActive ) { return; }

        bool applyGravity = true;

        // Apply any attachment velocity
        if ( IsAttached() ) {
            UpdateAttachVelocity3d( out applyGravity );
        }

        // Walking input applies only while not attached, after KnockbackTime, and on the ground
        // unless EnableAirAcceleration is set.
        if ( !IsAttached() && KnockbackTime <= Time.fixedTime ) {
            // You do not want to allow air-control in a majority of games
            if ( Grounded || EnableAirAcceleration ) {
                Vector3 newVelocity = CalculateUpdatedVelocity( VelocityFlags.DisableY );
                ClampAddVelocity3d( baseBody, newVelocity );
            }
        }

        float jumpHeight;
        if ( CheckJump( out jumpHeight ) ) {
            baseBody.velocity = CalculateJumpVelocity( baseBody.velocity, jumpHeight );
            baseBody.velocity += Detach( baseTransform.rotation, new Vector2( -0.25f, 0 ) );
        }

        if ( applyGravity && !Grounded ) {
            baseBody.AddForce( new Vector3( 0, -Gravity * baseBody.mass, 0 ) );
        }
		
		UpdateHUD();
		UpdateDebugHUD();

        // Grounded for the next step comes from IsAttached, after gravity has used this step's
        // value.
        Grounded = IsAttached();
	}
	
}
