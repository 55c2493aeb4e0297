// Stand-in for the Unity engine: objects, components and the scene's hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }
		internal bool destroyed;

		static bool dead(Object o) => o is null || o.destroyed;
		public static bool operator ==(Object a, Object b) => dead(a) ? dead(b) : !dead(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		/// <summary>
		/// Destruction here is immediate; Unity destroys the object at the end of the current
		/// frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj != null)
				obj.destroy();
		}

		internal virtual void destroy() => destroyed = true;

		/// <summary>
		/// An empty body in this stub; Unity keeps the target alive when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static Object Instantiate(Object original) => Instantiate(original, null);

		// Copies the object with its children and components; references inside the copied tree,
		// listeners' targets among them, point at the copies. The copy's behaviours then wake.
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			// Only a GameObject can be copied in this stub; Unity also copies a component together
			// with its object.
			GameObject source = (GameObject)(Object)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			foreach (GameObject g in source.walk(true))
			{
				map[g] = (Object)g.clone();
				foreach (Component c in g.components)
					map[c] = (Object)c.clone();
			}
			foreach (Object o in map.Values.ToList())
				remap(o, map);
			GameObject copy = (GameObject)map[source];
			copy.name += "(Clone)";
			copy.transform.parent = null;
			copy.transform.SetParent(parent);
			foreach (MonoBehaviour m in copy.GetComponentsInChildren<MonoBehaviour>())
				m.send("Awake");
			return (T)(Object)copy;
		}

		internal object clone() => MemberwiseClone();

		static void remap(object target, Dictionary<Object, Object> map)
		{
			for (Type t = target.GetType(); t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(target);
					if (v is UnityEventBase e)
					{
						v = e.clone();
						remap(v, map);
					}
					else if (v is IList list && v.GetType().IsGenericType)
					{
						IList copy = (IList)Activator.CreateInstance(v.GetType());
						foreach (object x in list)
							copy.Add(x is Delegate d && d.Target is Object o && map.ContainsKey(o) ? Delegate.CreateDelegate(d.GetType(), map[o], d.Method) : mapped(x, map));
						v = copy;
					}
					f.SetValue(target, mapped(v, map));
				}
		}

		static object mapped(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out Object m) ? m : v;
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		public string tag;
		public bool activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<RectTransform>();
			Engine.roots.Add(this);
		}

		public Transform transform => (Transform)components[0];

		/// <summary>
		/// No Awake is sent here; Unity wakes a new behaviour at once on an active object.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>() => walk(false).SelectMany(g => g.components.OfType<T>()).ToArray();

		/// <summary>
		/// Only the flag changes here; Unity also sends OnEnable or OnDisable to the behaviours.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		internal IEnumerable<GameObject> walk(bool inactiveToo)
		{
			if (!inactiveToo && !activeSelf)
				yield break;
			yield return this;
			foreach (Transform child in transform.children.ToList())
				foreach (GameObject g in child.gameObject.walk(inactiveToo))
					yield return g;
		}

		public static GameObject Find(string name)
		{
			string[] path = name.Split('/');
			return Engine.scene().FirstOrDefault(g => endsWith(g.transform, path, path.Length - 1));
		}

		internal static bool endsWith(Transform t, string[] path, int i) => t != null && t.name == path[i] && (i == 0 || endsWith(t.parent, path, i - 1));

		internal override void destroy()
		{
			foreach (GameObject g in walk(true).ToList())
			{
				g.destroyed = true;
				foreach (Component c in g.components)
					c.destroyed = true;
			}
			Engine.roots.Remove(this);
			transform.parent?.children.Remove(transform);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public string tag => gameObject.tag;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

		internal override void destroy()
		{
			destroyed = true;
			gameObject.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.start(this, routine);
		public Coroutine StartCoroutine(string methodName) => Engine.start(this, (IEnumerator)send(methodName), methodName);
		public void StopCoroutine(string methodName) => Engine.stop(this, methodName);

		internal object send(string message, params object[] args) =>
			GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		public Transform parent { get; internal set; }
		/// <summary>
		/// Position is kept per object and does not follow the parent here, unlike Unity's world
		/// position.
		/// </summary>
		public Vector3 position, eulerAngles, localScale = Vector3.one;

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public void SetParent(Transform newParent)
		{
			if (parent is null)
				Engine.roots.Remove(gameObject);
			else
				parent.children.Remove(this);
			parent = newParent;
			if (newParent is null)
				Engine.roots.Add(gameObject);
			else
				newParent.children.Add(this);
		}

		// Looks among the children, inactive ones too, along a "a/b" path.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
				if ((t = t.children.FirstOrDefault(c => c.name == part)) is null)
					return null;
			return t;
		}

		public void Rotate(Vector3 angles) => eulerAngles += angles;
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta, anchoredPosition;
		public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);
	}
}
