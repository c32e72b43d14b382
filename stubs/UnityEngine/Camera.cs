// Stand-in for Unity's UnityEngine.Camera (no engine here): an orthographic camera whose screen and world coordinates are the same.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> s_enabled = new List<Camera>();

		public float orthographicSize = 5f;

		public static Camera main
		{
			get
			{
				foreach (Camera c in s_enabled)
					if (c != null && c.isActiveAndEnabled)
						return c;
				return null;
			}
		}

		protected void OnEnable()
		{
			if (!s_enabled.Contains(this))
				s_enabled.Add(this);
		}

		protected void OnDisable() { s_enabled.Remove(this); }

		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }

		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
	}
}
