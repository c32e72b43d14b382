public enum JumpDirection
{
	LEFT,
	RIGHT,
	UP,
	DOWN
}
