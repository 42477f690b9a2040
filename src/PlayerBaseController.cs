/*
 * Shared player movement logic for a Unity character driven by either a 3D Rigidbody or a 2D
 * Rigidbody2D, meant to be subclassed by a controller that calls these helpers from its own
 * physics step. Awake caches components, animator parameter hashes and virtual input handles. The
 * per-step helpers turn stick input into a target velocity, clamp the change applied to the body,
 * and run a jump state machine (None, TakeOff, MidAir, Landing) through CheckJump and
 * UpdateJumpState. Knockback, dashing and reattaching are governed by absolute Time.fixedTime
 * deadlines kept in fields. While an IAttachable is attached, UpdateAttachVelocity2d or
 * UpdateAttachVelocity3d replaces normal movement with climbing along its path and detaches near
 * either end.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PlayerBaseController : MonoBehaviourExt
{
    /// <summary>
    /// Checked by KeyComboComplete before a dash is allowed; the isometric controller also skips
    /// Update and FixedUpdate while it is false.
    /// </summary>
    public bool IsActive = false;
    public Transform CameraTransform;
	
	[Group("HUD Settings")]
	public Slider DashSlider;
	[Group("HUD Settings")]
	public Text DashText;
	
	[Group("Debug HUD Settings")]
	public Text AttachStateText;
	[Group("Debug HUD Settings")]
	public Text GroundStateText;
	[Group("Debug HUD Settings")]
	public Text JumpStateText;

    [Group("Move Settings")]
    public float WalkSpeed = 5;
    [Group("Move Settings")]
    public float RunSpeed = 15;
    [Group("Move Settings")]
    public float ClimbSpeed = 5;
    [Group("Move Settings")]
    public bool AlwaysRun = false;
    [Group("Move Settings")]
    public float Gravity = 40;
    [Group("Move Settings")]
    public float MaxVelocityChange = 10;
    [Group("Move Settings")]
    public float MaxRotationChange = 10;

    [Group("Dash Settings")]
    public float DashSpeed = 30;
    [Group("Dash Settings")]
    public float DashDuration = 0.5f;
    [Group("Dash Settings")]
    public float DashRecharge = 3;

    [Group("Jump Settings")]
    public bool EnableJumping = true;
    [Group("Jump Settings")]
    public bool EnableDoubleJumping = true;
    [Group("Jump Settings")]
    public float DoubleJumpDelay = 0.25f;
    [Group("Jump Settings")]
    public float JumpHeight = 4;
    [Group("Jump Settings")]
    public float DoubleJumpHeight = 4;
    [Group("Jump Settings")]
    public bool EnableAirAcceleration = true;
    [Group("Jump Settings")]
    public float AirAccelerationScale = 0.5f;
	[Group("Jump Settings")]
	public float FallingKludge = 0.6f;

	[Group("Climb Settings")]
	public float DetachKnockbackTime = 0.3f;
	/// <summary>
	/// Scaled per axis by the knockbackScale given to Detach: x drives the push along the path's
	/// forward direction and y the push along its up direction.
	/// </summary>
	[Group("Climb Settings")]
	public Vector2 DetachKnockbackSpeed = new Vector2(15, 10);
	/// <summary>
	/// Within this distance of the path the player climbs; beyond it the player is only steered
	/// back toward the path.
	/// </summary>
	[Group("Climb Settings")]
	public float AlignCutoffDist = 0.25f;
	/// <summary>
	/// Between this distance and AlignCutoffDist, a correction toward the path is added to the
	/// climb velocity, capped at Speed times AdjustMoveScale.
	/// </summary>
	[Group("Climb Settings")]
	public float AdjustCutoffDist = 0.05f;
	[Group("Climb Settings")]
	public float AdjustMoveScale = 0.2f;
	
	[Group("Effects")]
	public GameObject DashFX;
	[Group("Effects")]
	public GameObject DoubleJump1FX;
	[Group("Effects")]
	public GameObject DoubleJump2FX;

    protected Transform baseTransform = null;
    protected Transform modelTransform = null;

    protected Rigidbody baseBody = null;
    protected BoxCollider baseCollider = null;
    
    protected Rigidbody2D baseBody2D = null;
    protected BoxCollider2D baseCollider2D = null;

    /// <summary>
    /// The collision callbacks here only ever set this to true; clearing it each step is up to the
    /// subclass, as the isometric controller does at the end of FixedUpdate.
    /// </summary>
    protected bool Grounded = false;
    /// <summary>
    /// Set only on a MidAir step where jump is not pressed, so the double jump needs a fresh press
    /// after take-off.
    /// </summary>
    protected bool DoubleJumpReady = false;
    protected bool HasDoubleJumped = false;
    protected bool HasJumped = false;

    protected JumpState JumpState = JumpState.None;
    protected AttachState AttachState = AttachState.None;
    /// <summary>
    /// Time.fixedTime of the last SetJumpState call; CheckJump measures DoubleJumpDelay from it.
    /// </summary>
    protected float JumpStateTime = 0;
    /// <summary>
    /// Grows by fixedDeltaTime while taking off or airborne, and is reset to 0 once the state
    /// machine is in MidAir-handled, Landing or None on the ground.
    /// </summary>
    protected float FallingTime = 0;
    protected Quaternion RotationBase;
    protected Vector3 StartPosition;
	/// <summary>
	/// Knockback lasts while Time.fixedTime is below this deadline, and IsInputDisabled reports
	/// true during that time.
	/// </summary>
	protected float KnockbackTime = 0;
    /// <summary>
    /// A dash is active while Time.fixedTime is below this. UpdateJumpState zeroes it once expired,
    /// so its end-of-dash handling runs only once.
    /// </summary>
    protected float DashTimeout = 0;
	/// <summary>
	/// Time.fixedTime after which another dash is allowed; UpdateHUD also derives the recharge
	/// percentage from it.
	/// </summary>
	protected float DashRecharged = 0;
	
	protected Animator Animator = null;
	protected IAttachable AttachedObject = null;
	
	/// <summary>
	/// IsDashing as of the previous CheckDashing call, used to detect the step on which a dash
	/// ends.
	/// </summary>
	private bool wasDashing = false;
	/// <summary>
	/// CanAttach refuses until Time.fixedTime passes this; Detach sets it half a second ahead.
	/// </summary>
	protected float AttachEnableTime = 0;
	
	/// <summary>
	/// Last nonzero movement direction; a dash keeps moving along it.
	/// </summary>
	protected Vector3 LastMoveDir = new Vector3(0,0,0);
	
	#region Input
	/// <summary>
	/// Starts true, so every axis reads zero until SetInputDisabled(false) is called.
	/// </summary>
	protected bool InputDisabled = true;
	
	/// <summary>
	/// Each handle stays -1 until Awake looks it up by name.
	/// </summary>
	protected int MoveHAxisHandle = -1;
	protected float MoveHAxis { get { return InputDisabled ? 0f : VirtualInput.GetAxisValue(MoveHAxisHandle); } }
	
	protected int MoveVAxisHandle = -1;
	protected float MoveVAxis { get { return InputDisabled ? 0f : VirtualInput.GetAxisValue(MoveVAxisHandle); } }
	
	protected int LookHAxisHandle = -1;
	protected float LookHAxis { get { return InputDisabled ? 0f : VirtualInput.GetAxisValue(LookHAxisHandle); } }
	
	protected int LookVAxisHandle = -1;
	protected float LookVAxis { get { return InputDisabled ? 0f : VirtualInput.GetAxisValue(LookVAxisHandle); } }
	
	protected int JumpButtonHandle = -1;
	/// <summary>
	/// Unlike the axes, this does not check InputDisabled; CheckJump gates it through
	/// IsInputDisabled instead.
	/// </summary>
	protected bool JumpIsDown { get { return VirtualInput.GetButtonDown(JumpButtonHandle); } }
	
	#endregion
	
	protected int ParamSpeed;
	protected int ParamTakeOff;
	protected int ParamLanding;
	protected int ParamFalling;
	protected int ParamMidAirDash;
	protected int ParamMidAirDashDone;
	protected int ParamClimbing;
	protected int ParamIdle;
	
	/// <summary>
	/// Trigger hashes reset together by ClearAnimationTriggers; Speed is left out because it is a
	/// float parameter. The array stays null when no Animator is found.
	/// </summary>
	protected int[] ParamTriggers;
	
	/// <summary>
	/// Either component may be absent, and a null fx is ignored, so effects can be left unassigned.
	/// </summary>
	protected void StopEffect(GameObject fx)
    {
        if (fx == null) return;

        TrailRenderer trail = fx.GetComponent<TrailRenderer>();
        ParticleSystem particles = fx.GetComponent<ParticleSystem>();

        if (trail != null) trail.enabled = false;
        if (particles != null) particles.Stop();
    }

    protected void StartEffect(GameObject fx)
    {
        if (fx == null) return;

        TrailRenderer trail = fx.GetComponent<TrailRenderer>();
        ParticleSystem particles = fx.GetComponent<ParticleSystem>();

        if (trail != null) trail.enabled = true;
        if (particles != null) particles.Play();
    }

    /// <summary>
    /// Must run before any per-step helper, since they rely on the cached bodies, transforms and
    /// input handles set here.
    /// </summary>
    protected virtual void Awake()
    {
        baseTransform = GetComponent<Transform>();
        baseBody = GetComponent<Rigidbody>();
        baseCollider = GetComponent<BoxCollider> ();
        baseBody2D = GetComponent<Rigidbody2D>();
        baseCollider2D = GetComponent<BoxCollider2D>();

        KeyComboController keyCombo = GetComponent<KeyComboController>();

        // Dashes are started only through this callback, so without a KeyComboController the dash
        // never triggers.
        if (keyCombo)
            keyCombo.KeyComboComplete += new KeyComboController.KeyComboCompleteCallback(KeyComboComplete);

        StartPosition = baseTransform.localPosition;
        RotationBase = Quaternion.Euler(new Vector3(0, 0, 0));

        StopEffect(DashFX);
        StopEffect(DoubleJump1FX);
        StopEffect(DoubleJump2FX);
		
		// Only the first Animator found in the children is used; its transform becomes
		// modelTransform, which 2D climbing rotates.
		var animators = GetComponentsInChildren<Animator> ();
		if(animators != null && animators.Length > 0)
		{
			Animator = animators [0];
			ParamSpeed = Animator.StringToHash("Speed");
			ParamTakeOff = Animator.StringToHash("TakeOff");
			ParamLanding = Animator.StringToHash("Landing");
			ParamFalling = Animator.StringToHash("Falling");
			ParamMidAirDash = Animator.StringToHash("MidAirDash");
			ParamMidAirDashDone = Animator.StringToHash("MidAirDashDone");
			ParamClimbing = Animator.StringToHash("Climbing");
			ParamIdle = Animator.StringToHash("Idle");
			
			ParamTriggers = new int[] {ParamTakeOff, ParamLanding, ParamFalling, ParamMidAirDash, ParamMidAirDashDone, ParamClimbing, ParamIdle};
		
			modelTransform = Animator.transform;
		} else {
			Debug.Log("Unable to find Animator!");
			// Without an Animator the body itself is rotated, and every animation helper becomes a
			// no-op through IsAnimating.
			modelTransform = baseTransform;
		}
		
		MoveHAxisHandle = VirtualInput.GetAxisHandle("MoveHorizontal");
		MoveVAxisHandle = VirtualInput.GetAxisHandle("MoveVertical");
		LookHAxisHandle = VirtualInput.GetAxisHandle("LookHorizontal");
		LookVAxisHandle = VirtualInput.GetAxisHandle("LookVertical");
		JumpButtonHandle = VirtualInput.GetButtonHandle("Jump");
    }

	public virtual void ApplyKnockback(float time)
	{
		// Math.Max means a shorter knockback never cuts a longer one: at fixedTime 10 with a
		// deadline of 10.5, ApplyKnockback(0.3) leaves 10.5 in place.
		KnockbackTime = Math.Max(KnockbackTime, Time.fixedTime + time);
	}
	
	public virtual bool IsAttached()
	{
		return AttachedObject != null;
	}

	public virtual bool CanAttach()
	{
		return AttachedObject == null && AttachEnableTime < Time.fixedTime;
	}

	public virtual void TryAttach(IAttachable other)
	{
		// Assigns without checking CanAttach, then switches the animator to climbing.
		AttachedObject = other;
		
		ClearAnimationTriggers();
		SetAnimationTrigger(ParamClimbing);
	}
	
	public virtual void Detach()
	{
		// Runs before the attached check, so AttachState returns to None even when nothing was
		// attached.
		SetAttachState(AttachState.None);
		
		if(!IsAttached())
			return;
		
		AttachedObject = null;
		
		// Blocks CanAttach for half a second after letting go.
		AttachEnableTime = Time.fixedTime + 0.5f;
		
		if(IsAnimating)
			Animator.speed = 1;
		
		ClearAnimationTriggers();
		SetAnimationTrigger(ParamIdle);
		
		// Keeps the yaw but drops the pitch and roll picked up from aligning with the path.
		var eulers = baseTransform.rotation.eulerAngles;
		eulers.x = 0;
		eulers.z = 0;
		baseTransform.rotation = Quaternion.Euler(eulers);
	}
	
	/// <summary>
	/// Returns the knockback velocity for the caller to apply, or zero when not attached. With
	/// default settings and scale (-1, 1), it is 15 backward plus 10 up along relDir.
	/// </summary>
	public virtual Vector3 Detach(Quaternion relDir, Vector2 knockbackScale)
	{
		if(!IsAttached())
			return Vector3.zero;
		
		Detach();
		
		var knockbackVel = relDir * Vector3.forward * knockbackScale.x * DetachKnockbackSpeed.x;
		knockbackVel += relDir * Vector3.up * knockbackScale.y * DetachKnockbackSpeed.y;
		ApplyKnockback(DetachKnockbackTime);
		
		return knockbackVel;
	}

    public static Vector2 ClampRotation(Vector2 angle, Vector2 min, Vector2 max)
    {
        // The % in C# keeps the sign, so 370 becomes 10 and -370 becomes -10 before clamping.
        return new Vector2(
            Mathf.Clamp (angle.x % 360, min.x, max.x),
            Mathf.Clamp (angle.y % 360, min.y, max.y)
        );
    }
	
	public Vector2 LookAxis {
		get { return new Vector2(LookHAxis, LookVAxis); }
	}
	
	public float Speed {
		get {
			// A dash overrides everything; otherwise Left Shift swaps between the two speeds. With
			// defaults and AlwaysRun false, holding Shift gives 15 and releasing it gives 5.
			if(IsDashing)
				return DashSpeed;
		
			if (AlwaysRun)
				return Input.GetKey(KeyCode.LeftShift) ? WalkSpeed : RunSpeed;
			else
				return Input.GetKey(KeyCode.LeftShift) ? RunSpeed : WalkSpeed;
		}
	}

    public bool IsInputDisabled
    {
        // Also true during knockback, which blocks jumping and the dash combo; the movement axes
        // only read InputDisabled.
        get { return InputDisabled || KnockbackTime > Time.fixedTime; }
    }

    public bool IsDashing
    {
        get { return DashTimeout > Time.fixedTime; }
    }

	public bool IsAnimating
	{
		get { return null != Animator; }
	}
	
	public bool IsAnimationState(string name)
	{
		// Only animator layer 0 is inspected.
		if(IsAnimating)
			return Animator.GetCurrentAnimatorStateInfo(0).IsName(name);
		return false;
	}

	protected void ClearAnimationTriggers()
	{
		if(!IsAnimating)
			return;
		
		foreach(var param in ParamTriggers) {
			Animator.SetBool(param, false);
		}
	}

	protected void SetAnimationTrigger(int id)
	{
		if(IsAnimating)
			Animator.SetTrigger(id);
	}

    public void ResetPosition ()
    {
        baseTransform.localPosition = StartPosition;
    }

    public void SetInputDisabled (bool value)
    {
        InputDisabled = value;
    }
	
	/// <summary>
	/// Works like UpdateAttachVelocity3d, but writes Rigidbody2D velocity and rotates
	/// modelTransform instead of the body. applyGravity stays true only when the player detaches.
	/// </summary>
	public void UpdateAttachVelocity2d(out bool applyGravity)
	{
		Vector3 closestPathPos;
		Quaternion closestPathRot;
		float closestPathDist, closestNormDist;

		var vertical = MoveVAxis;
		
		applyGravity = true;
		AttachedObject.GetClosestWSPointOnPath2d(baseTransform.position, out closestPathPos, out closestPathRot, out closestNormDist, out closestPathDist);

		var detachStart = AttachedObject.GetDetachStartDist();
		var detachEnd = AttachedObject.GetDetachEndDist();
		// closestNormDist runs from 0 to 1 along the path. With PathLength 10 and 0.95, the player
		// is 9.5 along the path and 0.5 from its end.
		var distAlongPath = closestNormDist * AttachedObject.PathLength;
		var distToEnd = (1-closestNormDist) * AttachedObject.PathLength;

		// Only the sign of the stick is used to pick the detach end and the animation direction.
		var dir = vertical > 0 ? +1 : vertical < 0 ? -1 : 0;
		
		// Pushing down near the start or up near the end releases the player. With detachEnd 1 and
		// 0.5 left, pushing up detaches.
		if(dir < 0 && distAlongPath < detachStart || dir > 0 && distToEnd < detachEnd) 
		{
			// Scale (dir, 1) pushes along the path's forward direction, signed by the stick, and
			// always upward.
			baseBody2D.velocity = Detach (closestPathRot, new Vector2(dir, 1));
		}
		else if (closestPathDist < AlignCutoffDist)
		{
			var climbVel = closestPathRot * Vector3.up * vertical;
			// Normalizing discards partial stick deflection, so any input climbs at full
			// ClimbSpeed; zero input stays zero.
			climbVel.Normalize();
			climbVel *= ClimbSpeed;
			
			if(closestPathDist > AdjustCutoffDist) 
			{
				var offset = closestPathPos - baseTransform.position;
				
				var adjustSpeed = Speed * AdjustMoveScale;
				
				var len = offset.magnitude;
				var lenClamped = len;
				
				// Caps the correction toward the path. At walk speed 5 with AdjustMoveScale 0.2,
				// at most 1 unit per second is added.
				if(lenClamped > adjustSpeed)
					lenClamped = adjustSpeed;
				
				offset *= lenClamped / len;
				
				climbVel += offset;
				
				SetAttachState(AttachState.AligningAndMoving);
			} else {
				SetAttachState(AttachState.Moving);
			}
			
			var speedActual = climbVel.magnitude;
			if(IsAnimating && IsAnimationState("Climbing"))
				Animator.speed = speedActual * dir / ClimbSpeed;
			
			modelTransform.localRotation = CalculateUpdatedVelRotation(MaxRotationChange, modelTransform.localRotation, closestPathRot);

			baseBody2D.velocity = climbVel;
			applyGravity = false;
		} else {
			// Too far from the path to climb, so the player is moved toward it at full Speed
			// through the clamped velocity change.
			var offset = closestPathPos - baseTransform.position;
			
			offset.Normalize();
			offset *= Speed;
			
			modelTransform.localRotation = CalculateUpdatedVelRotation(MaxRotationChange, modelTransform.localRotation, closestPathRot);
			ClampAddFullVelocity2d(baseBody2D, offset);

			SetAttachState(AttachState.Aligning);
			
			applyGravity = false;
		}
    }

    public void UpdateAttachVelocity3d(out bool applyGravity)
    {
        Vector3 closestPathPos;
        Quaternion closestPathRot;
        float closestPathDist, closestNormDist;

		var vertical = MoveVAxis;

        applyGravity = true;
		// Distance values come back from the attached object; see the 2D version for a worked
		// example.
		AttachedObject.GetClosestWSPointOnPath(baseTransform.position, out closestPathPos, out closestPathRot, out closestNormDist, out closestPathDist);

		var detachStart = AttachedObject.GetDetachStartDist();
		var detachEnd = AttachedObject.GetDetachEndDist();
		var distAlongPath = closestNormDist * AttachedObject.PathLength;
		var distToEnd = (1-closestNormDist) * AttachedObject.PathLength;

		var dir = vertical > 0 ? +1 : vertical < 0 ? -1 : 0;
		
		if(dir < 0 && distAlongPath < detachStart || dir > 0 && distToEnd < detachEnd) 
		{
			baseBody.velocity = Detach (closestPathRot, new Vector2(dir, 1));
		}
		else if (closestPathDist < AlignCutoffDist)
		{
			var climbVel = closestPathRot * Vector3.up * vertical;
			climbVel.Normalize();
			climbVel *= ClimbSpeed;
			
			if(closestPathDist > AdjustCutoffDist) 
			{
				var offset = closestPathPos - baseTransform.position;
				
				var adjustSpeed = Speed * AdjustMoveScale;
				
				var len = offset.magnitude;
				var lenClamped = len;
				
				if(lenClamped > adjustSpeed)
					lenClamped = adjustSpeed;
				
				offset *= lenClamped / len;
				
				climbVel += offset;
				
				SetAttachState(AttachState.AligningAndMoving);
			} else {
				SetAttachState(AttachState.Moving);
			}
			
			var speedActual = climbVel.magnitude;
			if(IsAnimating && IsAnimationState("Climbing"))
				Animator.speed = speedActual * vertical / ClimbSpeed;
			
			baseTransform.localRotation = CalculateUpdatedVelRotation(MaxRotationChange, baseTransform.localRotation, closestPathRot);

			baseBody.velocity = climbVel;
			applyGravity = false;
		} else {
			var offset = closestPathPos - baseTransform.position;
			
			offset.Normalize();
			offset *= Speed;
			
			baseTransform.localRotation = CalculateUpdatedVelRotation(MaxRotationChange, baseTransform.localRotation, closestPathRot);
			ClampAddFullVelocity3d(baseBody, offset);
			
			applyGravity = false;
			SetAttachState(AttachState.Aligning);
		}
    }

    /// <summary>
    /// Builds a camera-relative target velocity from the move axes, with masked axes removed.
    /// </summary>
    public Vector3 CalculateUpdatedVelocity(VelocityFlags flags)
    {
		// Don't change the velocity while we're dashing
		if(IsDashing)
		{
			// While dashing, input is ignored and the player keeps going along LastMoveDir at
			// DashSpeed.
			return LastMoveDir * Speed;
		}
		
        var vel = new Vector3(MoveHAxis, 0, MoveVAxis);

		// Keep coordinate-systems in-tune:
        vel = CameraTransform.TransformDirection(vel);

		// Measured before masking and normalizing, so stick deflection sets the fraction of Speed.
		// A diagonal (1, 1) has length 1.41 and is capped to 1 below.
		var len = vel.magnitude;

		if ((flags & VelocityFlags.DisableX) != 0)
			vel.x = 0;
		if ((flags & VelocityFlags.DisableY) != 0)
			vel.y = 0;
		if ((flags & VelocityFlags.DisableZ) != 0)
			vel.z = 0;
		
		vel.Normalize();
		
		if (len > 0)
		{
			len = Math.Min(1f, len);
			// Only updated for nonzero input, so a dash started while standing still uses the last
			// direction moved.
			LastMoveDir = vel;
		}
		
		return vel * len * Speed;
    }

    public Quaternion CalculateUpdatedVelRotation(float maxDelta, Quaternion oldRotation, Vector3 vel)
    {
        // A zero velocity keeps the old rotation, which avoids calling LookRotation on a zero
        // vector.
        if (Vector3.zero != vel)
        {
			var newRotation = Quaternion.LookRotation(vel);
			// A maxDelta of 360 or more snaps straight to the target; smaller values turn at most
			// maxDelta degrees per call.
			if (maxDelta < 360)
				newRotation = Quaternion.RotateTowards(oldRotation, newRotation, maxDelta);

            return newRotation;
        }
        return oldRotation;
    }
	
	public Quaternion CalculateUpdatedVelRotation(float maxDelta, Quaternion oldRotation, Quaternion newRotation)
    {
        if (maxDelta < 360)
            newRotation = Quaternion.RotateTowards(oldRotation, newRotation, maxDelta);

        return newRotation;
    }

    /// <summary>
    /// Computes the change needed to reach targetVelocity, clamps each axis, and applies it as
    /// force. The 2D body has no z, so that component is zeroed.
    /// </summary>
    public void ClampAddFullVelocity2d(Rigidbody2D rigidbody2D, Vector3 targetVelocity)
    {
        float maxVelocityChange = MaxVelocityChange;

        if (!Grounded)
        {
            // Airborne control is weaker: with defaults the cap drops from 10 to 5 per step.
            maxVelocityChange *= AirAccelerationScale;
        }

        Vector3 velocity = rigidbody2D.velocity;
        Vector3 velocityChange = (targetVelocity - velocity);

        velocityChange.x = Mathf.Clamp(velocityChange.x, -maxVelocityChange, maxVelocityChange);
        velocityChange.z = 0;
		velocityChange.y = Mathf.Clamp(velocityChange.y, -maxVelocityChange, maxVelocityChange);
		
		if(Animator != null) {
			var vel = velocity + velocityChange;
			Animator.SetFloat(ParamSpeed, vel.magnitude);
		}

        // A force of delta-v times mass over fixedDeltaTime, applied for one physics step, yields
        // roughly that velocity change.
        rigidbody2D.AddForce(velocityChange * (rigidbody2D.mass / Time.fixedDeltaTime));
    }

    public void ClampAddVelocity2d(Rigidbody2D rigidbody2D, Vector3 targetVelocity)
    {
        // Keeps the current vertical velocity as the target, so horizontal steering never cancels
        // falling or jumping.
        targetVelocity.y = rigidbody2D.velocity.y;
        ClampAddFullVelocity2d(rigidbody2D, targetVelocity);
    }

    public void ClampAddFullVelocity3d(Rigidbody rigidbody, Vector3 targetVelocity)
    {
        float maxVelocityChange = MaxVelocityChange;

        if (!Grounded)
        {
            maxVelocityChange *= AirAccelerationScale;
        }

        Vector3 velocity = rigidbody.velocity;
        Vector3 velocityChange = (targetVelocity - velocity);

        velocityChange.x = Mathf.Clamp(velocityChange.x, -maxVelocityChange, maxVelocityChange);
		velocityChange.y = Mathf.Clamp(velocityChange.y, -maxVelocityChange, maxVelocityChange);
		velocityChange.z = Mathf.Clamp(velocityChange.z, -maxVelocityChange, maxVelocityChange);
		
        // VelocityChange mode ignores mass, so the clamped change is applied directly.
        rigidbody.AddForce(velocityChange, ForceMode.VelocityChange);

		if(IsAnimating) {
			var vel = velocity + velocityChange;
			// The Speed parameter reflects horizontal motion only, so falling alone does not drive
			// the run animation.
			vel.y = 0;
			Animator.SetFloat(ParamSpeed, vel.magnitude);
		}
    }

    public void ClampAddVelocity3d(Rigidbody rigidbody, Vector3 targetVelocity)
    {
        targetVelocity.y = rigidbody.velocity.y;
        ClampAddFullVelocity3d(rigidbody, targetVelocity);
    }

    public Vector3 CalculateJumpVelocity(Vector3 oldVel, float jumpHeight)
    {
        // Upward speed is kept and downward speed is dropped. The jump adds sqrt(2·h·g), which is
        // sqrt(2·4·40) ≈ 17.9 with defaults.
        var y = oldVel.y > 0 ? oldVel.y : 0;
        return new Vector3(oldVel.x, y + Mathf.Sqrt(2 * jumpHeight * Gravity), oldVel.z);
    }

    protected void SetAttachState(AttachState newState)
    {
        AttachState = newState;
    }

    protected void SetJumpState(JumpState newState)
    {
        JumpState = newState;
        // Records the time of the change, which the double-jump delay is measured from.
        JumpStateTime = Time.fixedTime;
    }

    /// <summary>
    /// Returns true on the step a jump or double jump starts, with jumpHeight set for
    /// CalculateJumpVelocity. UpdateJumpState runs every call, whether or not input is blocked.
    /// </summary>
    protected bool CheckJump(out float jumpHeight)
    {
        bool isTookOff = false;
		jumpHeight = 0;

        if (!IsInputDisabled)
        {
            // The first jump does not test Grounded; it is limited by HasJumped, which is cleared
            // only when grounded with JumpState None.
            if (EnableJumping && !HasJumped && JumpIsDown)
            {
                ClearAnimationTriggers();
                SetJumpState(JumpState.TakeOff);
                SetAnimationTrigger(ParamTakeOff);
                isTookOff = true;
                DoubleJumpReady = false;
                HasJumped = true;
                jumpHeight = JumpHeight;
            }
            else if (EnableDoubleJumping && !HasDoubleJumped && DoubleJumpReady && !Grounded && JumpState == JumpState.MidAir && Time.fixedTime > JumpStateTime + DoubleJumpDelay && JumpIsDown)
            {
                SetJumpState(JumpState.TakeOff);
                SetAnimationTrigger(ParamTakeOff);
                HasDoubleJumped = true;
                DoubleJumpReady = false;
                isTookOff = true;
                jumpHeight = DoubleJumpHeight;

                StartEffect(DoubleJump1FX);
                StartEffect(DoubleJump2FX);
            }
            else if (JumpState == JumpState.MidAir && JumpIsDown == false)
            {
                DoubleJumpReady = true;
            }
        }

        UpdateJumpState();

        if (Grounded && JumpState == JumpState.None)
        {
            // Re-arms the first jump only once fully landed.
            HasJumped = false;
        }
		
        return isTookOff;
    }
	
	protected void CheckDashing()
	{
		// Stops the dash effect only on the step the dash ends.
		if(wasDashing && !IsDashing)
		{
			StopEffect(DashFX);
		}
		
		wasDashing = IsDashing;
	}
	
	protected void UpdateJumpState()
    {
		CheckDashing();
		
        // hard-check if we're taking off. this check takes precedence over grounded state
        if (JumpState == JumpState.TakeOff && !IsAnimationState("TakeOff"))
        {
            // there's about a 2-frame delay before Grounded is modified, so just keep track of time we've been falling for
            if (FallingTime > 0)
            {
				SetJumpState(JumpState.MidAir);
            }

            FallingTime += Time.fixedDeltaTime;
        }
        else if (!Grounded && !IsAttached())
        {
            if (JumpState == JumpState.None)
            {
                // there is a problem sometimes, seemingly random, where the jump transition from MidAir to Landing seems to miss the transition
                // just check to see if we're being knocked around or if we've been falling for a little while (FallingTime)
                if (IsInputDisabled || FallingTime > FallingKludge)
                {
					SetJumpState(JumpState.MidAir);
					SetAnimationTrigger(ParamFalling);
                }
            }
			
            FallingTime += Time.fixedDeltaTime;
        }
        else if (JumpState == JumpState.MidAir)
        {
            FallingTime = 0;

            // Landing on a climbable object skips the landing animation.
            if (!IsAttached())
            {
				SetJumpState(JumpState.Landing);
				SetAnimationTrigger(ParamLanding);
            }
            else
            {
                SetJumpState(JumpState.None);
            }
        }
        else if (JumpState == JumpState.Landing)
        {
            FallingTime = 0;

            // wait until the animation is complete to reset
            if (!IsAnimationState("MidAir") && !IsAnimationState("Landing"))
            {
                SetJumpState(JumpState.None);
                HasDoubleJumped = false;
            }
        }
        else if (JumpState == JumpState.None)
        {
            FallingTime = 0;
        }
		
		// Zeroing DashTimeout ensures the mid-air dash end trigger fires once.
		if(DashTimeout != 0 && !IsDashing)
		{
			DashTimeout = 0;
			if(JumpState == JumpState.MidAir) {
				SetAnimationTrigger(ParamMidAirDashDone);
			}
		}
    }
	
    protected virtual void UpdateHUD ()
    {
		// Full at 1 when recharged. With DashRecharge 3 and 1.5 s remaining, it shows 0.5, or
		// "50%".
		var dashPercent = 1f - Mathf.Clamp01((DashRecharged - Time.fixedTime) / DashRecharge);
        if (DashSlider != null)
            DashSlider.value = dashPercent;
        if (DashText != null)
            DashText.text = string.Format ("{0}%", (int)(dashPercent * 100f));
    }
	
	protected virtual void UpdateDebugHUD ()
    {
        if (GroundStateText != null)
            GroundStateText.text = string.Format("Grounded: {0}", Grounded);
        if (JumpStateText != null)
            JumpStateText.text = string.Format("Jump: {0}", JumpState);
        if (AttachStateText != null)
            AttachStateText.text = string.Format("Attached: {0}", AttachState);
    }

    protected virtual void KeyComboComplete (KeyComboAction action)
    {
        // Dashing is refused while inactive, knocked back or climbing.
        if (!IsActive || IsInputDisabled || IsAttached())
            return;

        if (action.Action == "Dash" && Grounded && Time.fixedTime > DashRecharged)
		{
            // The dash reuses LastMoveDir at DashSpeed through CalculateUpdatedVelocity.
            LastMoveDir.Normalize();
            DashTimeout = Time.fixedTime + DashDuration;
            // With defaults, a dash at time t runs until t+0.5 and can be repeated after t+3.5.
            DashRecharged = DashTimeout + DashRecharge;
			
			StartEffect(DashFX);
			
			if(!Grounded) {
				SetAnimationTrigger(ParamMidAirDash);
			}
        }
    }

    protected virtual void OnCollisionStay(Collision collision)
    {
        // Once grounded this step, further contacts need no checking.
        if (Grounded)
            return;

        foreach (ContactPoint contact in collision.contacts)
        {
            var result = Vector3.Dot(Vector3.up, contact.normal);

            // A dot product above 0.9 means the contact normal is within about 25.8 degrees of
            // straight up, so walls and steep slopes do not count as ground.
            if (result > 0.9f)
                Grounded = true;
        }
    }

    protected virtual void OnCollisionStay2D(Collision2D collision)
    {
        if (Grounded)
            return;

        foreach (ContactPoint2D contact in collision.contacts)
        {
            var result = Vector2.Dot(Vector2.up, contact.normal);

            if (result > 0.9f)
                Grounded = true;
        }
    }
}
