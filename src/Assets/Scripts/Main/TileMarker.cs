using UnityEngine;

/// <summary>
/// Scene marker for a tile: its index plus the facing and pose a Zoombini takes there, defaulting
/// to RIGHT and FRONT34.
/// </summary>
public class TileMarker : MonoBehaviour
{
	public int index;
	public Orient orientation = Orient.RIGHT;
	public ZoombiniAnimations pose = ZoombiniAnimations.FRONT34;
}
