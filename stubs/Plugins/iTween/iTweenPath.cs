// Stand-in for iTween's iTweenPath component (global namespace): a named list of world-space nodes, registered while enabled.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();

	static List<iTweenPath> registry = new List<iTweenPath>();

	void OnEnable()
	{
		if (!registry.Contains(this))
			registry.Add(this);
	}

	void OnDisable()
	{
		registry.Remove(this);
	}

	void OnDestroy()
	{
		registry.Remove(this);
	}

	public static Vector3[] GetPath(string requestedName)
	{
		registry.RemoveAll(p => p == null);
		foreach (iTweenPath path in registry)
		{
			if (string.Equals(path.pathName, requestedName, System.StringComparison.OrdinalIgnoreCase))
				return path.nodes.ToArray();
		}
		Debug.Log("No path with that name (" + requestedName + ") exists! Are you sure you wrote it correctly?");
		return new Vector3[0];
	}
}
