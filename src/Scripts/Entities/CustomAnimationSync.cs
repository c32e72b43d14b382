using System;
using UnityEngine;
using pumpkin.events;
using pumpkin.display;

/// <summary>
/// Base with no-op members. ManualAdvance and UpdateForLerp return false here, so a
/// CustomAnimationUpdate driving this base class never finishes.
/// </summary>
public class CustomAnimationSync
{
	public CustomAnimationSync()
	{
	}
	
	public virtual void ClearSyncedZoombiniController()
	{
	}
	
	public virtual void SetSyncedGameObject(GameObject go)
	{
	}

	public virtual bool UseOffset { get; set; }
	
	public virtual void SetAnimationBeginFrameName(string name, string endName = null)
	{
	}
	
	public virtual void SetAnimationController(EntityAnimationController animationController)
	{
	}
	
	public virtual void SyncAndPlay(System.Action callback = null)
	{
	}
	
	public virtual bool ManualAdvance(bool willLerp)
	{
		return false;
	}
	
	public virtual void UpdateSubframesForFleenBody (int subframeNumber)
	{
	}
	
	public virtual void PlayFrameAudio (string audioPath)
	{
	}
	
	public virtual bool UpdateForLerp ()
	{
		return false;
	}
	
	public virtual void FinalizePlacement ()
	{
	}
}

/// <summary>
/// One-shot driver: advances the sync at fps frames per second, then destroys itself and calls back
/// once the lerp is done.
/// </summary>
public class CustomAnimationUpdate : MonoBehaviour 
{
	public CustomAnimationSync sync;
	public Action callback;
	public int fps = 15;
	private float nextUpdateTime;
	private bool areFramesComplete;

	public void Init( CustomAnimationSync sync, int fps = 15, Action callback = null )
	{
		this.sync = sync;
		this.fps = fps;
		this.callback = callback;
		// Starting at the current time makes the first advance happen on the first Update.
		this.nextUpdateTime = Time.time;
	}

	private void Update()
	{
		if ( Time.time >= this.nextUpdateTime && ! this.areFramesComplete )
		{
			// Latches: once ManualAdvance returns true, no more advances happen, but UpdateForLerp
			// is still polled each frame.
			this.areFramesComplete = this.sync.ManualAdvance( true );
			// E.g. fps 15 gives about 0.067 s between advances. An fps of 0 gives an infinite
			// interval, so only the first frame advances.
			this.nextUpdateTime = Time.time + 1f/this.fps;
		}
		
		// Exit when we are done lerping.
		if ( sync.UpdateForLerp () ) 
		{
			//The sorting layer breaks if it switches during a lerp. This skips the lerp in case they switch
			sync.FinalizePlacement();

			// Order is important. This prevents a quick flicker in between animations
			Destroy( this.gameObject );

			// Then we finish
			if ( this.callback != null ) this.callback();
			return;
		}
	}

	/// <summary>
	/// Parented under the active module, so it is destroyed along with that module's GameObject.
	/// </summary>
	public static CustomAnimationUpdate StartCustomAnimationUpdateObject( CustomAnimationSync syncToUpdate, int fps = 15, Action callback = null )
	{
		// Make a new game object to track the animation update.
		GameObject customZoombiniAnimationUpdateGameObject = new GameObject();
		customZoombiniAnimationUpdateGameObject.name = "CustomZoombiniAnimationUpdate";

		// Add it to the current scene.
		customZoombiniAnimationUpdateGameObject.transform.parent = MainController.Instance.ActiveModule.gameObject.transform;

		// Attach the custom animation to it.
		CustomAnimationUpdate cau = customZoombiniAnimationUpdateGameObject.AddComponent<CustomAnimationUpdate>();
		cau.Init( syncToUpdate, fps, callback );

		// Return it just in case the caller wants to use it.
		return cau;
	}
}
