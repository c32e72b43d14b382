/*
 * Lets the player drag a toad onto drop targets and drives its hops on the tile grid. A drag runs
 * OnMouseDown, then OnMouseDrag each frame, then OnMouseUp. Pick-up lifts the toad to the
 * Foreground sorting layer and remembers where it was. Each drag frame clamps it to _dragRect and
 * highlights the drop target under it. Release raises ToadDropped with that target, which may be
 * null, and SendBackHome puts the toad back at its pre-drag spot. HitRight plays the toad's way
 * off the grid, either back to its start point or into the water.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class ToadController : ToadsTileMovementEntity
{
	private const string DRAG_LAYER_NAME = "Foreground";
	private const string NORMAL_LAYER_NAME = "Zoombini";
	
	protected const float _baseDragHeightOffset = 0f;
	/// <summary>
	/// Replaced in Start by _baseDragHeightOffset + _additionalDragHeightOffset, so this initial
	/// value does not survive Start.
	/// </summary>
	protected float _dragHeightOffset = -87.5f;
	protected bool _dragging;
	protected Rect _dragRect = new Rect (-1024f, -768f, 2048f, 1536f);
	/// <summary>
	/// Zero in the editor and -137.5 elsewhere. OnMouseDrag shifts its y clamp by this value, and
	/// Start folds it into _dragHeightOffset.
	/// </summary>
	protected float _additionalDragHeightOffset = 0f;
	protected Vector3 _preDragPosition;
	protected Orient _preDragOrientation;
	protected ToadsDropTarget _currentDropTarget;
	
	public event Action<ToadController> ToadPickedUp;
	public event Action<ToadController, ToadsDropTarget> ToadDropped;

	public bool Dragging 
	{
		get { return _dragging; }
	}
	
	public Rect DragRect 
	{
		set { _dragRect = value; }
	}
	
	public void SendBackHome () {
		gameObject.transform.position = _preDragPosition;
		SwitchToLandLayer ();
	}
	
	private void OnMouseDown ()
	{
		// Ignored while paused, while not draggable, or if a drag is already running.
		// _preDragPosition is the spot SendBackHome restores.
		if (_draggable && ! _dragging && !DataManager.Instance.GameIsPaused) {
			SwitchToDragLayer ();
			_dragging = true;
			_preDragPosition = gameObject.transform.position;
			
			if (ToadPickedUp != null) {
				ToadPickedUp (this);
			}
		}
	}

	private void OnMouseDrag ()
	{
		if (_dragging)
		{
			Vector3 worldPos = MainController.Instance.ModuleCamera.ScreenToWorldPoint (Input.mousePosition);
			
			worldPos.x = Mathf.Max (Mathf.Min (_dragRect.xMax, worldPos.x), _dragRect.xMin);
			// Outside the editor both offsets are -137.5, so y is clamped to [yMin + 137.5, yMax +
			// 137.5] and then lowered by 137.5, which keeps the toad inside [yMin, yMax]. In the
			// editor both offsets are 0 and the clamp is plain. z is kept unchanged.
			worldPos.y = Mathf.Max (Mathf.Min (_dragRect.yMax - _additionalDragHeightOffset, worldPos.y), _dragRect.yMin - _additionalDragHeightOffset);
			gameObject.transform.position = new Vector3 (worldPos.x, worldPos.y + _dragHeightOffset, gameObject.transform.position.z);
			
	        // A zero direction makes the cast a point test at the toad's position, limited to
	        // colliders on the DropTarget layer.
	        RaycastHit2D dropHit = Physics2D.Raycast (gameObject.transform.position, Vector2.zero, Mathf.Infinity, 1 << LayerMask.NameToLayer("DropTarget"));
	        if (dropHit) {
				GameObject dropTarget = dropHit.collider.gameObject;
				ToadsDropTarget toadsDropTarget = dropTarget.GetComponent <ToadsDropTarget>();
				
				// A disabled target under the toad counts as no target: any current highlight is
				// cleared and nothing else happens this frame.
				if (!toadsDropTarget.DropEnabled) {
					if (_currentDropTarget != null) {
						_currentDropTarget.Hide ();
						_currentDropTarget = null;
					}
					
					return;
				}
				
				if (_currentDropTarget != null && _currentDropTarget != toadsDropTarget) {
					_currentDropTarget.Hide();
					_currentDropTarget = null;
				}
				
				// A newly entered target is tracked even when its tile can't be occupied, but it
				// is shown only when CanOccupyTile allows it. So ToadDropped can still receive a
				// target that was never highlighted.
				if (_currentDropTarget == null) {
					_currentDropTarget = toadsDropTarget;
					
					if (ToadsTileMovementController.CanOccupyTile (_tileType, 0, ToadsDropTargetController.GetDropTargetIndex(_currentDropTarget))) {
						_currentDropTarget.Show ();
					}
				}
			} else if (_currentDropTarget != null) {
				_currentDropTarget.Hide();
				_currentDropTarget = null;
			}
		}
	}
	
	private void OnMouseUp ()
	{
		if (_dragging) {
			// Raised before _dragging and _currentDropTarget are cleared, so handlers get the
			// target under the toad at release, or null.
			if (ToadDropped != null) {
				ToadDropped (this, _currentDropTarget);
			}		
			
			_dragging = false;
			
			if (_currentDropTarget != null) {
				_currentDropTarget.Hide ();
				_currentDropTarget = null;
			}
		}
	}
	
	protected override void Start ()
	{
		if (Application.isEditor == false) {
			_additionalDragHeightOffset = -137.5f;
		}
		
		_dragHeightOffset = _baseDragHeightOffset + _additionalDragHeightOffset;

		// Ties jump, land, spring and splash sounds to fixed frames of Clip's timeline.
		Clip.addFrameScript(2, (a) => { ToadsAudioManager.PlayRandomFrogJump(); });
		Clip.addFrameScript(5, (a) => { ToadsAudioManager.PlayRandomFrogLand(); });
		Clip.addFrameScript(11, (a) => { ToadsAudioManager.PlayRandomFrogJump(); });
		Clip.addFrameScript(13, (a) => { ToadsAudioManager.PlayRandomFrogLand(); });
		Clip.addFrameScript(16, (a) => { ToadsAudioManager.PlayRandomFrogJump(); });
		Clip.addFrameScript(18, (a) => { ToadsAudioManager.PlayRandomFrogLand(); });
		Clip.addFrameScript(37, (a) => { ToadsAudioManager.PlayRandomFrogSpring(); });
		Clip.addFrameScript(47, (a) => { ToadsAudioManager.PlayRandomSplash(); });
		Clip.addFrameScript(62, (a) => { ToadsAudioManager.PlayRandomFrogJump(); });
		Clip.addFrameScript(64, (a) => { ToadsAudioManager.PlayRandomFrogLand(); });
		Clip.addFrameScript(92, (a) => { ToadsAudioManager.PlayRandomFrogSpring(); });
		Clip.addFrameScript(95, (a) => { ToadsAudioManager.PlayRandomSplash(); });
		Clip.addFrameScript(111, (a) => { ToadsAudioManager.PlayRandomFrogJump(); });
		Clip.addFrameScript(113, (a) => { ToadsAudioManager.PlayRandomFrogLand(); });
		Clip.addFrameScript(126, (a) => { ToadsAudioManager.PlayRandomFrogJump(); });
		Clip.addFrameScript(132, (a) => { ToadsAudioManager.PlayRandomFrogJump(); });
		Clip.addFrameScript(136, (a) => { ToadsAudioManager.PlayRandomFrogSpring(); });
		Clip.addFrameScript(139, (a) => { ToadsAudioManager.PlayRandomSplash(); });
		Clip.addFrameScript(155, (a) => { ToadsAudioManager.PlayRandomFrogJump(); });
		Clip.addFrameScript(158, (a) => { ToadsAudioManager.PlayRandomFrogLand(); });
		
		base.Start ();
	}

	/// <summary>
	/// Sorting orders used: -20 on the Zoombini layer while carrying a rider, 20 on the same layer
	/// once back on land, and 101 on Foreground while dragged.
	/// </summary>
	private void SwitchToGridLayer () {
		_orderInLayer = -20;
		_sortingLayerName = NORMAL_LAYER_NAME;
		UpdateLayerSorting ();
	}
	
	private void SwitchToLandLayer () {
		_orderInLayer = 20;
		_sortingLayerName = NORMAL_LAYER_NAME;
		UpdateLayerSorting ();		
	}
	
	private void SwitchToDragLayer () {
		_orderInLayer = 101;
		_sortingLayerName = DRAG_LAYER_NAME;
		UpdateLayerSorting ();
	}

	/// <summary>
	/// Parenting the zoombini to the toad makes it follow every hop, and the toad drops to the grid
	/// ordering.
	/// </summary>
	public void SetRidingZoombini (ZoombiniController zc)
	{
		_ridingZoombini = zc;
		_ridingZoombini.transform.parent = gameObject.transform;
		SwitchToGridLayer ();
	}

	/// <summary>
	/// Needs a rider set first. The zoombini goes back under the scene root so it no longer moves
	/// with the toad.
	/// </summary>
	public void RemoveRidingZoombini ()
	{
		_ridingZoombini.transform.parent = ModuleControllerBase.SceneRootObject.transform;
		_ridingZoombini = null;
	}

	public override void PlayRightAnimation ()
	{
		GoToAndPlay ("hop_right", "hop_right_end", false);
	}

	public override void PlayUpAnimation ()
	{
		GoToAndPlay ("hop_up", "hop_up_end", false);
	}

	public override void PlayDownAnimation ()
	{
		GoToAndPlay ("hop_down", "hop_down_end", false);
	}

	public override bool HitRight ()
	{
		// Hops 200 units right, then asks ToadsController to dismount the rider. Every later step
		// runs in a completion callback, and the true result does not depend on them.
		MoveTo(transform.position + (Vector3.right * 200f), JumpDirection.RIGHT, ()=> {
			ToadsController.DismountZoombini (this, () => { SwitchToLandLayer (); 
				
				// On first use the toad leaves by way of the jump point and plays exit1, exit2 or
				// exit3 (Random.Range's int upper bound is exclusive). It then reappears at the
				// return shore, hops back to its start and becomes draggable again. Any other use
				// count sends it into the water, removes it from the grid and deactivates it.
				if (TimesUsed == 1) {
					MoveTo (ToadsController.ToadJumpToPoint.transform.position, JumpDirection.UP, () => {
						int randomJump = UnityEngine.Random.Range (1, 4);
						string randomJumpLbl = "exit" + randomJump;
						GoToAndPlay (randomJumpLbl, randomJumpLbl + "_end", false, () => {
							transform.position = ToadsController.ToadReturnToShore.transform.position;
							MoveTo (_worldStartPoint, JumpDirection.DOWN, () => { 
								JumpTo (JumpDirection.RIGHT);
								GoToAndPlay (3, 5, false);
								Draggable = true;
								ToadsTileMovementController.RemoveFromGridNavigation (this);
							});
						});
					});
				} else {
					MoveTo (ToadsController.ToadJumpToWater.transform.position, JumpDirection.DOWN, () => {
						ToadsTileMovementController.RemoveFromGridNavigation (this);	
						gameObject.SetActive (false);
					});
				}
			});
		});
		return (true);
	}
}
