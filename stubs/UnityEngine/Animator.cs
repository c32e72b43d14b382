// Stand-in for Unity's UnityEngine.Animator and legacy Animation (no engine here): no state machine runs; Animator keeps its bools and triggers, and Animation plays for a fixed short time.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
		readonly HashSet<string> m_Triggers = new HashSet<string>();

		public void SetBool(string name, bool value) { m_Bools[name] = value; }

		public bool GetBool(string name)
		{
			bool v;
			return m_Bools.TryGetValue(name, out v) && v;
		}

		public void SetFloat(string name, float value) { }

		public void SetTrigger(string name) { m_Triggers.Add(name); }

		public void ResetTrigger(string name) { m_Triggers.Remove(name); }

		public bool IsTriggerSet(string name) { return m_Triggers.Contains(name); }
	}

	public class Animation : Behaviour
	{
		const float PlayLength = 0.5f;
		float m_EndTime = -1f;

		public bool isPlaying { get { return Time.time < m_EndTime; } }

		public bool Play()
		{
			m_EndTime = Time.time + PlayLength;
			return true;
		}
	}
}
