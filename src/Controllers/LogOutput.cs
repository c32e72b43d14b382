/*
 * Catches Unity log messages while enabled and sorts them into two lists: plain logs and
 * everything else. Callers read either list back as newline-joined text, trim it from the front,
 * or clear it.
 */
using UnityEngine;
using System.Collections.Generic;

public class LogOutput : MonoBehaviour
{
	private List<string> _logs;
	private List<string> _errors;

	private static LogOutput _instance;

	// methods

	public static LogOutput Instance { get { return _instance; } }

	public string GetLogString (LogPanelType type = LogPanelType.LOG)
	{
		string ret = string.Empty;

		List<string> whichLogs = _logs;
		if (type == LogPanelType.ERROR) {
			whichLogs = _errors;
		}
		foreach (string log in whichLogs) {
			// Every entry gets a trailing newline; an empty list yields an empty string.
			ret += log;
			ret += "\n";
		}

		return ret;
	}

	public void ClearLog (LogPanelType type = LogPanelType.LOG)
	{
		if (type == LogPanelType.LOG) {
			_logs = new List<string> ();
		} else {
			_errors = new List<string> ();
		}
	}

	public void ClearAll ()
	{
		ClearLog (LogPanelType.LOG);
		ClearLog (LogPanelType.ERROR);
	}

	public void RemoveFirstLine (LogPanelType type = LogPanelType.LOG)
	{
		if (type == LogPanelType.LOG) {
			// Throws ArgumentOutOfRangeException when the chosen list is empty.
			_logs.RemoveAt (0);
		} else {
			_errors.RemoveAt (0);
		}
	}

	#region MonoBehaviour

	void Awake ()
	{
		_instance = this;
		// Awake runs before OnEnable, so both lists exist before HandleLog is subscribed.
		ClearAll ();
	}

	void OnEnable ()
	{
		Application.logMessageReceived += HandleLog;
	}

	void OnDisable ()
	{
		Application.logMessageReceived -= HandleLog;
	}
	#endregion

	// called by Unity whenever a log message is received
	void HandleLog (string logString, string stackTrace, LogType type)
	{
		if (type == LogType.Log) {
			_logs.Add (logString);
		} else {
			string msg = logString;
			if (type == LogType.Error || type == LogType.Exception) {
				msg += "\n";
				msg += stackTrace;
			}
			_errors.Add (msg);
		}
	}
}
