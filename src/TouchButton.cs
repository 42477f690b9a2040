/*
 * Maps a UI press to a named virtual button. IsDown stays true from pointer down until pointer up.
 * It also drives the optional Animator's "Pressed" and "Normal" bools.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TouchButton : MonoBehaviourExt, IPointerDownHandler, IPointerUpHandler
{
	public string NameAction;
	protected Animator Animator;
	protected VirtualButton vButton;

	public void Awake()
	{
		Animator = GetComponent<Animator> ();
		if (null != Animator) 
		{
			Animator.SetBool ("Normal", true);
		}

		// With no action name, no virtual button is registered and the button only animates.
		if ( !string.IsNullOrEmpty(NameAction) ) 
		{
			vButton = VirtualInput.RegisterButton (NameAction);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (null != vButton)
			vButton.IsDown = false;
		if (null != Animator) 
		{
			Animator.SetBool ("Pressed", false);
		}
		if (null != Animator) 
		{
			Animator.SetBool ("Normal", true);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (null != vButton)
			vButton.IsDown = true;
		if (null != Animator) 
		{
			Animator.SetBool ("Pressed", true);
		}
		if (null != Animator) 
		{
			Animator.SetBool ("Normal", false);
		}
	}
}
