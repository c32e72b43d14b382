using UnityEngine;

/// <summary>
/// Stores the most recently awakened instance as Instance; a subclass that overrides Awake must
/// call base.Awake for it to be set.
/// </summary>
public class SingletonBehavior<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get { return _instance; }
	}

	protected virtual void Awake()
	{
		_instance = this as T;
	}
}
