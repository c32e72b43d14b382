/*
 * Runs the Lion's Lair puzzle: zoombinis line up, each is bucketed by where its traits fall in one
 * or two shuffled trait orders, and each bucket gets a consecutive run of tiles. A drop on a tile
 * in its run stays; a wrong drop falls through, pops up in a free tile of its run and advances the
 * gate one peg until the mistake limit crashes it, while abyss drops bounce back to the row. An
 * empty row starts the celebration, and the HUD arrow plays the lion's exit. Steps chain through
 * callbacks, iTween completion messages and coroutines started by name.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LionsLairController : ModuleControllerBase
{
	/// <summary>
	/// The last this many spawned zoombinis skip the snap in Start, so they begin at the spawn
	/// point.
	/// </summary>
	private const int INTRO_WALKING_ZOOMBINIS = 3;


	// PROPERTIES /////////////////////////////////////////

	private List<Zoombini> _zoombinis;

	[SerializeField] private GameObject _zoombiniSpawnPoint;
	[SerializeField] private DestinationGroup _introDestinationGroup;
	[SerializeField] private DestinationGroup _exitDestinationGroup;
	[SerializeField] private DestinationGroup _tileDestinationGroup;

	/// <summary>
	/// Zero-based; picks the clue row count and layout, the mistake limit and the music track.
	/// </summary>
	private int _puzzleLevel;
	private List<ZoombiniAttributes> _bodyParts;
	/// <summary>
	/// Per row, a shuffled order of trait values 0 to 4; ShowHieroglyphs later blanks some entries
	/// to -1 in place.
	/// </summary>
	private List<List<int>> _typesOfParts;
	private int _rowsOfHieroglyphs;

	/// <summary>
	/// Level + 4: the fourth wrong drop crashes the gate at level 0, the seventh at level 3.
	/// </summary>
	private int _maxMistakes;
	private int _mistakeCount;
	/// <summary>
	/// Set by the first HUD arrow press; a second press exits at once.
	/// </summary>
	private bool _exitAnimationInProgress;

	// anims we have to control
	[SerializeField] private SortedEntityAnimationController _fireAnimation;
	[SerializeField] private TileAnimationController _tilesAnimation;
	[SerializeField] private GateAnimationController _gateAnimation;
	[SerializeField] private LionAnimationController _lionAnimation;

	// data for pop-up anim
	private ZoombiniController _animatingZoombini;
	/// <summary>
	/// Pop-up tile for the falling zoombini, kept across the chained fall-through callbacks.
	/// </summary>
	private int _popUpSlotIndex;
	private TileMarker _popUpTileMarker;

	// hieroglyph clues
	[SerializeField] private HieroglyphRowController _hieroglyphRowTop;
	[SerializeField] private HieroglyphRowController _hieroglyphRowBottom;

	/// <summary>
	/// Row index into _bodyParts and _typesOfParts.
	/// </summary>
	private enum PART_KEY { PRIMARY, SECONDARY };

	// UNITY EVENTS /////////////////////////////////////////
	private void Start()
	{
		if (CheckForMainScene())
		{
			_puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
			
			HUDController.Instance.EnableArrow(false);
		  
			HUDController.Instance.onArrowButton += OnHUDArrow;

			// Each zoombini gets a controller parented here at the spawn point, pick-up and drop
			// handlers, and a slot in the intro row.
			_zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
			int count = _zoombinis.Count;
			GameObject prefab = Resources.Load("Main/ZoombiniController") as GameObject;
			for(int i=0; i<count; i++)
			{
				ZoombiniController zc = GameObject.Instantiate(prefab).GetComponent<ZoombiniController>();
				zc.gameObject.transform.parent = this.gameObject.transform;
				zc.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

				Zoombini zoom = _zoombinis[i];
				zc.InitWithData(zoom);
				zc.ReturnToDefaultSortLayer();
				
				zc.zoombiniPickedUp += this.OnZoombiniPickedUp;
				zc.zoombiniDropped += this.OnZoombiniDropped;

				_introDestinationGroup.AddToNextAvailable(zc);

				// hack - last x Zoombinis at the stone wall just stand still
				if(i < count-INTRO_WALKING_ZOOMBINIS)
				{
					_introDestinationGroup.SnapIntoPosition(zc);
				}
			}

			// Order matters: assignment reads the row filled above and the full trait orders,
			// which ShowHieroglyphs then blanks in place.
			RandomlySelectPartsAndTypes();
			AssignPossibleSpotsToZoombinis();

			_fireAnimation.SetFrameAndPlay(1);
			_maxMistakes = _puzzleLevel + 4;
			_mistakeCount = 0;
			_gateAnimation.MaxPegCount = _maxMistakes;
			ShowHieroglyphs();
		}
	}

	protected override void PostStart()
	{
		// Walks the intro row into place and turns every occupant to the three-quarter front pose.
		_introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1, -1);
		foreach(ZoombiniController zoomCont in _introDestinationGroup.Occupants)
		{
			zoomCont.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}

		// Level music, track level+1, starts only after the roar ends.
		SecondaryAudioController.PlayResource("swf/LionsLair/audio/SORroar", IntroSFXComplete);
		base.PostStart();
	}

	private void IntroSFXComplete()
	{
		MusicController.Instance.PlayMusic(
			string.Format("audio/music/LionsLairL{0}",(_puzzleLevel+1)) );
	}

	private void OnDestroy()
	{
		if (HUDController.Instance != null)
		{
			HUDController.Instance.onArrowButton -= this.OnHUDArrow;
		}
		// Stops pending delayed steps started by this controller.
		StopAllCoroutines();
	}
	
	
	// PRIVATE METHODS ///////////////////////////////////
	private void OnHUDArrow()
	{
		// The first press halts music and celebration, locks dragging and plays the lion's paw
		// lift that leads to the walk-out; a press during that sequence calls ExitPuzzle directly.
		if(!_exitAnimationInProgress)
		{
			MusicController.Instance.StopMusic();
			CelebrationController.Instance.HaltCelebration();
			_exitAnimationInProgress = true;
			EnableDragging(false);
			_lionAnimation.PlayEndSequence(LionEndSequenceComplete);
		}
		else
		{
			ExitPuzzle();
		}
	}

	private void RandomlySelectPartsAndTypes()
	{
		// Levels 0 and 1 use one clue row, later levels two.
		_rowsOfHieroglyphs = _puzzleLevel < 2 ? 1 : 2;
		_bodyParts = new List<ZoombiniAttributes> ();
		_typesOfParts = new List<List<int>> ();

		List<ZoombiniAttributes> buffetParts = new List<ZoombiniAttributes>(){
			ZoombiniAttributes.HAIR,
			ZoombiniAttributes.EYES,
			ZoombiniAttributes.NOSE,
			ZoombiniAttributes.FEET
		};
		// Rows take the first one or two entries, so their attributes differ.
		buffetParts.Randomize ();
		// HACK if first lion, we want to make sure we use nose
		if(_puzzleLevel == 0)
		{
			bool firstLion = DataManager.Instance.CurrentUserData.visitedModules.CountTotalVisits(Module.LionsLair) <= 1;
			// At most one recorded visit counts as the first; NOSE alone suffices since level 0
			// has one row.
			if(firstLion)
			{
				buffetParts = new List<ZoombiniAttributes>{ZoombiniAttributes.NOSE};
			}
		}

		for (int i=0; i<_rowsOfHieroglyphs; i++)
		{
			_bodyParts.Add (buffetParts [i]);

			// The position of a zoombini's trait value in this order picks its tile group.
			List<int> traits = new List<int>{0, 1, 2, 3, 4};
			traits.Randomize ();
			_typesOfParts.Add (traits);

			if(i == 0)
				DebugText.Instance.SetText("Upper Hieroglyph Row: " + buffetParts[i].ToString ());
			else
				DebugText.Instance.AppendText("Lower Hieroglyph Row: " + buffetParts[i].ToString ());
			string labels = string.Empty;
			// Debug labels list the order from last to first, joined by " | ", with two blank
			// lines after each row.
			for(int j=traits.Count-1; j>=0; j--)
			{
				string traitName = Zoombini.GetTraitName (buffetParts [i], traits[j]);
				labels += traitName;
				if(j > 0)
				{
					labels += " | ";
				}
			}
			DebugText.Instance.AppendText(labels);
			DebugText.Instance.AppendText(string.Empty);
			DebugText.Instance.AppendText(string.Empty);
		}
	}

	private void AssignPossibleSpotsToZoombinis()
	{
		// constructions below assumes 5 best example of trait and 5 total types
		List<List<List<int>>> headerGroups = new List<List<List<int>>> ();
		// 25 buckets indexed [primary position][secondary position]; with one row every zoombini
		// uses secondary 0.
		for (int row=0; row<5; row++)
		{
			List<List<int>> indicesByHeader = new List<List<int>>();
			for(int h=0; h<5; h++)
			{
				indicesByHeader.Add(new List<int>());
			}
			headerGroups.Add(indicesByHeader);
		}

		List<MultipartBodyController> occupants = _introDestinationGroup.Occupants;
		for (int i=0; i<occupants.Count; i++)
		{
			// sort into group
			ZoombiniController zoom = (ZoombiniController)occupants[i];
			Zoombini zdata = zoom.Data;
			
			int primaryVal = zdata.GetTraitValue(_bodyParts[0]);
			// IndexOf finds the value's position in the shuffled order, so trait values must lie
			// in 0 to 4.
			int primaryIdx = _typesOfParts[(int)PART_KEY.PRIMARY].IndexOf(primaryVal);
			
			int subIdx = 0;
			if(_rowsOfHieroglyphs >1)
			{
				int secondaryVal = zdata.GetTraitValue(_bodyParts[1]);
				int secondaryIdx = _typesOfParts[(int)PART_KEY.SECONDARY].IndexOf(secondaryVal);
				subIdx = secondaryIdx;		
			}
			headerGroups[primaryIdx][subIdx].Add(i);
		}

		// Buckets are walked primary-major and each takes the next run of tile indices, any of
		// which its members may use. E.g. bucket sizes 2 then 3 give tiles {0,1} to the first two
		// zoombinis and {2,3,4} to the next three; empty buckets take none.
		int offset = 0;
		for(int row=0; row<headerGroups.Count; row++)
		{
			List<List<int>> headerGroup = headerGroups[row];
			for(int subRow=0; subRow<headerGroup.Count; subRow++)
			{
				List<int> zoomIndices = headerGroup[subRow];
				for(int i=0; i<zoomIndices.Count; i++)
				{
					int zIndex = zoomIndices[i];
					ZoombiniController zoom = (ZoombiniController)occupants[zIndex];
					zoom.gameObject.AddComponent<PossibleTiles>();
					PossibleTiles possibleTiles = zoom.gameObject.GetComponent<PossibleTiles>();
					List<int> tileIndices = new List<int>();
					for(int j=0; j<zoomIndices.Count; j++)
					{
						tileIndices.Add(offset + j);
					}
					possibleTiles.tiles = tileIndices;
				}
				offset += zoomIndices.Count;
			}
		}
	}

	private void ShowHieroglyphs()
	{
		_hieroglyphRowTop.Attribute = _bodyParts[0];
		// These lists alias _typesOfParts, so the -1 replacements below change the stored orders;
		// tile assignment has already used them.
		List<int> traitList1 = _typesOfParts[0];
		List<int> traitList2 = new List<int>();
		if (_rowsOfHieroglyphs == 2) 
		{
			_hieroglyphRowBottom.Attribute = _bodyParts[1];
			traitList2 = _typesOfParts[1];
		}

		// Level 0 shows the full top row, level 1 blanks 3 of its 5 clues, level 2 blanks 3 in
		// each row; rows given no values keep their all -1 list and hide every spot.
		switch (_puzzleLevel) 
		{
			case 0:
				_hieroglyphRowTop.TraitValues = traitList1;
				// blinking done from start instead of shortCircuit
				break;
			
			case 1:
				ReplaceRandomItemsWith( traitList1, 3, -1);
				_hieroglyphRowTop.TraitValues = traitList1;
				break;
			
			case 2:
				ReplaceRandomItemsWith(traitList1, 3, -1);
				ReplaceRandomItemsWith(traitList2, 3, -1);
				_hieroglyphRowTop.TraitValues = traitList1;
				_hieroglyphRowBottom.TraitValues = traitList2;
				break;

			case 3:
				// all present, no replacements, leave defaults
				break;
			
			default:
				break;
		}


		// With one clue row the bottom row's values are all -1, so updating it only hides spots
		// and never reads its unset attribute.
		_hieroglyphRowTop.UpdateDisplay ();
		_hieroglyphRowBottom.UpdateDisplay ();


		if(_puzzleLevel == 0)
		{
			StartCoroutine(_hieroglyphRowTop.BlinkSequence());
		}
	}

	private void ReplaceRandomItemsWith(List<int> input, int replaceCount, int replaceValue)
	{
		// Shuffles positions, not values, then overwrites the first replaceCount of them, so that
		// many distinct entries change; replaceCount must not exceed input.Count. E.g. 3 of 5
		// replaced leaves 2 clues.
		List<int> shuffle = new List<int>();
		for(int i=0; i<input.Count; i++)
		{
			shuffle.Add(i);
		}

		shuffle.Randomize();
		for(int i=0; i<replaceCount; i++)
		{
			input[ shuffle[i] ] = replaceValue;
		}
	}


	private void EnableDragging(bool enable)
	{
		_introDestinationGroup.SetAllDraggable(enable);
	}

	private void OnZoombiniPickedUp(ZoombiniController zc)
	{
		// Foreground order 100 draws the held zoombini in front while it dangles.
		zc.SetSortingLayer("Foreground", false);
		zc.SetSortingOrder(100, false);
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
	}

	private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{
		if (dt != null)
		{
			TileMarker tileMarker = dt.gameObject.GetComponent<TileMarker>();
			if (tileMarker != null)	
			{
				EnableDragging(false);

				// MOVE ZOOM FROM ROW TO TILES AND ASSIGN TO TILE SLOT
				_introDestinationGroup.Remove(zc);
				_tileDestinationGroup.AddToSlot(zc, tileMarker.index);
				_tileDestinationGroup.SnapIntoPosition(zc);
				zc.Draggable = false;

				// check if this zoombini can fit in this hole
				bool zoomFits = false;
				PossibleTiles possibleTiles = zc.gameObject.GetComponent<PossibleTiles>();
				// Fits only if this tile is in the run assigned to the zoombini's bucket.
				zoomFits = possibleTiles.tiles.IndexOf(tileMarker.index) > -1;

				if(zoomFits) // movement to proper hole
				{
					// do enable arrow now, since this happens after slide into tiles,
					// in case they exit in middle of this animation
					if(_tileDestinationGroup.CountFilledSlots() == 1)
					{
						HUDController.Instance.EnableArrow(true);
					}

					EnableDragging(true);
					// pose
					zc.SetOrientation(tileMarker.orientation);
					zc.PlayAnimation(tileMarker.pose, false);
					if(tileMarker.pose == ZoombiniAnimations.SIT)
					{
						zc.IdleAllowed = false;
					}
					
					dt.DropEnabled = false;

					// The last placement skips the single jump and starts the full celebration.
					if(!SucceedIfRowEmpty())
					{
						StartCoroutine(OneZoombiniCelebrate(zc, tileMarker));
					}
				}
				else // fall through hole and into pit
				{
					// set up global so delayed messages the party can refer to this current zoombini
					_animatingZoombini = zc;

					// don't want to go back to same spot we dropped, figure out where to pop up
					// first get list of index options...
					List<int> freeTileIndices = new List<int>();
					// Bucket members only settle in their own run and this zoombini is in none
					// yet, so at least one tile here is free.
					for(int i=0; i<possibleTiles.tiles.Count; i++)
					{
						int tileIndex = possibleTiles.tiles[i];
						// ...only if its not already occupied
						bool slotIsOccupied = _tileDestinationGroup.SlotIsOccupied(tileIndex);
						if(!slotIsOccupied)
						{
							freeTileIndices.Add(tileIndex);
						}
					}
					// ...choose random one 
					_popUpSlotIndex = freeTileIndices.GetRandomElement();
					// locate randomly chosen tile marker and decomission it
					TileMarker[] markers = _tileDestinationGroup.GetComponentsInChildren<TileMarker>();
					foreach(TileMarker tm in markers)
					{
						if(tm.index == _popUpSlotIndex)
						{
							_popUpTileMarker = tm;
							DropTargetController dtc = _popUpTileMarker.gameObject.GetComponent<DropTargetController>();
							// The pop-up tile stops accepting drops since the zoombini will end up
							// there.
							dtc.DropEnabled = false;
							break;
						}
					}

					// run the fall-through clip
					_tilesAnimation.PlayZoombiniFallThrough(tileMarker.index, zc, FallThroughAnimationComplete);
				}
			}
			else if (dt.gameObject.name == "TheAbyss")
			{
				// Abyss drops are not mistakes; the zoombini falls away and drops back to its row
				// spot.
				EnableDragging(false);

				// set up global so delayed messages the party can refer to this current zoombini
				_animatingZoombini = zc;

				DropIntoAbyss();
			}
			else
			{
				zc.ReturnToDefaultSortLayer();
				_introDestinationGroup.DepthSortOccupants();

				zc.SetOrientation(Orient.RIGHT);
				zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
			}
		}
		else // not on a droptarget, so we need to see if we drag out of the row
		{
			// Only row zoombinis are sent home; tile zoombinis were made undraggable when placed.
			if(_introDestinationGroup.Contains(zc))
			{
				zc.SendBackHome();
				zc.ReturnToDefaultSortLayer();
				zc.ReturnToDefaultSortOrder();

				zc.SetOrientation(Orient.RIGHT);
				zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
			}
		}
	}
	
	private void DropIntoAbyss()
	{
		_animatingZoombini.IdleAllowed = false;
		_animatingZoombini.ShowSingleFrame(ZoombiniAnimations.FLY);

		Vector3 endPos = new Vector3 ();
		endPos.x = _animatingZoombini.gameObject.transform.position.x;
		// iTween calls AbyssDropAnimationComplete on this object by name after 0.5 s, so the
		// method name must stay in step.
		endPos.y = _animatingZoombini.gameObject.transform.position.y - 1000;	// falling down a ways
		endPos.z = _animatingZoombini.gameObject.transform.position.z;

		iTween.MoveTo (_animatingZoombini.gameObject, iTween.Hash (
			"position", endPos,
			"time", .5f,
			"easeType", iTween.EaseType.easeInCubic,
			"oncomplete", "AbyssDropAnimationComplete",
			"oncompletetarget", this.gameObject
			)
		);

		ZoombiniSoundController.PlaySound(_animatingZoombini, ZoombiniSound.Scared);
	}

	private void AbyssDropAnimationComplete()
	{
		// drop guys as if falling, pause a while, then let fall down back to row

		StartCoroutine("DoDropResetAnimation");
	}

	private IEnumerator DoDropResetAnimation()
	{
		// After the pause, it drops from 1000 units above the position held after SendBackHome and
		// lands there.
		yield return new WaitForSeconds (0.8f);

		_animatingZoombini.SendBackHome();
		_animatingZoombini.ReturnToDefaultSortLayer();
		_animatingZoombini.ReturnToDefaultSortOrder();

		Vector3 startPos = new Vector3();
		Vector3 endPos = _animatingZoombini.gameObject.transform.position;
		
		startPos.x = endPos.x;
		startPos.y = endPos.y + 1000;	// falling down a ways
		startPos.z = endPos.z;
		_animatingZoombini.gameObject.transform.position = startPos;

		_animatingZoombini.SetOrientation(Orient.RIGHT);	// robot forgets after show single frame
		
		iTween.MoveTo (_animatingZoombini.gameObject, iTween.Hash (
			"position", endPos,
			"time", .5f,
			"easeType", iTween.EaseType.easeInCubic,
			"oncomplete", "DropResetAnimationComplete",
			"oncompletetarget", this.gameObject
			)
		);
	}

	private void DropResetAnimationComplete()
	{
		StartCoroutine(SitOnButt());
	}

	private IEnumerator SitOnButt()
	{
		_animatingZoombini.PlayAnimation(ZoombiniAnimations.FALL_ON_BUTT, false);
		ZoombiniSoundController.PlaySound(_animatingZoombini, ZoombiniSound.Ouch);
		
		// Dragging and idle return only after the 1.5 s landing pose.
		yield return new WaitForSeconds(1.5f);

		_animatingZoombini.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		EnableDragging(true);
		_animatingZoombini.IdleAllowed = true;
	}

	private void FallThroughAnimationComplete()
	{
		// DoPopUpAnimation, DoGateAnimation, DoGateCrash, DoDropResetAnimation and Exit are
		// started by these name strings, so renaming them breaks the chain.
		StartCoroutine("DoPopUpAnimation");
	}

	private IEnumerator DoPopUpAnimation()
	{
		yield return new WaitForSeconds(0.5f);

		// Moves the zoombini's slot from the wrong tile to the pop-up tile before the pop-up clip
		// plays.
		_tileDestinationGroup.Remove(_animatingZoombini);
		_tileDestinationGroup.AddToSlot(_animatingZoombini, _popUpSlotIndex);
		_tileDestinationGroup.SnapIntoPosition(_animatingZoombini);

		_tilesAnimation.PlayZoombiniPopUp(_popUpSlotIndex, _animatingZoombini, PopUpAnimationComplete);
	}

	private void PopUpAnimationComplete()
	{
		_animatingZoombini.SetOrientation(_popUpTileMarker.orientation);
		_animatingZoombini.PlayAnimation(_popUpTileMarker.pose, false);
		if(_popUpTileMarker.pose == ZoombiniAnimations.SIT)
		{
			_animatingZoombini.IdleAllowed = false;
		}

		StartCoroutine("DoGateAnimation");
	}
	
	private IEnumerator DoGateAnimation()
	{
		yield return new WaitForSeconds(0.5f);

		// Passes the count before this mistake, so the first wrong drop plays peg1 to peg1_end.
		_gateAnimation.PlayGateAnimation(_mistakeCount, GateAnimationComplete);
	}

	private void GateAnimationComplete()
	{
		_mistakeCount++;
		// The row check runs first, so a wrong drop that empties the row celebrates even at the
		// limit; a crash leaves dragging off.
		if(!SucceedIfRowEmpty() && _mistakeCount >= _maxMistakes)
		{
			StartCoroutine("DoGateCrash");
		}
		else
		{
			EnableDragging(true);
		}

		// Covers a first filled tile that came from a pop-up.
		if(_tileDestinationGroup.CountFilledSlots() == 1)
		{
			HUDController.Instance.EnableArrow(true);
		}
	}
	
	private bool SucceedIfRowEmpty()
	{
		if(_introDestinationGroup.CountFilledSlots() > 0)
		{
			return false;
		}
		MainController.Instance.PlayNarratorSucceed();
		CelebrationController.Instance.DoCelebration(_tileDestinationGroup.Occupants);
		return true;
	}

	private IEnumerator DoGateCrash()
	{
		yield return new WaitForSeconds(0.1f);

		_gateAnimation.PlayGateCrash(GateCrashComplete);
	}
	
	private void GateCrashComplete()
	{
		MainController.Instance.PlayNarratorLose(Module.LionsLair);
	}

	private void LionEndSequenceComplete()
	{
		// Only tile slots 0 to 2 are checked; each occupant takes the exit slot of the same index.
		for(int i = 0; i<3; i++)
		{
			ZoombiniController zc = (ZoombiniController)_tileDestinationGroup.GetControllerAtIndex(i);
			if(zc != null)
			{
				_tileDestinationGroup.Remove(zc);
				zc.LastSlot = -1;	// reset so no longer trapped in tile area
				_exitDestinationGroup.AddToSlot(zc, i);
			}
		}

		_exitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1.5f, 5);

		StartCoroutine("Exit");
	}
	
	private IEnumerator Exit()
	{
		// With sfx on, exit waits for the sound to end; otherwise a fixed 2 s wait is used.
		if (DataManager.Instance.CurrentUserData.sfx)
		{
			SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitPuzzle);
		}
		else
		{
			yield return new WaitForSeconds(2.0f);
			ExitPuzzle();
		}
	}
	
	private void ExitPuzzle()
	{
		// Sends DataManager the ids of zoombinis still in the intro row.
		List<int> ids = _introDestinationGroup.GetIdsForAll ();
		DataManager.Instance.PuzzleDone(ids);
	}

	private IEnumerator OneZoombiniCelebrate(ZoombiniController zc, TileMarker tm)
	{
		zc.PlayAnimation(ZoombiniAnimations.JUMP, false);
		yield return new WaitForSeconds(.5f);
		zc.PlayAnimation(tm.pose, false);
	}
}
