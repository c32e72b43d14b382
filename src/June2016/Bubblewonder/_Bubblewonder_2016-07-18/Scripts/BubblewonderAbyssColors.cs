/// <summary>
/// Colours take 0 to 3, and None and Inactive follow as 4 and 5.
/// </summary>
public enum BubblewonderAbyssColors
{
	Green = 0,
	Yellow = 1,
	Red = 2,
	Purple = 3,
	None,
	Inactive
}
