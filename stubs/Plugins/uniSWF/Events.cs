// Stand-in for uniSWF's pumpkin.events (CEvent, EventDispatcher): named events delivered synchronously to listeners.
using System.Collections.Generic;

namespace pumpkin.events
{
	public class CEvent
	{
		public static string ENTER_FRAME = "enterFrame";
		public static string CHANGED = "changed";

		public string type;

		public CEvent(string type)
		{
			this.type = type;
		}
	}

	public class EventDispatcher
	{
		public delegate void EventCallback(CEvent e);

		Dictionary<string, List<EventCallback>> listeners = new Dictionary<string, List<EventCallback>>();

		public void addEventListener(string type, EventCallback callback)
		{
			List<EventCallback> list;
			if (!listeners.TryGetValue(type, out list))
			{
				list = new List<EventCallback>();
				listeners[type] = list;
			}
			if (!list.Contains(callback))
				list.Add(callback);
		}

		public void removeEventListener(string type, EventCallback callback)
		{
			List<EventCallback> list;
			if (listeners.TryGetValue(type, out list))
				list.Remove(callback);
		}

		public bool hasEventListener(string type)
		{
			List<EventCallback> list;
			return listeners.TryGetValue(type, out list) && list.Count > 0;
		}

		public void dispatchEvent(CEvent e)
		{
			List<EventCallback> list;
			if (!listeners.TryGetValue(e.type, out list))
				return;
			foreach (EventCallback callback in list.ToArray())
				callback(e);
		}
	}
}
