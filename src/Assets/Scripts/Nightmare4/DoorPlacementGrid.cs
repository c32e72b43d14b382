/*
 * Reads marker objects from a two-level child hierarchy (rows, then columns) once in Awake, and
 * returns a marker's world x and y for a given row and column.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorPlacementGrid : MonoBehaviour {
	
	// local variables
	private List<List<GameObject>> _markers;
	public float scaleFactor = 1f;
	
	// awake
	private void Awake(){
		
		_markers = new List<List<GameObject>>();
		 
		for (int i=0; i < transform.childCount; i++){
			Transform rowTransform = transform.GetChild(i);
			_markers.Add(new List<GameObject>());
			for (int j=0; j < rowTransform.childCount; j++){
				GameObject go = rowTransform.GetChild(j).gameObject;
				_markers[i].Add(go);
				// GetComponentInChildren checks the object itself first, and every GameObject has
				// a Transform, so this hides the marker itself. Its transform position can still
				// be read by GetPos.
				GameObject childGo = go.GetComponentInChildren<Transform>().gameObject;
				childGo.SetActive(false);
			}
		}
	}
	
	// get position
	public Vector2 GetPos(int row, int col){
		Vector2 result = new Vector2();
		// A row or column past the collected markers yields (0, 0) rather than an exception.
		if (row < _markers.Count && col < _markers[row].Count){
			GameObject go = _markers[row][col];
			result.x = go.transform.position.x;
			result.y = go.transform.position.y;
		}
		return result;
	}
}
