public enum LilyPadType
{
	LILY1 = 0,
	LILY2 = 1,
	LILY3 = 2,
	LILY4 = 3
}
