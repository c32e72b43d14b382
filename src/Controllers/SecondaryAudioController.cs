/*
 * Plays one-off clips, such as narration, on their own GameObjects, each with an AudioSource and a
 * SecondaryAudioSource. A static list tracks the sources for StopAll and SetMuted, and only Remove
 * takes a source out of that list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class SecondaryAudioController
{
	private const string NARRATION_FOLDER = "/narrator/";

	private static List<SecondaryAudioSource> _sources = new List<SecondaryAudioSource>();

	public static SecondaryAudioSource PlayResource(string path, Action onDone = null)
	{
		GameObject go = new GameObject("SecondaryAudio " + path);
		AudioSource audio = go.AddComponent<AudioSource>();
		SecondaryAudioSource source = go.AddComponent<SecondaryAudioSource>();
		audio.clip = Resources.Load<AudioClip>(path);
		// A new clip starts muted when SoundManager reports sound effects muted.
		audio.mute = SoundManager.instance != null && SoundManager.instance.SfxMuted;
		// Only paths containing "/narrator/" get a caption name: "audio/narrator/Succeed2" gives
		// "Succeed2", and any other path gives null.
		string caption = path.Contains(NARRATION_FOLDER) ? path.Substring(path.LastIndexOf('/') + 1) : null;
		source.Play(audio, onDone, caption);
		_sources.Add(source);
		return source;
	}

	public static void StopAll(bool invokeCallbacks)
	{
		// Looping over a copy keeps the loop intact if sources leave _sources while being stopped.
		foreach (SecondaryAudioSource source in _sources.ToArray())
		{
			source.Stop(invokeCallbacks);
		}
	}

	public static void SetMuted(bool muted)
	{
		// Only sources already playing are changed. Later clips read SfxMuted when they start.
		foreach (SecondaryAudioSource source in _sources)
		{
			source.GetComponent<AudioSource>().mute = muted;
		}
	}

	internal static void Remove(SecondaryAudioSource source)
	{
		_sources.Remove(source);
	}
}
