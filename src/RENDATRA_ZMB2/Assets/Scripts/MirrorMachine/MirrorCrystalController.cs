/*
 * Drives the big gem's animations and the two zoombini reflections shown inside it. Reflections
 * are filled with zoombini data, shown, and blurred from 0.01 down to 0 by a coroutine; resetting
 * blurs them back up and hides them only once that finishes. RaiseCrystal and LowerCrystal record
 * where the gem went so ReturnCrystal can pick the matching return clip; every clip is built by
 * BuildCrystalSync and run through CustomAnimationUpdate.
 */
using UnityEngine;
using System.Collections;
using System;

public class MirrorCrystalController : MonoBehaviour 
{
	private const string kCenterToUp = "ascend";
	private const string kUpToCenter = "ascend_return";
	private const string kCenterToDown = "descend";
	private const string kDownToCenter = "descend_return";
	private const string kAnimationSetName = "bigGem_ani";
	private const string kGemSparkle = "sparkle";

	[SerializeField] private EntityAnimationController _crystalAnimation;
	[SerializeField] private MirrorSpriteController _leftZoombini;
	[SerializeField] private MirrorSpriteController _rightZoombini;
	/// <summary>
	/// Set only by RaiseCrystal and LowerCrystal; it starts at Center, the enum's first value.
	/// </summary>
	private CrystalState _crystalState;

	public void UpdateCrystalReflection(Zoombini leftZoombini, Zoombini rightZoombini)
	{
		_leftZoombini.InitWithData(leftZoombini);
		_rightZoombini.InitWithData(rightZoombini);
		StartCoroutine(BlurIn());
		SetReflectionsVisible(true);
	}

	public void ResetCrystalReflection()
	{
		StartCoroutine(BlurOut(delegate
		{
			SetReflectionsVisible(false);
		}));
	}

	private void SetReflectionsVisible(bool visible)
	{
		_leftZoombini.gameObject.SetActive(visible);
		_rightZoombini.gameObject.SetActive(visible);
	}

	/// <summary>
	/// At 0.05 blur per second, the 0.01 start reaches zero in about 0.2 s, around 12 frames at 60
	/// fps; the writes after the loop pin it to exactly 0 once the loop overshoots.
	/// </summary>
	private IEnumerator BlurIn()
	{
		float blurAmt = 0.01f;

		while (blurAmt >= 0)
		{
			_leftZoombini.blurAmount = blurAmt;
			_rightZoombini.blurAmount = blurAmt;

			blurAmt -= Time.deltaTime * 0.05f;
			_leftZoombini.UpdateDeformers();
			_rightZoombini.UpdateDeformers();
			yield return 0;
		}

		_leftZoombini.blurAmount = 0f;
		_rightZoombini.blurAmount = 0f;
		_leftZoombini.UpdateDeformers();
		_rightZoombini.UpdateDeformers();
	}

	/// <summary>
	/// Works like BlurIn in reverse: it rises from 0 past 0.01 in about 0.2 s, is pinned to 0.01,
	/// and only then calls onComplete, which must not be null.
	/// </summary>
	private IEnumerator BlurOut(Action onComplete)
	{
		float blurAmt = 0f;

		//reset zoombini look gets returns deformers
		while (blurAmt <= 0.01f)
		{
			_leftZoombini.blurAmount = blurAmt;
			_rightZoombini.blurAmount = blurAmt;

			blurAmt += Time.deltaTime * 0.05f;
			_leftZoombini.UpdateDeformers();
			_rightZoombini.UpdateDeformers();
			yield return 0;
		}

		_leftZoombini.blurAmount = 0.01f;
		_rightZoombini.blurAmount = 0.01f;
		_leftZoombini.UpdateDeformers();
		_rightZoombini.UpdateDeformers();

		onComplete();
	}

	/// <summary>
	/// Plays the up-to-center clip without touching _crystalState.
	/// </summary>
	public void PlayFirstDrop()
	{
		CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
		sync.SetSyncedGameObject(_crystalAnimation.gameObject);
		sync.LoadDataForAnimation(kAnimationSetName, kUpToCenter, true, MirrorMachineController.CustomMirrorAnimations);

		CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15);
	}

	public void RaiseCrystal()
	{
		_crystalState = CrystalState.Up;

		CustomAnimationUpdate.StartCustomAnimationUpdateObject(BuildCrystalSync(kCenterToUp), 15);
	}

	public void LowerCrystal()
	{
		_crystalState = CrystalState.Down;

		CustomAnimationUpdate.StartCustomAnimationUpdateObject(BuildCrystalSync(kCenterToDown), 15);
	}

	/// <summary>
	/// From Center no clip starts and onComplete is never called; only Up and Down have return
	/// clips.
	/// </summary>
	public void ReturnCrystal(Action onComplete)
	{
		switch (_crystalState)
		{
			case CrystalState.Up:
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(BuildCrystalSync(kUpToCenter), 15, onComplete);
				break;
			case CrystalState.Down:
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(BuildCrystalSync(kDownToCenter), 15, onComplete);
				break;
		}
	}

	public void PlayCrystalSparkle()
	{
		_crystalAnimation.GoToAndPlay(kGemSparkle, "sparkle_end", false);
	}

	private CustomZoombiniAnimationSync BuildCrystalSync(string crystalAnimationName)
	{
		CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
		sync.SetSyncedGameObject(_crystalAnimation.gameObject);
		sync.LoadDataForAnimation(kAnimationSetName, crystalAnimationName, true, MirrorMachineController.CustomMirrorAnimations);

		return sync;
	}

	private enum CrystalState
	{
		Center,
		Up,
		Down
	}
}
