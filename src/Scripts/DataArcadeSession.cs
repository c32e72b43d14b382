using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Data arcade API session object. Handles API calls and authentication.
/// Members prefixed by an underscore represent immutable data defined by the server.
/// </summary>
public class DASession : MonoBehaviour {
    // These API calls are appended to the API path set up for the game.
    // For example, the login call goes to _API_path + "login".
    private const string API_GameStatus = "game_status";
    private const string API_LogIn = "login";
    private const string API_GameData = "game_data";
    private const string API_HighScores = "game_highscore";
    private const string API_Logging = "game_log";
    private const string API_Survey = "survey";

    [SerializeField]
    private int _game_id;
    [SerializeField]
    private string _private_key;
    [SerializeField]
    private string _API_path;
    private string _platformString;
    private bool _isInitialized;
    private bool _loggedInAnonymously;
    private string _universalID;
    private List<APICallRequest> _queue;
    private APICallRequest _activeRequest;
    private int _lastHTTPStatus;
    private bool _lastRedirectionFlag;
    private double _timeDelta;
    private DALogin _loginData;
    private DAGameStatus _gameStatusData;
    [SerializeField]
    private DAUIWidget _dataArcadeWidget;
    private bool _inErrorState;
    private static DASession _instance;
    private string _lastUsername = string.Empty;
    private string _lastPassword = string.Empty;

    public int game_id {
        get { return _game_id; }
    }
    
    public string private_key {
        // Returns a message instead of the key until Initialize has run.
        get { return (_isInitialized) ? _private_key : "Error, not initialized."; }
    }

    public string platformString {
        get { return (_isInitialized) ? _platformString : "Error, not initialized."; }
    }

    public bool IsInitialized {
        get { return _isInitialized; }
    }
    
    public bool IsLoggedIn {
        get { return _loginData != null; }
    }

    public string LastUsername {
        get { return _lastUsername; }
        set { _lastUsername = value; }
    }
    
    public string LastPassword {
        get { return _lastPassword; }
        set { _lastPassword = value; }
    }

    public bool LoggedInAnonymously {
        get { return _loggedInAnonymously; }
    }

    public string UniversalID {
        get { return _universalID; }
    }

    public int LastHTTPStatus {
        get { return _lastHTTPStatus; }
    }

    public DAUIWidget Widget {
        get { return _dataArcadeWidget; } 
    }

    public static DASession Instance {
        get { return _instance; }
    }
    
    void Start () {
        DASession._instance = this;
        ShowWidget(false);
    }

    // Assigns the user-defined game data to the local fields and sets up the communication API command.
    public void Initialize (int game_id = -1, string private_key = "", string API_path = "") {
        // Only the first call has any effect. A game_id of -1 or an empty string keeps the
        // serialized inspector value.
        if (_isInitialized) {
            return;
        }
        
        if (game_id != -1) {
            _game_id = game_id;
        }
        
        if (private_key != string.Empty) {
            _private_key = private_key;
        }
        
        if (API_path != string.Empty) {
            _API_path = API_path;
        }
        
		_platformString = "Android"; // hard-coded for easier integration with the publish web tool
        _queue = new List<APICallRequest>();

        // Must run before any request, because every request payload is encrypted with this key.
        DACrypto.Init(_private_key);

        _isInitialized = true;
    }

#region Authentication
    // Opens the login panel (if not logged in) over the game.
    public void ShowWidget (bool show = true) {
        _dataArcadeWidget.gameObject.SetActive(show);
    }

    // Sends a login request through the API, executing the specified callback on success or failure.
    public void LogIn (string username, string password, bool isUserCode = false, Action<string> onSuccess = null, Action<string> onFailure = null) {
        // assert preconditions
        if (!AssertPrecondition(onFailure)) {
            return;
        }

        // store last data attempted login
        Dictionary<string, string> loginData = new Dictionary<string, string>();
        loginData["Username"] = username;
        _lastUsername = username;
        // The universal ID from an earlier login is sent back when one is known.
        if (_universalID != null && _universalID != string.Empty) {
            loginData["UniveralID"] = _universalID;
        }
        if (isUserCode) {
            loginData["UserCode"] = password;
        } else {
            loginData["Password"] = password;
            // The password is kept only for password logins; a user code never replaces it.
            _lastPassword = password; // only want the newest password
        }
		
		// Cleared before sending, so checks that read this flag see a non-anonymous login even
		// while the request is in flight.
		_loggedInAnonymously = false;
        
        // make the API call to sign in
        SendAPIRequest(API_LogIn, "post", loginData, LogInSuccess, LogInFailure, onSuccess, onFailure, true);
    }

