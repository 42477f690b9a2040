/*
 * Drives a 2D platform character on a Rigidbody2D. Awake turns off the body's own rotation and
 * gravity, so FixedUpdate's added force is the only gravity. Update turns look input into an
 * orbiting camera placed around the body. FixedUpdate applies horizontal movement, model facing,
 * jumps and gravity. Grounded is set from IsAttached at the end of each physics step and read by
 * the next one.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Rigidbody2D))]
public class PlayerPlatform2dController : PlayerBaseController
{
	[Group("Camera Settings")] public float CameraLookOffset;
	[Group("Camera Settings")] public bool MoveWhileRotating = true;
	[Group("Camera Settings")] public Vector3 CameraOffset = new Vector3(0,0,0);
	[Group("Camera Settings")] public Vector2 Sensitivity = new Vector2(15,15);
	[Group("Camera Settings")] public Vector2 MinRotation = new Vector2(-360,-60);
	[Group("Camera Settings")] public Vector2 MaxRotation = new Vector2( 360, 60);
	private Vector2 Rotation = new Vector2(0,0);

	[Group("Model Settings")] public bool FlipX = true;
	protected float zOffset = -0.0001f;

	protected override void Awake()
	{
		base. Awake();
		// zOffset is a tiny z given to the facing direction whenever there is movement. Its sign
		// flips when FlipX is off.
		if( !FlipX )
			zOffset = -zOffset;
		
		baseBody2D. freezeRotation = true;
		baseBody2D. gravityScale = 0;
	}

	private void Update()
	{
		if( !IsActive )
			return;

		// Look input accumulates into Rotation and is clamped per axis, so the camera keeps its
		// angle while there is no input.
		Rotation += Vector2.Scale(LookAxis, Sensitivity);
		Rotation = ClampRotation( Rotation, MinRotation, MaxRotation );

		// 3rd person camera control
		Quaternion xRot = Quaternion.AngleAxis( Rotation.x, Vector3.up);
		Quaternion yRot = Quaternion.AngleAxis( Rotation.y, Vector3.left);

		Quaternion camera_rot = RotationBase * xRot * yRot;

		Vector3 forwardDelta = (camera_rot * Vector3.forward);
		Vector3 rightDelta   = (camera_rot * Vector3.right);

		Vector3 camOffset = forwardDelta  * CameraOffset.z + 
			Vector3.up * CameraOffset.y + 
			rightDelta   * CameraOffset.x;   

		CameraTransform.localPosition = baseTransform.localPosition + camOffset;

		// With no offset the camera sits on the body and there is no useful direction to aim
		// along, so its rotation is left as it was.
		if( Vector3.zero == camOffset )
			return;

		// The aim point is moved sideways by CameraLookOffset along the camera's right, so the
		// body can sit off-centre in view.
		Vector3 camera_dir = baseTransform.localPosition + rightDelta * CameraLookOffset - CameraTransform.localPosition;
		camera_dir.Normalize();
		CameraTransform.localRotation = Quaternion.LookRotation( camera_dir );
	}

	private void FixedUpdate()
	{
		if( !IsActive )
			return;

		bool applyGravity = true;

		if( !IsInputDisabled )
		{
			if( IsAttached() )
			{
				UpdateAttachVelocity2d( out applyGravity );
			}

			// This is a second check rather than an else, so free movement still runs in the same
			// step if IsAttached() now returns false.
			if( !IsAttached() )
			{
				if( Grounded || EnableAirAcceleration )
				{
					// Y and Z are excluded, so input only changes horizontal speed, and gravity
					// and jumps own the vertical.
					Vector3 updateVel = CalculateUpdatedVelocity(VelocityFlags.DisableY | VelocityFlags.DisableZ);
					Vector3 updateDir = updateVel;

					if( Vector3.zero != updateDir )
						updateDir.z = zOffset;

					Quaternion rot = CalculateUpdatedVelRotation( MaxRotationChange, modelTransform.localRotation, updateDir);
						
					//If we're disabling movement while rotating, check rotation
					if( !MoveWhileRotating && modelTransform.localRotation != rot )
						updateVel = Vector3.zero;

					//Save the updated data
					modelTransform.localRotation = rot;
					ClampAddVelocity2d( baseBody2D, updateVel );
				}
			}
		}

		float jumpHeight;
		if( CheckJump(out jumpHeight) )
		{
			baseBody2D.velocity = CalculateJumpVelocity( baseBody2D.velocity, jumpHeight );
			baseBody2D.velocity += (Vector2)Detach( baseTransform.rotation, new Vector2( -0.25f, 0f) );
		}

		if( applyGravity && !Grounded )
		{
			// The force is scaled by mass, so the resulting acceleration is Gravity whatever the
			// body weighs.
			baseBody2D.AddForce( new Vector3(0, -Gravity*baseBody2D.mass,0) );
		}

		UpdateHUD();
		UpdateDebugHUD();

		// IsAttached stands in for ground contact here, and the result holds until the next
		// physics step.
		Grounded = IsAttached();
	}
}
