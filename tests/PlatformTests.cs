/*
 * Tests PlatformController with a rider and a ceiling whose contacts are sent by hand on each
 * Host.Step. Path points are offsets from where the platform starts: a start of (0, 0, 5) ends at
 * (10, 0, 5). In the first test ten steps cover 2 units. A touching object with a rigidbody is
 * moved by the same amount, while the Ground, which has none, stays put. A non-looping platform
 * stops at its last point, and a looping one returns along the straight leg from its last point to
 * its first.
 */
using UnityEngine;
using Xunit;

public class PlatformTests : SceneTest
{
	static PlatformController Platform(GameObject go, params Vector3[] points)
	{
		var platform = go.AddComponent<PlatformController>();
		// Loop is off unless a test turns it on afterwards.
		platform.Loop = false;
		platform.PathPoints = new PathPoint[points.Length];
		for (int idx = 0; idx < points.Length; ++idx)
			platform.PathPoints[idx] = new PathPoint { Position = points[idx] };
		return platform;
	}

	[Fact]
	public void J11_PlatformFollowsItsPathCarriesItsRiderAndStopsAtTheLastPoint()
	{
		var go = new GameObject("Platform", typeof(Rigidbody), typeof(BoxCollider));
		go.transform.position = new Vector3(0, 0, 5);
		Platform(go, Vector3.zero, new Vector3(10, 0, 0));
		var rider = new GameObject("Rider", typeof(Rigidbody), typeof(BoxCollider));
		// The rider's contact normal points straight down.
		var onTop = new Collision(rider.GetComponent<BoxCollider>(), new ContactPoint(new Vector3(0, -1, 0)));

		for (int frame = 0; frame < 10; ++frame)
			Host.Step(() => go.SendMessage("OnCollisionStay", onTop));
		// Ten steps move both by (2, 0, 0): the platform keeps its z of 5 and the rider moves with
		// it.
		Assert.Equal(new Vector3(2, 0, 5), go.transform.position);
		Assert.Equal(new Vector3(2, 0, 0), rider.transform.position);

		// A ceiling without a body touched from below is left where it is.
		var ceiling = new Collision(Ground.GetComponent<BoxCollider>(), new ContactPoint(new Vector3(0, -1, 0)));
		for (int frame = 0; frame < 60; ++frame)
			Host.Step(() => go.SendMessage("OnCollisionStay", ceiling));
		// At this rate, sixty more steps would carry it past x = 10, but it stops at the last
		// point.
		Assert.Equal(new Vector3(10, 0, 5), go.transform.position);
	}

	[Fact]
	public void PlatformSkipsAPointItIsBlockedFrom()
	{
		var go = new GameObject("Platform", typeof(Rigidbody));
		Platform(go, Vector3.zero, new Vector3(10, 0, 0), new Vector3(10, 10, 0));
		// Pinning it to the origin for ten steps, then three free steps, leaves it at 0.6, still
		// headed for the second point.
		for (int frame = 0; frame < 10; ++frame)
			Host.Step(() => go.transform.position = Vector3.zero);
		for (int frame = 0; frame < 3; ++frame)
			Host.Step();
		Assert.Equal(new Vector3(0.6f, 0, 0), go.transform.position);

		// Held for more than 0.25 s: it heads for the point after.
		for (int frame = 0; frame < 20; ++frame)
			Host.Step(() => go.transform.position = Vector3.zero);
		for (int frame = 0; frame < 3; ++frame)
			Host.Step();
		// A y above 0 shows it now aims at (10, 10, 0), past the point it was kept from.
		Assert.True(go.transform.position.y > 0);
	}

	[Fact]
	public void PlatformOnRigidbody2DCarriesItsRider()
	{
		var go = new GameObject("Platform", typeof(Rigidbody2D), typeof(BoxCollider2D));
		Platform(go, Vector3.zero, new Vector3(0, 10, 0));
		var rider = new GameObject("Rider", typeof(Rigidbody2D), typeof(BoxCollider2D));
		var onTop = new Collision2D(rider.GetComponent<BoxCollider2D>(), new ContactPoint2D(new Vector2(0, -1)));

		for (int frame = 0; frame < 10; ++frame)
			Host.Step(() => go.SendMessage("OnCollisionStay2D", onTop));
		// In 2D the path runs up y, and platform and rider both rise by 2 in ten steps.
		Assert.Equal(new Vector3(0, 2, 0), go.transform.position);
		Assert.Equal(new Vector3(0, 2, 0), rider.transform.position);

		var ceiling = new Collision2D(Ground.GetComponent<BoxCollider2D>(), new ContactPoint2D(new Vector2(0, -1)));
		Host.Step(() => go.SendMessage("OnCollisionStay2D", ceiling));
		// The Ground has no body, so it stays at the origin.
		Assert.Equal(Vector3.zero, Ground.transform.position);
	}

	[Fact]
	public void LoopingPlatformComesBackAlongItsClosingLeg()
	{
		var go = new GameObject("Platform", typeof(Rigidbody));
		go.transform.position = new Vector3(0, 1, 0);
		// Offsets from (0, 1, 0) give the points (0, 1, 0), (4, 1, 0) and (4, 4, 0).
		Platform(go, Vector3.zero, new Vector3(4, 0, 0), new Vector3(4, 3, 0)).Loop = true;
		for (int frame = 0; frame < 36; ++frame)
			Host.Step();
		Assert.Equal(new Vector3(4, 4, 0), go.transform.position);

		for (int frame = 0; frame < 26; ++frame)
		{
			Host.Step();
			var at = go.transform.position;
			// Every step of the closing leg stays on y = 1 + 0.75x, the line from (4, 4, 0) back
			// to (0, 1, 0), and the leg ends at the start.
			Assert.Equal(1 + 0.75f * at.x, at.y, 3);
		}
		Assert.Equal(new Vector3(0, 1, 0), go.transform.position);
	}
}
