// A stand-in for Unity's vector and rotation math, not Unity: the arithmetic is done by System.Numerics.
using System;
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 up => new Vector2(0, 1);
		public float magnitude => MathF.Sqrt(x * x + y * y);

		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);

		/// <summary>
		/// Equals goes through the approximate ==, so vectors within 1e-5 are equal; Unity's
		/// Vector2.Equals compares the components exactly.
		/// </summary>
		public override bool Equals(object other) => other is Vector2 v && this == v;
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"({x:F2}, {y:F2})";
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 left => new Vector3(-1, 0, 0);

		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => MathF.Sqrt(sqrMagnitude);

		public void Normalize()
		{
			float length = magnitude;
			this = length > 1e-5f ? this / length : zero;
		}

		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		internal N.Vector3 ToNumerics() => new N.Vector3(x, y, z);
		internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

		/// <summary>
		/// Approximate here through ==, while Unity's Vector3.Equals compares x, y and z exactly.
		/// </summary>
		public override bool Equals(object other) => other is Vector3 v && this == v;
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Quaternion
	{
		const float Deg2Rad = MathF.PI / 180f;
		N.Quaternion q;

		Quaternion(N.Quaternion q) { this.q = q; }

		public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

		public static Quaternion AngleAxis(float degrees, Vector3 axis) =>
			new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.ToNumerics()), degrees * Deg2Rad));

		// z first, then x, then y.
		public static Quaternion Euler(Vector3 degrees) =>
			AngleAxis(degrees.y, Vector3.up) * AngleAxis(degrees.x, Vector3.right) * AngleAxis(degrees.z, Vector3.forward);

		public Vector3 eulerAngles
		{
			get
			{
				// Read off the rotated axes of R = Ry * Rx * Rz: forward = (sy cx, -sx, cy cx),
				// right.y = cx sz, up.y = cx cz.
				Vector3 f = this * Vector3.forward, r = this * Vector3.right, u = this * Vector3.up;
				float x = MathF.Asin(Mathf.Clamp(-f.y, -1, 1));
				float y, z;
				if (MathF.Abs(f.y) < 0.99999f)
				{
					y = MathF.Atan2(f.x, f.z);
					z = MathF.Atan2(r.y, u.y);
				}
				else
				{
					y = MathF.Atan2(-r.z, r.x);
					z = 0;
				}
				return new Vector3(Wrap(x / Deg2Rad), Wrap(y / Deg2Rad), Wrap(z / Deg2Rad));
			}
		}

		static float Wrap(float degrees)
		{
			degrees %= 360f;
			return degrees < 0 ? degrees + 360f : degrees;
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			forward.Normalize();
			if (forward == Vector3.zero)
				return identity;
			float pitch = MathF.Asin(Mathf.Clamp(-forward.y, -1, 1)) / Deg2Rad;
			float yaw = MathF.Atan2(forward.x, forward.z) / Deg2Rad;
			return Euler(new Vector3(pitch, yaw, 0));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegrees)
		{
			float angle = 2f * MathF.Acos(MathF.Min(MathF.Abs(N.Quaternion.Dot(from.q, to.q)), 1f)) / Deg2Rad;
			if (angle <= maxDegrees)
				return to;
			return new Quaternion(N.Quaternion.Slerp(from.q, to.q, maxDegrees / angle));
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) =>
			new Quaternion(N.Quaternion.Lerp(a.q, b.q, Mathf.Clamp01(t)));

		/// <summary>
		/// Internal here, whereas Unity's Quaternion.Inverse is public.
		/// </summary>
		internal static Quaternion Inverse(Quaternion a) => new Quaternion(N.Quaternion.Inverse(a.q));

		// The right-hand side is applied first.
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
		public static Vector3 operator *(Quaternion a, Vector3 v) => Vector3.From(N.Vector3.Transform(v.ToNumerics(), a.q));
		public static bool operator ==(Quaternion a, Quaternion b) => N.Quaternion.Dot(a.q, b.q) > 1f - 1e-6f;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

		/// <summary>
		/// Equals uses the dot-product test of ==, while Unity's Quaternion.Equals compares the
		/// four components exactly.
		/// </summary>
		public override bool Equals(object other) => other is Quaternion r && this == r;
		public override int GetHashCode() => q.GetHashCode();
		public override string ToString() => eulerAngles.ToString();
	}

	public static class Mathf
	{
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0, 1);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Sqrt(float f) => MathF.Sqrt(f);
	}
}
