/*
 * Builds four demo scenes, one per SceneType, each with a character, a climbable path, touch
 * controls and a scene toggle, then drives them from standard input one line at a time. Each line
 * names the keys held, the mouse axes, a touch point and UI actions. Frame turns that line into
 * stub input and pointer events, and Host.Step then runs one engine frame, with Physics supplying
 * ground contact and path triggers. The pointer fields keep a press or drag alive across frames
 * until a line has no touch token. BuildScene must run before the first Host.Step, which runs the
 * Start of every script on an active object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for the demo scene: builds it as the scene holds it, then runs one frame for
/// each line of standard input and prints what the active character does. See README.md.
/// </summary>
static class Program
{
	/// <summary>
	/// These are screen rects given as centre and size. A point hits a rect when each coordinate is
	/// within half the size of the centre, so the joystick takes x and y from 0 to 400, and the
	/// dash button takes x from 650 to 750 and y from 50 to 150.
	/// </summary>
	static readonly Vector2 JoystickCentre = new Vector2(200, 200), JoystickSize = new Vector2(400, 400);
	static readonly Vector2 DashButtonCentre = new Vector2(700, 100), DashButtonSize = new Vector2(100, 100);

	/// <summary>
	/// Each array is indexed by a SceneType's int value, as BuildScene fills it.
	/// </summary>
	static readonly SceneInfo[] Scenes = new SceneInfo[4];
	static readonly AttachPath[] Paths = new AttachPath[4];
	static readonly Toggle[] SceneToggles = new Toggle[4];
	/// <summary>
	/// Holds each scene's joystick and then its dash button, in scene order. A press goes to the
	/// last one that contains the point and whose scene's controls are shown.
	/// </summary>
	static readonly List<GameObject> TouchTargets = new List<GameObject>();
	/// <summary>
	/// Ground carries both collider kinds, so Physics can send 3D or 2D contacts from it.
	/// </summary>
	static GameObject Ground, TouchCanvas;
	static SyncToggleToScene Sync;
	static Toggle MenuToggle, TouchToggle;
	static Text DashText, GroundStateText, JumpStateText, AttachStateText;

	// The pointer: the control it pressed, where it is, and whether it has begun a drag.
	static GameObject Pressed;
	static Vector2 PointerPosition;
	static bool Dragging;

	static void Main(string[] args)
	{
		// The first argument names the starting scene, in any case. Without one the scene is
		// FirstPerson, and an unknown name makes Enum.Parse throw.
		BuildScene(args.Length > 0
			? (SceneStartup.SceneType)Enum.Parse(typeof(SceneStartup.SceneType), args[0], true)
			: SceneStartup.SceneType.FirstPerson);
		// Frame 0, before any input: SceneStartup's Start shows the scene and closes the menu.
		Host.Step(Physics);

		// Counts the frames run after frame 0, so the number printed after a line is the total so
		// far: a first line "W *3" prints 3.
		int frame = 0;
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// An empty line gives no tokens and still runs a frame, with every key up and any
			// touch released.
			var tokens = new List<string>(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			int repeat = 1;
			// A last token "*N" runs the rest of the line N times. Every token repeats, so "menu
			// *2" flips the menu toggle twice and leaves it as it was, and "*0" runs no frame but
			// still prints.
			if (tokens.Count > 0 && tokens[tokens.Count - 1].StartsWith("*"))
			{
				repeat = int.Parse(tokens[tokens.Count - 1].Substring(1));
				tokens.RemoveAt(tokens.Count - 1);
			}
			for (int idx = 0; idx < repeat; ++idx, ++frame)
				Frame(tokens);
			// Prints one report per input line, showing the state after that line's last frame.
			Print(frame);
		}
	}

	/// <summary>
	/// The object is active and has no parent, so the component wakes as soon as it is added.
	/// </summary>
	static T Ui<T>(string name) where T : Component
	{
		return new GameObject(name, typeof(T)).GetComponent<T>();
	}

	/// <summary>
	/// An inactive screen-space rect, so that its components' fields are set before their Awake.
	/// </summary>
	static GameObject Rect(string name, Transform parent, Vector2 centre, Vector2 size)
	{
		// Passing RectTransform makes the object's transform a RectTransform. The position is set
		// after parenting, so the centre is a screen position wherever the parent is.
		var go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		go.transform.SetParent(parent);
		go.transform.position = centre;
		((RectTransform)go.transform).sizeDelta = size;
		return go;
	}

	static void BuildScene(SceneStartup.SceneType startupScene)
	{
		// Created first because Host runs scripts in creation order, so in each frame its
		// FixedUpdate and Update run before those of every other script.
		new GameObject("VirtualInput", typeof(VirtualInput));
		// Added while active, so its Awake runs here, before the fields set at the end of
		// BuildScene; its Start waits for the first Host.Step.
		var startup = new GameObject("SceneStartup").AddComponent<SceneStartup>();
		Transform camera = new GameObject("Main Camera", typeof(Camera)).transform;
		Ground = new GameObject("Ground", typeof(BoxCollider), typeof(BoxCollider2D));

		// One slider and four texts are shared by all four controllers. Print reads the texts as
		// they stand after the frame.
		var dashSlider = Ui<Slider>("Dash Slider");
		DashText = Ui<Text>("Dash Text");
		GroundStateText = Ui<Text>("Grounded Text");
		JumpStateText = Ui<Text>("Jump Text");
		AttachStateText = Ui<Text>("Attached Text");

		// Its activeSelf gates every press in Pointer, and the touch toggle sets it.
		TouchCanvas = new GameObject("Touch Canvas");
		var toggleGroup = new GameObject("Scene Toggles", typeof(ToggleGroup));
		// Kept inactive so that SyncToggleToScene, added next, does not wake until its
		// SceneToggles are set and the group is activated after the loop.
		toggleGroup.SetActive(false);
		Sync = toggleGroup.AddComponent<SyncToggleToScene>();

		foreach (SceneStartup.SceneType type in Enum.GetValues(typeof(SceneStartup.SceneType)))
		{
			int idx = (int)type;
			// Only Sidescrolling uses 2D bodies and colliders; the other types use 3D ones.
			bool is2d = type == SceneStartup.SceneType.Sidescrolling;
			var root = new GameObject(type + " Scene");

			// A climbable path, 5 high, standing 5 ahead of the character inside its trigger box.
			var pathObject = new GameObject(type + " Path", is2d ? typeof(BoxCollider2D) : typeof(BoxCollider));
			pathObject.transform.SetParent(root.transform);
			pathObject.transform.position = is2d ? new Vector3(5, 0, 0) : new Vector3(0, 0, 5);
			Paths[idx] = pathObject.AddComponent<AttachPath>();
			// The local points (0,0,0) and (0,5,0) become world space in AttachPath's Start,
			// giving a straight upright path of length 5.
			Paths[idx].PathPoints = new[] { new PathPoint(), new PathPoint { Position = new Vector3(0, 5, 0) } };

			var character = is2d
				? new GameObject(type.ToString(), typeof(Rigidbody2D), typeof(BoxCollider2D))
				: new GameObject(type.ToString(), typeof(Rigidbody), typeof(BoxCollider));
			// Dash is LeftControl pressed twice, the second press within the default MaxDelay of
			// 0.3 s, which is 15 of the stub's 0.02 s steps.
			character.AddComponent<KeyComboController>().Combos = new[] {
				new KeyComboAction { Action = "Dash", Keys = new[] { KeyCode.LeftControl, KeyCode.LeftControl } } };
			// Blank placeholder art: a model with an Animator and no animation controller.
			new GameObject(type + " Model", typeof(Animator)).transform.SetParent(character.transform);
			// Each type gets its own controller and camera offset. FirstPerson, and any type not
			// listed, takes the default case.
			switch (type)
			{
				case SceneStartup.SceneType.Overhead:
					character.AddComponent<PlayerIsometricController>().CameraOffset = new Vector3(0, 10, -10);
					break;
				case SceneStartup.SceneType.Sidescrolling:
					character.AddComponent<PlayerPlatform2dController>().CameraOffset = new Vector3(0, 2, -10);
					break;
				case SceneStartup.SceneType.ThirdPerson:
					character.AddComponent<Player3rdPersonController>().CameraOffset = new Vector3(1, 2, -5);
					break;
				default:
					character.AddComponent<Player1stPersonController>().CameraOffset = new Vector3(0, 1.5f, 0);
					break;
			}
			var player = character.GetComponent<PlayerBaseController>();
			// All four characters are marked active and share one camera. Physics and Print only
			// look at characters whose object is active.
			player.IsActive = true;
			player.CameraTransform = camera;
			player.DashSlider = dashSlider;
			player.DashText = DashText;
			player.GroundStateText = GroundStateText;
			player.JumpStateText = JumpStateText;
			player.AttachStateText = AttachStateText;

			var touchControls = new GameObject(type + " Touch Controls");
			touchControls.transform.SetParent(TouchCanvas.transform);
			// Three nested rects share one centre: the joystick is 400 square, its background 200
			// and its knob 100.
			GameObject stickObject = Rect(type + " Joystick", touchControls.transform, JoystickCentre, JoystickSize);
			var stick = stickObject.AddComponent<TouchJoystick>();
			stick.NameXAxis = "MoveHorizontal";
			stick.NameYAxis = "MoveVertical";
			stick.NameAction = "Jump";
			stick.Background = Rect("Background", stickObject.transform, JoystickCentre, JoystickSize / 2);
			stick.Joystick = Rect("Knob", stickObject.transform, JoystickCentre, JoystickSize / 4);
			// The children are activated before their parent, so activating the joystick
			// afterwards wakes the whole tree once its fields are set.
			stick.Background.SetActive(true);
			stick.Joystick.SetActive(true);
			stickObject.SetActive(true);
			GameObject dashButton = Rect(type + " Dash Button", touchControls.transform, DashButtonCentre, DashButtonSize);
			dashButton.AddComponent<TouchButton>().NameAction = "Dash";
			dashButton.SetActive(true);
			TouchTargets.Add(stickObject);
			TouchTargets.Add(dashButton);

			SceneToggles[idx] = Ui<Toggle>(type + " Toggle");
			SceneToggles[idx].transform.SetParent(toggleGroup.transform);
			SceneToggles[idx].group = toggleGroup.GetComponent<ToggleGroup>();
			// Only the first type's toggle starts on.
			SceneToggles[idx].isOn = idx == 0;
			Scenes[idx] = new SceneInfo { Scene = root, Character = character, TouchControls = touchControls };
		}
		// Sync gets the scene records, and activating the group now wakes it with them in place.
		Sync.SceneToggles = Scenes;
		toggleGroup.SetActive(true);

		// Both toggles start on, and their listeners are added after isOn is set, so that first
		// setting calls neither. Each change to the menu toggle passes the new value to
		// Sync.SetDisableInput.
		MenuToggle = Ui<Toggle>("Settings Menu Toggle");
		MenuToggle.isOn = true;
		MenuToggle.onValueChanged.AddListener(Sync.SetDisableInput);
		TouchToggle = Ui<Toggle>("Touch Controls Toggle");
		TouchToggle.isOn = true;
		// Turning the touch controls off hides TouchCanvas, which also stops new presses in
		// Pointer.
		TouchToggle.onValueChanged.AddListener(TouchCanvas.SetActive);

		// These fields are set after SceneStartup's Awake has run and before its Start, which the
		// first Host.Step runs.
		startup.SceneToggleGroup = toggleGroup;
		startup.StartupSceneType = startupScene;
		startup.ShowSettingsMenu = false;
		startup.SettingsToggle = MenuToggle.gameObject;
		startup.TouchToggle = TouchToggle.gameObject;
	}

	/// <summary>
	/// Parses "x,y" in the invariant culture, so "250.5,180" is (250.5, 180) whatever the system's
	/// decimal sign. Text without a comma throws.
	/// </summary>
	static Vector2 ParsePoint(string text)
	{
		string[] parts = text.Split(',');
		return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Tokens act in order. A KeyCode name, in any case, is held for this frame. IsDefined drops
	/// numbers that name no key, though "32" still holds Space.
	/// </summary>
	static void Frame(List<string> tokens)
	{
		var held = new HashSet<KeyCode>();
		Vector2 mouse = Vector2.zero;
		Vector2? touch = null;
		foreach (string token in tokens)
		{
			if (Enum.TryParse(token, true, out KeyCode key) && Enum.IsDefined(typeof(KeyCode), key))
				held.Add(key);
			else if (token.StartsWith("mouse:"))
				mouse = ParsePoint(token.Substring(6));
			else if (token.StartsWith("touch:"))
				touch = ParsePoint(token.Substring(6));
			else if (token == "menu")
				MenuToggle.isOn = !MenuToggle.isOn;
			else if (token == "touchui")
				TouchToggle.isOn = !TouchToggle.isOn;
			else if (token.StartsWith("scene:"))
				SceneToggles[int.Parse(token.Substring(6))].isOn = true;
			else if (token == "reset")
				Sync.ResetPlayerPosition();
			else
				Console.Error.WriteLine("unknown input: " + token);
		}

		// Every key is set in each frame, so any key not named in this line is released.
		foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
			UnityEngine.Input.SetKey(key, held.Contains(key));
		// The mouse axes fall back to zero in any frame whose line has no mouse token.
		UnityEngine.Input.SetAxis("Mouse X", mouse.x);
		UnityEngine.Input.SetAxis("Mouse Y", mouse.y);
		// Pointer events go out before the step, so scripts see them in this frame's FixedUpdate
		// and Update.
		Pointer(touch);
		Host.Step(Physics);
	}

	/// <summary>
	/// Delivers the event to the pressed control only if one of its components implements T.
	/// Callers use this only while Pressed is set.
	/// </summary>
	static void Send<T>(Action<T> handle)
	{
		T handler = Pressed.GetComponent<T>();
		if (handler != null)
			handle(handler);
	}

	/// <summary>
	/// The event system's part: a press goes to the shown touch control under the pointer, and
	/// the moves and the release go to the control it pressed.
	/// </summary>
	static void Pointer(Vector2? touch)
	{
		// No touch token means a release. Up goes first, then EndDrag if the point moved since the
		// press, or Click if it did not. The event carries the last point, since this line gave
		// none.
		if (touch == null)
		{
			if (Pressed == null)
				return;
			var up = new PointerEventData { position = PointerPosition };
			Send<IPointerUpHandler>(handler => handler.OnPointerUp(up));
			if (Dragging)
				Send<IEndDragHandler>(handler => handler.OnEndDrag(up));
			else
				Send<IPointerClickHandler>(handler => handler.OnPointerClick(up));
			Pressed = null;
			return;
		}

		// For example, touch:200,200 presses the shown joystick. Then touch:250,200 in the next
		// frame sends BeginDrag, touch:300,200 sends Drag, and a line without a touch token sends
		// Up and EndDrag.
		var data = new PointerEventData { position = touch.Value };
		if (Pressed == null)
		{
			// Later matches overwrite earlier ones, so where controls overlap, the last one in
			// TouchTargets is pressed. A miss sends nothing and leaves nothing pressed.
			foreach (GameObject target in TouchTargets)
				if (TouchCanvas.activeSelf && target.transform.parent.gameObject.activeSelf
					&& RectTransformUtility.RectangleContainsScreenPoint((RectTransform)target.transform, touch.Value, null))
					Pressed = target;
			if (Pressed == null)
				return;
			PointerPosition = touch.Value;
			Dragging = false;
			Send<IPointerDownHandler>(handler => handler.OnPointerDown(data));
			Send<IInitializePotentialDragHandler>(handler => handler.OnInitializePotentialDrag(data));
		}
		else if (touch.Value != PointerPosition)
		{
			// A touch within 1e-5 of the last point counts as unmoved and sends nothing. The first
			// move sends BeginDrag, and later moves send Drag.
			PointerPosition = touch.Value;
			if (!Dragging)
				Send<IBeginDragHandler>(handler => handler.OnBeginDrag(data));
			else
				Send<IDragHandler>(handler => handler.OnDrag(data));
			Dragging = true;
		}
	}

	/// <summary>
	/// The host's physics: the ground is y = 0, and a character inside its scene's path trigger box
	/// (2 wide and deep, 5 high) touches the path.
	/// </summary>
	static void Physics()
	{
		// Scenes and Paths share this index, so each character is tested only against its own
		// scene's path.
		for (int idx = 0; idx < Scenes.Length; ++idx)
		{
			GameObject character = Scenes[idx].Character;
			if (!character.activeSelf)
				continue;

			Rigidbody body = character.GetComponent<Rigidbody>();
			Rigidbody2D body2D = character.GetComponent<Rigidbody2D>();
			Vector3 position = character.transform.position;
			// At or below y = 0 the character is put back on the ground and any downward speed is
			// cut to zero. An upward-facing contact is sent in each frame it stays there.
			if (position.y <= 0)
			{
				character.transform.position = new Vector3(position.x, 0, position.z);
				if (body != null)
				{
					body.velocity.y = Math.Max(body.velocity.y, 0);
					character.SendMessage("OnCollisionStay", new Collision(Ground.GetComponent<BoxCollider>(), new ContactPoint(Vector3.up)));
				}
				else
				{
					body2D.velocity.y = Math.Max(body2D.velocity.y, 0);
					character.SendMessage("OnCollisionStay2D", new Collision2D(Ground.GetComponent<BoxCollider2D>(), new ContactPoint2D(Vector2.up)));
				}
			}

			// For example, a 3D character at (0, 2, 4.5) against a path at (0, 0, 5) has offset
			// (0, 2, -0.5). That is inside, so the path gets OnTriggerStay with the character's
			// collider. In 2D the z test is skipped.
			Vector3 offset = character.transform.position - Paths[idx].transform.position;
			if (Math.Abs(offset.x) <= 1 && offset.y >= 0 && offset.y <= 5 && (body == null || Math.Abs(offset.z) <= 1))
			{
				if (body != null)
					Paths[idx].gameObject.SendMessage("OnTriggerStay", character.GetComponent<BoxCollider>());
				else
					Paths[idx].gameObject.SendMessage("OnTriggerStay2D", character.GetComponent<BoxCollider2D>());
			}
		}
	}

	static void Print(int frame)
	{
		foreach (SceneInfo scene in Scenes)
		{
			if (!scene.Character.activeSelf)
				continue;
			Rigidbody body = scene.Character.GetComponent<Rigidbody>();
			// A 2D velocity is widened to a Vector3 with z 0.
			Vector3 velocity = body != null ? body.velocity : (Vector3)scene.Character.GetComponent<Rigidbody2D>().velocity;
			// Each line gives the frame, the name, the position and velocity to two decimals, then
			// the shared texts as they stand.
			Console.WriteLine("{0} {1} pos {2} vel {3} | dash {4} | {5} | {6} | {7}", frame, scene.Character.name,
				scene.Character.transform.position, velocity, DashText.text, GroundStateText.text, JumpStateText.text, AttachStateText.text);
		}
	}
}
