using System;
using UnityEngine;
using Xunit;

public class ClimbTests : SceneTest
{
	/// <summary>
	/// A path from (0,0,0) to (0,5,0), with the player beside it sent to the path's trigger.
	/// </summary>
	static AttachPath Path()
	{
		var path = new GameObject("Ladder").AddComponent<AttachPath>();
		path.PathPoints = new[] { new PathPoint(), new PathPoint { Position = new Vector3(0, 5, 0) } };
		return path;
	}

	/// <summary>
	/// Holds W beside the path: the player attaches, is pulled onto the path and climbs at
	/// ClimbSpeed until it is knocked off past the top.
	/// </summary>
	void ClimbToTheTop(PlayerBaseController player, Action inTrigger, Func<float> verticalSpeed)
	{
		Key(KeyCode.W, true);
		Step(player, 2, inTrigger);
		Assert.Equal("Attached: Aligning", player.AttachStateText.text);

		Step(player, 10, inTrigger);
		Assert.True(Math.Abs(player.transform.position.x) < player.AlignCutoffDist);
		Assert.Equal(player.ClimbSpeed, verticalSpeed(), 3);

		while (player.IsAttached())
			Step(player, 1, inTrigger);
		Assert.True(player.transform.position.y > 4.5f);
		Assert.True(player.IsInputDisabled);
	}

	[Fact]
	public void J9_PlayerAttachesClimbsAndIsKnockedOffPastTheTop()
	{
		AttachPath path = Path();
		var player = Character<Player1stPersonController>(new Vector3(1, 0, 0));
		Rigidbody body = player.GetComponent<Rigidbody>();
		Action inTrigger = () => path.gameObject.SendMessage("OnTriggerStay", player.GetComponent<BoxCollider>());
		ClimbToTheTop(player, inTrigger, () => body.velocity.y);
		Assert.Equal(new Vector3(0, 10, 15), body.velocity);

		// Not grabbed again within half a second.
		Step(player, 20, inTrigger);
		Assert.False(player.IsAttached());
		Assert.False(player.IsInputDisabled);
		Step(player, 6, inTrigger);
		Assert.True(player.IsAttached());
	}

	[Fact]
	public void J10_SideScrollerAttachesClimbsAndIsKnockedOffPastTheTop()
	{
		AttachPath path = Path();
		var player = Character<PlayerPlatform2dController>(new Vector3(1, 0, 3));
		Rigidbody2D body = player.GetComponent<Rigidbody2D>();
		Action inTrigger = () => path.gameObject.SendMessage("OnTriggerStay2D", player.GetComponent<BoxCollider2D>());
		ClimbToTheTop(player, inTrigger, () => body.velocity.y);
		Assert.Equal(new Vector2(0, 10), body.velocity);
	}
}