    // Handles a successful login by assigning session fields if necessary, calling onSuccessClient,
    // and opening the DataArcadeWidget.
    public void LogInSuccess (string xml = "") {
        // One login response is parsed twice, once for the game status flags and once for the
        // login fields.
        _gameStatusData = DAGameStatus.LoadFromText(xml);
        _loginData = DALogin.LoadFromText(xml);
        _universalID = _loginData.universalID;
        
        // calculate time delta between server time and local time
        _timeDelta = _loginData.serverTime - Time.realtimeSinceStartup;
        
        if (_activeRequest != null && _activeRequest.onSuccessClient != null) {
            // LogInSuccess is the internal handler, so OnSuccess will not call the client
            // callback. It has to be called here.
            _activeRequest.onSuccessClient(string.Empty);
        }
        
        ShowWidget(true);
        _dataArcadeWidget.SetUsername(_lastUsername);
    }
    
    // Handles an attempted login failure by calling the onFailureClient callback function.
    public void LogInFailure (string reason = "") {
        print("log in failure: " + reason);
        // Cleared so a later silent login will not retry a password that just failed.
        _lastPassword = string.Empty;
        if (_activeRequest.onFailureClient != null) {
            _activeRequest.onFailureClient(reason);
        }
    }

    // Sends a login request through the API, logging in anonymously and executing the specified
    // callback on success or failure.
    public void LogInAnonymous (int anonymousUserID, Action<string> onSuccess = null, Action<string> onFailure = null) {
        // assert preconditions
        if (!AssertPrecondition(onFailure)) {
            return;
        }

        Dictionary<string, string> loginData = new Dictionary<string, string>();
        loginData["AnonymousUserID"] = anonymousUserID.ToString();
        if (_universalID != null && _universalID != string.Empty) {
            loginData["UniveralID"] = _universalID;
        }
        
		_loggedInAnonymously = true;
		
        // make the API call to sign in
        SendAPIRequest(API_LogIn, "post", loginData, LogInSuccess, LogInFailure, onSuccess, onFailure, true);
    }

    // Sends a logout request through the API, executing the specified callback on success or failure.
    public void LogOut (Action<string> onSuccess = null, Action<string> onFailure = null) {
        // A logout needs a real, non-anonymous login.
        if (!AssertPrecondition(onFailure, true)) {
            return;
        }

        SendAPIRequest(API_LogIn, "delete", null, OnLogout, null, onSuccess, onFailure);
    }
    
    // Handles a successful logout (which never fails) by wiping the login data and clearing the last login attempt
    // fields, calling the onSuccessClient callback, and hiding the DataArcadeWidget.
    private void OnLogout (string xml = "") {
        _loginData = null;
        _lastUsername = string.Empty;
        _lastPassword = string.Empty;
        
        ShowWidget(false);
        
        if (_activeRequest != null && _activeRequest.onSuccessClient != null) {
            _activeRequest.onSuccessClient(string.Empty);
        }
    }

    #endregion
    
    #region GameData
    // Sends a request to fetch the logged-in player's saved data.
    public void Fetch (Action<string> onSuccess = null, Action<string> onFailure = null) {
        if (!AssertPrecondition(onFailure, true)) {
            return;
        }
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        // Placeholder value. The field name tells the server which stored field to return.
        data["data_str"] = "?";
        
        SendAPIRequest(API_GameData, "get", data, OnSuccess_Fetch, null, onSuccess, onFailure);
    }
    
