/*
 * Holds the two shapes that the server's status and login XML is read into. Both use the root
 * element "xml", and XmlSerializer skips elements a class doesn't declare, so the session parses
 * the same login response into each class. LoadFromText deserializes a string, and ToString joins
 * the fields into one "; "-separated line.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

// Object containing API call data for both the widget status and login APIs. Contains a
// LoadFromText() static method which uses the XmlSerializer to interpret a returned XML class.
[XmlRoot("xml")]
public class DAGameStatus {
    /// <summary>
    /// An element missing from the response leaves its field at the default (false, null or 0). A
    /// missing IsDataArcadeEnabled therefore makes AssertPrecondition report "Data Arcade
    /// disabled."
    /// </summary>
    [XmlElement("IsDataArcadeEnabled")]
    public bool dataArcadeEnabled;
    [XmlElement("IsGameLoggingEnabled")]
    public bool gameLoggingEnabled;
    [XmlElement("IsAnonymousLoggingEnabled")]
    public bool anonymousLoggingEnabled;
	[XmlElement("ShowOfflineWarning")]
	public bool showOfflineWarning;
    
    public override string ToString () {
        string output = string.Empty;
        
        output += "DataArcadeEnabled: " + dataArcadeEnabled.ToString();
        output += "; IsGameLoggingEnabled: " + gameLoggingEnabled.ToString();
        output += "; IsAnonymousLoggingEnabled: " + anonymousLoggingEnabled.ToString();
		output += "; ShowOfflineWarning: " + showOfflineWarning.ToString();
        
        return output;
    }
    
    public static DAGameStatus LoadFromText (string inputText) {
        XmlSerializer serializer = new XmlSerializer(typeof(DAGameStatus));
        // Throws if the root is not "xml" or the text is not well-formed XML, and a null input
        // makes the StringReader constructor throw.
        return serializer.Deserialize(new StringReader(inputText)) as DAGameStatus;
    }
}

[XmlRoot("xml")]
public class DALogin {
    [XmlElement("InClass")]
    public bool inClass;
    [XmlElement("IsGameUnlocked")]
    public bool isGameUnlocked;
    [XmlElement("Continued")]
    public bool isContinued;
    [XmlElement("ApiKey")]
    public string apiKey;
    [XmlElement("UniversalID")]
    public string universalID;
    /// <summary>
    /// The session subtracts Time.realtimeSinceStartup from this value and adds the resulting
    /// offset back when it timestamps logged data.
    /// </summary>
    [XmlElement("ServerTime")]
    public double serverTime;
    
    public override string ToString () {
        string output = string.Empty;
        
        output += "InClass: " + inClass.ToString();
        output += "; IsGameUnlocked: " + isGameUnlocked.ToString();
        output += "; Continued: " + isContinued.ToString();
        output += "; ApiKey: " + apiKey;
        output += "; UniversalID: " + universalID;
        output += "; ServerTime: " + serverTime.ToString();

        return output;
    }
    
    public static DALogin LoadFromText (string inputText) {
        XmlSerializer serializer = new XmlSerializer(typeof(DALogin));
        return serializer.Deserialize(new StringReader(inputText)) as DALogin;
    }
}
