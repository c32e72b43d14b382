// Stand-in for Unity's UnityEngine.Physics2D and RaycastHit2D (no engine here): point/ray queries over enabled 2D colliders and OnTriggerEnter2D on first overlap.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Collider2D collider;
		public float distance;

		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		static List<Collider2D> Query(int layerMask)
		{
			Collider2D.s_enabled.RemoveAll(c => c == null);
			List<Collider2D> list = new List<Collider2D>();
			foreach (Collider2D c in Collider2D.s_enabled)
				if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0)
					list.Add(c);
			return list;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			RaycastHit2D hit = new RaycastHit2D();
			Vector2 dir = direction.normalized;
			foreach (Collider2D c in Query(layerMask))
			{
				float t = dir == Vector2.zero ? (c.OverlapPoint(origin) ? 0f : -1f) : c.RayDistance(origin, dir);
				if (t < 0f || t > distance || (hit.collider != null && t >= hit.distance))
					continue;
				hit.collider = c;
				hit.distance = t;
			}
			return hit;
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
		}

		internal static void FixedStep()
		{
			List<Collider2D> live = Query(-1);
			HashSet<Collider2D> liveSet = new HashSet<Collider2D>(live, ReferenceEqualityComparer.Instance);
			foreach (Collider2D c in live)
				c.touching.RemoveWhere(o => !liveSet.Contains(o));
			List<Collider2D> enters = new List<Collider2D>();
			for (int i = 0; i < live.Count; i++)
			{
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider2D a = live[i], b = live[j];
					if ((!a.isTrigger && !b.isTrigger) || ReferenceEquals(a.gameObject, b.gameObject))
						continue;
					// Overlap is tested on axis-aligned bounds, not on the collider shapes as in
					// Unity. A pair needs no Rigidbody2D here, though Unity needs one. Only
					// OnTriggerEnter2D is ever sent, never Stay or Exit.
					if (!Overlap(a.bounds, b.bounds))
					{
						a.touching.Remove(b);
						b.touching.Remove(a);
					}
					else if (a.touching.Add(b))
					{
						b.touching.Add(a);
						enters.Add(a);
						enters.Add(b);
					}
				}
			}
			for (int i = 0; i < enters.Count; i += 2)
			{
				Collider2D a = enters[i], b = enters[i + 1];
				if (a.Live && b.Live)
				{
					a.gameObject.SendMessage("OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
					b.gameObject.SendMessage("OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
