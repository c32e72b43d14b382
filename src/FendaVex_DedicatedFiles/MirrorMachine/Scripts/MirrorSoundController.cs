/*
 * Static helpers that play named mirror-machine clips through SecondaryAudioController, building
 * each path from the MirrorMachine audio folder and the clip name. PlayIntro is the only one that
 * passes a completion callback, which MirrorMachineController uses to start the music.
 */
using UnityEngine;
using System;

public class MirrorSoundController :MonoBehaviour
{
	const string kBaseAudioPath = "audio/MirrorMachine/";
	const string kBaseAudioPathZMB = "audio/zmb/";

	const string kPickupShard = "SMOboardGlow";
	const string kLeverPush = "SMOlever1";
    const string kLeverPull = "SMOlever2";
    const string kLeverGlow = "SMOleverGlow";
	const string kLevelStart = "SMOmainJewel";
	const string kActivate = "SMOPull1";
    const string kPlatformRotate = "SMOPull2";
	const string kSuccess = "SMOsuccess1a";
	const string kFail = "SMOunsuccess1a";
    const string kCartsLeave = "SMOcartLeave";
    const string kRadiation = "SMOradiation";
	
    public static void PlayIntro(Action callback)
    {
        PlaySound(kLevelStart, callback);
    }

	public static void PlayPickup()
	{
        PlaySound(kPickupShard);
	}

	public static void PlayLeverPush()
	{
		PlaySound(kLeverPush);
	}

    public static void PlayLeverPull()
	{
		PlaySound(kLeverPull);
	}

    public static void PlayLeverGlow()
    {
        PlaySound(kLeverGlow);
    }

	public static void PlayActivate()
	{
		PlaySound(kActivate);
	}
	public static void PlaySuccess()
	{
		PlaySound(kSuccess);
	}

	public static void PlayFail()
	{
		PlaySound(kFail);
	}

    public static void PlayCartsLeave()
    {
        PlaySound(kCartsLeave);
    }

    public static void PlayRadiation()
    {
        PlaySound(kRadiation);
    }

	public static void PlayPlatformRotate()
	{
		PlaySound(kPlatformRotate);
	}
	
	/// <summary>
	/// callback defaults to null; only PlayIntro supplies one.
	/// </summary>
	private static void PlaySound(string clipName, Action callback = null)
	{
        SecondaryAudioController.PlayResource(BuildAudioPath(clipName), callback);
	}

	private static string BuildAudioPath(string clipName)
	{
		// For example, PlayFail loads audio/MirrorMachine/SMOunsuccess1a.
		return kBaseAudioPath + clipName;
	}
}
