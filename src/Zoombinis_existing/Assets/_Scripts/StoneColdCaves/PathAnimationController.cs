/*
 * Plays path clips through SortedEntityAnimationController unchanged; Start only calls the base.
 */
using UnityEngine;

public class PathAnimationController : SortedEntityAnimationController
{
	public PathAnimationController()
	{
	}
	// Use this for initialization
	protected override void Start ()
	{
		base.Start();
	}
}
