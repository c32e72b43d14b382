/*
 * Adds an integer 2D vector with value equality, usable as a dictionary or set key, and Clerp,
 * which interpolates angles in degrees along the shortest turn.
 */
using System;

public static class MathfEx
{
	[Serializable]
	public struct IntVector2 : IEquatable<IntVector2>
	{
		public int x;
		public int y;

		public IntVector2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public bool Equals(IntVector2 other)
		{
			return x == other.x && y == other.y;
		}

		public override bool Equals(object obj)
		{
			return obj is IntVector2 && Equals((IntVector2)obj);
		}

		public override int GetHashCode()
		{
			// Equal vectors always produce equal hashes, as Dictionary and HashSet require.
			return x * 397 ^ y;
		}

		public static bool operator ==(IntVector2 a, IntVector2 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(IntVector2 a, IntVector2 b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}

	public static float Clerp(float from, float to, float t)
	{
		// delta is the signed shortest turn in [-180, 180); the +540 offsets the negative results
		// C# % gives for negative operands. From 350 to 10: (-340 % 360 + 540) % 360 - 180 = 20,
		// so t = 1 returns 370, the same heading as 10.
		float delta = ((to - from) % 360f + 540f) % 360f - 180f;
		return from + delta * t;
	}
}
