/// <summary>
/// Four puzzle difficulty levels, valued 0 to 3 in order.
/// </summary>
public enum Levels
{
	EASY = 0,
	MEDIUM = 1,
	HARD = 2,
	TRICKY = 3
}
