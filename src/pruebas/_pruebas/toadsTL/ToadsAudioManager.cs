/*
 * Plays the toad game's sound effects by short file name. Each public method picks an entry from
 * one static list, and PlayAudio prefixes that entry with the audio/Toads/ folder. The path and an
 * optional completion callback then go to SecondaryAudioController. The crab and toad controllers
 * call these methods from animation frame scripts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ToadsAudioManager : MonoBehaviour {
	private const string PATH = "audio/Toads/";
	
	private static List<string> _chimes = new List<string>() {
		"LPADchime1",
		"LPADchime2",
		"LPADchime3",
		"LPADchime4"
	};
	
	private static List<string> _crabMoves = new List<string>() {
		"LPADcrab2"
	};
	
	private static List<string> _crabSplash = new List<string>() {
		"LPADcrab1"
	};
	
	private static List<string> _frogJump = new List<string>() {
		"LPADfrog2"
	};
	
	private static List<string> _frogSpring = new List<string>() {
		"LPADfrog3"
	};
	
	private static List<string> _frogLand = new List<string>() {
		"LPADland1",
		"LPADland2"
	};
	
	private static List<string> _splashes = new List<string>() {
		"LPADsplash1",
		"LPADsplash2",
		"LPADsplash3"
	};
	
	private static List<string> _wandLand = new List<string>() {
		"LPADwand"
	};
	
	/// <summary>
	/// For example, fileName LPADwand gives audio/Toads/LPADwand.
	/// </summary>
	private static string BuildAudioPath (string fileName) {
		return(string.Format ("{0}{1}", PATH, fileName));
	}
	
	/// <summary>
	/// The callback is passed through unchanged; the public methods default it to null.
	/// </summary>
	private static void PlayAudio (string audioFileName, Action callback) {
		SecondaryAudioController.PlayResource (BuildAudioPath (audioFileName), callback);
	}
	
	/// <summary>
	/// order indexes _chimes directly, so only 0 to 3 are valid, and any other value throws from
	/// the List indexer.
	/// </summary>
	public static void PlayChime (int order, Action callback = null) {
		PlayAudio (_chimes[order], callback);
	}
	
	public static void PlayRandomFrogJump (Action callback = null) {
		PlayAudio (_frogJump.GetRandomElement (), callback);
	}
	
	public static void PlayRandomFrogSpring (Action callback = null) {
		PlayAudio (_frogSpring.GetRandomElement (), callback);
	}
	
	public static void PlayRandomCrabMove (Action callback = null) {
		PlayAudio (_crabMoves.GetRandomElement (), callback);
	}
	
	public static void PlayRandomCrabSplash (Action callback = null) {
		PlayAudio (_crabSplash.GetRandomElement (), callback);
	}
	
	public static void PlayRandomFrogLand (Action callback = null) {
		PlayAudio (_frogLand.GetRandomElement (), callback);
	}
	
	public static void PlayRandomSplash (Action callback = null) {
		PlayAudio (_splashes.GetRandomElement (), callback);
	}
	
	public static void PlayWandLand (Action callback = null) {
		PlayAudio (_wandLand.GetRandomElement (), callback);
	}
}
