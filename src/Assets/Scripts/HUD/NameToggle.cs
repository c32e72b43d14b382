/*
 * Represents one entry in the saved-game list. Its label text is the game name that GetName
 * returns, and OnValueChanged relays the toggle's new state to nameToggled.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameToggle : MonoBehaviour 
{
	[SerializeField]
	Text _nameLabel;
	public delegate void NameToggled(bool newValue);
	public event NameToggled nameToggled;
	bool _isNewUserToggle;

	void Start () 
	{
	
	}

	public bool IsNewUserToggle
	{
		get
		{
			return _isNewUserToggle;
		}
		set
		{
			_isNewUserToggle = value;
		}
	}

	public void OnValueChanged(bool newValue)
	{
		if(nameToggled != null) nameToggled(newValue);
	}

	public void SetName(string newName)
	{
		_nameLabel.text = newName;
	}

	public string GetName()
	{
		return _nameLabel.text;
	}
}
