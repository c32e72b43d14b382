/*
 * Base for every board tile: LoadGrid sets Coordinates, subclasses define Triggered, and
 * AddZoombiniFilter does nothing unless overridden.
 */
using UnityEngine;

public abstract class BubblewonderAbyssTile : MonoBehaviour
{
	protected const string TILE_SORTING_LAYER = "Midground";
	protected Vector2 _coordinates;

	public Vector2 Coordinates
	{
		get
		{
			return _coordinates;
		}
		set
		{
			_coordinates = value;
		}
	}

	public abstract void Triggered(ZoombiniBubble zb);

	public virtual void AddZoombiniFilter(ZoombiniAttributes attribute, int traitValue)
	{
	}
}
