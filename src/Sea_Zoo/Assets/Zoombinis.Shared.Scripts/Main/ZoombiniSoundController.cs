/*
 * Plays a Zoombini's idle utterance as an audio resource whose name combines the sound, a hair
 * code and a nose code.
 */
using UnityEngine;

public class ZoombiniSoundController : MonoBehaviour
{
	private static string[]		HAIR_IDS		= {
		"H",	// hat
		"J",	// joey
		"N",	// ninja
		"T",	// tuft
		"M"		// mop
	};

	private static string[] NOSE_IDS		= {
		"2",	// orange
		"4",	// giraffe
		"3",	// bulb
		"1",	// roman
		"5"		// trunk
	};

	private static string FILENAME_FORMAT	= "audio/zmb/{0}{1}-Utter{2}-";

	//-----------------------------------------------------------
	// Use this for initialization
	void Start()
	{
	}
	
	public static void PlaySound(ZoombiniController zc, ZoombiniSound s)
	{
		Zoombini data = zc.Data;

		// Hair and nose index five-entry tables, so both must be 0–4. For example, Mutter1 with
		// hair 0 and nose 0 gives audio/zmb/Mutter1H-Utter2-.
		string hairId = HAIR_IDS[data.hair];
		string noseId = NOSE_IDS[data.nose];

		string sampleName = string.Format(FILENAME_FORMAT, s.ToString(), hairId, noseId);

		SecondaryAudioController.PlayResource(sampleName);
	}
}
