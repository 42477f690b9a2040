/*
 * Pairs each toggle in this object's ToggleGroup with a SceneInfo by position. The n-th matching
 * child toggle drives SceneToggles[n]. Switching toggles activates or deactivates that entry's
 * scene, character and touch controls together. SceneToggles needs at least as many entries as
 * there are matching toggles, or the indexing goes past its end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[System.Serializable]
public class SceneInfo
{
	public GameObject Scene;
	public GameObject Character;
	public GameObject TouchControls;
}

[RequireComponent(typeof(ToggleGroup))]
public class SyncToggleToScene : MonoBehaviour
{
	public SceneInfo[] SceneToggles;
	protected List<Toggle> Toggles = new List<Toggle>();

	void Awake()
	{
		ToggleGroup group = GetComponent<ToggleGroup> ();

		//Retrieve and add events
		Toggle[] toggles = GetComponentsInChildren<Toggle>();
		foreach( Toggle toggle in toggles )
		{
			// Toggles under this object that belong to another group are ignored and get no entry.
			if( group == toggle.group )
			{
				Toggles.Add(toggle);
				// The handler reads every toggle again, so the value passed in does not matter.
				toggle.onValueChanged.AddListener( ToggleChanged );
			}
		}

		// This applies the toggles' current states once at startup, before any of them has
		// changed.
		ToggleChanged(true);
	}

	public void SetDisableInput(bool value)
	{
		int idx = 0;
		foreach( Toggle toggle in Toggles )
		{
			// The index advances for every toggle, on or off, to keep the pairing by position.
			SceneInfo info = SceneToggles[idx++];
			if( null != info.Character && toggle.isOn )
			{
				PlayerBaseController baseCtrl = info.Character.GetComponent<PlayerBaseController>();
				if( null != baseCtrl ) 
				{
					baseCtrl.SetInputDisabled( value );
				}
			}
		}
	}

	public void SelectScene( int idx ) 
	{
		int toggleIdx = 0;
		foreach( Toggle toggle in Toggles )
		{
			// Setting isOn can raise onValueChanged and so ToggleChanged. The explicit SetActive
			// calls below give the same result either way.
			toggle.isOn = toggleIdx == idx;
			SceneInfo info = SceneToggles[toggleIdx++];
			if( null != info.Scene )
			{
				info.Scene.SetActive( toggle.isOn );
			}

			if( null != info.Character )
			{
				info.Character.SetActive( toggle.isOn );
			}

			if( null != info.TouchControls )
			{
				info.TouchControls.SetActive( toggle.isOn );
			}
		}
	}

	public void ToggleChanged(bool value)
	{
		int idx = 0;
		foreach( Toggle toggle in Toggles )
		{
			SceneInfo info = SceneToggles[idx++];
			if( null != info.Scene )
			{
				info.Scene.SetActive( toggle.isOn );
			}

			if( null != info.Character )
			{
				info.Character.SetActive( toggle.isOn );
			}

			if( null != info.TouchControls )
			{
				info.TouchControls.SetActive( toggle.isOn );
			}
		}
	}

	/// <summary>
	/// Resets each character whose object is active. After SelectScene that is at most one.
	/// </summary>
	public void ResetPlayerPosition()
	{
		foreach( SceneInfo sceneInfo in SceneToggles )
		{
			//Only reset active character
			if( null != sceneInfo.Character && sceneInfo.Character.activeSelf )
			{
				PlayerBaseController baseCtrl = sceneInfo.Character.GetComponent<PlayerBaseController> ();
				if (null != baseCtrl) 
				{
					baseCtrl.ResetPosition ();
				}
			}
		}
	}
}
