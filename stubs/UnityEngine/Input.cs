// Stand-in for Unity's UnityEngine.Input (no engine here): mouse state set by the host or a test; Down/Up flags last one frame.
namespace UnityEngine
{
	public static class Input
	{
		static readonly bool[] s_held = new bool[3];
		static readonly bool[] s_down = new bool[3];
		static readonly bool[] s_up = new bool[3];

		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButton(int button) { return s_held[button]; }
		public static bool GetMouseButtonDown(int button) { return s_down[button]; }
		public static bool GetMouseButtonUp(int button) { return s_up[button]; }

		public static void SetMousePosition(Vector3 p) { mousePosition = p; }

		public static void SetMouseButton(int button, bool down)
		{
			if (s_held[button] == down)
				return;
			s_held[button] = down;
			if (down)
				s_down[button] = true;
			else
				s_up[button] = true;
		}

		internal static void EndFrame()
		{
			for (int i = 0; i < 3; i++)
				s_down[i] = s_up[i] = false;
		}
	}
}
