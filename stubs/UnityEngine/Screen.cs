// Stand-in for Unity's UnityEngine.Screen and SleepTimeout (no engine here): keeps the sleep setting it is given.
namespace UnityEngine
{
	public static class Screen
	{
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
