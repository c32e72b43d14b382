/*
 * Builds the puzzle's grid of TreeSpotController prefabs, using a narrow prefab with hallways and
 * a wide one otherwise. It lays them out with one of four placement grids, chosen by mode and
 * hallway use. It decides whether a Zoombini may enter a door, copying an accepted Zoombini's
 * traits into criteria along its column, row and hallway. Init must run before the other methods,
 * since it creates the spot lists and sets the sizes they loop over. Bulk operations hand each
 * call to every spot in turn.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorGridController : MonoBehaviour {
	
	// exposed editor variables
	public ZoombiniAttributes horizontalAttribute =ZoombiniAttributes.NONE;
	public ZoombiniAttributes verticalAttribute = ZoombiniAttributes.NONE;
	public ZoombiniAttributes hallwayAttribute = ZoombiniAttributes.NONE;
	
	// exposed editor variables
	[SerializeField] private DoorPlacementGrid _introPlacementWide;
	[SerializeField] private DoorPlacementGrid _gamePlacementWide;
	[SerializeField] private DoorPlacementGrid _introPlacementNarrow;
	[SerializeField] private DoorPlacementGrid _gamePlacementNarrow;
	
	// local variables
	private int _numRows;
	private int _numCols;
	private bool _useHallways;
	private List<List<TreeSpotController>> _treeSpotControllers;
	
	// awake
	private void Awake(){	
		// All four placement grids are activated so that Unity runs their Awake, which builds the
		// marker lists GetPos reads.
		_introPlacementWide.gameObject.SetActive(true);
		_gamePlacementWide.gameObject.SetActive(true);
		_introPlacementNarrow.gameObject.SetActive(true);
		_gamePlacementNarrow.gameObject.SetActive(true);
	}
	
	// initialize
	public void Init(int numRows, int numCols, bool useHallways, bool useBarriers){
		
		_numRows = numRows;
		_numCols = numCols;
		_useHallways = useHallways;
		
		GameObject resource;
		if (_useHallways){
			resource = Resources.Load<GameObject>("HotelDimensia/DoorsNarrow");
		}else{
			resource = Resources.Load<GameObject>("HotelDimensia/DoorWide");
		}
		
		_treeSpotControllers = new List<List<TreeSpotController>>();
		
		for (int r=0; r < numRows; r++){
			List<TreeSpotController> row = new List<TreeSpotController>();
			for (int c=0; c < numCols; c++){
				GameObject go = Instantiate(resource);
				go.transform.parent = this.transform;
				
				Vector3 tempPos = go.transform.position;
				// Every spot gets z -0.5. SetDoorsForMode later keeps this z and changes only x, y
				// and scale.
				tempPos.z = -0.5f;
				go.transform.position = tempPos;
				
				TreeSpotController tsc = go.GetComponent<TreeSpotController>();
				tsc.SetIndices(r, c);
				row.Add(tsc);
			}
			_treeSpotControllers.Add(row);
		}
	}
	
	// set door barred boolean
	public void SetDoorBarred(int r, int c){
		// Bars are applied only to the wide layout; with hallways this call does nothing.
		if (_useHallways == false){
			TreeSpotController tsc = _treeSpotControllers[r][c];
			tsc.SetDoorsBarred();
		}
	}
	
    // init appearance
    public void InitAppearance(){
		for (int i=0; i < _numRows; i++){
			for (int j=0; j < _numCols; j++){
				TreeSpotController tsc = _treeSpotControllers[i][j];
				tsc.InitAppearance();
			}	
		}
	}
	
	// get door above
	public DoorController GetDoorAbove(DoorController thisDoor){
		
		DoorController result = null;
		
		int r = thisDoor.rowIndex;
		int c = thisDoor.columnIndex;
		int h = thisDoor.hallwayIndex;
		
		// "Above" means row r+1, so a door in the last row gets null. A door without a hallway
		// (-1) maps to that spot's door 0.
		if (r < (_treeSpotControllers.Count-1)){
			TreeSpotController tsc = _treeSpotControllers[r+1][c];
			if (tsc != null){
				if (h == -1){
					result = tsc.doors[0];
				}else{
					result = tsc.doors[h];
				}		
			}
		}
		return result;	
	}
	
	// check to see if Zoombini fits through door
	public bool CanZoombiniEnterDoor(ZoombiniController zc, DoorController dc){
		bool result = true;
		 Zoombini z = zc.Data;
		bool fitsCriteria = dc.checkZoombiniAgainstCriteria(z); 
		// A door that already has occupants and whose criteria match accepts at once. A door with
		// no criteria passes the check, so it also accepts when occupied.
		if (fitsCriteria && dc.CountOccupants() > 0){
			result = true;
		}else{
			bool disallowedByAdjacentCriteria = false;
			for (int r = 0; r < _numRows; r++){
				for (int c = 0; c < _numCols; c++){
					TreeSpotController tsc = _treeSpotControllers[r][c];
					DoorController dc2 = tsc.doors[0];
					// This rejects the Zoombini if any other spot in the same row already holds
					// its horizontal trait, or any other spot in the same column holds its
					// vertical trait. Example: Zoombini hair 2, and door (0,1) with hair criterion
					// 2, blocks door (0,0). An unset criterion reads -1, so it matches nothing
					// unless the trait is -1.
					if (r == dc.rowIndex && 
						c != dc.columnIndex &&
						dc2.GetCriterion(horizontalAttribute) == z.GetTraitValue(horizontalAttribute)){
						disallowedByAdjacentCriteria = true;
						break;
					}else if (verticalAttribute != ZoombiniAttributes.NONE &&
						c == dc.columnIndex && 
						r != dc.rowIndex && 
						dc2.GetCriterion(verticalAttribute) == z.GetTraitValue(verticalAttribute)){
						disallowedByAdjacentCriteria = true;
						break;
					}else if (hallwayAttribute != ZoombiniAttributes.NONE){
						List<DoorController> doorList = tsc.doors;
						for (int i = 0; i < doorList.Count; i++){
							if (i != dc.hallwayIndex){
								DoorController dc3 = doorList[i];
								if (dc3.GetCriterion(hallwayAttribute) == z.GetTraitValue(hallwayAttribute)){
									disallowedByAdjacentCriteria = true;
								}
							}
						}
					}
				}
			}
			if (fitsCriteria && !disallowedByAdjacentCriteria){
				result = true;
				
				// On acceptance, the horizontal trait is written to every spot in the door's
				// column and the vertical trait to every spot in its row. Each horizontal trait is
				// thus shared down a column and must differ across a row, and the vertical trait
				// the other way round.
				for (int r = 0; r < _numRows; r++){
					for (int c = 0; c < _numCols; c++){
						TreeSpotController tsc = _treeSpotControllers[r][c];
						if (c==dc.columnIndex){
							tsc.SetCriterion(horizontalAttribute, z.GetTraitValue(horizontalAttribute));
						}
						if (verticalAttribute != ZoombiniAttributes.NONE && r == dc.rowIndex){
							tsc.SetCriterion(verticalAttribute, z.GetTraitValue(verticalAttribute));
						}
						if (hallwayAttribute != ZoombiniAttributes.NONE){
							// The hallway criterion goes to the door at the same hallway index in
							// every spot.
							DoorController dc2 = tsc.doors[dc.hallwayIndex];
							dc2.SetCriterion(hallwayAttribute, z.GetTraitValue(hallwayAttribute));
						}
					}
				}
			}else{
				result = false;	
			}
		}
		return result;
	}
	
	// set door spacing
	public void SetDoorsForMode(HotelDimensiaController.GAME_MODE mode){
		
		// Defaults to the wide intro grid if the mode matches neither case.
		DoorPlacementGrid grid = _introPlacementWide;
		switch(mode){
			case HotelDimensiaController.GAME_MODE.Intro:
				grid = (_useHallways) ? _introPlacementNarrow : _introPlacementWide;
				break;
			case HotelDimensiaController.GAME_MODE.Game:
				grid = (_useHallways)? _gamePlacementNarrow : _gamePlacementWide;
				break;
		}
		
		Vector3 scale = Vector3.one;
		// Scale stays (1, 1, 1) unless the chosen grid sets a different factor.
		if (grid.scaleFactor != 1f){
			scale.x = grid.scaleFactor;	
			scale.y = grid.scaleFactor;	
		}
		
		for (int r = 0; r < _numRows; r++){
			for (int c = 0; c < _numCols; c++){
				GameObject tscGo = _treeSpotControllers[r][c].gameObject;
				Vector2 gridPos = grid.GetPos(r,c);
				tscGo.transform.position = new Vector3(gridPos.x, gridPos.y, tscGo.transform.position.z);
				tscGo.transform.localScale = scale;
				
				
				// relocate doors per row
				if (mode == HotelDimensiaController.GAME_MODE.Game && _useHallways){
					// In game mode with hallways, door 2 of each spot sorts at 3 plus the row, so
					// row 0 gives 3 and row 2 gives 5.
					int newSortingOrder = 3+r;
					TreeSpotController tsc = tscGo.GetComponent<TreeSpotController>();
					DoorController dcInner = tsc.doors[2];
					 dcInner.doorAnimation._orderInLayer = newSortingOrder;
					 dcInner.doorAnimation.UpdateLayerSorting();

				}
			}
		}
	}
	
	// set inspection enabled
	public void SetInspectionEnabled(bool enabled){
		for (int r = 0; r < _numRows; r++){
			for (int c = 0; c < _numCols; c++){
				TreeSpotController tsc = _treeSpotControllers[r][c];
				tsc.SetInspectionEnabled(enabled);
			}
		}
	}
	
	// put away all inspected zoombinis
	public void PutAwayAllInspectedZoombinis(){
		for (int r = 0; r < _numRows; r++){
			for (int c = 0; c < _numCols; c++){
				TreeSpotController tsc = _treeSpotControllers[r][c];
				tsc.PutAwayAllInspectedZoombinis();
			}
		}
	}
	
	// retract all platforms
	public void RetractAllPlatforms(DoorController exceptThisOne = null){
		for (int r = 0; r < _numRows; r++){
			for (int c = 0; c < _numCols; c++){
				TreeSpotController tsc = _treeSpotControllers[r][c];
				tsc.RetractAllPlatforms(exceptThisOne);
			}
		}
	}
}
