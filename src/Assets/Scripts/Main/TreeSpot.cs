/*
 * Groups the doors of one tree spot and fans each call out to every door in its list, tagging them
 * with the spot's row, column and hallway position.
 */
using UnityEngine;
using System.Collections.Generic;

public class TreeSpotController : MonoBehaviour 
{
	public List<DoorController> doors;
	public int rowIndex = -1;
	public int columnIndex = -1;

	public void SetIndices(int row, int column)
	{
		bool hasHallways = doors.Count > 1;
		for(int i=0; i<doors.Count; i++)
		{
			DoorController door = doors[i];
			door.rowIndex = row;
			door.columnIndex = column;
			// A lone door gets hallway -1; with several, each door's hallway is its position in
			// the list, e.g. 0, 1, 2.
			door.hallwayIndex = hasHallways ? i : -1;
		}
	}

	public void InitAppearance()
	{
		foreach(DoorController door in doors)
		{
			door.InitAppearance();
		}
	}

	// hallways out past piller 1 and 3 are barred
	public void SetDoorsBarred()
	{
		foreach(DoorController door in doors)
		{
			door.DoorIsBarred = true;
		}
	}

	public void SetCriterion(ZoombiniAttributes attribute, int trait)
	{
		foreach(DoorController door in doors)
		{
			door.SetCriterion(attribute, trait);
		}
	}

	public void SetInspectionEnabled(bool enabled)
	{
		foreach(DoorController door in doors)
		{
			door.InspectionEnabled = enabled;
		}
	}

	public void PutAwayAllInspectedZoombinis()
	{
		foreach(DoorController door in doors)
		{
			door.PutBackZoombinis();
		}
	}

	/// <summary>
	/// With the default null every door retracts.
	/// </summary>
	public void RetractAllPlatforms(DoorController exceptThisOne=null)
	{
		foreach(DoorController door in doors)
		{
			if(door != exceptThisOne)
			{
				door.RetractPlatform();
			}
		}
	}
}
