// Stands in for the Data Arcade research server (not available): sign-in, game status, play-event log and saved data over HTTP on 127.0.0.1, with DACrypto's encryption.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Web;
using System.Xml.Linq;

public class DataArcadeServerEvent
{
	public string User;
	public string Code;
	public Dictionary<string, string> Data;
}

public class DataArcadeServer
{
	public const string CodeField = "EventType";

	private int _port;
	private int _gameId;
	private string _key;
	private byte[] _keyData;
	private Dictionary<string, string> _accounts;
	private string _logPath;
	private HttpListener _listener;
	private Thread _thread;
	private object _lock = new object();
	private List<DataArcadeServerEvent> _events = new List<DataArcadeServerEvent>();
	private HashSet<string> _signedOut = new HashSet<string>();
	private HashSet<string> _signedInBefore = new HashSet<string>();
	private Dictionary<string, Dictionary<string, string>> _stored = new Dictionary<string, Dictionary<string, string>>();

	public DataArcadeServer(int port, int gameId, string key, Dictionary<string, string> accounts, string logPath = null)
	{
		_port = port;
		_gameId = gameId;
		_key = key;
		_keyData = Encoding.UTF8.GetBytes(key);
		if (_keyData.Length != 16 && _keyData.Length != 24 && _keyData.Length != 32)
		{
			throw new ArgumentException("the key must be 16, 24 or 32 bytes");
		}
		_accounts = new Dictionary<string, string>(accounts);
		_logPath = Path.GetFullPath(logPath ?? Path.Combine(Path.GetTempPath(), "dataarcade-" + port + ".log"));
	}

	public string LogPath
	{
		get { return _logPath; }
	}

	public string ApiPath
	{
		get { return "http://127.0.0.1:" + _port + "/"; }
	}

	public List<DataArcadeServerEvent> Events
	{
		get { lock (_lock) { return new List<DataArcadeServerEvent>(_events); } }
	}

	public void Start()
	{
		_listener = new HttpListener();
		_listener.Prefixes.Add(ApiPath);
		_listener.Start();
		HttpListener listener = _listener;
		_thread = new Thread(() => Serve(listener));
		_thread.IsBackground = true;
		_thread.Start();
	}

	public void Stop()
	{
		if (_listener == null)
		{
			return;
		}
		_listener.Close();
		_thread.Join(2000);
		_listener = null;
	}

