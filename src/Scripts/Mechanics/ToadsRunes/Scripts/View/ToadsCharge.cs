public static class ToadsCharge
{
	public const string Jumping = "jumping";
	public const string EndingSmiling = "ending_smiling";
}
