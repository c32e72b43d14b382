/*
 * Adds a list of adjacent indices to a ground spot marker.
 */
using System.Collections.Generic;


public class BoatSpotMarker : GroundSpotMarker
{
	public List<int> adjacentIndices;
}
