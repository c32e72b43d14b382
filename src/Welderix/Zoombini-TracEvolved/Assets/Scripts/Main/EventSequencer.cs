/*
 * Runs queued steps one at a time on its own GameObject. StartQueue takes and executes steps until
 * one stays running, that step's ItemComplete resumes the queue, and Update ticks the running step
 * each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventSequencer : MonoBehaviour
{
	private List<EventSequence_Base> _queue = new List<EventSequence_Base>();
	private EventSequence_Base _current;
	private bool _advancing;

	public static EventSequencer GetNewSequencer()
	{
		return new GameObject("EventSequencer").AddComponent<EventSequencer>();
	}

	public void AddDataToQueue(EventSequence_Base item)
	{
		if (item != null)
		{
			_queue.Add(item);
		}
	}

	public void AddSequenceToSequencer(EventSequencer other)
	{
		// Other's steps go after this queue's own. Other is then destroyed, and any step it was
		// running is dropped.
		_queue.AddRange(other._queue);
		other._queue.Clear();
		other.DestroySequencer();
	}

	public void AddDataAndStart(EventSequence_Base item)
	{
		AddDataToQueue(item);
		StartQueue();
	}

	public void StartQueue()
	{
		// _advancing stops re-entry when a step completes inside its own Execute. The while loop
		// then takes the next step instead of recursing.
		if (_advancing || _current != null)
		{
			return;
		}
		_advancing = true;
		while (_current == null && _queue.Count > 0)
		{
			_current = _queue[0];
			_queue.RemoveAt(0);
			_current.ExecuteInSequencer(this);
		}
		_advancing = false;
	}

	public void ItemComplete(EventSequence_Base item)
	{
		// A completion from a step that is no longer current is ignored.
		if (item == _current)
		{
			_current = null;
			StartQueue();
		}
	}

	public void DestroySequencer()
	{
		_queue.Clear();
		_current = null;
		Destroy(gameObject);
	}

	private void Update()
	{
		if (_current != null)
		{
			_current.Tick();
		}
	}
}
