// Stand-in for the Unity engine: the frame loop on a simulated clock, coroutines, and the host's side
// (load the scene, run frames, end).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> roots = new List<GameObject>();
		static List<Routine> routines = new List<Routine>();
		internal static int frame;
		public static bool quitting;

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public int frame;
			public float until;
			public string name;
		}

		internal static IEnumerable<GameObject> scene() => roots.ToList().SelectMany(g => g.walk(false));

		internal static List<T> all<T>() => scene().SelectMany(g => g.components.OfType<T>()).ToList();

		// Wakes every behaviour once the whole scene exists.
		public static void Load()
		{
			foreach (MonoBehaviour m in all<MonoBehaviour>())
				if (!m.destroyed)
					m.send("Awake");
		}

		public static void Run(float seconds)
		{
			for (int n = Mathf.RoundToInt(seconds / Time.deltaTime); n > 0 && !quitting; n--)
			{
				frame++;
				Input.next();
				foreach (MonoBehaviour m in all<MonoBehaviour>())
					if (!m.started && !m.destroyed)
					{
						m.started = true;
						m.send("Start");
					}
				// FixedUpdate runs once per frame here; Unity runs it on its own fixed timestep,
				// which can mean zero or several times in a frame.
				send("FixedUpdate");
				List<BoxCollider2D> zones = all<BoxCollider2D>();
				foreach (Rigidbody2D body in all<Rigidbody2D>())
					body.step(zones);
				resume(r => r.body.Current is WaitForFixedUpdate);
				send("Update");
				resume(r => r.body.Current == null ? r.frame < frame : r.body.Current is WaitForSeconds && Time.time >= r.until);
				resume(r => r.body.Current is WaitForEndOfFrame);
			}
		}

		// The program ends: the preferences are kept, the scene and its routines are gone.
		public static void End()
		{
			PlayerPrefs.Save();
			PlayerPrefs.unload();
			foreach (GameObject g in roots.ToList())
				Object.Destroy(g);
			routines.Clear();
			Resources.assets.Clear();
			frame = 0;
			quitting = false;
			Input.acceleration = Vector3.zero;
		}

		static void send(string message)
		{
			foreach (MonoBehaviour m in all<MonoBehaviour>())
				if (m.enabled && !m.destroyed)
					m.send(message);
		}

		internal static Coroutine start(MonoBehaviour owner, IEnumerator body, string name = null)
		{
			advance(new Routine { owner = owner, body = body, name = name });
			return new Coroutine();
		}

		internal static void stop(MonoBehaviour owner, string name) => routines.RemoveAll(r => r.owner == owner && r.name == name);

		static void advance(Routine r)
		{
			if (r.owner.destroyed || !r.body.MoveNext())
			{
				routines.Remove(r);
				return;
			}
			r.frame = frame;
			if (r.body.Current is WaitForSeconds w)
				r.until = Time.time + w.seconds;
			if (!routines.Contains(r))
				routines.Add(r);
		}

		static void resume(Func<Routine, bool> ready)
		{
			foreach (Routine r in routines.Where(ready).ToList())
				if (routines.Contains(r))
					advance(r);
		}
	}

	public class Coroutine { }

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public class WaitForEndOfFrame { }

	public class WaitForFixedUpdate { }

	public static class Time
	{
		/// <summary>
		/// Fixed at 1/60 s here; Unity's deltaTime is the measured length of the last frame.
		/// </summary>
		public static float deltaTime => 1f / 60;
		public static float time => Engine.frame / 60f;
	}

	public enum KeyCode { Escape }

	public static class Input
	{
		static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		public static Vector3 acceleration { get; set; }

		public static bool GetKeyDown(KeyCode key) => down.Contains(key);

		public static void Press(KeyCode key) => pressed.Add(key);

		internal static void next()
		{
			down = pressed;
			pressed = new HashSet<KeyCode>();
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed sizes here; Unity reports the real screen.
		/// </summary>
		public static int width = 1024, height = 768, sleepTimeout;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
		public static float Range(float min, float max) => min + random.Next(0x1000001) / (float)0x1000000 * (max - min);
	}
}
