/*
 * Shows a scrolling list of the current user's earned achievements. Show activates the panel,
 * fetches DataManager on first use and deletes the old cells. It then builds one cell per earned
 * id and sizes the scroll content to fit them. Title and empty-list text are reloaded from game
 * strings each time, and the empty message is visible only when nothing is earned.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AchievementsPanel : MonoBehaviour
{
	private DataManager _dm;

	[SerializeField]
	private GameObject _scrollContainer;
	private GameObject _cell;
	[SerializeField]
	private Text _title;
	[SerializeField]
	private Text _noAchievements;

	//-----------------------------------------------------------
	//
	void Start()
	{

	}

	//-----------------------------------------------------------
	//
	private void Init()
	{
		_dm = DataManager.Instance;
	}

	public bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	//-----------------------------------------------------------
	//
	public void Show()
	{
		gameObject.SetActive(true);

		// Init runs only the first time, caching the DataManager singleton.
		if (_dm == null)
		{
			Init();
		}

		ClearAchievements();
		DisplayAchievements();
	}

	//-----------------------------------------------------------
	//
	public void Hide()
	{
		gameObject.SetActive(false);
	}

	//-----------------------------------------------------------
	//
	public void OnDismiss()
	{
		MainController.Instance.PlayUIClick();
		
		Hide();
	}

	//-----------------------------------------------------------
	//
	private void ClearAchievements()
	{
		// Only children carrying SingleAchievementController are removed; any other content in the
		// container stays.
		SingleAchievementController[] cells = _scrollContainer.GetComponentsInChildren<SingleAchievementController>();

		foreach(SingleAchievementController cell in cells)
		{
			GameObject.Destroy(cell.gameObject);
		}
	}

	//-----------------------------------------------------------
	//
	private void DisplayAchievements()
	{
		float scrollHeight = 0f;
		float spacing = _scrollContainer.GetComponent<VerticalLayoutGroup>().spacing;

		_title.text = _dm.GetGameString("Achievements_Title").ToUpper();
		_noAchievements.text = _dm.GetGameString("Achievements_None");

		if (_cell == null)
		{
			// The cell prefab is loaded from Resources once and reused on later shows.
			_cell = Resources.Load("Map/SingleAchievement") as GameObject;
		}

		List<string> earnedAchievements = _dm.CurrentUserData.earnedAchievements.GetEarnedAchievementIds();

		foreach(string achievementId in earnedAchievements)
		{
			Achievement ach = _dm.AchievementData.GetAchievement(achievementId);

			GameObject go = GameObject.Instantiate<GameObject>(_cell);
			go.transform.SetParent(_scrollContainer.transform,false);
			
			SingleAchievementController ctrl = go.GetComponent<SingleAchievementController>();
			// Each cell formats its achievement for the user's language.
			ctrl.DisplayAchievement(ach, _dm.CurrentUserData.language);
			
			// Content height is the sum of each cell's height plus spacing: three 100-unit cells
			// with spacing 10 give 330, and no cells give 0.
			scrollHeight += go.GetComponent<RectTransform>().rect.height + spacing;
		}

		_noAchievements.gameObject.SetActive(earnedAchievements.Count == 0);

		// resize container
		RectTransform rt = _scrollContainer.GetComponent<RectTransform>();
		Vector2 sd = rt.sizeDelta;
		sd.y = scrollHeight;
		rt.sizeDelta = sd;
	}
}
