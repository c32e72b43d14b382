/*
 * Gives each Toads drop target a position taken from an inspector-ordered list, through a static
 * singleton that Start sets and OnDestroy clears.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ToadsDropTargetController : MonoBehaviour {
	private static ToadsDropTargetController _instance;

	[SerializeField]
	private List<ToadsDropTarget> _dropTargetCollection;


	#region instance methods
	void Start() {
		_instance = this;
	}

	void OnDestroy() {
		_instance = null;
	}
	#endregion


	#region static methods
	/// <summary>
	/// Returns the target's position in the serialized list, or -1 if it is absent; it throws
	/// before Start or after OnDestroy, while _instance is null.
	/// </summary>
	public static int GetDropTargetIndex(ToadsDropTarget target) {
		return _instance._dropTargetCollection.IndexOf(target);
	}
	#endregion
}
