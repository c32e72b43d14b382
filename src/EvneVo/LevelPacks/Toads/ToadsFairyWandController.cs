/*
 * Shows a clickable wand that switches the game mode when clicked, unless the game is paused, and
 * shows its fill level as a vertical scale. A static singleton set in Start lets other code show
 * the wand or set its fill, and Start hides the wand at once.
 */
using UnityEngine;

public class ToadsFairyWandController : MonoBehaviour {
	private static ToadsFairyWandController _singleton;

	#region references
	[SerializeField]
	private Transform _wandFillLayer;
	#endregion


	#region instance methods
	void Start() {
		_singleton = this;
		ShowWand(false);
	}

	void OnDestroy() {
		_singleton = null;
	}

	/// <summary>
	/// Does nothing while the wand's object is inactive, so a hidden wand cannot be clicked.
	/// </summary>
	void OnMouseUpAsButton() {
		if(!DataManager.Instance.GameIsPaused) {
			ToadsController.SwitchGameMode();
		}
	}
	#endregion


	#region static methods
	/// <summary>
	/// The value becomes the fill layer's y scale directly: 0.5 gives half the height that 1 gives.
	/// </summary>
	public static void SetFillAmount(float percentage) {
		Vector3 newScale = _singleton._wandFillLayer.localScale;
		newScale.y = percentage;
		_singleton._wandFillLayer.localScale = newScale;
	}

	public static void ShowWand(bool isShown) {
		_singleton.gameObject.SetActive(isShown);
	}
	#endregion
}
