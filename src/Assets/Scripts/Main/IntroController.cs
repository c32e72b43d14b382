/*
 * Plays the intro movie with English or Spanish captions, checks each frame until it stops, then
 * marks the intro played and tells DataManager it is done. The skip control appears only if the
 * intro was played before, and a play click ends the intro without marking it played.
 */
using UnityEngine;
using System.Collections;

public class IntroController : ModuleControllerBase
{
	private DataManager _dm;
	
	[SerializeField] private GameObject _videoObject;
	[SerializeField] private GameObject _clickToSkip;
	[SerializeField] private Texture _englishCaptionsVideo;
	[SerializeField] private Texture _spanishCaptionsVideo;
	
	
	private void Start()
	{
		if (CheckForMainScene())
		{
			_dm = DataManager.Instance;
			_clickToSkip.SetActive(false);


			if (_dm.HavePlayedIntro())
			{
				_clickToSkip.SetActive(true);
			}

			StartVideo();
			
		}
	}


	
	public void OnAnimationDone()
	{
		_dm.SetIntroAsPlayed();
		_dm.IntroDone();
	}
	
	
	public void OnPlayClick()
	{
		_dm.IntroDone();
	}
	
	
	protected override void Update()
	{
		base.Update();
	}


	private void StartVideo()
	{
		_videoObject.SetActive(true);
		// Spanish is chosen only when user data exists and its language is Spanish; otherwise the
		// English version plays.
		MovieTexture video = (MovieTexture)((_dm.CurrentUserData != null && _dm.CurrentUserData.language == Language.SPANISH) ? _spanishCaptionsVideo : _englishCaptionsVideo);
		_videoObject.GetComponent<Renderer>().material.mainTexture = video;
		video.Play();
		StartCoroutine(PlayVideo(video));
	}

	private IEnumerator PlayVideo(MovieTexture video)
	{
		while (video.isPlaying)
		{
			yield return null;
		}
		OnAnimationDone();
	}
}
