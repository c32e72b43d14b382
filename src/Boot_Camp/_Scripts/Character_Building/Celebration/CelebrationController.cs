/*
 * Makes a list of Zoombinis jump one after another, with a random pause after each, through one
 * shared instance set in Awake. DoCelebration stops any running celebration, copies and reorders
 * the list, and stores the timing and sound settings in fields. It then starts the Celebration
 * coroutine, which reads those fields and clears the list when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CelebrationController : MonoBehaviour {

    public CelebrationController() { }

    // Data
    private static CelebrationController _instance;
	private List<MultipartBodyController> _zoombinis;
	private bool _playSFX;
	private float _timeDeltaMin;
	private float _timeDeltaMax;

	// Properties
	public static CelebrationController Instance {
		get { return _instance; }
	}

	// Functions
	void Awake() {
		_instance = this;
	}

	public void DoCelebration(List<MultipartBodyController> zoombinis, bool playSFX = false, float timeDeltaMin = 0.15f, float timeDeltaMax = 0.4f) {
		HaltCelebration();
		_zoombinis = new List<MultipartBodyController>();
		_zoombinis.AddRange(zoombinis);
		_zoombinis.Randomize();
		_timeDeltaMin = timeDeltaMin;
		_timeDeltaMax = timeDeltaMax;
		_playSFX = playSFX;
		// Started by name so that StopCoroutine("Celebration") in HaltCelebration can stop it.
		StartCoroutine("Celebration");
	}

	private IEnumerator Celebration() {
		foreach(ZoombiniController zc in _zoombinis) {
			if (zc != null) {
				zc.PlayAnimation(ZoombiniAnimations.JUMP, false);
				
				// Random.Range with floats can return either end, so the defaults give a pause of
				// 0.15 to 0.4 seconds.
				float timeDelta = UnityEngine.Random.Range(_timeDeltaMin, _timeDeltaMax);

				if (_playSFX) { ZoombiniSoundController.PlaySound(zc, ZoombiniSound.Excited); }

				yield return new WaitForSeconds(timeDelta);
			}
		}
		// Clearing the list here makes a later HaltCelebration call skip stopping a finished run.
		_zoombinis = null;
	}

	public void HaltCelebration () {
		if (_zoombinis != null)	{
			StopCoroutine("Celebration");
		}
	}
}
