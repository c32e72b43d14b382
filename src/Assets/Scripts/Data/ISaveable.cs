using SimpleJSON;

/// <summary>
/// Contract for objects that write their state to a SimpleJSON node and read it back.
/// </summary>
public interface ISaveable
{
	JSONNode ToJSON();
	void FromJSON(JSONNode input);
}
