/*
 * One serializable tile record edited in the inspector, holding position, type, directions, role
 * flags, switch targets and a copied switch. Optional coordinates default to -1 to mean unused,
 * except the first switch target, which defaults to 0 and is always read.
 */
using UnityEngine;

[System.Serializable]
public class BubblewonderAbyssTileData
{
	public enum TileTypes
	{
		Start,
		Directional,
		Switch,
		Stasis,
		Abyss,
		Exit
	}

	public enum PuzzleExitTypes
	{
		Exit,
		UpperLeft,
		BottomRight
	}

	[SerializeField]
	public int _x;
	[SerializeField]
	public int _y;
	[SerializeField]
	public TileTypes _tileType;
	[SerializeField]
	public BubblewonderAbyssDirection _activeDirection;
	[SerializeField]
	public bool _up;
	[SerializeField]
	public bool _down;
	[SerializeField]
	public bool _right;
	[SerializeField]
	public bool _left;
	[SerializeField]
	public bool _key;
	[SerializeField]
	public bool _alt1;
	[SerializeField]
	public bool _alt2;
	[SerializeField]
	public bool _switcher;
	[SerializeField]
	public bool _vulnerable;
	[SerializeField]
	public bool _helpful;
	[SerializeField]
	public bool _hero;
	[SerializeField]
	public bool _trigger;
	[SerializeField]
	public bool _releaser;
	[SerializeField]
	public bool _pivot;
	[SerializeField]
	public bool _nl;
	[SerializeField]
	public bool _na1;
	[SerializeField]
	public bool _na2;
	[SerializeField]
	public bool _distractor1;
	[SerializeField]
	public bool _distractor2;
	/// <summary>
	/// Up to three switch targets: X1, Y1 is always used, and the others only when neither
	/// coordinate is -1.
	/// </summary>
	[SerializeField]
	public int _switchX1;
	[SerializeField]
	public int _switchY1;
	[SerializeField]
	public int _switchX2 = -1;
	[SerializeField]
	public int _switchY2 = -1;
	[SerializeField]
	public int _switchX3 = -1;
	[SerializeField]
	public int _switchY3 = -1;
	/// <summary>
	/// Cell of an earlier switch whose color and targets this switch shares; -1 means none.
	/// </summary>
	[SerializeField]
	public int _mimicX = -1;
	[SerializeField]
	public int _mimicY = -1;
	[SerializeField]
	public int _sortingIndex = -1;
	[SerializeField]
	public PuzzleExitTypes _puzzleExitType;
}
