// A stand-in for Unity's objects, components and transforms, not Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is ignored, so unlike in Unity, adding a component adds no required component.
		/// </summary>
		public RequireComponent(Type type) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Object
	{
		public string name;

		/// <summary>
		/// True for any non-null reference; Unity also gives false for a destroyed object.
		/// </summary>
		public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			transform.gameObject = this;
			this.components.Add(transform);
			Host.objects.Add(this);
			foreach (Type type in components)
				if (type != typeof(RectTransform))
					AddComponent(type);
		}

		internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Only runs any Awake not yet run. Unlike Unity, no OnEnable or OnDisable is sent.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf = value;
			if (activeInHierarchy)
				AwakeAll(this);
		}

		// Runs Awake of each component not yet awake, in this object and its active descendants.
		static void AwakeAll(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				c.TryAwake();
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf)
					AwakeAll(child.gameObject);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy)
				c.TryAwake();
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T found)
					return found;
			return default;
		}

		/// <summary>
		/// A method that no component has is skipped silently, whereas Unity's default
		/// RequireReceiver logs an error.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray())
				Host.Call(c, methodName, value);
		}
	}

	public class Component : Object
	{
		bool awake;

		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public T[] GetComponentsInChildren<T>()
		{
			var found = new List<T>();
			Collect(gameObject, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found)
		{
			foreach (Component c in go.components)
				if (c is T t)
					found.Add(t);
			foreach (Transform child in go.transform.children)
				if (child.gameObject.activeSelf)
					Collect(child.gameObject, found);
		}

		internal void TryAwake()
		{
			if (awake)
				return;
			awake = true;
			Host.Call(this, "Awake", null);
		}
	}

	public class Behaviour : Component
	{
		internal bool started;

		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour { }

	public class Camera : Behaviour { }

	public class Transform : Component
	{
		Vector3 local = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get => parentTransform;
			set => SetParent(value);
		}

		// Keeps the world position and rotation, as the engine does.
		public void SetParent(Transform newParent)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			position = pos;
			rotation = rot;
		}

		public Vector3 localPosition { get => local; set => local = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }

		public Vector3 position
		{
			get => parent == null ? local : parent.TransformPoint(local);
			set => local = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
		}

		public Quaternion rotation
		{
			get => parent == null ? localRot : parent.rotation * localRot;
			set => localRot = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		/// <summary>
		/// There is no scale here, so a point is only rotated and offset; Unity's TransformPoint
		/// also scales it.
		/// </summary>
		public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// The camera is ignored, and the rect is taken as sizeDelta centred on its position; Unity
		/// uses the rect's pivot and the camera.
		/// </summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 point, Camera camera)
		{
			Vector2 offset = point - (Vector2)rect.position;
			return Math.Abs(offset.x) <= rect.sizeDelta.x / 2 && Math.Abs(offset.y) <= rect.sizeDelta.y / 2;
		}
	}

	// HOST: the engine's part of a frame, for the example and the tests.
	public static class Host
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// One frame of one fixed step. physics: the host's collision and trigger messages, sent
		// after the bodies move and before Update, where the engine's physics sends them.
		public static void Step(Action physics = null)
		{
			Time.Advance();
			Input.Advance();
			Run("FixedUpdate");
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is Rigidbody body)
							body.Simulate();
						else if (c is Rigidbody2D body2D)
							body2D.Simulate();
			physics?.Invoke();
			Run("Update");
		}

		static void Run(string methodName)
		{
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is Behaviour b && b.enabled && go.activeInHierarchy)
					{
						if (!b.started)
						{
							b.started = true;
							Call(b, "Start", null);
						}
						if (b.enabled && go.activeInHierarchy)
							Call(b, methodName, null);
					}
		}

		public static void Reset()
		{
			objects.Clear();
			Time.frames = 0;
			Input.Reset();
		}

		// Finds the method by name, public or not, as the engine does.
		internal static void Call(Component c, string methodName, object argument)
		{
			Type type = c.GetType();
			if (!methods.TryGetValue((type, methodName), out MethodInfo method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == methodName && m.GetParameters().Length <= 1)
							method = m;
				methods[(type, methodName)] = method;
			}
			if (method == null)
				return;
			try
			{
				method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { argument });
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}
}
