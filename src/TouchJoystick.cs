/*
 * On-screen joystick that feeds two virtual axes and an action button. A press inside the rect
 * moves the background and knob to the pointer. While dragging inside the rect, the axes are set
 * from the knob's offset from the background, scaled by RecenterDistance and clipped to a circle
 * of radius one. The background is then pulled along so it stays within RecenterDistance of the
 * knob on each axis. A short tap with no drag queues an action press, which FixedUpdate turns into
 * a single physics step of IsDown. Ending the press puts the axes back to zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TouchJoystick : MonoBehaviourExt, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
	IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public string NameXAxis;
	public string NameYAxis;
	public string NameAction;
	public GameObject Background;
	public GameObject Joystick;
	/// <summary>
	/// RecenterDistance is the full-deflection radius in screen units and also the farthest the
	/// background may trail the knob.
	/// </summary>
	public float RecenterDistance = 100;
	/// <summary>
	/// The axis values are multiplied by this per axis, so a negative component inverts that axis.
	/// </summary>
	public Vector2 Scale = new Vector2(1,1);
	public bool LockXAxis;
	public bool LockYAxis;

	protected Animator Animator;
	protected VirtualAxis xAxis;
	protected VirtualAxis yAxis;
	protected VirtualButton ActionButton;

	protected RectTransform rectTransform;
	protected bool InvokeActionButton;

	private bool isDragging = false;
	private float PointerDownTime;

	public void Awake()
	{
		Animator = GetComponent<Animator> ();
		
		if (null != Animator) 
		{
			Animator.SetBool ("Inactive", true);
		}

		if ( !string.IsNullOrEmpty(NameXAxis) ) 
		{
			xAxis = VirtualInput.RegisterAxis (NameXAxis);
		}

		if ( !string.IsNullOrEmpty(NameYAxis) ) 
		{
			yAxis = VirtualInput.RegisterAxis (NameYAxis);
		}

		if ( !string.IsNullOrEmpty(NameAction) ) 
		{
			ActionButton = VirtualInput.RegisterButton (NameAction);
		}

		rectTransform = (RectTransform)transform;
	}

	public void FixedUpdate()
	{
		//Reset ActionButton presses
		if( null != ActionButton )
		{
			if( ActionButton.IsDown )
				ActionButton.IsDown = false;
			else if (InvokeActionButton) 
			{
				InvokeActionButton = false;
				ActionButton.IsDown = true;
			}
		}
	}

	/// <summary>
	/// Moves the background just far enough to bring the knob back within RecenterDistance. With
	/// RecenterDistance 100, background x 0 and knob x 150, the offset 150 is over 100, so the
	/// background moves to x 50.
	/// </summary>
	private void RecenterPosition( Transform centeringXform, Transform referenceXform )
	{
		Vector3 centeringPosition = centeringXform.position; 
		Vector3 referencePosition = referenceXform.position;
		Vector3 recenterOffset = referencePosition - centeringPosition;

		if( !LockXAxis )
		{
			//Recenter if too close or too far on the x-axis
			if (recenterOffset.x < -RecenterDistance)
				centeringPosition.x = referencePosition.x + RecenterDistance;
			else if (recenterOffset.x > RecenterDistance)
				centeringPosition.x = referencePosition.x - RecenterDistance;
		}

		if( !LockYAxis )
		{
			//Recenter if too close or too far on the y-axis
			if (recenterOffset.y < -RecenterDistance)
				centeringPosition.y = referencePosition.y + RecenterDistance;
			else if (recenterOffset.y > RecenterDistance)
				centeringPosition.y = referencePosition.y - RecenterDistance;
		}

		//Update to recentered position
		centeringXform.position = centeringPosition;
	}

	/// <summary>
	/// Copies only the unlocked coordinates, so a locked axis keeps the transform's current value.
	/// </summary>
	private void UpdatePosition( Transform xform, Vector3 position)
	{
		Vector3 pos = xform.position;
		if( !LockXAxis )
			pos.x = position.x;

		if( !LockYAxis )
			pos.y = position.y;

		xform.position = pos;
	}

	/// <summary>
	/// The offset becomes a fraction of RecenterDistance. With RecenterDistance 100, an offset of
	/// (50,0) gives (0.5,0). An offset of (300,400) gives (3,4), whose length is 5, so it is
	/// clipped to (0.6,0.8) before Scale is applied.
	/// </summary>
	private void SyncVirtualAxis( Transform baseXform, Transform valXform)
	{
		Vector3 offset = valXform.position - baseXform.position;
		offset /= RecenterDistance;
		float offsetMag = offset.magnitude;
		if( offsetMag > 1.0f )
		{
			//Clip to unit circle
			offset /= offsetMag;
		}

		if( null != xAxis )
			xAxis.Value = offset.x * Scale.x;
		if( null != yAxis )
			yAxis.Value = offset.y * Scale.y;
	}

	private bool ContainsPoint( PointerEventData data )
	{
		// The press camera is used so the test matches how the canvas was hit.
		if( RectTransformUtility.RectangleContainsScreenPoint(rectTransform, data.position, data.pressEventCamera ) )
		{
			return true;
		}

		return false;
	}

	public void OnInitializePotentialDrag(PointerEventData eventData)
	{
		// Presses that start outside the rect leave the joystick untouched.
		if( !ContainsPoint(eventData) )
			return;

		if (null != Animator) 
		{
			Animator.SetBool ("Inactive", false);
		}
		
		if (null != Animator) 
		{
			Animator.SetBool ("Active", true);
		}

		if( null != Background )
		{
			UpdatePosition( Background.transform, eventData.position );
		}

		if( null != Joystick )
		{
			UpdatePosition( Joystick.transform, eventData.position );
		}
	}

	public void OnBeginDrag (PointerEventData eventData)
	{
		isDragging = true;
		if( null != Joystick )
		{
			UpdatePosition( Joystick.transform, eventData.position );
			// The knob follows the pointer everywhere, but the axes update only while the pointer
			// is inside the rect, measured from the background.
			if(!ContainsPoint(eventData) || null == Background )
				return;
			// Axes are read before the recenter, so a far drag still reads the clipped full
			// deflection along the knob's direction.
			SyncVirtualAxis( Background.transform, Joystick.transform );
			RecenterPosition( Background.transform, Joystick.transform );
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		// Drags the event system forwards after the joystick has been deactivated are ignored.
		if (!isDragging)
			return;
		if( null != Joystick )
		{
			UpdatePosition( Joystick.transform, eventData.position );
			if(!ContainsPoint(eventData) || null == Background )
				return;
			SyncVirtualAxis( Background.transform, Joystick.transform );
			RecenterPosition( Background.transform, Joystick.transform );
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		DeactivateJoystick ();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		PointerDownTime = Time.time;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// Checked before DeactivateJoystick clears isDragging. A release within 0.2 s that never
		// began a drag queues a single action press.
		if (!isDragging && (Time.time - PointerDownTime) < 0.2f)
			InvokeActionButton = true;
		DeactivateJoystick ();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		DeactivateJoystick ();
	}

	public void DeactivateJoystick()
	{
		isDragging = false;
		//Leave Joystick visible, change Background colors
		if (null != Animator) 
		{
			Animator.SetBool ("Inactive", true);
		}
		
		if (null != Animator) 
		{
			Animator.SetBool ("Active", false);
		}

		//Reset Axis values on PointerUp
		SyncVirtualAxis( Joystick.transform, Joystick.transform );
	}
}
