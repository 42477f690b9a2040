// A stand-in for Unity's clock, input, console, animation and rendering, not Unity: the animator and
// renderers only store what the scripts set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		internal static int frames;

		public static float fixedDeltaTime => 0.02f;
		public static float deltaTime => fixedDeltaTime;
		public static float time => (float)(frames * 0.02);
		public static float fixedTime => time;

		internal static void Advance() => frames++;
	}

	public enum KeyCode
	{
		Space = 32,
		A = 97,
		D = 100,
		E = 101,
		S = 115,
		W = 119,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		LeftShift = 304,
		LeftControl = 306,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> set = new HashSet<KeyCode>();
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		// HOST: a key held from the next step on, until it is released.
		public static void SetKey(KeyCode key, bool held) { if (held) set.Add(key); else set.Remove(key); }
		// HOST: the value of an axis other than Horizontal and Vertical, such as "Mouse X".
		public static void SetAxis(string name, float value) => axes[name] = value;

		internal static void Advance()
		{
			down = new HashSet<KeyCode>(set);
			down.ExceptWith(held);
			held = new HashSet<KeyCode>(set);
		}

		internal static void Reset()
		{
			set.Clear();
			held.Clear();
			down.Clear();
			axes.Clear();
		}

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetButtonDown(string name) => name == "Jump" && GetKeyDown(KeyCode.Space);

		public static float GetAxisRaw(string name)
		{
			if (name == "Horizontal")
				return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
			if (name == "Vertical")
				return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
			return axes.TryGetValue(name, out float value) ? value : 0;
		}

		static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine(message);
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();

		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
	}

	public static class Application
	{
		public static bool isMobilePlatform = false;
	}

	public struct AnimatorStateInfo
	{
		readonly string state;

		internal AnimatorStateInfo(string state) { this.state = state; }

		public bool IsName(string name) => name == state;
	}

	// There is no animation controller: the current state is whatever the host sets.
	public class Animator : Behaviour
	{
		public float speed = 1;
		// HOST: the current state's name and the parameters set, by hash.
		public string stateName = "";
		public readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

		public static int StringToHash(string name)
		{
			int hash = 17;
			foreach (char ch in name)
				hash = hash * 31 + ch;
			return hash;
		}

		public void SetBool(int id, bool value) => parameters[id] = value;
		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		public void SetTrigger(int id) => parameters[id] = true;
		public void SetFloat(int id, float value) => parameters[id] = value;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo(stateName);
	}

	public class Material
	{
		public Vector2 mainTextureOffset;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
	}

	public class TrailRenderer : Renderer { }

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}

namespace UnityEngine.SceneManagement
{
	// Empty: only so that `using UnityEngine.SceneManagement` compiles.
	public class SceneManager { }
}
