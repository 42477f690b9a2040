using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InputTests : SceneTest
{
	[Fact]
	public void J1_VirtualInputMergesKeyboardWithTouchByName()
	{
		VirtualAxis touch = VirtualInput.RegisterAxis("movehorizontal");
		touch.Value = 0.5f;
		Key(KeyCode.D, true);
		Host.Step();

		Assert.Equal(1f, VirtualInput.GetAxisValue("MoveHorizontal"));
		VirtualInputComponent.SetDisableSystemInput(true);
		Assert.Equal(0.5f, VirtualInput.GetAxisValue("MoveHorizontal"));
		VirtualInputComponent.SetDisableSystemInput(false);
		Assert.Equal(1f, VirtualInput.GetAxisValue("MoveHorizontal"));

		VirtualInput.UnregisterAxis(touch);
	}

	void PressDashCombo(PlayerBaseController player, int gapFrames)
	{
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
		PressDashCombo(player, 1);
		Assert.Equal("100%", player.DashText.text);
		Step(player, 60);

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
