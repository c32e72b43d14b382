using UnityEngine;
using UnityEngine.UI;

// A player's clicks: UI buttons and toggles answer only when shown and interactable; a collider click reaches
// OnMouseDown/OnMouseUp/OnMouseUpAsButton only while the object is shown and its collider enabled, as Unity's picking does.
public static class UiClicks
{
	public static bool Click(Button b)
	{
		// A hidden or non-interactable control returns false and its handlers never run, as with a
		// click that misses.
		if (!b.gameObject.activeInHierarchy || !b.interactable)
		{
			return false;
		}
		b.onClick.Invoke();
		return true;
	}

	public static bool Click(Toggle t)
	{
		if (!t.gameObject.activeInHierarchy || !t.interactable)
		{
			return false;
		}
		// Flipping isOn fires onValueChanged the way a real click does.
		t.isOn = !t.isOn;
		return true;
	}

	public static bool Tap(GameObject go)
	{
		Collider2D c = go.GetComponent<Collider2D>();
		if (!go.activeInHierarchy || c == null || !c.enabled)
		{
			return false;
		}
		Input.SetMousePosition(go.transform.position);
		Input.SetMouseButton(0, true);
		// With DontRequireReceiver, an object lacking a handler is passed over without an error.
		go.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		GameHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		go.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
		// OnMouseUpAsButton is sent too, because the release happens over the object that was
		// pressed.
		go.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
		GameHost.RunFrames(1);
		return true;
	}

	// A press and release of the mouse anywhere (as to skip an intro).
	public static void ClickAnywhere()
	{
		// No position is set, so the press lands wherever the pointer last was.
		Input.SetMouseButton(0, true);
		GameHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		GameHost.RunFrames(1);
	}

	// The dialog box's button with this index, clicked (the HUD's dialogs answer through their buttons).
	public static bool ClickDialogButton(DialogBoxController dialog, int index)
	{
		// An index past the dialog's buttons throws.
		return Click(SceneFields.Get<System.Collections.Generic.List<Button>>(dialog, "_buttons")[index]);
	}
}
