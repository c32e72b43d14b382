public enum BubblewonderAbyssAlgorithm
{
	Template1,
	Template2a,
	Template2b,
	Template3
}
