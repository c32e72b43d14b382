/// <summary>
/// Modulo kept non-negative for a positive modulus: -1.BetterMod(5) gives 4.
/// </summary>
public static class IntEx
{
	public static int BetterMod(this int value, int modulus)
	{
		int r = value % modulus;
		return r < 0 ? r + modulus : r;
	}
}
