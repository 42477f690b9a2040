/*
 * Sets the initial UI state at Start. It selects the startup scene through the toggle group's
 * syncer, shows or hides the settings menu toggle, and switches touch controls on by default only
 * on mobile platforms. Each reference is optional and is skipped when unset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SceneStartup : MonoBehaviourExt
{
	public GameObject SceneToggleGroup;
	public SceneType StartupSceneType;

	public bool ShowSettingsMenu;
	public GameObject SettingsToggle;
	public GameObject TouchToggle;
	protected bool EnableTouchControls = Application.isMobilePlatform;

	void Start ()
	{
		if( null != SceneToggleGroup )
		{
			//Select Scene
			SyncToggleToScene syncer = SceneToggleGroup.GetComponent<SyncToggleToScene> ();
			if (null != syncer) 
			{
				//Select Scenes
				syncer.SelectScene ((int)StartupSceneType);
			}
		}

		if( null != SettingsToggle )
		{
			Toggle menuToggle = SettingsToggle.GetComponent<Toggle>();
			menuToggle.isOn = ShowSettingsMenu; //Show or hide settings menu
		}

		if(null != TouchToggle)
		{
			Toggle touchToggle = TouchToggle.GetComponent<Toggle>();
			touchToggle.isOn = EnableTouchControls; //Enable Touch depending on Platform
		}
	}

	/// <summary>
	/// Each value is passed to SelectScene as a position, so the order must match SceneToggles and
	/// the toggle order.
	/// </summary>
	public enum SceneType
	{
		Overhead = 0,
		Sidescrolling = 1,
		ThirdPerson = 2,
		FirstPerson = 3,
	}
}
