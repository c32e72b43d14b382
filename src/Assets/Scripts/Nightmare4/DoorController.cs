/*
 * Models one door in the puzzle. It keeps a criterion per Zoombini attribute, holds its occupants
 * in a DestinationGroup, and forwards fall and platform animations to DoorAnimationController
 * along with its doorIsOpen flag. Start creates the criteria dictionary, so SetCriterion,
 * GetCriterion and the criteria check need Start to have run. Clicking an open, occupied door with
 * inspection enabled picks occupants in turn, dangles one on the Zoombini layer for 2.5 seconds,
 * then returns it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DoorController : MonoBehaviour {
	
	// indices
	public int rowIndex = -1;
	public int columnIndex = -1;
	public int hallwayIndex = -1;
	
	// local variables
	private Dictionary<ZoombiniAttributes,int> _criteria;
	private bool _doorIsBarred;
	private bool _inspectionEnabled = true;
	/// <summary>
	/// Wraps to 0 after the last slot, so repeated clicks cycle through the occupants in slot
	/// order.
	/// </summary>
	private int _nextZoombiniToInspect;
	private ZoombiniController _zoombiniBeingInspected;
	
	// exposed editor variables
	[SerializeField] DoorAnimationController _doorAnimation;
	[SerializeField] private GameObject _doormatMarker;
	[SerializeField] private DestinationGroup _destinationGroup;
	public bool doorIsOpen;
	[SerializeField] private List<GameObject> _interiors;
	[SerializeField] private List<GameObject> _bars;
	[SerializeField] private GameObject _sideMask;
	[SerializeField] private GameObject _lowerMask;
	
	// public properties
	public DoorAnimationController doorAnimation{
		get{return _doorAnimation;}	
	}
	
	public bool DoorIsBarred{
		get{ return _doorIsBarred; }
		set{ 
			_doorIsBarred = value;
			if (value){
				// Removing the BoxCollider2D stops OnMouseUp from firing on this door. Setting the
				// property back to false does not add the collider again.
				Destroy(gameObject.GetComponent<BoxCollider2D>());
			}
		}
	}
	
	public bool InspectionEnabled{
		get{return _inspectionEnabled;}
		set{_inspectionEnabled = value;}
	}
	
	// start
	private void Start () {
		_criteria = new Dictionary<ZoombiniAttributes, int>();
		MakeSideMaskActive(false);
		MakeLowerMaskActive(false);
		foreach(GameObject go in _interiors){
			go.SetActive(false);
		}
	}
	
	// init appearance
	public void InitAppearance(){
		int activeBarIndex = -1;
		if (_doorIsBarred){
			// A barred door shows one bar chosen at random. Otherwise the index stays -1 and the
			// loop hides every bar.
			activeBarIndex = Random.Range(0,_bars.Count);
		}
		for(int i=0; i < _bars.Count; i++){
			GameObject barGo = _bars[i];
			if (i == activeBarIndex){
				barGo.SetActive(true);	
			}else{
				barGo.SetActive(false);	
			}
		}
		_doorAnimation.InitAppearance(rowIndex, (hallwayIndex == -1));
	}
	
	// show interior
	public void ShowInterior(){
		// Turns on one randomly chosen interior; Start turned them all off.
		int interiorIndex = Random.Range(0,_interiors.Count);
		GameObject interiorGo = _interiors[interiorIndex];
		interiorGo.SetActive(true);	
	}
	
	// set criterion
	public void SetCriterion(ZoombiniAttributes attribute, int trait){
		_criteria[attribute] = trait;
	}
	
	// get criterion
	public int GetCriterion(ZoombiniAttributes attribute){
		// Returns -1 for an attribute with no criterion set. The grid compares this value directly
		// with trait values.
		int result = -1;
		if (_criteria.ContainsKey(attribute)){
			result = _criteria[attribute];
		}
		return result;
	}
	
	// check Zoombini against criteria
	public bool checkZoombiniAgainstCriteria(Zoombini z){
		bool result = true;
		// With no criteria set the loop does not run, so any Zoombini passes.
		foreach(KeyValuePair<ZoombiniAttributes, int> pair in _criteria){
			if (pair.Value != z.GetTraitValue(pair.Key)){
				result = false;
				break;
			}
		}
		return result;
	}
	
	// get doormat position
	public Vector2 GetDoormatPosition(){
		// Without a doormat marker this returns (0, 0).
		Vector2 pos = new Vector2();
		if (_doormatMarker != null){
			pos.x = _doormatMarker.transform.position.x;
			pos.y = _doormatMarker.transform.position.y;
		}
		return pos;
	}
	
	// play zombinifall down
	public void PlayZoombiniFallDown(ZoombiniController zc, System.Action callback = null){
		_doorAnimation.PlayZoombiniFallDown(zc, doorIsOpen,callback);
	}
	
	// add zoombini
	public void AddZoombiniToDoor(ZoombiniController zc){
		_destinationGroup.AddToNextAvailable(zc);	
	}
	
	// count occupants
	public int CountOccupants(){
		return _destinationGroup.CountFilledSlots();	
	}
	
	// get index of zoombini
	public int GetIndexOfZoombini(ZoombiniController zc){
		return _destinationGroup.GetIndexOfController(zc);
	}
	
	// get target position of zoombini
	public Vector3 GetTargetPositionOfZoombini(ZoombiniController zc){
		int index = GetIndexOfZoombini(zc);
		DestinationGroup.Slot slot = _destinationGroup.SlotAtIndex(index);
		return slot.marker.gameObject.transform.position;	
	}
	
	// get sort order of zoombini
	public int GetSortingOrderOfZoombini(ZoombiniController zc){
		int index = GetIndexOfZoombini(zc);
		return _destinationGroup.SortOrderOfSlotIndex(index);	
	}
	
	// retract platform
	public void RetractPlatform(){
		_doorAnimation.RetractPlatform(doorIsOpen);
	}
	
	// reextend platform
	public void ReextendPlatform(){
		_doorAnimation.ReextendPlatform(doorIsOpen);
	}
	
	// on mouse up
	private void OnMouseUp(){
		if (InspectionEnabled && doorIsOpen && CountOccupants() > 0){
			// Clicking during an inspection first returns the dangling Zoombini, then starts on
			// the next occupant.
			PutBackZoombinis();
			StartCoroutine("InspectNextZoombini");
		}
	}
	
	// inspect next zoombini
	private IEnumerator InspectNextZoombini(){
		
		// Empty slots are skipped. The caller's check that CountOccupants is above zero is what
		// lets this loop reach an occupant. Trace with 3 slots, next index 2 and slot 2 empty: it
		// reads slot 2, wraps next to 0, then reads slot 0.
		do{
			_zoombiniBeingInspected = (ZoombiniController)_destinationGroup.GetControllerAtIndex(_nextZoombiniToInspect);
			_nextZoombiniToInspect++;
			if (_nextZoombiniToInspect > _destinationGroup.CountAllSlots()-1){
				_nextZoombiniToInspect = 0;
			}
		}while(_zoombiniBeingInspected == null);
		
		_zoombiniBeingInspected.SetSortingLayer("Zoombini", false);
		_zoombiniBeingInspected.PlayAnimation(ZoombiniAnimations.DANGLE, true);
		// Clearing _zoombiniBeingInspected after the wait tells PutBackZoombinis that no
		// inspection is running.
		yield return new WaitForSeconds(2.5f);
		_zoombiniBeingInspected.ReturnToDefaultSortLayer();
		_zoombiniBeingInspected.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		_zoombiniBeingInspected = null;
	}
	
	// put back zoombini
	public void PutBackZoombinis(){
		if (_zoombiniBeingInspected != null){
			// A coroutine started by name can be stopped by name, which ends the pending wait so
			// the Zoombini is restored here instead.
			StopCoroutine("InspectNextZoombini");
			_zoombiniBeingInspected.ReturnToDefaultSortLayer();
			_zoombiniBeingInspected.PlayAnimation(ZoombiniAnimations.FRONT34, false);
			_zoombiniBeingInspected = null;
		}
	}
	
	// make side mask active
	public void MakeSideMaskActive(bool active){
		if (_sideMask != null){
			_sideMask.SetActive(active);			
		}
	}
	
	// get side mask z value
	public float GetSideMaskZ(){
		// Returns 0 when there is no side mask; HasSideMask tells that case apart from a real z of
		// 0.
		float result = 0f;
		if (_sideMask != null){
			result = _sideMask.transform.position.z;			
		}
		return result;
	}
	
	public bool HasSideMask(){
		return (_sideMask != null);
	}
	
	// make bottom mask active
	public void MakeLowerMaskActive(bool active){
		if (_lowerMask != null){
			_lowerMask.SetActive(active);			
		}
	}
	
	// get mask z value
	public float GetLowerMaskZ(){
		float result = 0f;
		if (_lowerMask != null){
			result = _lowerMask.transform.position.z;			
		}
		return result;
	}
	
	public bool HasLowerMask(){
		return (_lowerMask != null);
	}
}
