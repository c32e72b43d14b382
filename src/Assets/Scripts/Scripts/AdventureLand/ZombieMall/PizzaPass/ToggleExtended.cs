using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A Toggle whose OnPointerClick(BaseEventData) flips isOn and raises onClicked; clicks are ignored
/// while inactive or not interactable.
/// </summary>
public class ToggleExtended : Toggle
{
	public UnityEvent onClicked = new UnityEvent();

	public void OnPointerClick(BaseEventData eventData)
	{
		if (!isActiveAndEnabled || !interactable)
		{
			return;
		}
		isOn = !isOn;
		onClicked.Invoke();
	}
}
