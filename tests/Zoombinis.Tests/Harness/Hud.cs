using UnityEngine;
using UnityEngine.UI;

// The HUD's buttons as the player sees them in the active button group (Arrow, Help, Map, Skip).
public static class Hud
{
	public static Button Button(string name)
	{
		HUDButtonGroup group = SceneFields.Get<HUDButtonGroup>(HUDController.Instance, "_activeButtonGroup");
		// "Arrow" becomes the field "_arrowButton"; the Button may sit on a child of that object.
		return SceneFields.Get<GameObject>(group, "_" + name.ToLowerInvariant() + "Button").GetComponentInChildren<Button>();
	}

	// The player's press of the arrow: only an enabled (interactable) button can be pressed.
	public static bool PressArrow()
	{
		Button arrow = Button("Arrow");
		if (!arrow.interactable)
		{
			return false;
		}
		arrow.onClick.Invoke();
		return true;
	}
}
