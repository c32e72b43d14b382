using UnityEngine;

// UI controls as a scene's canvas holds them (UiClicks does the player's clicks on them).
public static class UiParts
{
	public static T Add<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			// The parent is set without keeping world values, so the control takes the parent's
			// space from its default local transform.
			go.transform.SetParent(parent, false);
		}
		return go.AddComponent<T>();
	}

	// A control inside its own holder object, for scenes that show or hide the holder.
	public static T AddInHolder<T>(string name, Transform parent = null) where T : Component
	{
		// The returned component lives on the inner object, so hiding the holder hides the
		// control.
		GameObject holder = new GameObject(name + " Holder");
		if (parent != null)
		{
			holder.transform.SetParent(parent, false);
		}
		return Add<T>(name, holder.transform);
	}

	public static bool Click(UnityEngine.UI.Button button)
	{
		return UiClicks.Click(button);
	}
}