    // Handles a fetch DB request success.
    // If data exists, attempts to parse and then calls the onSuccess callback.
    // If no data exists, calls the onFailure callback with the empty string.
    private void OnSuccess_Fetch (string xml = "") {
		// The decrypted Data node is itself XML. An empty string means the response had no Data
		// node, which is reported as a failure with an empty reason.
		if (xml != string.Empty) {
	        XmlDocument doc = new XmlDocument();
	        doc.LoadXml(xml);
	        XmlNode dataNode = doc.GetElementsByTagName("data_str")[0];
			string s_data = dataNode.InnerText;
			if (_activeRequest.onSuccessClient != null) {
				_activeRequest.onSuccessClient(s_data);
			}
		} else if (_activeRequest.onFailureClient != null) {
			_activeRequest.onFailureClient(string.Empty);
		}
    }

    // Sends a request to store the passed data.
    public void Store (Dictionary<string, string> userdata, Action<string> onSuccess = null, Action<string> onFailure = null) {
        if (!AssertPrecondition(onFailure, true)) {
            return;
        }
        
        // No internal handlers, so the caller's callbacks receive the raw decrypted payload.
        SendAPIRequest(API_GameData, "post", userdata, null, null, onSuccess, onFailure);
    }
    #endregion
    
    #region GameStatus
    // Gets game widget status and calls either the onSuccess or onFailure callback.
    public void GameStatus (Action<string> onSuccess = null, Action<string> onFailure = null) {
        if (!AssertPrecondition(onFailure)) {
            return;
        }
        
        SendAPIRequest(API_GameStatus, "get", null, OnGameStatusSuccess, null, onSuccess, onFailure);
    }
    
    public void OnGameStatusSuccess (string xml = "") {
        if (_activeRequest.onSuccessClient != null) {
            _activeRequest.onSuccessClient(xml);
        }
    }
    #endregion
    
    #region Logging
    public void LogData (IDALogData dataToLog, Action<string> onSuccess = null, Action<string> onFailure = null) {
        if (!AssertPrecondition(onFailure, false, true)) {
            return;
        }
        
        Dictionary<string, string> gameData = dataToLog.ToDictionary();
        // Estimated server time. Continuing the example, a delta of 990 at 25 seconds since
        // startup gives 1015.
        gameData["Timestamp"] = (Time.realtimeSinceStartup + _timeDelta).ToString();
        
        SendAPIRequest(API_Logging, "post", gameData, null, null, onSuccess, onFailure);
    }
    #endregion
    
    #region Util_Sending/Receiving
    private bool AssertPrecondition (Action<string> onFailure = null, bool checkForLoggedIn = false, 
            bool checkForLoggingEnabled = false) {
		
        // make sure the session instance exists
        if (DASession._instance == null) {
			if (onFailure != null) { onFailure("Session not available."); }
			return false;
		}
		
		// make sure the session has been initialized
        if (!_isInitialized) {
            if (onFailure != null) { onFailure("Not initialized."); }
            return false;
        }
        
		// make sure the log data arcade is enabled (if the game status has been retrieved)
        if (_gameStatusData != null && !_gameStatusData.dataArcadeEnabled) {
            if (onFailure != null) { onFailure("Data Arcade disabled."); }
            return false;
        }
        
        // check to see whether the user has logged in
        if (checkForLoggedIn) {
            // An anonymous login counts as not logged in for this check.
            if (!IsLoggedIn || _loggedInAnonymously) {
                if (onFailure != null) { onFailure("Not logged in."); }
                return false;
            }
        }
        
        // check to see whether logging is disabled
        if (checkForLoggingEnabled) {
            // Logging needs a login and loaded game status. Anonymous sessions also need anonymous
            // logging enabled.
            if (!IsLoggedIn || _gameStatusData == null || !_gameStatusData.gameLoggingEnabled ||
					(_loggedInAnonymously && !_gameStatusData.anonymousLoggingEnabled)) {
				if (onFailure != null) { onFailure("Logging disabled."); }
				return false;
			}
        }
        
        return true;
    }

