using UnityEngine;

/// <summary>
/// A climbable path: a player inside its trigger attaches to it and climbs along its points, which
/// are local to this transform and turned into world space in Start.
/// </summary>
public class AttachPath : MonoBehaviourExt, IAttachable
{
	public PathPoint[] PathPoints = new PathPoint[] { new PathPoint(), new PathPoint() };
	public float DetachStartDist = 0.5f;
	public float DetachEndDist = 0.5f;

	PathPoint[] wsPathPoints;       // World Space
	float pathLength = 0;

	public float PathLength { get { return pathLength; } }

	void Start()
	{
		Transform baseTransform = GetComponent<Transform>();

		wsPathPoints = new PathPoint[PathPoints.Length];
		for ( int idx = 0; idx < wsPathPoints.Length; ++idx )
		{
			wsPathPoints[idx] = new PathPoint();
			wsPathPoints[idx].Position = baseTransform.TransformPoint( PathPoints[idx].Position );
			wsPathPoints[idx].Rotation = PathPoints[idx].Rotation;

			if ( idx > 0 )
				pathLength += Vector3.Distance( wsPathPoints[idx - 1].Position, wsPathPoints[idx].Position );
		}
	}

	public float GetDetachStartDist()
	{
		return DetachStartDist;
	}

	public float GetDetachEndDist()
	{
		return DetachEndDist;
	}

	public void GetClosestWSPointOnPath( Vector3 wsPosition, out Vector3 wsPoint, out Quaternion wsRotation, out float normalisedDistAlongPath, out float distFromPath )
	{
		GetClosestWSPointOnPath( wsPosition, false, out wsPoint, out wsRotation, out normalisedDistAlongPath, out distFromPath );
	}

	public void GetClosestWSPointOnPath2d( Vector3 wsPosition, out Vector3 wsPoint, out Quaternion wsRotation, out float normalisedDistAlongPath, out float distFromPath )
	{
		GetClosestWSPointOnPath( wsPosition, true, out wsPoint, out wsRotation, out normalisedDistAlongPath, out distFromPath );
	}

	/// <summary>
	/// Projects the position onto each segment, clamped to its ends, and keeps the nearest; in 2D
	/// the path is taken at the position's z, so only x and y count.
	/// </summary>
	void GetClosestWSPointOnPath( Vector3 wsPosition, bool in2d, out Vector3 wsPoint, out Quaternion wsRotation, out float normalisedDistAlongPath, out float distFromPath )
	{
		wsPoint = wsPosition;
		wsRotation = Quaternion.identity;
		normalisedDistAlongPath = 0;
		distFromPath = float.MaxValue;

		float segmentStartDist = 0;
		for ( int idx = 1; idx < wsPathPoints.Length; ++idx )
		{
			Vector3 lhs = wsPathPoints[idx - 1].Position;
			Vector3 v = wsPathPoints[idx].Position - lhs;
			float segmentLength = v.magnitude;

			if ( in2d )
			{
				lhs.z = wsPosition.z;
				v.z = 0;
			}

			float t = Mathf.Clamp01( Vector3.Dot( wsPosition - lhs, v ) / v.sqrMagnitude );
			Vector3 p = lhs + v * t;

			float dist = Vector3.Distance( p, wsPosition );
			if ( dist < distFromPath )
			{
				distFromPath = dist;
				wsPoint = p;
				wsRotation = Quaternion.Lerp( Quaternion.Euler( wsPathPoints[idx - 1].Rotation ), Quaternion.Euler( wsPathPoints[idx].Rotation ), t );
				normalisedDistAlongPath = ( segmentStartDist + segmentLength * t ) / pathLength;
			}

			segmentStartDist += segmentLength;
		}
	}

	void OnTriggerStay( Collider other )
	{
		Attach( other.GetComponent<PlayerBaseController>() );
	}

	void OnTriggerStay2D( Collider2D other )
	{
		Attach( other.GetComponent<PlayerBaseController>() );
	}

	void Attach( PlayerBaseController player )
	{
		if ( player != null && player.CanAttach() )
			player.TryAttach( this );
	}
}
