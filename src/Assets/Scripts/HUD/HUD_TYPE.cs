/// <summary>
/// Kinds of HUD button group; GameHost builds its single group as DEFAULT.
/// </summary>
public enum HUD_TYPE
{
	DEFAULT = 0
}
