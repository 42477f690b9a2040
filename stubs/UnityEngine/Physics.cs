// A stand-in for Unity's physics, not Unity: bodies store what the scripts set and move by their
// velocity; there is no gravity of its own and no collision detection.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, VelocityChange = 2 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
	}

	public class Rigidbody : Component
	{
		Vector3 force = Vector3.zero, velocityChange = Vector3.zero;

		public Vector3 velocity = Vector3.zero;
		public float mass = 1;
		public bool freezeRotation;
		public bool useGravity = true;
		public RigidbodyConstraints constraints;

		public Vector3 position { get => transform.position; set => transform.position = value; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.VelocityChange)
				velocityChange += force;
			else
				this.force += force;
		}

		/// <summary>
		/// This stub moves the body at once, while Unity applies MovePosition at the next physics
		/// step.
		/// </summary>
		public void MovePosition(Vector3 position) => this.position = position;
		public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;

		internal void Simulate()
		{
			velocity += force * (Time.fixedDeltaTime / mass) + velocityChange;
			force = velocityChange = Vector3.zero;
			position += velocity * Time.fixedDeltaTime;
		}
	}

	public class Rigidbody2D : Component
	{
		Vector2 force = Vector2.zero;

		public Vector2 velocity = Vector2.zero;
		public float mass = 1;
		public bool freezeRotation;
		public float gravityScale = 1;

		public Vector2 position
		{
			get => transform.position;
			set => transform.position = new Vector3(value.x, value.y, transform.position.z);
		}

		public void AddForce(Vector2 force) => this.force += force;
		public void MovePosition(Vector2 position) => this.position = position;
		public void MoveRotation(float degrees) => transform.rotation = Quaternion.Euler(new Vector3(0, 0, degrees));

		internal void Simulate()
		{
			velocity += force * (Time.fixedDeltaTime / mass);
			force = Vector2.zero;
			position += velocity * Time.fixedDeltaTime;
		}
	}

	public class Collider : Component
	{
		/// <summary>
		/// This stub looks on this object only, while Unity also finds a Rigidbody on a parent.
		/// </summary>
		public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
	}

	public class BoxCollider : Collider { }

	public class Collider2D : Component
	{
		public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
	}

	public class BoxCollider2D : Collider2D { }

	public struct ContactPoint
	{
		public ContactPoint(Vector3 normal) { this.normal = normal; }
		public Vector3 normal { get; }
	}

	public struct ContactPoint2D
	{
		public ContactPoint2D(Vector2 normal) { this.normal = normal; }
		public Vector2 normal { get; }
	}

	// HOST: a contact with the collider of the other object.
	public class Collision
	{
		public Collision(Collider collider, params ContactPoint[] contacts)
		{
			this.collider = collider;
			this.contacts = contacts;
		}

		public Collider collider { get; }
		public GameObject gameObject => collider.gameObject;
		public ContactPoint[] contacts { get; }
	}

	public class Collision2D
	{
		public Collision2D(Collider2D collider, params ContactPoint2D[] contacts)
		{
			this.collider = collider;
			this.contacts = contacts;
		}

		public Collider2D collider { get; }
		public GameObject gameObject => collider.gameObject;
		public ContactPoint2D[] contacts { get; }
	}
}
