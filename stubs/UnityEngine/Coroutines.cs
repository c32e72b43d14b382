// Stand-in for Unity's coroutine scheduler and yield instructions (no engine here): Coroutine, YieldInstruction, WaitForSeconds (scaled time), WaitForEndOfFrame, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal object wait;
		internal float resumeTime;
		internal int yieldFrame;
		internal int yieldPass;
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> s_All = new List<Coroutine>();
		static int s_Pass;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.routine = routine;
			c.methodName = methodName;
			s_All.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Finish(c);
				Debug.LogException(e);
				return;
			}
			if (c.done)
				return;
			if (!more)
			{
				Finish(c);
				return;
			}
			object y = c.routine.Current;
			c.yieldFrame = Time.frameCount;
			c.yieldPass = s_Pass;
			if (y is WaitForSeconds)
				c.resumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
			else if (y is IEnumerator)
				y = Start(c.owner, (IEnumerator)y, null);
			c.wait = y;
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			s_All.Remove(c);
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object w = c.wait;
			if (w is WaitForEndOfFrame)
				return endOfFrame && c.yieldPass < s_Pass;
			if (endOfFrame || c.yieldFrame >= Time.frameCount)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= c.resumeTime;
			if (w is Coroutine)
				return ((Coroutine)w).done;
			if (w is AsyncOperation)
				return ((AsyncOperation)w).isDone;
			if (w is WWW)
				return ((WWW)w).isDone;
			return true;
		}

		internal static void Run(bool endOfFrame)
		{
			s_Pass++;
			foreach (Coroutine c in s_All.ToArray())
			{
				if (c.done)
					continue;
				if (c.owner.m_Destroyed)
					Finish(c);
				else if (Ready(c, endOfFrame))
					Step(c);
			}
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_All.ToArray())
				if (ReferenceEquals(c.owner, owner) && match(c))
					Finish(c);
		}

		internal static void Clear()
		{
			foreach (Coroutine c in s_All)
				c.done = true;
			s_All.Clear();
		}
	}
}
