/*
 * Tags a ground drop target with the slot index read by the drop handler, plus a location id.
 */
using UnityEngine;

public class GroundSpotMarker : MonoBehaviour 
{
	public int index;
  public int dataArcadeLocationID;

	public override string ToString() 
	{
		return string.Format("GroundSpotMarker index:{0}", index.ToString());
	}
}
