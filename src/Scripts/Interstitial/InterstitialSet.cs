using UnityEngine;
using System.Collections.Generic;

//This is just bookkeeping, making keeping track of the background/ front parts separate to avoid 
//excess lookups
public class InterstitialSet : MonoBehaviour 
{
	public GameObject background;
	/// <summary>
	/// Order matters: MapInterstitialController treats the last location as the path's puzzle.
	/// </summary>
	public List<InterstitialLocationController> locations;
}