    // Creates an API request and adds it to the queue.
    private void SendAPIRequest (string API_request, string requestType, Dictionary<string, string> data, 
            Action<string> onSuccess, Action<string> onFailure, Action<string> onSuccessClient, Action<string> onFailureClient, bool setPlatform = false) {
        if (data == null) {
            data = new Dictionary<string, string>();
        }
        APICallRequest request = new APICallRequest(API_request, requestType, data, onSuccess, onFailure, onSuccessClient, onFailureClient, setPlatform);
        AddRequestToQueue(request);
        // Starts the request at once only if nothing is in flight. Otherwise it waits for the
        // active one to succeed.
        ProcessRequestQueue();
    }

    // Adds an API request object to the queue
    private void AddRequestToQueue (APICallRequest request) {
        _queue.Add(request);
    }
    
    // Executes the next queued API request, if one exists and the currently executing request has
    // returned.
    private void ProcessRequestQueue () {
        if (_activeRequest == null && _queue.Count > 0) {
            // Taken from the front. Failed logging and game-data requests are put back here so
            // they go first on retry.
            _activeRequest = _queue[0];
            _queue.RemoveAt(0);
            // concatenate the game-specific API
            string requestPath = _API_path + _activeRequest.APICall;
            
            // add the private key here for convenience
            _activeRequest.data["GameKey"] = _private_key;

            // if logging in or logged in, make sure to set the game platform
            if (IsLoggedIn || _activeRequest.setPlatform) {
                _activeRequest.data["Platform"] = _platformString;
            }

            // serialize the data object,  combining with the private key and platform string
            string s_data = JsonMapper.ToJson(_activeRequest.data);
            // encrypt whole shebang
            string encryptedData = DACrypto.Encrypt(s_data);

            // post or delete calls are handled differently than the get calls.
            if (_activeRequest.requestType == "post" || _activeRequest.requestType == "delete") {
                WWWForm form = new WWWForm();
                form.AddField("ID", _game_id);
                form.AddField("Data", encryptedData);
                // Login requests never send the API key, even when re-logging in over an existing
                // session.
                if (IsLoggedIn && !_activeRequest.setPlatform) {
                    form.AddField("ApiKey", _loginData.apiKey);
                }

                if (_activeRequest.requestType == "delete") {
                    // WWW with a form always sends a POST, so the delete is flagged in a form
                    // field instead.
                    form.AddField("_method", "DELETE");
                }

                WWW response = new WWW(requestPath, form);
                StartCoroutine(WaitForWWWResponse(response));
            } else {
                // format the GET call into a usable URL
                encryptedData = WWW.EscapeURL(encryptedData, Encoding.UTF8);
                string queryString = "?ID=" + _game_id.ToString();
                queryString += "&Data=" + encryptedData;
                if (IsLoggedIn && !_activeRequest.setPlatform) {
                    queryString += "&ApiKey=" + _loginData.apiKey;
                }
                requestPath += queryString;

                WWW response = new WWW(requestPath);
            
                // send the request
                StartCoroutine(WaitForWWWResponse(response));
            }
        }
    }
    
    // Waits for a WWW object response and records the response's HTTP status (0 if there is none).
    // If there is an error, calls OnError(), otherwise calls OnSuccess().
    private IEnumerator WaitForWWWResponse (WWW response) {
        yield return response;
        if (response.responseHeaders != null && response.responseHeaders.ContainsKey("STATUS")) {
            int responseCode;
            // A missing or non-numeric STATUS header leaves the recorded status at 0.
            if (int.TryParse(response.responseHeaders["STATUS"], out responseCode)) {
                _lastHTTPStatus = responseCode;
            } else {
                _lastHTTPStatus = 0;
            }
        } else {
            _lastHTTPStatus = 0;
        }
        // Transport errors reach OnError here. Server-reported errors are detected later, in
        // OnSuccess, from the XML body.
        if (!string.IsNullOrEmpty(response.error)) {
            OnError(response);
        } else {
            OnSuccess(response);
        }
    }

