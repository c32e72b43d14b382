/*
 * Drop target controller that adds a public sorting layer name field.
 */
using UnityEngine;
using pumpkin.events;
using pumpkin.display;


public class AllergicCliffsDropTargetController : DropTargetController
{
	public string _sortingLayer;


}
