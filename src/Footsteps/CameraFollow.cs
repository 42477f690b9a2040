/*
 * Eases this object toward the target each physics step, moving a fraction of the remaining gap
 * equal to frame time times followLerpFactor.
 */
using UnityEngine;

namespace Footsteps
{
	public class CameraFollow : MonoBehaviour
	{
		[SerializeField]
		private Transform target;

		private Transform thisTransform;

		[SerializeField]
		private float followLerpFactor = 5f;

		private void Start()
		{
			if (!target)
			{
				// A disabled behaviour gets no FixedUpdate calls, so a missing target is never
				// read there.
				this.enabled = false;
			}

			thisTransform = this.transform;
		}

		private void FixedUpdate()
		{
			thisTransform.position = Vector3.Lerp(thisTransform.position, target.position, Time.deltaTime * followLerpFactor);
		}
	}
}
