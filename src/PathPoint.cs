using System;
using UnityEngine;

[Serializable]
public class PathPoint
{
	/// <summary>
	/// Local to the owner's transform.
	/// </summary>
	public Vector3 Position = Vector3.zero;
	/// <summary>
	/// Euler angles in degrees.
	/// </summary>
	public Vector3 Rotation = Vector3.zero;
}
