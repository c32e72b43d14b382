/*
 * Moves its GameObject along a point path with iTween at a constant, linear speed, then raises
 * OnTweenComplete.
 */
using System;
using UnityEngine;

public class TweenPathFollower : MonoBehaviour
{
	[SerializeField] private float _speed = 500f;

	public event Action OnTweenComplete;

	public void TweenAlongPath(Vector3[] path)
	{
		// iTween calls the "oncomplete" method by name on this GameObject, so PathComplete must
		// keep that name even though it is private.
		iTween.MoveTo(gameObject, iTween.Hash("path", path, "easetype", iTween.EaseType.linear, "speed", _speed, "oncomplete", "PathComplete"));
	}

	public void ClearAllCallbacks()
	{
		// This removes every subscriber at once.
		OnTweenComplete = null;
	}

	private void PathComplete()
	{
		if (OnTweenComplete != null)
		{
			OnTweenComplete();
		}
	}
}
