/*
 * Holds a boat's cargo object, seat controllers and destination group, and passes an eject request
 * to the seat at the given index.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatConfiguration : MonoBehaviour
{
	public GameObject cargo;
	public List<SeatAnimationController> seats;
	public DestinationGroup destinationGroup;

	public void Show()
	{

	}

	public void Hide()
	{

	}

	public void PlayEjectAnimation( int index, bool ejectRight = false )
	{
		seats[ index ].PlayEjectAnimation( ejectRight );
	}
}