	private void Serve(HttpListener listener)
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			try
			{
				string body;
				lock (_lock)
				{
					body = Answer(context.Request);
				}
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
			}
		}
	}

	private string Answer(HttpListenerRequest request)
	{
		NameValueCollection fields;
		string query = request.RawUrl.Contains('?') ? request.RawUrl.Substring(request.RawUrl.IndexOf('?')) : "";
		string method = request.HttpMethod;
		if (method == "POST")
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				fields = HttpUtility.ParseQueryString(reader.ReadToEnd());
			}
			if (fields["_method"] != null)
			{
				method = fields["_method"].ToUpperInvariant();
			}
		}
		else
		{
			fields = HttpUtility.ParseQueryString(query);
		}
		string call = request.Url.AbsolutePath.TrimEnd('/');
		call = call.Substring(call.LastIndexOf('/') + 1);

		if (fields["ID"] != _gameId.ToString(CultureInfo.InvariantCulture))
		{
			return Error(404, "Unknown game " + fields["ID"]);
		}
		Dictionary<string, string> data;
		try
		{
			data = JsonSerializer.Deserialize<Dictionary<string, string>>(Decrypt(fields["Data"]));
		}
		catch (Exception)
		{
			return Error(400, "The request data could not be decrypted");
		}
		if (data == null || !data.ContainsKey("GameKey") || data["GameKey"] != _key)
		{
			return Error(403, "Wrong game key");
		}
		data.Remove("GameKey");
		data.Remove("Platform");

		if (call == "game_status" && method == "GET")
		{
			return Reply(Status());
		}
		if (call == "login" && method == "POST")
		{
			return LogIn(data);
		}
		string user = UserForApiKey(fields["ApiKey"]);
		if (call == "login" || call == "game_log" || call == "game_data")
		{
			if (user == null)
			{
				return Error(401, "Not signed in");
			}
		}
		if (call == "login" && method == "DELETE")
		{
			_signedOut.Add(user);
			Console.WriteLine("[Data Arcade] " + user + " signed out");
			return Reply(null);
		}
		if (call == "game_log" && method == "POST")
		{
			Record(user, data);
			return Reply(null);
		}
		if (call == "game_data" && method == "POST")
		{
			if (!_stored.ContainsKey(user))
			{
				_stored[user] = new Dictionary<string, string>();
			}
			foreach (KeyValuePair<string, string> pair in data)
			{
				_stored[user][pair.Key] = pair.Value;
			}
			return Reply(null);
		}
		if (call == "game_data" && method == "GET")
		{
			if (!_stored.ContainsKey(user))
			{
				return Reply(null);
			}
			XElement saved = new XElement("xml");
			foreach (KeyValuePair<string, string> pair in _stored[user])
			{
				saved.Add(new XElement(pair.Key, pair.Value));
			}
			return Reply(saved);
		}
		return Error(404, "No API call " + method + " " + call);
	}

	private XElement Status()
	{
		return new XElement("xml",
			new XElement("IsDataArcadeEnabled", _accounts.Count > 0),
			new XElement("IsGameLoggingEnabled", true),
			new XElement("IsAnonymousLoggingEnabled", false),
			new XElement("ShowOfflineWarning", false));
	}

	private string LogIn(Dictionary<string, string> data)
	{
		string user;
		string password;
		data.TryGetValue("Username", out user);
		if (!data.TryGetValue("Password", out password))
		{
			data.TryGetValue("UserCode", out password);
		}
		if (user == null || !_accounts.ContainsKey(user) || _accounts[user] != password)
		{
			Console.WriteLine("[Data Arcade] sign-in refused for " + user);
			return Error(401, "Wrong username or password");
		}
		XElement xml = Status();
		xml.Add(new XElement("Continued", _signedInBefore.Contains(user)),
			new XElement("ApiKey", ApiKeyFor(user)),
			new XElement("UniversalID", (new List<string>(_accounts.Keys).IndexOf(user) + 1).ToString(CultureInfo.InvariantCulture)),
			new XElement("ServerTime", (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds));
		_signedOut.Remove(user);
		_signedInBefore.Add(user);
		Console.WriteLine("[Data Arcade] " + user + " signed in");
		return Reply(xml);
	}

	private void Record(string user, Dictionary<string, string> data)
	{
		DataArcadeServerEvent e = new DataArcadeServerEvent();
		e.User = user;
		data.TryGetValue(CodeField, out e.Code);
		data.Remove(CodeField);
		e.Data = data;
		_events.Add(e);
		string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " user=" + user + " code=" + e.Code + " data=" + JsonSerializer.Serialize(data, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
		File.AppendAllText(_logPath, line + Environment.NewLine);
		Console.WriteLine("[Data Arcade] " + line);
	}

	private string ApiKeyFor(string user)
	{
		using (HMACSHA256 hmac = new HMACSHA256(_keyData))
		{
			return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(_gameId + ":" + user)), 0, 16);
		}
	}

	private string UserForApiKey(string apiKey)
	{
		foreach (string user in _accounts.Keys)
		{
			if (apiKey == ApiKeyFor(user) && !_signedOut.Contains(user))
			{
				return user;
			}
		}
		return null;
	}

	private string Reply(XElement data)
	{
		XElement xml = new XElement("xml", new XElement("http_code", 200));
		if (data != null)
		{
			xml.Add(new XElement("Data", Encrypt(data.ToString(SaveOptions.DisableFormatting))));
		}
		return xml.ToString(SaveOptions.DisableFormatting);
	}

	private string Error(int code, string message)
	{
		return new XElement("xml", new XElement("http_code", code), new XElement("Error", message)).ToString(SaveOptions.DisableFormatting);
	}

	private string Encrypt(string text)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _keyData;
			byte[] plain = Encoding.UTF8.GetBytes(new string('x', 16) + text);
			return Convert.ToBase64String(aes.EncryptCbc(plain, aes.IV, PaddingMode.PKCS7));
		}
	}

	private string Decrypt(string base64)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _keyData;
			byte[] plain = aes.DecryptCbc(Convert.FromBase64String(base64), new byte[16], PaddingMode.PKCS7);
			return Encoding.UTF8.GetString(plain, 16, plain.Length - 16);
		}
	}
}
