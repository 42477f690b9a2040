/*
 * Tests the four character controllers through SceneTest: each builds a character, drives it with
 * held keys, mouse axes or a touch button over a set number of steps, and checks velocities,
 * camera poses and the state texts. A key stays held across steps until Key(..., false) releases
 * it, so the order of Key and Step calls decides what each frame sees. JumpSpeed is the square
 * root of 2 × 40 × 4, about 17.89, the launch speed that climbs 4 units against a pull of 40. The
 * tests compare vertical velocity with it to tell whether a jump fired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class CharacterTests : SceneTest
{
	static readonly float JumpSpeed = (float)Math.Sqrt(2 * 40 * 4);

	[Fact]
	public void J5_FirstPersonLooksWalksRunsAndJumps()
	{
		var player = Character<Player1stPersonController>(Vector3.zero);
		Rigidbody body = player.GetComponent<Rigidbody>();
		UnityEngine.Input.SetAxis("Mouse X", 1);
		UnityEngine.Input.SetAxis("Mouse Y", 1);
		// Six steps with both mouse axes at 1 turn the camera. The expected forward of (0.5,
		// 0.866, 0) is a 90° yaw onto +x tipped up by 60°, since cos 60° = 0.5 and sin 60° ≈
		// 0.866.
		Step(player, 6);
		UnityEngine.Input.SetAxis("Mouse X", 0);
		UnityEngine.Input.SetAxis("Mouse Y", 0);
		// Yaw 90, pitch clamped to 60.
		Assert.Equal(new Vector3(0.5f, (float)Math.Sqrt(0.75), 0), player.CameraTransform.localRotation * Vector3.forward);

		Key(KeyCode.W, true);
		Step(player, 2);
		// With the yaw at 90°, W walks along +x at 5, and adding LeftShift gives 15.
		Assert.Equal(new Vector3(5, 0, 0), body.velocity);
		Key(KeyCode.LeftShift, true);
		Step(player, 2);
		Assert.Equal(new Vector3(15, 0, 0), body.velocity);
		Key(KeyCode.W, false);
		Key(KeyCode.LeftShift, false);
		Step(player, 2);

		Key(KeyCode.Space, true);
		Step(player);
		// One step after Space, the vertical velocity equals JumpSpeed to three places.
		Assert.Equal(JumpSpeed, body.velocity.y, 3);
		var states = new List<string> { player.JumpStateText.text };
		// Only changes of the text are recorded, so the list holds each jump state once, in the
		// order they follow over 100 steps.
		for (int frame = 0; frame < 100; ++frame)
		{
			Step(player);
			if (states[states.Count - 1] != player.JumpStateText.text)
				states.Add(player.JumpStateText.text);
		}
		Assert.Equal(new[] { "Jump: TakeOff", "Jump: MidAir", "Jump: Landing", "Jump: None" }, states);
	}

	[Fact]
	public void DoubleJumpNeedsTheButtonReleasedAndTheDelayPassed()
	{
		var player = Character<Player1stPersonController>(Vector3.zero);
		Rigidbody body = player.GetComponent<Rigidbody>();
		var go = new GameObject("TouchJump");
		go.SetActive(false);
		var jump = go.AddComponent<TouchButton>();
		jump.NameAction = "Jump";
		go.SetActive(true);
		Step(player);

		// Held down: a touch button reads down on every step, so no release is seen.
		jump.OnPointerDown(null);
		Step(player, 20);
		// After 20 held steps the upward speed is far under JumpSpeed, so holding the button fired
		// no fresh jump.
		Assert.True(body.velocity.y < JumpSpeed - 10);
		jump.OnPointerUp(null);
		Step(player);
		jump.OnPointerDown(null);
		Step(player);
		jump.OnPointerUp(null);
		// A release and then a new press lift the speed above JumpSpeed again.
		Assert.True(body.velocity.y > JumpSpeed);

		// Within DoubleJumpDelay of MidAir, and once the double jump is spent, a press does nothing.
		Step(player, 100);
		// Trace: Space starts a jump. The press five steps later is too soon and leaves the speed
		// under JumpSpeed - 4. The press ten steps after that lifts it above JumpSpeed. The press
		// five steps later again finds nothing left.
		Key(KeyCode.Space, true);
		Step(player);
		Key(KeyCode.Space, false);
		Step(player, 5);
		Key(KeyCode.Space, true);
		Step(player);
		Key(KeyCode.Space, false);
		Assert.True(body.velocity.y < JumpSpeed - 4);
		Step(player, 10);
		Key(KeyCode.Space, true);
		Step(player);
		Key(KeyCode.Space, false);
		Assert.True(body.velocity.y > JumpSpeed);
		Step(player, 5);
		Key(KeyCode.Space, true);
		Step(player);
		Assert.True(body.velocity.y < JumpSpeed);
	}

	[Fact]
	public void KnockbackBlocksTheJumpUntilItEnds()
	{
		var player = Character<Player1stPersonController>(Vector3.zero);
		Rigidbody body = player.GetComponent<Rigidbody>();
		Step(player);
		// While the 0.3 knockback lasts, Space leaves the vertical velocity at 0. After 15 more
		// steps the same key launches at JumpSpeed.
		player.ApplyKnockback(0.3f);
		Key(KeyCode.Space, true);
		Step(player);
		Assert.Equal(0f, body.velocity.y);
		Key(KeyCode.Space, false);
		Step(player, 15);
		Key(KeyCode.Space, true);
		Step(player);
		Assert.Equal(JumpSpeed, body.velocity.y, 3);
	}

	[Fact]
	public void OnlyAnUpwardContactGrounds()
	{
		// Starting at y = 10 keeps StandOnGround from sending its own upward contact, so only the
		// contacts sent here reach the player.
		var player = Character<Player1stPersonController>(new Vector3(0, 10, 0));
		Collider wall = Ground.GetComponent<BoxCollider>();
		Host.Step(() => player.gameObject.SendMessage("OnCollisionStay", new Collision(wall, new ContactPoint(Vector3.right))));
		Host.Step();
		Assert.Equal("Grounded: False", player.GroundStateText.text);
		// A contact with normal +x leaves the player airborne and falling, at -1.6 after two
		// steps, which is 0.8 per step.
		Assert.Equal(-1.6f, player.GetComponent<Rigidbody>().velocity.y, 3);
		// A normal of (0.3, 0.95, 0), tilted but mostly upward, does ground the player.
		Host.Step(() => player.gameObject.SendMessage("OnCollisionStay", new Collision(wall, new ContactPoint(new Vector3(0.3f, 0.95f, 0)))));
		Host.Step();
		Assert.Equal("Grounded: True", player.GroundStateText.text);
	}

	[Fact]
	public void J6_ThirdPersonCameraSwapsShoulderOnE()
	{
		var player = Character<Player3rdPersonController>(Vector3.zero);
		// The offset becomes the camera's local position, and the camera looks back along (-1, -2,
		// 5) toward the player's origin.
		player.CameraOffset = new Vector3(1, 2, -5);
		Step(player);
		Assert.Equal(new Vector3(1, 2, -5), player.CameraTransform.localPosition);
		Vector3 toPlayer = new Vector3(-1, -2, 5);
		toPlayer.Normalize();
		Assert.Equal(toPlayer, player.CameraTransform.localRotation * Vector3.forward);

		// Two steps after E, the camera's x flips sign: (1, 2, -5) becomes (-1, 2, -5).
		Key(KeyCode.E, true);
		Step(player, 2);
		Assert.Equal(new Vector3(-1, 2, -5), player.CameraTransform.localPosition);
	}

	[Fact]
	public void J7_OverheadTurnsByMaxRotationChangeAndStandsWhileTurning()
	{
		var player = Character<PlayerIsometricController>(Vector3.zero);
		Rigidbody body = player.GetComponent<Rigidbody>();
		player.CameraOffset = new Vector3(0, 10, -10);
		// D asks to face +x. At 10° a step the body has turned 50° after five steps. With
		// MoveWhileRotating off it has not moved, and the camera stays at the body's position plus
		// the offset.
		player.MoveWhileRotating = false;
		Key(KeyCode.D, true);
		Step(player, 5);
		Assert.Equal(50f, player.transform.rotation.eulerAngles.y, 2);
		Assert.Equal(Vector3.zero, body.velocity);
		Assert.Equal(player.transform.position + new Vector3(0, 10, -10), player.CameraTransform.position);

		// Ten more steps reach the 90° target, where turning stops and the walk at 5 along x
		// begins.
		Step(player, 10);
		Assert.Equal(90f, player.transform.rotation.eulerAngles.y, 2);
		Assert.Equal(new Vector3(5, 0, 0), body.velocity);
	}

	[Fact]
	public void J8_SideScrollerMovesOnXFacesItsMotionAndJumps()
	{
		var player = Character<PlayerPlatform2dController>(Vector3.zero);
		Rigidbody2D body = player.GetComponent<Rigidbody2D>();
		Transform model = player.GetComponentsInChildren<Animator>()[0].transform;
		// W is held too, yet the body moves only on x at 5 and stays at z = 0, and its model child
		// turns to face +x.
		Key(KeyCode.D, true);
		Key(KeyCode.W, true);
		Step(player, 12);
		Assert.Equal(new Vector2(5, 0), body.velocity);
		Assert.Equal(0f, player.transform.position.z);
		Assert.True((model.rotation * Vector3.forward).x > 0.99f);

		Key(KeyCode.Space, true);
		Step(player);
		Assert.Equal(JumpSpeed, body.velocity.y, 3);
		// One more step takes 0.8 off the vertical speed.
		Step(player);
		Assert.Equal(JumpSpeed - 0.8f, body.velocity.y, 3);
	}
}
