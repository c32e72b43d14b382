/*
 * Runs the wand mode in which the player picks two free tiles and has them swapped. OnTileClick
 * collects the clicks in a shared selection list, makes each picked tile glow, and on the second
 * pick clears the glow, asks ToadsController to swap the pair and clears the list. StartFairyMode
 * and EndFairyMode fade an overlay sprite in or out with coroutines, and EndFairyMode also drops
 * any half-finished selection. PlaybackBrunoAnimation schedules scripted clicks and mode switches
 * on an animation's frames. All static entry points go through _instance, so they only work after
 * Start and before OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ToadsFairyModeController : MonoBehaviour {
	private static ToadsFairyModeController _instance = null;

	/// <summary>
	/// True only while no tile is selected.
	/// </summary>
	public static bool CanMove { get { return _instance._selectedTiles.Count == 0; } }

	[SerializeField]
	private EntityAnimationController _brunoAnimation;

	[SerializeField]
	private SpriteRenderer _fairyModeOverlay;

	/// <summary>
	/// Alpha changes by deltaTime times this value each frame, so with 2 a full fade takes about
	/// half a second.
	/// </summary>
	[SerializeField]
	private int _fadeSpeedMultiplier;
	private float _currentAlpha;

	/// <summary>
	/// Static and never reset in Start, so the chime sequence carries on across scene reloads.
	/// </summary>
	private static int wandUses;

	/// <summary>
	/// Holds at most two entries, because it is cleared as soon as it reaches two.
	/// </summary>
	private List<MathfEx.IntVector2> _selectedTiles;


	#region static methods
	public static void OnTileClick(int x, int y) {
		// Clicks are ignored unless the wand is active and the tile is free.
		if(ToadsController.IsWandActive && !ToadsTileMovementController.IsGridTileOccupied(x, y)) {
			if(ToadsController.IsLevelStarted) {
				// Cycles through chimes 0 to 3: the fifth counted use plays chime 0 again.
				ToadsAudioManager.PlayChime(wandUses % 4);
				wandUses += 1;
			}

			_instance._selectedTiles.Add(new MathfEx.IntVector2(x, y));
			ToadsController.GetTileView(x, y).SetGlowVisible(true);

			if(_instance._selectedTiles.Count == 2) {
				// Glow is removed while the list still holds both tiles, since
				// RemoveAllSelectionGlow walks that list.
				RemoveAllSelectionGlow();

				int score = ToadsController.SwapTiles(_instance._selectedTiles[0].x, _instance._selectedTiles[0].y, 
				                         _instance._selectedTiles[1].x, _instance._selectedTiles[1].y);
				// A swap scoring zero or less switches the game mode through ToadsController.
				if(score <= 0) {
					ToadsController.SwitchGameMode();
				}
				_instance._selectedTiles.Clear();
			}
		}
	}
	#endregion

	#region instance methods
	void Start() {
		_instance = this;
		_selectedTiles = new List<MathfEx.IntVector2>();
	}

	void OnDestroy() {
		_instance = null;
	}
	#endregion

	#region static methods
	/// <summary>
	/// The first four OnTileClick calls go through the same selection path as a player's clicks, so
	/// they only take effect if the wand is active and the tiles are free. The two direct SwapTiles
	/// calls then swap the same pairs without any selection or glow.
	/// </summary>
	public static void PlaybackBrunoAnimation(Action callback) {
		// Automate swaps so first real move is one we want to guide them toward
		OnTileClick(4,5);
		OnTileClick(3,7);
		OnTileClick(8,4);
		OnTileClick(10,4);
		ToadsController.SwapTiles(4,5,3,7);
		ToadsController.SwapTiles(8,4,10,4);

		// The second argument of each AddFrameCommand is the animation frame at which the action
		// runs. Clicks at frames 9 and 16 form one pair, and clicks at 26 and 32 form a second.
		_instance._brunoAnimation.AddFrameCommand(() => SecondaryAudioController.PlayResource("audio/Toads/LPADfairy"), 1);

		_instance._brunoAnimation.AddFrameCommand(() => { ToadsController.SwitchGameMode(); OnTileClick(4,5); }, 9);
		_instance._brunoAnimation.AddFrameCommand(() => OnTileClick(3,7), 16);
		_instance._brunoAnimation.AddFrameCommand(() => OnTileClick(8,4), 26);
		_instance._brunoAnimation.AddFrameCommand(() => OnTileClick(10,4), 32);
		_instance._brunoAnimation.AddFrameCommand(() => {
			ToadsController.SwitchGameMode();
			ToadsFairyWandController.ShowWand(true);
			ToadsAudioManager.PlayWandLand();
		}, 77);
		// Plays frames 1 to 79, which covers the last command at frame 77, then calls callback.
		_instance._brunoAnimation.GoToAndPlay(1, 79, false, callback);
	}

	public static void StartFairyMode() {
		// Stopping the fade-out first keeps two coroutines from driving the alpha at once. The
		// fade-in starts from the current alpha, not from 0.
		_instance.StopAllCoroutines();
		_instance.StartCoroutine(_instance.DoFadeIn());
	}

	public static void EndFairyMode() {
		_instance.StopAllCoroutines();
		_instance.StartCoroutine(_instance.DoFadeOut());

		RemoveAllSelectionGlow();
		_instance._selectedTiles.Clear();
	}

	private static void RemoveAllSelectionGlow() {
		for(int i = 0; i < _instance._selectedTiles.Count; i++) {
			ToadsController.GetTileView(_instance._selectedTiles[i].x, _instance._selectedTiles[i].y).SetGlowVisible(false);
		}
	}
	#endregion


	#region instance methods
	/// <summary>
	/// Steps alpha up once per frame and then pins it to exactly 1, because the last step can
	/// overshoot.
	/// </summary>
	IEnumerator DoFadeIn() {
		while(_currentAlpha < 1) {
			_currentAlpha += Time.deltaTime * _fadeSpeedMultiplier;
			UpdateOverlayAlpha(_currentAlpha);
			yield return 0;
		}

		_currentAlpha = 1;
		UpdateOverlayAlpha(_currentAlpha);
	}

	/// <summary>
	/// Mirror of DoFadeIn: steps alpha down, then pins it to exactly 0.
	/// </summary>
	IEnumerator DoFadeOut() {
		while(_currentAlpha > 0) {
			_currentAlpha -= Time.deltaTime * _fadeSpeedMultiplier;
			UpdateOverlayAlpha(_currentAlpha);
			yield return 0;
		}

		_currentAlpha = 0;
		UpdateOverlayAlpha(_currentAlpha);
	}

	/// <summary>
	/// Color is a struct, so it is copied, changed and assigned back for the change to apply.
	/// </summary>
	void UpdateOverlayAlpha(float alpha) {
		Color currentColor = _fairyModeOverlay.color;
		currentColor.a = alpha;
		_fairyModeOverlay.color = currentColor;
	}
	#endregion
}
