using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Common UI widget which simply displays the logged-in user's name (if any),
/// and provides a method for users to log out, which puppets the DASession
/// log out method.
/// </summary>
public class DAUIWidget : MonoBehaviour {
    public delegate void OnLogoutComplete();
    public event OnLogoutComplete onLogoutComplete;
    public delegate void OnErrorAbort();
    public event OnErrorAbort onErrorAbort;
    
    /// <summary>
    /// Set in Awake, so the most recently awakened widget is the one referenced.
    /// </summary>
    public static DAUIWidget Instance;
    
    [SerializeField]
    private Text _nameField;
    
    [SerializeField]
    private GameObject _errorPanel;
    
    private float _previousTimeScale = 1;

    void Awake () {
        Instance = this;
		_errorPanel.SetActive(false);
    }

    // Sets the username field to the logged-in user's name.
    public void SetUsername (string username) {
        // For example, "player1" is shown as "Not player1?".
        _nameField.text = string.Format("Not {0}?", username);
    }

    // Called by the user logging out.
    public void OnButtonClick () {
        DASession.Instance.LogOut(OnLogout, null);
    }
    
    // Called by DASession. Passes event along.
    public void OnLogout (string result = "") {
        if (onLogoutComplete != null) {
            onLogoutComplete();
        }
    }
    
    // Shows the error panel and pauses the game, or hides it and restores the previous time scale.
    public void ShowErrorPanel (bool show = true) {
		if (show) {
			_errorPanel.SetActive(true);
			// The current scale is saved before pausing and restored on hide. DASession only shows
			// the panel when it is not already in the error state.
			_previousTimeScale = Time.timeScale;
			Time.timeScale = 0;
		} else {
			_errorPanel.SetActive(false);
			Time.timeScale = _previousTimeScale;
		}
    }
    
    // Called by the error panel's retry button.
    public void ErrorRetry () {
        DASession.Instance.OnErrorRetry();
    }
    
    // Called by the error panel's clear button.
    public void ErrorAbort () {
        // The session empties its queue and drops login data first. Hiding the panel then restores
        // the saved time scale.
        DASession.Instance.OnErrorAbort();
        ShowErrorPanel(false);
        if (onErrorAbort != null) {
            onErrorAbort();
        }
    }
}
