using System.Collections.Generic;

public class ZMBLogData : IDALogData
{
	public ZMBLogEventType eventType;
	public Dictionary<string, string> eventData;

	public ZMBLogData(ZMBLogEventType type, Dictionary<string, string> eventData = null)
	{
		eventType = type;
		this.eventData = eventData ?? new Dictionary<string, string>();
	}

	// The event's server code ((int)ZMBLogEventType) goes under the key "EventType", beside the event data.
	public Dictionary<string, string> ToDictionary()
	{
		Dictionary<string, string> ret = new Dictionary<string, string>(eventData);
		ret["EventType"] = ((int)eventType).ToString();
		return ret;
	}
}
