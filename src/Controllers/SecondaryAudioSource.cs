/*
 * Plays one AudioSource with an optional closed caption. When the clip ends on its own or Stop is
 * called, it hides the caption, unregisters from SecondaryAudioController, destroys its GameObject
 * and may run the done callback. Play must be called before the first Update, because Update reads
 * _audio.
 */
using UnityEngine;
using System;

public class SecondaryAudioSource : MonoBehaviour
{
	private AudioSource _audio;
	private Action _onDone;
	private string _captionFile;
	private bool _finished;

	public void Play(AudioSource audio, Action onDone, string captionFile)
	{
		_audio = audio;
		_onDone = onDone;
		_captionFile = captionFile;
		_audio.Play();
		if (_captionFile != null && MainController.Instance != null)
		{
			MainController.Instance.CheckForClosedCaptioning(_captionFile);
		}
	}

	void Update()
	{
		if (!_finished && !_audio.isPlaying)
		{
			Stop(true);
		}
	}

	public void Stop(bool invokeCallback)
	{
		if (_finished)
		{
			return;
		}
		// Set before any cleanup, so a second Stop or a later Update returns at once.
		_finished = true;
		_audio.Stop();
		HideCaption();
		SecondaryAudioController.Remove(this);
		Destroy(gameObject);
		if (invokeCallback && _onDone != null)
		{
			_onDone();
		}
	}

	public void DestroySource()
	{
		Stop(false);
	}

	void OnDestroy()
	{
		HideCaption();
		SecondaryAudioController.Remove(this);
	}

	private void HideCaption()
	{
		if (_captionFile != null && MainController.Instance != null)
		{
			MainController.Instance.HideClosedCaptioning(_captionFile);
		}
		// Cleared so that the OnDestroy that follows Stop skips a second hide.
		_captionFile = null;
	}
}
