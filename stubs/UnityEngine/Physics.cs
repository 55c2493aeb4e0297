// Stand-in for the Unity engine: audio sources that play nothing, and 2D bodies with trigger boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public class Collider2D : Behaviour { }

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size;

		internal bool contains(Vector3 p) =>
			Math.Abs(p.x - transform.position.x) <= size.x / 2 && Math.Abs(p.y - transform.position.y) <= size.y / 2;
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		HashSet<BoxCollider2D> inside = new HashSet<BoxCollider2D>();

		public void AddForce(Vector2 force) => velocity += force * Time.deltaTime;

		// One fixed step: the body moves, and each box that its position enters is sent to its behaviours.
		internal void step(List<BoxCollider2D> zones)
		{
			transform.position += velocity * Time.deltaTime;
			foreach (BoxCollider2D zone in zones.Where(z => z.gameObject != gameObject))
				if (!zone.contains(transform.position))
					inside.Remove(zone);
				else if (inside.Add(zone))
					foreach (MonoBehaviour m in gameObject.components.OfType<MonoBehaviour>().ToList())
						m.send("OnTriggerEnter2D", zone);
		}
	}
}
