/*
 * First-person player built on PlayerBaseController: Update turns look input into a clamped yaw
 * and pitch, and FixedUpdate applies walking, jumping and gravity to the Rigidbody. Yaw turns the
 * body itself, while pitch goes only to the camera.
 */
using UnityEngine;

[RequireComponent( typeof( Rigidbody ) )]
public class Player1stPersonController : PlayerBaseController {
    [Group( "Camera Settings" )]
    public Vector3 CameraOffset = new Vector3( 0, 0, 0 );
    [Group( "Camera Settings" )]
    public Vector2 Sensitivity = new Vector2( 15, 15 );
	[Group( "Camera Settings" )]
	public Vector2 MinRotation = new Vector2( -360.0f, -60.0f );
	[Group( "Camera Settings" )]
	public Vector2 MaxRotation = new Vector2( 360.0f, 60.0f );

	private Vector2 Rotation = new Vector2( 0, 0 );

    /// <summary>
    /// Rotation is set by code and gravity is added by hand in FixedUpdate, so physics does
    /// neither.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        baseBody.freezeRotation = true;
        baseBody.useGravity = false;

    }

    void Update() {

        if ( !IsActive ) { return; }

        Quaternion viewRot;
        // While attached, the body's current rotation becomes the new base and look input is
        // cleared, so looking resumes from that facing afterwards.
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

        CameraTransform.localRotation = viewRot;
        // Camera sits at the body position plus CameraOffset turned by the body's yaw only, so
        // pitch does not move it.
        CameraTransform.localPosition = baseTransform.localPosition + ( baseTransform.localRotation * CameraOffset );
    }

    void FixedUpdate() {

        if ( !IsActive ) { return; }

        bool applyGravity = true;

        // Apply any attachment velocity
        if ( IsAttached() ) {
            UpdateAttachVelocity3d( out applyGravity );
        }

        // Walking input is skipped while attached or until KnockbackTime passes, and in the air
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
