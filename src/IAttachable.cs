using UnityEngine;

/// <summary>
/// A path a player can attach to and climb along.
/// </summary>
public interface IAttachable
{
	float PathLength { get; }

	float GetDetachStartDist();
	float GetDetachEndDist();

	/// <summary>
	/// The nearest point on the path in world space, the path rotation there, that point's distance
	/// along the path divided by PathLength, and its distance from wsPosition.
	/// </summary>
	void GetClosestWSPointOnPath(Vector3 wsPosition, out Vector3 wsPoint, out Quaternion wsRotation, out float normalisedDistAlongPath, out float distFromPath);

	/// <summary>
	/// The same, measured in the x-y plane.
	/// </summary>
	void GetClosestWSPointOnPath2d(Vector3 wsPosition, out Vector3 wsPoint, out Quaternion wsRotation, out float normalisedDistAlongPath, out float distFromPath);
}
