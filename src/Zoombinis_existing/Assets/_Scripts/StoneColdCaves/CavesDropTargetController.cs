/*
 * Adds public fields for a cave drop target: the destination group, a zoombini, two trolls each
 * with a reject path name, and a completion time.
 */
using UnityEngine;

public class CavesDropTargetController : DropTargetController 
{
	public DestinationGroup _destinationGroup;
	public ZoombiniController _zoombini;
	public CaveTrollAnimationController _firstTroll;
	public CaveTrollAnimationController _secondTroll;
	public string _firstRejectPath;
	public string _secondRejectPath;
	public float _timeToComplete;
}
