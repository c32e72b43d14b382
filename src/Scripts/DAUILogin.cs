using UnityEngine;

using UnityEngine.UI;

/// <summary>
/// Login screen UI. Puppets Data Arcade server APIs.
/// </summary>
public class DAUILogin : MonoBehaviour {
    /// <summary>
    /// Raised on every login success path, including when the session is already logged in.
    /// </summary>
    public delegate void LoginSuccess();
    public event LoginSuccess loginSuccess;
    
    [SerializeField]
    private GameObject _loginPanel;
    [SerializeField]
    private InputField _usernameField;
    [SerializeField]
    private InputField _passwordField;
    [SerializeField]
    private Text _errorField;
    [SerializeField]
    private Button _loginButton;
    [SerializeField]
    private GameObject _loadingImage;

    private DASession s;
    
    private bool _silentLogin = false;

    void Awake () {
    }

    // Called by the widget.
    // If the user is already logged in, calls loginSuccess event.
    // If not logged in but last username and password exist, attempts to log in
    // under that login data. If login succeeds, calls loginSuccess event, otherwise displays
    // login pop-up with default login data and restart login process.
    public void InitLogin (string[] usernameAndPassword = null) {
        // DASession sets its instance in Start, so this must run after that.
        s = DASession.Instance;

        // Supplied credentials replace the saved ones only when there are exactly two and both are
        // non-empty.
        if (usernameAndPassword != null && usernameAndPassword.Length == 2 && usernameAndPassword[0] != string.Empty && usernameAndPassword[1] != string.Empty) {
            s.LastUsername = usernameAndPassword[0];
            s.LastPassword = usernameAndPassword[1];
        }
        
        if (s.IsLoggedIn) {
            OnLoginSuccess();
        } else if (s.LastUsername != string.Empty &&
                s.LastPassword != string.Empty) {
            // The panel stays hidden during an automatic login attempt. If it fails,
            // OnLoginFailure brings the panel back with the error.
            _silentLogin = true;
            s.LogIn(s.LastUsername, s.LastPassword,
                    false, OnLoginSuccess, OnLoginFailure);
            _loginPanel.SetActive(false);
            _loadingImage.SetActive(true);
        } else {
            // At least one saved value is empty here, so the fields are pre-filled with whatever
            // was saved.
            ShowLogin(s.LastUsername, s.LastPassword);
        }
    }

#region UI
    // Shows the login panel, resetting login data if necessary.
    public void ShowLogin (string username = "", string password = "") {
        _loadingImage.SetActive(false);
        _loginPanel.SetActive(true);
        SetUsername(username);
        SetPassword(password);
        SetErrorMessage(string.Empty);
    }
    
    // Sets the username field with the specified string.
    public void SetUsername (string u) {
        _usernameField.text = u;
    }
    
    // Sets the password field with the specified string.
    public void SetPassword (string p) {
        _passwordField.text = p;
    }
    
    // Sets the error message field with the specified string.
    public void SetErrorMessage (string m) {
        _errorField.text = m;
    }
#endregion

#region Clicks
    // Logs in using session's current username and password.
    public void OnLoginClick () {
        // Sends the field contents, not the saved values. DASession saves the typed username, and
        // the password too unless it is a user code.
        s.LogIn(_usernameField.text, _passwordField.text, false, OnLoginSuccess, OnLoginFailure);
        _loginPanel.SetActive(false);
        _loadingImage.SetActive(true);
    }
    
    // Unsets login panel hields and hides the login panel.
    public void HideLogin () {
        _loginPanel.SetActive(false);
    }
    
    // Ignores backgroud clicks
    public void OnBackgroundClick () {
    }
#endregion

#region LoginResponse
    // Called by DASession and pipes the event forward. This avoids the DAUILogin piece being
    // aware of the session pieces, which it only expects to keep alive for requests, during
    // which time this object will ideally be hidden.
    public void OnLoginSuccess (string result = "") {
        // Only the parameterless event is raised, so the result string goes nowhere.
        if (loginSuccess != null) {
            loginSuccess();
        }
    }
    
    // Called by DASession. Unsets login panel hields and hides the login panel.
    // Shows error message and restores user input data.
    public void OnLoginFailure (string reason = "") {
        // The loading image and the panel swap back so the user can edit and resubmit.
        _loadingImage.SetActive(false);
        _loginPanel.SetActive(true);
        if (_silentLogin) {
            _silentLogin = false;
        }
        SetErrorMessage(reason);
    }
#endregion
}
