using UnityEngine;

// Objects that show SWF art (a MovieClipBehaviour, its renderer and the animation controller that drives the clip).
public static class ClipParts
{
	/// <summary>
	/// The renderer and MovieClipBehaviour go on first, so both are present when the controller is
	/// added.
	/// </summary>
	public static T Add<T>(string name, Vector3 position, Transform parent = null) where T : EntityAnimationController
	{
		GameObject go = GameBoot.At(name, position, parent);
		go.AddComponent<MeshRenderer>();
		go.AddComponent<MovieClipBehaviour>();
		return go.AddComponent<T>();
	}
}
