/*
 * Turns three clip events into sorting changes and C# events. MoveToForeground puts the renderer
 * on the Foreground layer at order 101 and raises OnLayerSwitch. MoveToForegroundFurther raises
 * only the order, to 110 on the current layer, and raises OnLayerSwitchFurther; ZMBSmackGem is
 * passed on as OnZMBSmackGem. Listeners are added before base.Start and removed before
 * base.OnDestroy.
 */
using System;
using pumpkin.events;
using UnityEngine;

public class MirrorMachineCartAnimationController : SortedEntityAnimationController
{
	protected override void Start()
	{
		Clip.addEventListener("MoveToForeground", OnMoveToForeground);
		Clip.addEventListener("MoveToForegroundFurther", OnMoveToForegroundFurther);
		Clip.addEventListener("ZMBSmackGem", OnZMBHitGem);
		
		base.Start();
	}
	
	protected override void OnDestroy()
	{
		Clip.removeEventListener("MoveToForeground", OnMoveToForeground);
		Clip.removeEventListener("MoveToForegroundFurther", OnMoveToForegroundFurther);
		Clip.removeEventListener("ZMBSmackGem", OnZMBHitGem);
		base.OnDestroy ();
	}

	private void OnMoveToForeground(CEvent e)
	{
		_sortingLayerName = "Foreground";
		_orderInLayer = 101;
		UpdateLayerSorting();
		if (OnLayerSwitch != null) OnLayerSwitch();
	}

	public event System.Action OnLayerSwitch;

	private void OnMoveToForegroundFurther(CEvent e)
	{
		_orderInLayer = 110;
		UpdateLayerSorting ();
		if (OnLayerSwitchFurther != null) OnLayerSwitchFurther();
	}

	public event System.Action OnLayerSwitchFurther;
	
	private void OnZMBHitGem(CEvent e)
	{
		if (OnZMBSmackGem != null)
			OnZMBSmackGem();
	}
	
	public event System.Action OnZMBSmackGem;
}
