/*
 * A singleton, set in Awake, that plays cached one-shot effects on its own AudioSource. It keeps
 * the effect and music mute flags and passes them on to SecondaryAudioController and to the music
 * source. An effect requested while muted is dropped, not queued.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
	public static SoundManager instance;

	private AudioSource _sfxSource;
	private Dictionary<string, AudioClip> _cache = new Dictionary<string, AudioClip>();
	private bool _sfxMuted;
	private bool _musicMuted;

	public bool SfxMuted
	{
		get { return _sfxMuted; }
	}

	public bool MusicMuted
	{
		get { return _musicMuted; }
	}

	void Awake()
	{
		instance = this;
		_sfxSource = GetComponent<AudioSource>();
	}

	public void setSfxMuted(bool muted)
	{
		_sfxMuted = muted;
		_sfxSource.mute = muted;
		SecondaryAudioController.SetMuted(muted);
	}

	public void setMusicMuted(bool muted)
	{
		_musicMuted = muted;
		if (MusicController.Instance != null)
		{
			MusicController.Instance.GetAudioSource().mute = muted;
		}
	}

	public void PlaySfxStr(string path)
	{
		if (_sfxMuted)
		{
			return;
		}
		AudioClip clip;
		if (!_cache.TryGetValue(path, out clip))
		{
			clip = Resources.Load<AudioClip>(path);
			// A failed load caches null as well, so a missing path is not loaded again until
			// clearCache.
			_cache[path] = clip;
		}
		if (clip != null)
		{
			_sfxSource.PlayOneShot(clip);
		}
	}

	public void clearCache()
	{
		_sfxSource.Stop();
		_cache.Clear();
	}
}
