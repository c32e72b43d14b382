/*
 * Lists the tile slot indices a zoombini counts as fitting into.
 */
using UnityEngine;
using System.Collections.Generic;

public class PossibleTiles:MonoBehaviour
{
	public List<int> tiles;
}
