using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// VirtualInput's registries and the stand-in's clock are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a new scene holding a VirtualInput, as the demo's scene does, and a ground.
/// </summary>
public abstract class SceneTest : IDisposable
{
	protected readonly VirtualInput VirtualInputComponent;
	protected readonly GameObject Ground;

	protected SceneTest()
	{
		Host.Reset();
		VirtualInputComponent = new GameObject("VirtualInput", typeof(VirtualInput)).GetComponent<VirtualInput>();
		Ground = new GameObject("Ground", typeof(BoxCollider), typeof(BoxCollider2D));
	}

	public void Dispose()
	{
		// Drops this scene's keyboard and mouse sources from the static registries.
		VirtualInputComponent.SetDisableSystemInput(true);
	}

	protected static T Ui<T>(string name) where T : Component
	{
		return new GameObject(name, typeof(T)).GetComponent<T>();
	}

	/// <summary>
	/// A character as a scene holds it: its body and collider, a KeyComboController with a Dash
	/// combo of LeftControl twice and a model child with an Animator, then the controller, active
	/// and with its input on.
	/// </summary>
	protected static T Character<T>(Vector3 position) where T : PlayerBaseController
	{
		GameObject go = typeof(T) == typeof(PlayerPlatform2dController)
			? new GameObject("Player", typeof(Rigidbody2D), typeof(BoxCollider2D))
			: new GameObject("Player", typeof(Rigidbody), typeof(BoxCollider));
		go.transform.position = position;
		go.AddComponent<KeyComboController>().Combos = new[] {
			new KeyComboAction { Action = "Dash", Keys = new[] { KeyCode.LeftControl, KeyCode.LeftControl } } };
		new GameObject("Model", typeof(Animator)).transform.SetParent(go.transform);

		T player = go.AddComponent<T>();
		player.CameraTransform = new GameObject("Camera", typeof(Camera)).transform;
		player.DashSlider = Ui<Slider>("DashSlider");
		player.DashText = Ui<Text>("DashText");
		player.GroundStateText = Ui<Text>("GroundState");
		player.JumpStateText = Ui<Text>("JumpState");
		player.AttachStateText = Ui<Text>("AttachState");
		player.IsActive = true;
		player.SetInputDisabled(false);
		return player;
	}

	/// <summary>
	/// Frames of the engine; a character at or below y = 0 is kept on the ground and sent an
	/// upward contact, as the engine's physics would; touching sends what else it touches.
	/// </summary>
	protected void Step(PlayerBaseController player, int frames = 1, Action touching = null)
	{
		for (int frame = 0; frame < frames; ++frame)
			Host.Step(() =>
			{
				StandOnGround(player);
				touching?.Invoke();
			});
	}

	void StandOnGround(PlayerBaseController player)
	{
		Vector3 position = player.transform.position;
		if (position.y > 0)
			return;
		player.transform.position = new Vector3(position.x, 0, position.z);

		Rigidbody body = player.GetComponent<Rigidbody>();
		if (body != null)
		{
			body.velocity.y = Math.Max(body.velocity.y, 0);
			player.gameObject.SendMessage("OnCollisionStay", new Collision(Ground.GetComponent<BoxCollider>(), new ContactPoint(Vector3.up)));
		}
		else
		{
			Rigidbody2D body2D = player.GetComponent<Rigidbody2D>();
			body2D.velocity.y = Math.Max(body2D.velocity.y, 0);
			player.gameObject.SendMessage("OnCollisionStay2D", new Collision2D(Ground.GetComponent<BoxCollider2D>(), new ContactPoint2D(Vector2.up)));
		}
	}

	protected static void Key(KeyCode key, bool held)
	{
		UnityEngine.Input.SetKey(key, held);
	}
}
