/*
 * Tests VirtualInput and the touch controls that feed it. Each touch control is built inactive,
 * given its axis and action names, then switched on. The tests call its pointer handlers directly
 * in the order an event system sends them (down, potential drag, begin drag, drags, up, end drag)
 * and read the merged axes and buttons back through VirtualInput's static lookups. The tests
 * register and read axis and button names in different letter cases, so lookups ignore case. The
 * dash test drives a whole character through SceneTest's Step and checks its speed and the dash
 * meter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class InputTests : SceneTest
{
	[Fact]
	public void J1_VirtualInputMergesKeyboardWithTouchByName()
	{
		// A touch axis of 0.5 and the D key under the same name give 1 together, not 1.5. With
		// system input off, only the touch value of 0.5 is left.
		VirtualAxis touch = VirtualInput.RegisterAxis("movehorizontal");
		touch.Value = 0.5f;
		Key(KeyCode.D, true);
		Host.Step();

		Assert.Equal(1f, VirtualInput.GetAxisValue("MoveHorizontal"));
		VirtualInputComponent.SetDisableSystemInput(true);
		Assert.Equal(0.5f, VirtualInput.GetAxisValue("MoveHorizontal"));
		VirtualInputComponent.SetDisableSystemInput(false);
		Assert.Equal(1f, VirtualInput.GetAxisValue("MoveHorizontal"));

		// Unregistering keeps this touch axis out of later tests.
		VirtualInput.UnregisterAxis(touch);
	}

	static TouchJoystick Joystick(string nameYAxis = "MoveVertical", bool background = true)
	{
		var go = new GameObject("TouchJoystick", typeof(RectTransform));
		((RectTransform)go.transform).sizeDelta = new Vector2(1000, 1000);
		// The names and parts are set while the object is inactive, so they are in place when
		// activation brings the joystick up.
		go.SetActive(false);
		var stick = go.AddComponent<TouchJoystick>();
		stick.NameXAxis = "MoveHorizontal";
		stick.NameYAxis = nameYAxis;
		stick.NameAction = "Jump";
		// Without a background the joystick has only its knob.
		if (background)
			stick.Background = new GameObject("Background", typeof(RectTransform));
		stick.Joystick = new GameObject("Knob", typeof(RectTransform));
		go.SetActive(true);
		return stick;
	}

	static PointerEventData At(float x, float y)
	{
		return new PointerEventData { position = new Vector2(x, y) };
	}

	static void Press(TouchJoystick stick, float x, float y)
	{
		// Pointer down comes before the potential-drag call, in the order the event system uses.
		stick.OnPointerDown(At(x, y));
		stick.OnInitializePotentialDrag(At(x, y));
	}

	static Vector2 Axes()
	{
		return new Vector2(VirtualInput.GetAxisValue("MoveHorizontal"), VirtualInput.GetAxisValue("MoveVertical"));
	}

	[Fact]
	public void J2_TouchJoystickDragSetsAxesAndTapPressesItsButtonOnce()
	{
		TouchJoystick stick = Joystick();
		// The background jumps to the press point. A 50-pixel drag to the right then reads 0.5, so
		// 100 pixels is full travel.
		Press(stick, 100, 100);
		Assert.Equal(new Vector3(100, 100, 0), stick.Background.transform.position);
		stick.OnBeginDrag(At(150, 100));
		Assert.Equal(new Vector2(0.5f, 0), Axes());
		// An offset of (120, 160) is 200 long, so it is scaled back to unit length: (0.6, 0.8).
		stick.OnDrag(At(220, 260));
		Assert.Equal(new Vector2(0.6f, 0.8f), Axes());
		stick.OnPointerUp(At(220, 260));
		stick.OnEndDrag(At(220, 260));
		Assert.Equal(Vector2.zero, Axes());

		// A tap with no drag presses Jump: over four steps GetButtonDown is true exactly once.
		Press(stick, 0, 0);
		stick.OnPointerUp(At(0, 0));
		stick.OnPointerClick(At(0, 0));
		int presses = 0;
		for (int frame = 0; frame < 4; ++frame)
		{
			Host.Step();
			presses += VirtualInput.GetButtonDown("jump") ? 1 : 0;
		}
		Assert.Equal(1, presses);

		// A horizontal-only stick, with no Y axis name, and a knob without a background.
		TouchJoystick horizontal = Joystick(null);
		horizontal.LockYAxis = true;
		Press(horizontal, 100, 100);
		horizontal.OnBeginDrag(At(150, 100));
		Assert.Equal(new Vector2(0.5f, 0), Axes());
		horizontal.OnPointerUp(At(150, 100));
		Assert.Equal(Vector2.zero, Axes());
		// With no background, the knob follows the pointer to (160, 100).
		TouchJoystick knobOnly = Joystick(background: false);
		Press(knobOnly, 100, 100);
		knobOnly.OnBeginDrag(At(150, 100));
		knobOnly.OnDrag(At(160, 100));
		Assert.Equal(new Vector3(160, 100, 0), knobOnly.Joystick.transform.position);
	}

	[Fact]
	public void TouchJoystickBackgroundTrailsWithinRecenterDistance()
	{
		TouchJoystick stick = Joystick();
		Press(stick, 100, 0);
		// A drag 150 pixels out pulls the background along to 150, keeping the pointer 100 away.
		// The next drag is at (50, -30) from it, inside that distance, so the background stays and
		// the axes read (0.5, -0.3).
		stick.OnBeginDrag(At(250, 0));
		Assert.Equal(new Vector3(150, 0, 0), stick.Background.transform.position);
		stick.OnDrag(At(200, -30));
		Assert.Equal(new Vector3(150, 0, 0), stick.Background.transform.position);
		Assert.Equal(new Vector2(0.5f, -0.3f), Axes());
		stick.OnPointerUp(At(200, -30));
		stick.OnEndDrag(At(200, -30));
	}

	[Fact]
	public void J3_TouchButtonIsDownWhileHeld()
	{
		var go = new GameObject("TouchButton");
		go.SetActive(false);
		var button = go.AddComponent<TouchButton>();
		button.NameAction = "Fire";
		go.SetActive(true);

		// The button reads down from press to release, with no Step in between.
		button.OnPointerDown(At(0, 0));
		Assert.True(VirtualInput.GetButtonDown("fire"));
		button.OnPointerUp(At(0, 0));
		Assert.False(VirtualInput.GetButtonDown("fire"));

		// A button with no action name still presses and releases.
		var unnamed = go.AddComponent<TouchButton>();
		unnamed.OnPointerDown(At(0, 0));
		unnamed.OnPointerUp(At(0, 0));
	}

	void PressDashCombo(PlayerBaseController player, int gapFrames)
	{
		// Two LeftControl taps of one step each, with gapFrames idle steps between them; the
		// caller checks the result.
		Key(KeyCode.LeftControl, true);
		Step(player);
		Key(KeyCode.LeftControl, false);
		Step(player, gapFrames);
		Key(KeyCode.LeftControl, true);
		Step(player);
		Key(KeyCode.LeftControl, false);
	}

	[Fact]
	public void J4_DashComboDashesOnTheGroundOnlyAndRecharges()
	{
		var player = Character<Player1stPersonController>(Vector3.zero);
		Rigidbody body = player.GetComponent<Rigidbody>();
		Key(KeyCode.W, true);
		// Five steps of W reach a walk of 5 along z.
		Step(player, 5);

		// Too slow: more than MaxDelay (0.3 s) between the presses.
		PressDashCombo(player, 20);
		Step(player, 3);
		Assert.Equal("100%", player.DashText.text);
		Assert.Equal(5f, body.velocity.z, 3);

		// In the air.
		Key(KeyCode.Space, true);
		Step(player, 5);
		Key(KeyCode.Space, false);
		// One step between the taps is quick enough, yet in the air the combo leaves the meter
		// full; the 60 steps after let the player land.
		PressDashCombo(player, 1);
		Assert.Equal("100%", player.DashText.text);
		Step(player, 60);

		// On the ground the combo dashes at 30 along z and empties the meter. 175 steps later the
		// walk is back at 5 and the meter is full.
		PressDashCombo(player, 1);
		Step(player, 3);
		Assert.Equal(30f, body.velocity.z, 3);
		Assert.Equal("0%", player.DashText.text);
		Assert.Equal(0f, player.DashSlider.value);

		Step(player, 175);
		Assert.Equal(5f, body.velocity.z, 3);
		Assert.Equal("100%", player.DashText.text);
	}
}
