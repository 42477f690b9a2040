/*
 * Static registry that merges several input sources under one name. A name, lowercased, maps to a
 * handle, which is an index into a list of source lists. Registering appends a source to that
 * name's list. Reading sums the axis sources and clamps the total to [-1,1]. A button read is true
 * if any source is down. The component's Awake registers keyboard and mouse sources for move, look
 * and jump. Touch controls register plain sources and write Value and IsDown directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class VirtualAxis
{
	public float Value;
	/// <summary>
	/// -1 until registration stores the index of the list this source belongs to.
	/// </summary>
	public int Handle = -1;

	public virtual float GetValue()
	{
		return Value;
	}
}

public class VirtualButton
{
	public bool IsDown;
	public int Handle = -1;

	public virtual bool GetIsDown() 
	{
		return IsDown;
	}
}

public class VirtualSystemAxis : VirtualAxis
{
	public string SystemName;

	//Manually setup names
	public VirtualSystemAxis( string systemName )
	{
		SystemName = systemName;
	}

	public override float GetValue() 
	{
		// The raw value is read again on every call and cached in Value.
		Value = Input.GetAxisRaw( SystemName );
		return Value;
	}
}

public class VirtualSystemButton : VirtualButton
{
	public string SystemName;

	public VirtualSystemButton( string systemName )
	{
		SystemName = systemName;
	}

	public override bool GetIsDown() 
	{
		// GetButtonDown is true only in the frame the button was pressed, not while it is held.
		IsDown = Input.GetButtonDown( SystemName );
		return IsDown;
	}
}

public class VirtualKeyCodeButton : VirtualButton
{
	public KeyCode SystemCode;

	public VirtualKeyCodeButton( KeyCode keyCode )
	{
		SystemCode = keyCode;
	}

	public override bool GetIsDown() 
	{
		IsDown = Input.GetKeyDown( SystemCode );
		return IsDown;
	}
}

public class VirtualInput : MonoBehaviourExt
{
	protected VirtualSystemAxis MoveH;
	protected VirtualSystemAxis MoveV;

	protected VirtualSystemAxis LookH;
	protected VirtualSystemAxis LookV;

	protected VirtualSystemButton Jump;

	/// <summary>
	/// These are static, so registrations are shared across instances and scenes. Handles are never
	/// removed, so a handle stays valid once given out.
	/// </summary>
	private static List<List<VirtualAxis>> VirtualAxes = new List<List<VirtualAxis>>();
	private static Dictionary<string, int> VirtualAxesHandles = new Dictionary<string, int>();

	private static List<List<VirtualButton>> VirtualButtons = new List<List<VirtualButton>>();
	private static Dictionary<string, int> VirtualButtonHandles = new Dictionary<string, int>();
	private static Dictionary<KeyCode, int> VirtualKeyCodeHandles = new Dictionary<KeyCode, int>();

	public void Awake()
	{
		RegisterSystemInput ();
	}

	public void RegisterSystemInput()
	{
		MoveH = (VirtualSystemAxis)RegisterAxis ("MoveHorizontal", new VirtualSystemAxis ("Horizontal"));
		MoveV = (VirtualSystemAxis)RegisterAxis ("MoveVertical", new VirtualSystemAxis ("Vertical"));

		LookH = (VirtualSystemAxis)RegisterAxis ("LookHorizontal", new VirtualSystemAxis ("Mouse X"));
		LookV = (VirtualSystemAxis)RegisterAxis ("LookVertical", new VirtualSystemAxis ("Mouse Y"));

		Jump = (VirtualSystemButton)RegisterButton( "Jump", new VirtualSystemButton("Jump") );
	}

	public void UnregisterSystemInput()
	{
		UnregisterAxis (MoveH);
		MoveH = null;

		UnregisterAxis(MoveV);
		MoveV = null;

		UnregisterAxis(LookH);
		LookH = null;

		UnregisterAxis(LookV);
		LookV = null;

		UnregisterButton (Jump);
		Jump = null;
	}

	/// <summary>
	/// true removes the keyboard and mouse sources; false registers new source objects for them
	/// when they are off.
	/// </summary>
	public void SetDisableSystemInput( bool value )
	{
		// A null MoveH means the sources are currently unregistered, so re-enabling does not
		// register them twice.
		if(!value && null == MoveH)
			RegisterSystemInput ();
		if (value)
			UnregisterSystemInput ();
	}

	public static void UnregisterAxis(VirtualAxis axis)
	{
		// Only the source is removed. Its name keeps its handle, and later registrations reuse it.
		VirtualAxes [axis.Handle].Remove (axis);
	}

	public static VirtualAxis RegisterAxis( string name )
	{
		return RegisterAxis( name, new VirtualAxis() );
	}

	public static VirtualAxis RegisterAxis( string name, VirtualAxis axis )
	{
		// Names are lowercased, so "Jump" and "jump" share one handle.
		name = name.ToLower ();

		List<VirtualAxis> axisList = null;
		if ( !VirtualAxesHandles.ContainsKey (name) ) 
		{
			axisList = new List<VirtualAxis> ();
			axis.Handle = VirtualAxes.Count;
			VirtualAxes.Add (axisList);
			VirtualAxesHandles.Add(name, axis.Handle);
		} 
		else 
		{
			axis.Handle = VirtualAxesHandles[name];
			axisList = VirtualAxes [axis.Handle];
		}

		axisList.Add (axis);

		return axis;
	}

	/// <summary>
	/// An unknown name gets a new empty list. Reading before any registration returns 0, and a
	/// later RegisterAxis joins the same handle.
	/// </summary>
	public static int GetAxisHandle( string name )
	{
		name = name.ToLower ();
		if( !VirtualAxesHandles.ContainsKey(name) )
		{
			VirtualAxes.Add( new List<VirtualAxis>() );
			VirtualAxesHandles.Add(name, VirtualAxes.Count-1);
		}

		return VirtualAxesHandles[name];
	}

	public static float GetAxisValue( string name )
	{
		int handle = GetAxisHandle (name);
		if (handle < 0) 
		{
			return 0;
		}

		return GetAxisValue (handle);
	}

	public static float GetAxisValue( int handle )
	{
		List<VirtualAxis> axes = VirtualAxes [handle];

		if (axes.Count == 0)
			return 0;

		float axisValue = 0;
		foreach (VirtualAxis axis in axes) 
		{
			float value = axis.GetValue ();
			if (value != 0)
				axisValue += value;
		}

		// A keyboard value of 1 plus a joystick value of 0.6 sums to 1.6 and is returned as 1.
		if( axisValue > 1 )
			return 1;
		if( axisValue < -1 )
			return -1;
		return axisValue;
	}

	public static void UnregisterButton(VirtualButton button)
	{
		VirtualButtons [button.Handle].Remove (button);
	}

	public static VirtualButton RegisterButton( string name )
	{
		return RegisterButton( name, new VirtualButton() );
	}

	public static VirtualButton RegisterButton( string name, VirtualButton button )
	{
		name = name.ToLower ();

		List<VirtualButton> buttonList = null;
		if ( !VirtualButtonHandles.ContainsKey (name) ) 
		{
			buttonList = new List<VirtualButton> ();
			button.Handle = VirtualButtons.Count;
			VirtualButtons.Add (buttonList);
			VirtualButtonHandles.Add(name, button.Handle);
		} 
		else 
		{
			button.Handle = VirtualButtonHandles[name];
			buttonList = VirtualButtons [button.Handle];
		}

		buttonList.Add (button);

		return button;
	}

	/// <summary>
	/// This is keyed by KeyCode only. The first call for a code adds a key button under the given
	/// name, and later calls with that code return the same handle whatever name they pass.
	/// </summary>
	public static int GetButtonHandle( string name, KeyCode code )
	{
		name = name.ToLower ();
		if( !VirtualKeyCodeHandles.ContainsKey(code) )
		{
			VirtualButton virtualButton = RegisterButton(name, new VirtualKeyCodeButton(code) );
			VirtualKeyCodeHandles.Add(code, virtualButton.Handle);
		}

		return VirtualKeyCodeHandles[code];
	}

	public static int GetButtonHandle( string name )
	{
		name = name.ToLower ();
		if( !VirtualButtonHandles.ContainsKey(name) )
		{
			VirtualButtons.Add( new List<VirtualButton>() );
			VirtualButtonHandles.Add(name, VirtualButtons.Count-1);
		}

		return VirtualButtonHandles[name];
	}

	public static bool GetButtonDown( string name )
	{
		int handle = GetButtonHandle (name);
		if (handle < 0) 
		{
			return false;
		}

		return GetButtonDown (handle);
	}

	public static bool GetButtonDown( int handle )
	{
		List<VirtualButton> buttons = VirtualButtons [handle];

		if( buttons.Count == 0 )
			return false;

		// The loop returns at the first source that is down, so later sources are not polled and
		// their cached IsDown is not updated on that call.
		foreach (VirtualButton button in buttons) 
		{
			if( button.GetIsDown() )
				return true;
		}

		return false;
	}
}
