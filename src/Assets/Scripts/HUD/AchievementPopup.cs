/*
 * Slides an achievement banner up from below its placed position, holds it, slides it back down,
 * then deactivates itself and raises achievementPopupComplete so a listener can show the next one.
 * Show starts the timed coroutine, and Hide cuts it short without raising the event.
 */
using System.Collections;
using UnityEngine;
public class AchievementPopup : MonoBehaviour
{
	public delegate void AchievementPopupComplete();
	public event AchievementPopupComplete achievementPopupComplete;
	float _offscreenY;
	float _onscreenY;
	bool _isOnscreen;
	public bool IsOnscreen
	{
		get
		{
			return _isOnscreen;
		}
	}
	void Awake ()
	{
		// The position set in the scene is the on-screen spot, and the off-screen spot is 180
		// units lower.
		_onscreenY = gameObject.transform.position.y;
		_offscreenY = _onscreenY - 180.0f;
		_isOnscreen = false;
	}
	public void Show(Achievement a, Language lang)
	{
		gameObject.SetActive(true);
		SingleAchievementController c = gameObject.GetComponent<SingleAchievementController>();
		c.DisplayAchievement(a, lang);
		_isOnscreen = true;
		// The coroutine is started by name so that Hide's StopCoroutine with the same string can
		// stop it.
		StartCoroutine("AchievementPopupSequence");
	}
	public void Hide()
	{
		StopCoroutine("AchievementPopupSequence");
		iTween.Stop(gameObject);
		_isOnscreen = false;
		gameObject.SetActive(false);
	}
	IEnumerator AchievementPopupSequence()
	{
		Vector3 pos = gameObject.transform.position;
		pos.y = _offscreenY;
		gameObject.transform.position = pos;
		// WaitForSeconds uses scaled time, so a Time.timeScale of 0 freezes the sequence.
		yield return new WaitForSeconds(0.5f);
		iTween.MoveTo(gameObject, iTween.Hash(
				  "name", "appear",
				  "y", _onscreenY,
				  "time", 0.40f,
				  "easeType", iTween.EaseType.easeOutExpo)
					  );
		yield return new WaitForSeconds(7.0f);
		iTween.MoveTo(gameObject, iTween.Hash(
				  "name", "disappear",
				  "y", _offscreenY,
				  "time", 0.3f,
				  "easeType", iTween.EaseType.linear)
					  );
		yield return new WaitForSeconds(0.7f);
		_isOnscreen = false;
		gameObject.SetActive(false);
		if (achievementPopupComplete != null)
		{
			achievementPopupComplete();
		}
	}
}
