/*
 * Plays a tile's fall-through or pop-up animation together with a Zoombini through one
 * CustomZoombiniAnimationSync. Both public methods build a frame name and delegate to
 * PlayWithZoombini. PlayWithZoombini resets the sync object, points it at this controller and the
 * Zoombini, loads the animation set chosen by the Zoombini's feet trait, and plays it. When the
 * animation ends, the synced Zoombini is released and onComplete runs.
 */
using System;

public class TileAnimationController : SortedEntityAnimationController
{
	private const string FALL_THROUGH_FRAME = "tile{0}_fallThrough";
	private const string POP_UP_FRAME = "tile{0}_popUp";

	public CustomZoombiniAnimationSync customZoombiniAnimationSync = new CustomZoombiniAnimationSync();

	public void PlayZoombiniFallThrough(int tileIndex, ZoombiniController zc, Action onComplete)
	{
		// tileIndex is zero-based while frame names start at 1: tile 0 gives "tile1_fallThrough".
		PlayWithZoombini(string.Format(FALL_THROUGH_FRAME, tileIndex + 1), "fallThrough", zc, onComplete);
	}

	public void PlayZoombiniPopUp(int tileIndex, ZoombiniController zc, Action onComplete)
	{
		PlayWithZoombini(string.Format(POP_UP_FRAME, tileIndex + 1), "popUp", zc, onComplete);
	}

	private void PlayWithZoombini(string beginFrame, string animationName, ZoombiniController zc, Action onComplete)
	{
		// Clearing first detaches any Zoombini left from an earlier play before the new one is
		// set.
		customZoombiniAnimationSync.ClearSyncedZoombiniController();
		customZoombiniAnimationSync.SetSyncedZoombiniController(zc);
		customZoombiniAnimationSync.SetAnimationController(this);
		customZoombiniAnimationSync.SetAnimationBeginFrameName(beginFrame);
		// The set name comes from the FEET row of Zoombini.TRAIT_NAMES at this Zoombini's feet
		// value.
		string animationSetName = "zmb_LionsLair_" + Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, zc.Data.feet];
		customZoombiniAnimationSync.LoadDataForAnimation(animationSetName, animationName, true);
		customZoombiniAnimationSync.SyncAndPlay(delegate()
		{
			// The Zoombini is released before onComplete runs, so a new play started from the
			// callback is not cleared afterwards.
			customZoombiniAnimationSync.ClearSyncedZoombiniController();
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}
}
