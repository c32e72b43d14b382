/*
 * Shows debug messages in a UI Text on the same object, but only while DataManager's
 * ShowDebugContent is on; Awake stores a static instance for global access.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugText : MonoBehaviour
{
	private static DebugText _instance;
	private Text _field;

	void Awake ()
	{
		_instance = this;
	}

	public static DebugText Instance { get { return _instance; } }

	// Use this for initialization
	void Start ()
	{
		_field = GetComponent<Text> ();
		_field.text = string.Empty;
	}

	public void SetText (string newText)
	{
		if (DataManager.Instance.ShowDebugContent) {
			_field.text = newText;
		}
	}

	public void AppendText (string newText)
	{
		if (DataManager.Instance.ShowDebugContent) {
			// Each append starts with a newline, so text appended after ClearText begins with a
			// blank line.
			_field.text += "\n" + newText;
		}
	}

	public void ClearText ()
	{
		SetText (string.Empty);
	}
}
