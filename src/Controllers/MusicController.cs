/*
 * Single looping music player. Awake requires an AudioSource on the same object and makes it loop.
 */
using UnityEngine;

public class MusicController : MonoBehaviour
{
	private static MusicController _instance;
	private AudioSource _audio;

	public static MusicController Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
		_audio = GetComponent<AudioSource>();
		_audio.loop = true;
	}

	public void PlayMusic(string path)
	{
		_audio.Stop();
		_audio.clip = Resources.Load<AudioClip>(path);
		_audio.volume = 1f;
		// Music starts muted if SoundManager reports music muted, and unmuted when there is no
		// SoundManager. Volume is reset to 1 on every play.
		_audio.mute = SoundManager.instance != null && SoundManager.instance.MusicMuted;
		_audio.Play();
	}

	public void StopMusic()
	{
		_audio.Stop();
	}

	public AudioSource GetAudioSource()
	{
		return _audio;
	}
}
