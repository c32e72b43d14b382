/*
 * A short-lived MonoBehaviour that plays a CustomZoombiniAnimationSync on its own clock. Each
 * Update steps the sync at the given rate and eases it. When the ease reports done, it finishes
 * the zoombini, settles the placement, destroys its own GameObject and runs the callback.
 * StartCustomZoombiniAnimationUpdateObject creates one and calls Init on it.
 */
using UnityEngine;
using System;

public class CustomZoombiniAnimationUpdate : MonoBehaviour
{
	public int fps = 15;
	
	public CustomZoombiniAnimationSync sync;
	public Action callback;
	private float nextUpdateTime = 0;
	private bool areFramesComplete = false;
	
	public void Init(CustomZoombiniAnimationSync sync, int fps = 15, Action callback = null)
	{
		this.sync = sync;
		this.fps = fps;
		this.callback = callback;
		
		//set to current time, then add to it
		nextUpdateTime = Time.time;
	}
	
	private void Update()
	{
		if(UnityEngine.Time.time > nextUpdateTime && !areFramesComplete)
		{
			areFramesComplete = sync.ManualAdvance(false);
			// At 15 fps the next step is due 1/15 ≈ 0.067 s after this one.
			nextUpdateTime = Time.time + 1f / fps;
		}
		
		if(sync.UpdateForLerp())
		{
			if (sync.Zoombini != null)
			{
				sync.Zoombini.AnimationComplete();
			}
			 
			sync.FinalizePlacement();
			// Destroy takes effect at the end of the frame, so the callback below still runs.
			Destroy(this.gameObject);
			
			
			if(callback != null)
			{
				callback.Invoke();
			}
		}
	}
	
	/// <summary>
	/// Method for quick setup of this custom animation move
	/// </summary>
	public static CustomZoombiniAnimationUpdate StartCustomZoombiniAnimationUpdateObject(CustomZoombiniAnimationSync syncToUpdate, int fps = 15, Action callback = null)
	{
		GameObject go = new GameObject();
		go.name = "CustomZoombiniAnimationUpdate";
		CustomZoombiniAnimationUpdate ca = go.AddComponent<CustomZoombiniAnimationUpdate>();
		ca.Init(syncToUpdate,fps,callback);
		
		return ca;
	}
	
	
}
