/// <summary>
/// Two panel kinds for log output.
/// </summary>
public enum LogPanelType
{
	LOG,
	ERROR
}
