/*
 * Tests the scene-switching, startup, camera-follow and UV-scroll scripts. A shared helper builds
 * a toggle group of four toggles and four SceneInfo entries. Each entry is a scene object, a
 * first-person character and a touch-controls object, and the helper hands them to
 * SyncToggleToScene before switching it on. Picking an entry, by index or by turning its toggle
 * on, must leave only that entry's three objects active. Once input is enabled, only that entry's
 * character may take input. The startup test wires toggles to listeners and runs one step.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SceneTests : SceneTest
{
	/// <summary>
	/// Filled by SceneToggles and read by the assertions; entry i goes with toggle i.
	/// </summary>
	readonly SceneInfo[] entries = new SceneInfo[4];

	/// <summary>
	/// The scene toggle group: four toggles, the first on, paired with four entries, each with its
	/// own character (input off, as a scene starts it).
	/// </summary>
	SyncToggleToScene SceneToggles()
	{
		var go = new GameObject("SceneToggles", typeof(ToggleGroup));
		// The object stays inactive until the entries are assigned, so the sync sees them when it
		// comes up.
		go.SetActive(false);
		var sync = go.AddComponent<SyncToggleToScene>();
		for (int idx = 0; idx < entries.Length; ++idx)
		{
			var toggle = Ui<Toggle>("Toggle" + idx);
			toggle.transform.SetParent(go.transform);
			toggle.group = go.GetComponent<ToggleGroup>();
			// Only the first toggle starts on.
			toggle.isOn = idx == 0;
			var character = new GameObject("Player" + idx, typeof(Rigidbody), typeof(Animator));
			character.AddComponent<Player1stPersonController>();
			entries[idx] = new SceneInfo { Scene = new GameObject("Scene" + idx), Character = character, TouchControls = new GameObject("Touch" + idx) };
		}
		sync.SceneToggles = entries;
		go.SetActive(true);
		return sync;
	}

	void AssertShown(int shown)
	{
		for (int idx = 0; idx < entries.Length; ++idx)
		{
			Assert.Equal(idx == shown, entries[idx].Scene.activeSelf);
			Assert.Equal(idx == shown, entries[idx].Character.activeSelf);
			Assert.Equal(idx == shown, entries[idx].TouchControls.activeSelf);
		}
	}

	static PlayerBaseController Player(SceneInfo entry)
	{
		return entry.Character.GetComponent<PlayerBaseController>();
	}

	[Fact]
	public void J12_SceneTogglesShowOnlyThePickedEntryAndTurnItsInputOn()
	{
		SyncToggleToScene sync = SceneToggles();
		AssertShown(0);
		sync.SelectScene(2);
		AssertShown(2);
		// Enabling input reaches only the shown character; the hidden ones stay disabled.
		sync.SetDisableInput(false);
		for (int idx = 0; idx < entries.Length; ++idx)
			Assert.Equal(idx != 2, Player(entries[idx]).IsInputDisabled);

		// Turning toggle 1 on through the group shows entry 1.
		sync.GetComponentsInChildren<Toggle>()[1].isOn = true;
		AssertShown(1);

		entries[1].Character.transform.position = new Vector3(3, 0, 0);
		// ResetPlayerPosition returns the shown character from (3, 0, 0) to the origin.
		sync.ResetPlayerPosition();
		Assert.Equal(Vector3.zero, entries[1].Character.transform.position);
	}

	[Fact]
	public void J13_StartupShowsItsSceneAndSetsTheMenuAndTouchToggles()
	{
		SyncToggleToScene sync = SceneToggles();
		var menu = Ui<Toggle>("SettingsToggle");
		menu.isOn = true;
		// The menu toggle's value goes straight to SetDisableInput, so a closed menu means input
		// on; the touch toggle shows or hides the canvas.
		menu.onValueChanged.AddListener(sync.SetDisableInput);
		var touchCanvas = new GameObject("TouchCanvas");
		var touch = Ui<Toggle>("TouchToggle");
		touch.isOn = true;
		touch.onValueChanged.AddListener(touchCanvas.SetActive);

		var startup = new GameObject("SceneStartup").AddComponent<SceneStartup>();
		startup.SceneToggleGroup = sync.gameObject;
		startup.StartupSceneType = SceneStartup.SceneType.ThirdPerson;
		startup.ShowSettingsMenu = false;
		startup.SettingsToggle = menu.gameObject;
		startup.TouchToggle = touch.gameObject;
		// One step lets SceneStartup run. ThirdPerson shows entry 2. ShowSettingsMenu false turns
		// the menu toggle off, and its listener turns input on for that character. The touch
		// toggle goes off, and its canvas with it.
		Host.Step();

		AssertShown(2);
		Assert.False(menu.isOn);
		Assert.False(Player(entries[2]).IsInputDisabled);
		Assert.False(touch.isOn);
		Assert.False(touchCanvas.activeSelf);
	}

	[Fact]
	public void J14_CameraFollowClosesTenPercentOfTheGapAStepAndStopsWithoutATarget()
	{
		var target = new GameObject("Target");
		target.transform.position = new Vector3(10, 0, 0);
		var follow = new GameObject("Camera").AddComponent<Footsteps.CameraFollow>();
		// As the scene's serialized field sets it.
		typeof(Footsteps.CameraFollow).GetField("target", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(follow, target.transform);
		var lone = new GameObject("Lone").AddComponent<Footsteps.CameraFollow>();

		// Each step closes 10% of the gap: 10 → 1, then 1 + 0.9 = 1.9. The camera without a target
		// turns itself off.
		Host.Step();
		Assert.Equal(new Vector3(1, 0, 0), follow.transform.position);
		Host.Step();
		Assert.Equal(new Vector3(1.9f, 0, 0), follow.transform.position);
		Assert.False(lone.enabled);
	}

	[Fact]
	public void J15_ScrollUVOffsetIsTheFractionOfSpeedTimesPhasePlusTime()
	{
		var go = new GameObject("Water", typeof(Renderer));
		var scroll = go.AddComponent<ScrollUV>();
		scroll.PhaseOffset = 2;
		scroll.ScrollSpeed = new Vector2(0.1f, -0.5f);
		for (int frame = 0; frame < 10; ++frame)
			Host.Step();
		// 0.1 × 2.2 = 0.22, and -0.5 × 2.2 = -1.1 keeps only -0.1, so both fit a time of 0.2 after
		// ten steps, with the fraction keeping its sign.
		Assert.Equal(new Vector2(0.22f, -0.1f), go.GetComponent<Renderer>().material.mainTextureOffset);
	}
}
