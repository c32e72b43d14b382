/*
 * Asset that holds the per-puzzle configs, in an array that starts with 16 slots.
 */
using UnityEngine;

public class MudballWallConfigData : ScriptableObject
{
	private const int MAX_ZOOMBINIS = 16;

	public MudballWallConfig[] _data = new MudballWallConfig[MAX_ZOOMBINIS];
}
