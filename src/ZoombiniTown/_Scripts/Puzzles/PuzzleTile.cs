/*
 * Grid coordinates, set in the Inspector, that PuzzleGrid uses as its lookup key.
 */
using UnityEngine;

public class PuzzleTile : MonoBehaviour
{
	[SerializeField] private int _gridX;
	[SerializeField] private int _gridY;

	public Vector2 GetTilePosition()
	{
		return new Vector2(_gridX, _gridY);
	}
}
