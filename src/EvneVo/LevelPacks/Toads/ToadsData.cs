/*
 * ScriptableObject asset that stores one serialized collection of lily, flower and color tile
 * grids.
 */
using UnityEngine;

public class ToadsData : ScriptableObject {	
	
	public ToadsTileGridCollection gridCollection;	
	
}
