using UnityEngine;
using UnityEngine.UI;

/*
   Simple controller for displaying a collected 
   achievement in a list.
 */
public class SingleAchievementController : MonoBehaviour 
{
	[Header("Component References")]
	[SerializeField] private Text _nameField;
	[SerializeField] private Text _descriptionField;

	//Bring all of the achievement data in here,
	//we can pull out what language we need in this 
	//code and not worry about caching overall language
	//since it belongs to a different process than the rest
	//of the map.
	public void DisplayAchievement(Achievement a, Language lang = Language.ENGLISH)
	{
		// Any language other than English falls back to the Spanish fields, so adding a language
		// needs its own branch here.
		if (lang == Language.ENGLISH)
		{
			_nameField.text = a.name_en;
			_descriptionField.text = a.description_en;
		}
		else
		{
			_nameField.text = a.name_es;
			_descriptionField.text = a.description_es;
		}
	}
}
