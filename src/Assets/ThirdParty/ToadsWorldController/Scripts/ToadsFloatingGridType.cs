/// <summary>
/// The three floating grid kinds, valued 0 to 2.
/// </summary>
public enum ToadsFloatingGridType
{
	LilyGrid = 0,
	FlowerGrid = 1,
	ColorGrid = 2
}