    // Receives a success message from the API server and decrypts it before 
    // passing it to the currently active API call object.
    private void OnSuccess (WWW response) {
        XmlDocument doc = new XmlDocument();
        int status;
        try {
            doc.LoadXml(response.text);
            // Malformed XML or a missing or non-numeric http_code is reported through OnError with
            // the exception message.
            status = int.Parse(doc.GetElementsByTagName("http_code")[0].InnerXml);
        } catch (Exception e) {
            OnError(e.Message);
            return;
        }
        string s_data = string.Empty;
        XmlNode dataNode = doc.GetElementsByTagName("Data")[0];
        if (dataNode != null) {
            // Decrypted before the status check, so a Data node in an error response is decrypted
            // as well.
            s_data = DACrypto.Decrypt(dataNode.InnerXml);
        }
        // Any code outside 200 to 299 is a failure. If there is no Error element, the code is the
        // reason; for example, a 404 is reported as "404".
        if (status < 200 || status > 299) {
            XmlNodeList errorNodes = doc.GetElementsByTagName("Error");
            if (errorNodes != null && errorNodes.Count > 0) {
                string errorString = errorNodes[0].InnerXml;
                OnError(errorString);
            } else {
                OnError(status.ToString());
            }
            return;
        }
        
        // Any later success clears the error panel and restores the game's time scale.
        if (_inErrorState) {
            _inErrorState = false;
            _dataArcadeWidget.ShowErrorPanel(false);
        }
        
		if (_activeRequest.onSuccess != null) {
			_activeRequest.onSuccess(s_data);
		} else if (_activeRequest.onSuccessClient != null) {
			_activeRequest.onSuccessClient(s_data);
		}
		// Cleared only after the handler has run, because handlers read _activeRequest. The next
		// queued request then starts.
		_activeRequest = null;
		ProcessRequestQueue();
	}

    // Receives an error message from the API server and passes it to the currently active API call object.
    private void OnError (WWW response) {
        print("[Data Arcade] Error: " + response.error);
        OnError(response.error);
    }
    
    private void OnError (string reason) {
        print("[Data Arcade] Error string: " + reason);
        
        // Only one of the two failure callbacks runs, with the internal handler preferred.
        if (_activeRequest.onFailure != null) {
            _activeRequest.onFailure(reason);
        } else if (_activeRequest.onFailureClient != null) {
            _activeRequest.onFailureClient(reason);
        }
        
        // hack to keep the loss-prone admin API calls in the queue and retry them
        // also turns on the retry panel so the user knows data logging hasn't happened
        if (IsLoggedIn) {
            // Only logging and game-data calls are re-queued while logged in. Other failed calls
            // are dropped after their callbacks run.
            if (_activeRequest.APICall == API_Logging || _activeRequest.APICall == API_GameData) {
                _queue.Insert(0, _activeRequest);
                if (!_inErrorState) {
                    _inErrorState = true;
                    _dataArcadeWidget.ShowErrorPanel(true);
                }
            }
        }
		
		// Unlike OnSuccess, this does not start the next request. The queue resumes on the next
		// SendAPIRequest or on OnErrorRetry.
		_activeRequest = null;
    }
    
    // Called by DAUIWidget to retry sending data from the queue.
    public void OnErrorRetry () {
        ProcessRequestQueue();
    }
    
    // Called by DAUIWidget to remove all logging calls from the queue.
    public void OnErrorAbort () {
        // Drops every queued request, not only logging ones, and also drops the login.
        _queue = new List<APICallRequest>();
        _loginData = null;
        _lastUsername = string.Empty;
        _lastPassword = string.Empty;
    }
    #endregion

}

/// <summary>
/// One queued call. The data dictionary is changed in place when sent, gaining GameKey and
/// sometimes Platform.
/// </summary>
class APICallRequest {
    public string APICall;
    public string requestType;
    public Dictionary<string, string> data;
    public Action<string> onSuccess;
    public Action<string> onFailure;
    public Action<string> onSuccessClient;
    public Action<string> onFailureClient;
    public bool setPlatform;
    
    public APICallRequest (string APICall, string requestType, Dictionary<string, string> data, Action<string> onSuccess, Action<string> onFailure, Action<string> onSuccessClient, Action<string> onFailureClient, bool setPlatform) {
        this.APICall = APICall;
        this.requestType = requestType;
        this.data = data;
        this.onSuccess = onSuccess;
        this.onFailure = onFailure;
        this.onSuccessClient = onSuccessClient;
        this.onFailureClient = onFailureClient;
        this.setPlatform = setPlatform;
    }
}
