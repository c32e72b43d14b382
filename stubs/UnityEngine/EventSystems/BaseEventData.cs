// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData (no engine here): carries the UI object a handler was called for.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public GameObject selectedObject { get; set; }
	}
}
