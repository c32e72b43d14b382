/*
 * Drives a set of hoop animators together: Show, Hide and SetSortingLayerIndex apply to every
 * controller in the array, and ShowMask runs the optional mask animator.
 */
using System;
using UnityEngine;

public class BubblewonderAbyssHoopController : MonoBehaviour
{
	public Vector2 _bubbleOffset;
	public BubblewonderAbyssHoopAnimationController[] _animationControllers;
	public BubblewonderAbyssHoopAnimationController _maskAnimationController;

	public void Show(Action callback = null)
	{
		BubblewonderAbyssHoopAnimationController[] array = this._animationControllers;
		for (int i = 0; i < array.Length; i++)
		{
			BubblewonderAbyssHoopAnimationController hoop = array[i];
			hoop.ShowHoop(callback);
			// Only the first controller gets the callback and the rest get null, so the caller's
			// callback goes to one animator, not to each.
			callback = null;
		}
	}

	public void ShowMask()
	{
		if (this._maskAnimationController != null)
		{
			this._maskAnimationController.ShowHoopMask();
		}
	}

	public void Hide(Action callback = null)
	{
		BubblewonderAbyssHoopAnimationController[] array = this._animationControllers;
		for (int i = 0; i < array.Length; i++)
		{
			BubblewonderAbyssHoopAnimationController hoop = array[i];
			hoop.HideHoop(callback);
			callback = null;
		}
	}

	public void SetSortingLayerIndex(int index)
	{
		// Hoops are set two orders below the given index, so 10 becomes 8.
		int adjustedIndex = index - 2;
		BubblewonderAbyssHoopAnimationController[] array = this._animationControllers;
		for (int i = 0; i < array.Length; i++)
		{
			BubblewonderAbyssHoopAnimationController hoop = array[i];
			hoop._orderInLayer = adjustedIndex;
			hoop.UpdateLayerSorting();
		}
	}
}
