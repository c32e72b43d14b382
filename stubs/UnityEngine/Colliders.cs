// Stand-in for Unity's 2D colliders (no engine here): box, circle and polygon shapes in world space from the transform's position and lossyScale (rotation ignored).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		internal static readonly List<Collider2D> s_enabled = new List<Collider2D>();

		public bool isTrigger;
		public Vector2 offset;

		internal readonly HashSet<Collider2D> touching = new HashSet<Collider2D>(ReferenceEqualityComparer.Instance);

		protected void OnEnable()
		{
			if (!s_enabled.Contains(this))
				s_enabled.Add(this);
		}

		protected void OnDisable()
		{
			s_enabled.Remove(this);
			touching.Clear();
		}

		internal bool Live { get { return this != null && enabled && gameObject.activeInHierarchy; } }

		internal Vector2 WorldScale
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Vector2(s.x, s.y);
			}
		}

		internal Vector2 ToWorld(Vector2 local)
		{
			Vector2 s = WorldScale;
			Vector3 p = transform.position;
			return new Vector2(p.x + (local.x + offset.x) * s.x, p.y + (local.y + offset.y) * s.y);
		}

		public abstract Bounds bounds { get; }

		public abstract bool OverlapPoint(Vector2 point);

		internal abstract float RayDistance(Vector2 origin, Vector2 dir);

		internal Bounds FromCorners(Vector2 a, Vector2 b)
		{
			Vector2 lo = new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)), hi = new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
			return new Bounds(new Vector3((lo.x + hi.x) * 0.5f, (lo.y + hi.y) * 0.5f, transform.position.z), new Vector3(hi.x - lo.x, hi.y - lo.y, 0f));
		}

		internal static float SegmentDistance(Vector2 o, Vector2 d, Vector2 a, Vector2 b)
		{
			Vector2 e = b - a;
			float den = d.x * e.y - d.y * e.x;
			if (den == 0f)
				return -1f;
			Vector2 w = a - o;
			float t = (w.x * e.y - w.y * e.x) / den;
			float u = (w.x * d.y - w.y * d.x) / den;
			return t >= 0f && u >= 0f && u <= 1f ? t : -1f;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);

		public override Bounds bounds { get { return FromCorners(ToWorld(size * -0.5f), ToWorld(size * 0.5f)); } }

		public override bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}

		internal override float RayDistance(Vector2 o, Vector2 d)
		{
			Bounds b = bounds;
			float tmin = 0f, tmax = float.PositiveInfinity;
			for (int i = 0; i < 2; i++)
			{
				float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, lo = i == 0 ? b.min.x : b.min.y, hi = i == 0 ? b.max.x : b.max.y;
				if (di == 0f)
				{
					if (oi < lo || oi > hi)
						return -1f;
					continue;
				}
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			return tmin <= tmax ? tmin : -1f;
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		float WorldRadius
		{
			get
			{
				Vector2 s = WorldScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			}
		}

		public override Bounds bounds
		{
			get
			{
				Vector2 c = ToWorld(Vector2.zero);
				float r = WorldRadius;
				return FromCorners(c - new Vector2(r, r), c + new Vector2(r, r));
			}
		}

		public override bool OverlapPoint(Vector2 point) { return (point - ToWorld(Vector2.zero)).sqrMagnitude <= WorldRadius * WorldRadius; }

		internal override float RayDistance(Vector2 o, Vector2 d)
		{
			Vector2 m = o - ToWorld(Vector2.zero);
			float r = WorldRadius, c = m.sqrMagnitude - r * r;
			if (c <= 0f)
				return 0f;
			float b = Vector2.Dot(m, d), disc = b * b - c;
			if (b > 0f || disc < 0f)
				return -1f;
			return -b - (float)Math.Sqrt(disc);
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[0];

		Vector2[] WorldPoints
		{
			get
			{
				Vector2[] w = new Vector2[points.Length];
				for (int i = 0; i < w.Length; i++)
					w[i] = ToWorld(points[i]);
				return w;
			}
		}

		public override Bounds bounds
		{
			get
			{
				Vector2[] w = WorldPoints;
				if (w.Length == 0)
					return FromCorners(ToWorld(Vector2.zero), ToWorld(Vector2.zero));
				Vector2 lo = w[0], hi = w[0];
				foreach (Vector2 p in w)
				{
					lo = new Vector2(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y));
					hi = new Vector2(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y));
				}
				return FromCorners(lo, hi);
			}
		}

		public override bool OverlapPoint(Vector2 point)
		{
			Vector2[] w = WorldPoints;
			bool inside = false;
			for (int i = 0, j = w.Length - 1; i < w.Length; j = i++)
				if ((w[i].y > point.y) != (w[j].y > point.y) && point.x < (w[j].x - w[i].x) * (point.y - w[i].y) / (w[j].y - w[i].y) + w[i].x)
					inside = !inside;
			return inside;
		}

		internal override float RayDistance(Vector2 o, Vector2 d)
		{
			if (OverlapPoint(o))
				return 0f;
			Vector2[] w = WorldPoints;
			float best = -1f;
			for (int i = 0, j = w.Length - 1; i < w.Length; j = i++)
			{
				float t = SegmentDistance(o, d, w[j], w[i]);
				if (t >= 0f && (best < 0f || t < best))
					best = t;
			}
			return best;
		}
	}
}
