/**
* An enum to represent the possible types of tiles
*/
public enum ToadsTileType
{
    NONE = -1,		// There is no tile in the cell
	LILY1,
	LILY2,
	LILY3,
	LILY4,
	DIAMOND,
	FLOWER,
	CROSS,
    BLUE,
    YELLOW,
    AQUA,
    PINK,
    RED
};

public enum ToadsTileEditorView
{
    /// <summary>
    /// Values are explicit, so reordering members keeps each view's number.
    /// </summary>
    Lily = 0,
    Flower = 1,
    Color = 2,
    GameView = 3,
    Number = 4,
    None = 5
};
