public enum BubblewonderAbyssDirection
{
	Up,
	Down,
	Left,
	Right
}
