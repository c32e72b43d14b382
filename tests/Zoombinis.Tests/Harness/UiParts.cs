using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// UI widgets as module scenes hold them (on RectTransforms, buttons wired to their handler), and the player's click on a toggle.
public static class UiParts
{
	public static GameObject Rect(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<RectTransform>();
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	public static Button Button(string name, UnityAction onClick, Transform parent = null)
	{
		Button b = Rect(name, parent).AddComponent<Button>();
		Text(name + " Text", b.transform);
		if (onClick != null)
		{
			b.onClick.AddListener(onClick);
		}
		return b;
	}

	public static Text Text(string name, Transform parent = null)
	{
		return Rect(name, parent).AddComponent<Text>();
	}

	public static Image Image(string name, Transform parent = null)
	{
		return Rect(name, parent).AddComponent<Image>();
	}

	public static Toggle Toggle(string name, Transform parent = null)
	{
		return Rect(name, parent).AddComponent<Toggle>();
	}

	// A click on a toggle: it flips, then its EventTrigger's pointer-click entry runs with the toggle as the selected object.
	public static void Click(Toggle toggle, UnityAction<BaseEventData> pointerClick)
	{
		toggle.isOn = !toggle.isOn;
		BaseEventData data = new BaseEventData();
		data.selectedObject = toggle.gameObject;
		pointerClick(data);
	}
}
