/*
 * Shows the assembly version, minus its last part, in a UI Text while debug content is on.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using System;

public class VersionNumber : MonoBehaviour
{
	private string _version;

	#region Properties

	public string Version {
		get {
			if (_version == null) {
				// Read once and cached.
				_version = Assembly.GetExecutingAssembly ().GetName ().Version.ToString ();
			}
			return _version;
		}
	}
	#endregion

	// Use this for initialization
	void Start ()
	{
		if (DataManager.Instance.ShowDebugContent) {
			Text field = GetComponent<Text> ();
			// drop the last part of the version number
			string cleanVersion = Version.Substring (0, Version.LastIndexOf ('.'));
			field.text = string.Format ("v{0}", cleanVersion);
		}
	}
}
