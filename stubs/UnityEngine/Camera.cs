// Stand-in for Unity's UnityEngine.Camera (no engine here): an orthographic camera whose screen and world coordinates are the same.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}
}
