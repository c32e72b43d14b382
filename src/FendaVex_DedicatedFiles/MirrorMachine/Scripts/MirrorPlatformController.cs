/*
 * Steps a platform through eight rotation positions and shows two opposite crystals at each one.
 * PlayRotate stores the callbacks and plays the attached Animation. Each PlatformRotateUpdate call
 * advances one step, plays the rotate sound and passes the new position to the update callback.
 * Update fires the completion callback once the animation stops.
 */
using UnityEngine;
using System;

public class MirrorPlatformController :MonoBehaviour
{

	[SerializeField] private GameObject[]  _crystalPositions;

	private const int ROTATE_POSITIONS =8;
	private int _rotatePosition = 0;
	private Action _callbackOnComplete;
	private Action<int> _callbackOnUpdate;

    private void Update()
    {
        // The completion callback is cleared after it fires, so it runs once per PlayRotate.
        if(!GetComponent<Animation>().isPlaying && _callbackOnComplete != null)
        {
            _callbackOnComplete();
            _callbackOnComplete = null;
        }
    }

    public void PlayRotate(Action<int> callbackOnUpdate,Action callbackOnComplete)
	{
		_callbackOnComplete = callbackOnComplete;
        _callbackOnUpdate = callbackOnUpdate;
		GetComponent<Animation> ().Play ();
	}

	public void PlatformRotateUpdate(	)
	{
		UpdateCrystals ();
        MirrorSoundController.PlayPlatformRotate();
		if (_callbackOnUpdate != null)
			_callbackOnUpdate (_rotatePosition);
	}

	private void UpdateCrystals()
	{
		DisableAllCrystals ();
		// Wraps through BetterMod by 8, so position 7 steps to 0. The opposite crystal is four
		// steps ahead, so position 6 shows crystals 6 and 2, and _crystalPositions needs at least
		// eight entries.
		_rotatePosition = (_rotatePosition + 1).BetterMod(ROTATE_POSITIONS);

		int showPos = _rotatePosition;
		int showOppPos = (_rotatePosition + 4).BetterMod(ROTATE_POSITIONS);

		_crystalPositions [showPos].SetActive (true);
		_crystalPositions [showOppPos].SetActive (true);

	}

	private void DisableAllCrystals()
	{
		for (int i = 0; i < _crystalPositions.Length; i++) 
		{
			_crystalPositions [i].SetActive (false);
		}
	}
}
