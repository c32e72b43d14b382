/// <summary>
/// Two display states for a map location.
/// </summary>
public enum MapLocationDisplayMode
{
	ACTIVE,
	INACTIVE
}
