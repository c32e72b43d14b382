/*
 * Plays a one-shot blur over frames 1 to 13. The mesh renderer is shown only while the blur plays,
 * and the optional callback runs after the blur hides again. PlayBlur needs Start to have run
 * first, since Start fetches the renderer.
 */
using UnityEngine;
using System;

public class FleensChaseBlurController : SortedEntityAnimationController
{
	private int blurStartFrame = 1;
	private int blurEndFrame = 13;

	private MeshRenderer meshRenderer;

	private Action callbackOnComplete;

	public FleensChaseBlurController() : base()
	{

	}

	protected override void Start()
	{
		meshRenderer = GetComponent<MeshRenderer>();
		meshRenderer.enabled = false;

		base.Start();
	}

	public void PlayBlur(Action callback = null)
	{
		meshRenderer.enabled = true;

		callbackOnComplete = callback;

		// OnBlurEnd runs when the non-looping range finishes, which hides the mesh and then
		// invokes the stored callback.
		GoToAndPlayByIndex(blurStartFrame, blurEndFrame, false, OnBlurEnd);
	}

	private void OnBlurEnd()
	{
		meshRenderer.enabled = false;

		if(callbackOnComplete != null)
		{
			callbackOnComplete();
		}
	}

}
