public static class CommonColorsEx
{
	public enum CommonColors
	{
		BLUE = 0,
		YELLOW = 1,
		AQUA = 2,
		PINK = 3,
		RED = 4
	}
}
