/*
 * Drives the creator screen, where the player builds a zoombini from hair, eyes, nose and feet
 * choices, sends copies into a group grid, and then departs with the group. When the main-scene
 * check passes, Start either loads the current user's waiting zoombinis into the grid or shows
 * user management; in the second case, DelayedStart repeats that work once a user is created or
 * chosen. Each attribute group's change callback updates _currentZoombiniData, redraws the preview
 * and refreshes the buttons through UpdateUIElements. Spawning goes through CreateZoombini, which
 * enforces the MAX_GROUP_SIZE cap, and then AddCreationToGrid. Dropping a zoombini on a drop
 * target removes it and loads its parts back into the editor. The HUD arrow sends the first
 * occupant to the boat, then saves the set and breaks camp.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreatorController : ModuleControllerBase
{
	[SerializeField] private AttributeGroup _hairGroup;
	[SerializeField] private AttributeGroup _eyesGroup;
	[SerializeField] private AttributeGroup _noseGroup;
	[SerializeField] private AttributeGroup _feetGroup;
	[SerializeField] private Image _hair;
	[SerializeField] private Image _eyes;
	[SerializeField] private Image _nose;
	[SerializeField] private Image _feet;
	[SerializeField] private Text _name;
	/// <summary>
	/// The zoombini being edited. RedrawCreation hides any part whose index is -1 or lower.
	/// </summary>
	private Zoombini _currentZoombiniData;

	[SerializeField] private Button _arrowButton;
	[SerializeField] private Button _cannotCreateButton;
	[SerializeField] private Button _nameButton;
	[SerializeField] private Button _randomAllButton;
	[SerializeField] private Image _randomAllActiveIcon;
	[SerializeField] private Image _randomAllInactiveIcon;

	[SerializeField] private ZoombiniPool _zoombiniPool;
	[SerializeField] private GameObject _spawnPoint;
	[SerializeField] private GameObject _caveDoor;
	[SerializeField] private DestinationGroup _destinationGroup;
	[SerializeField] private DestinationGroup _boatDestination;

	/// <summary>
	/// Starts at 16 and is lowered in Start or DelayedStart to the site's zoombini count when that
	/// is smaller. For example, 10 at the site gives a cap of 10, while 20 keeps it at 16.
	/// CreateZoombini, OnRandomAllClick and UpdateUIElements all measure against this cap.
	/// </summary>
	private int MAX_GROUP_SIZE = 16;
	/// <summary>
	/// Random zoombinis from OnRandomAllClick that have not been spawned yet. UpdateUIElements
	/// counts them as filled slots, and SaveCurrentSet saves them along with the grid.
	/// </summary>
	private List<Zoombini> _pendingRandomZoombinis = null;
	/// <summary>
	/// The user's zoombinis already waiting at this site. RemoveZoombini removes an entry when that
	/// zoombini is dropped at the cave door, and tags its release log with a cohort ID.
	/// </summary>
	private List<Zoombini> _previousWaitingZoombinis = null;
	/// <summary>
	/// The number of zoombinis currently walking. Dragging stays disabled for the whole grid while
	/// this is above zero.
	/// </summary>
	private int _walkingCount = 0;
	/// <summary>
	/// Set by the first HUD arrow press. Once it is set, the last walker stopping leads to
	/// departure instead of re-enabling dragging.
	/// </summary>
	private bool _arrowPressed = false;

	private DataManager _dm = null;
	private DialogBoxController _creatorDialog = null;
	private UserManagementController _umc;
	private DAUILogin _dataArcadeLoginUI;
	private bool _isLoggedIn = false;

	private void Start()
	{
		if (CheckForMainScene())
		{
			_dm = DataManager.Instance;

			HUDController.Instance.EnableArrow( false );
			HUDController.Instance.onArrowButton += OnHUDArrow;
			HUDController.Instance.onMapButton += OnMapButton;

			_hairGroup.InitWithImages( PartMap.Instance.GetAllPartsOfType( ZoombiniAttributes.HAIR ), -7 );
			_hairGroup.attributeChanged += OnHairChanged;
			_eyesGroup.InitWithImages( PartMap.Instance.GetAllPartsOfType( ZoombiniAttributes.EYES ), 0 );
			_eyesGroup.attributeChanged += OnEyesChanged;
			_noseGroup.InitWithImages( PartMap.Instance.GetAllPartsOfType( ZoombiniAttributes.NOSE ), 0 );
			_noseGroup.attributeChanged += OnNoseChanged;
			_feetGroup.InitWithImages( PartMap.Instance.GetAllPartsOfType( ZoombiniAttributes.FEET ), 9 );
			_feetGroup.attributeChanged += OnFeetChanged;

			// This must follow the _dm assignment, because ResetCreation draws a random name from
			// _dm.names.
			ResetCreation();

			if (_dm.CurrentUserData != null)
			{
				_isLoggedIn = true;
				int numCohorts = 0;
				_previousWaitingZoombinis = _dm.GetZoombinisForNonPuzzle( Module.ZoombiniIsle, false, out numCohorts );
				// Caps the group at the smaller of 16 and the user's zoombini count at
				// ZoombiniIsle.
				MAX_GROUP_SIZE = Mathf.Min(16, _dm.CurrentUserData.CountZoombinisAtSite(Module.ZoombiniIsle));
				AddPreviousZoombinisToGrid();

				PlayMusic();
			}
			else
			{
				ShowUserManagement();
			}
		}
	}

	private void ShowUserManagement()
	{
		// Uses LOAD_REQUIRED when any saved user names exist, and SAVE_REQUIRED when there are
		// none.
		UserManagementMode mode = _dm.GetUserNames().Count > 0 ? UserManagementMode.LOAD_REQUIRED : UserManagementMode.SAVE_REQUIRED;
		_umc = HUDController.Instance.ShowUserManagement( mode );
		_umc.newUserCreated += OnNewUserCreated;
		_umc.userSelected += OnUserSelected;
		_umc.userDeleted += OnUserDeleted;
		_umc.viewIntro += OnViewIntro;
	}

	/// <summary>
	/// Logs arrival here only if a user was already present during Start. When a user is chosen
	/// later, DelayedStart does the face-front and logging work instead.
	/// </summary>
	protected override void PostStart()
	{
		foreach ( ZoombiniController zc in _destinationGroup.Occupants) {
			zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
		}
		base.PostStart();
		if ( _isLoggedIn )
		{
			LogArrival();
		}
	}

	/// <summary>
	/// Repeats the logged-in branch of Start plus the PostStart work. It runs after a new user is
	/// created, or after a selected user's startup module is ZoombiniIsle.
	/// </summary>
	private void DelayedStart()
	{
		_isLoggedIn = true;
		int numCohorts = 0;
		_previousWaitingZoombinis = _dm.GetZoombinisForNonPuzzle( Module.ZoombiniIsle, false, out numCohorts );
		MAX_GROUP_SIZE = Mathf.Min(16, _dm.CurrentUserData.CountZoombinisAtSite(Module.ZoombiniIsle));
		AddPreviousZoombinisToGrid();

		foreach ( ZoombiniController zc in _destinationGroup.Occupants) {
			zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
		}
		PlayMusic();
		LogArrival();
	}

	private void LogArrival()
	{
		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.ENTER_ZOOMBINI_ISLE, null);
		zmbLogData.eventData["numCohortsDeparted"] = _dm.CurrentUserData.cohortCounts.GetCohortCount( Module.ZoombiniIsle, false ).ToString();
		MainController.Instance.DataArcadeLog( zmbLogData );
	}

	private void OnDestroy()
	{
		_hairGroup.attributeChanged -= OnHairChanged;
		_eyesGroup.attributeChanged -= OnEyesChanged;
		_noseGroup.attributeChanged -= OnNoseChanged;
		_feetGroup.attributeChanged -= OnFeetChanged;

		if ( HUDController.Instance != null )
		{
			HUDController.Instance.onArrowButton -= OnHUDArrow;
			HUDController.Instance.onMapButton -= OnMapButton;
		}

		StopCoroutine("SpawnZoombini");
		StopCoroutine("SpawnRandomZoombinisOverTime");

		// Each occupant is cast to ZoombiniController; an occupant of any other type becomes null
		// and is skipped by the check below.
		List<MultipartBodyController> groupZooms = _destinationGroup.Occupants;
		List<ZoombiniController> filteredZooms = new List<ZoombiniController>();
		for ( int i = 0; i < groupZooms.Count; ++i ) {
			filteredZooms.Add( groupZooms[i] as ZoombiniController );
		}

		foreach ( ZoombiniController zc in filteredZooms ) {
			if ( zc != null )
			{
				zc.zoombiniPickedUp -= OnZoombiniPickedUp;
				zc.zoombiniDropped -= OnZoombiniDropped;
				zc.zoombiniWalking -= OnZoombiniWalking;
			}
		}

		// _umc is set only when ShowUserManagement ran, that is, when no user was present at
		// Start.
		if ( _umc != null )
		{
			_umc.newUserCreated -= OnNewUserCreated;
			_umc.userSelected -= OnUserSelected;
			_umc.userDeleted -= OnUserDeleted;
			_umc.viewIntro -= OnViewIntro;
		}
	}

	#region User management
	private void OnNewUserCreated()
	{
		HUDController.Instance.HideUserManagement();
		DelayedStart();
	}

	private void OnUserSelected()
	{
		HUDController.Instance.HideUserManagement();
		Module startup = _dm.GetStartupModuleForCurrentUser();
		// The chosen user may start in another module; only a ZoombiniIsle startup stays on this
		// screen.
		if ( startup == Module.ZoombiniIsle )
		{
			DelayedStart();
		}
		else
		{
			MainController.Instance.LoadModule( startup );
		}
	}

	private void OnUserDeleted()
	{

	}

	private void OnViewIntro()
	{
		HUDController.Instance.HideUserManagement();
		_dm.moduleAfterIntro = Module.ZoombiniIsle;
		MainController.Instance.PlayIntro();
	}

	private void OnDALoginSuccess()
	{
	}

	private void OnFetchSuccess(string userdata)
	{
	}

	private void OnFetchFailure(string reason = "")
	{
	}

	/// <summary>
	/// Logs the zoombini counts at three sites and the highest unlocked path level.
	/// </summary>
	private void LogSessionStart()
	{
		Dictionary<string, string> eventData = new Dictionary<string, string>();
		eventData["zoombinivilleCount"] = _dm.CurrentUserData.CountZoombinisAtSite(Module.Zoombiniville).ToString();
		eventData["shelterrockCount"] = _dm.CurrentUserData.CountZoombinisAtSite(Module.ShelterRock).ToString();
		eventData["shadetreeCount"] = _dm.CurrentUserData.CountZoombinisAtSite(Module.ShadeTree).ToString();
		eventData["highestLevel"] = _dm.CurrentUserData.pathLevels.GetHighestLevelUnlocked().ToString();
		MainController.Instance.DataArcadeLog( ZMBLogEventType.GAME_SESSION_START, eventData );
	}
	#endregion

	private void PlayMusic()
	{
		MusicController.Instance.PlayMusic( "audio/music/ZoombiniIsle" );
	}

	#region Creation
	/// <summary>
	/// Snapshots the zoombini before an attribute change, so callers must call this before
	/// assigning the new value. previousInstanceID is "2" only when the zoombini is complete and
	/// matches a grid occupant; otherwise it is "1".
	/// </summary>
	private ZMBLogData StartAttributeChangeData(ZMBLogEventType type)
	{
		Dictionary<string, string> eventData = new Dictionary<string, string>();
		eventData["previousObjectID"] = _currentZoombiniData.ToDataArcadeString();
		bool isComplete = _currentZoombiniData.IsComplete();
		bool isUnique = _destinationGroup.IsZoombiniUnique( _currentZoombiniData );
		eventData["previousInstanceID"] = (isComplete && !isUnique) ? "2" : "1";
		eventData["location"] = ZMBLogLocation.ZOOMBINI_ISLE.ToString();
		return new ZMBLogData( type, eventData );
	}

	/// <summary>
	/// Callback from _hairGroup. A value of -1 (no part chosen) plays a different sound from a
	/// chosen part. The eyes, nose and feet handlers follow the same order: snapshot, assign,
	/// redraw, sound, then log.
	/// </summary>
	public void OnHairChanged( int newValue )
	{
		ZMBLogData zmbLogData = StartAttributeChangeData(ZMBLogEventType.SELECT_ZOOMBINI_ATTRIBUTE);
		_currentZoombiniData.hair = newValue;
		RedrawCreation();
		if ( newValue == -1 )
		{
			MainController.Instance.PlayUI_SFX( "SNRUNS" );
		}
		else
		{
			MainController.Instance.PlayUI_SFX( "ROCbutton1" );
		}
		zmbLogData.eventData["newObjectID"] = _currentZoombiniData.ToDataArcadeString();
		zmbLogData.eventData["attributeType"] = "Hair";
		zmbLogData.eventData["attributeValue"] = newValue.ToString();
		MainController.Instance.DataArcadeLog( zmbLogData );
	}

	public void OnEyesChanged( int newValue )
	{
		ZMBLogData zmbLogData = StartAttributeChangeData(ZMBLogEventType.SELECT_ZOOMBINI_ATTRIBUTE);
		_currentZoombiniData.eyes = newValue;
		RedrawCreation();
		if ( newValue == -1 )
		{
			MainController.Instance.PlayUI_SFX( "SNRUNS" );
		}
		else
		{
			MainController.Instance.PlayUI_SFX( "ROCbutton1" );
		}
		zmbLogData.eventData["newObjectID"] = _currentZoombiniData.ToDataArcadeString();
		zmbLogData.eventData["attributeType"] = "Eyes";
		zmbLogData.eventData["attributeValue"] = newValue.ToString();
		MainController.Instance.DataArcadeLog( zmbLogData );
	}

	public void OnNoseChanged( int newValue )
	{
		ZMBLogData zmbLogData = StartAttributeChangeData(ZMBLogEventType.SELECT_ZOOMBINI_ATTRIBUTE);
		_currentZoombiniData.nose = newValue;
		RedrawCreation();
		if ( newValue == -1 )
		{
			MainController.Instance.PlayUI_SFX( "SNRUNS" );
		}
		else
		{
			MainController.Instance.PlayUI_SFX( "ROCbutton1" );
		}
		zmbLogData.eventData["newObjectID"] = _currentZoombiniData.ToDataArcadeString();
		zmbLogData.eventData["attributeType"] = "Nose";
		zmbLogData.eventData["attributeValue"] = newValue.ToString();
		MainController.Instance.DataArcadeLog( zmbLogData );
	}

	public void OnFeetChanged( int newValue )
	{
		ZMBLogData zmbLogData = StartAttributeChangeData(ZMBLogEventType.SELECT_ZOOMBINI_ATTRIBUTE);
		_currentZoombiniData.feet = newValue;
		RedrawCreation();
		if ( newValue == -1 )
		{
			MainController.Instance.PlayUI_SFX( "SNRUNS" );
		}
		else
		{
			MainController.Instance.PlayUI_SFX( "ROCbutton1" );
		}
		zmbLogData.eventData["newObjectID"] = _currentZoombiniData.ToDataArcadeString();
		zmbLogData.eventData["attributeType"] = "Feet";
		zmbLogData.eventData["attributeValue"] = newValue.ToString();
		MainController.Instance.DataArcadeLog( zmbLogData );
	}

	/// <summary>
	/// Shows each part image with the sprite for its index, or hides it when the index is below 0.
	/// It then refreshes the buttons unless skipUpdateUI is set.
	/// </summary>
	private void RedrawCreation( bool skipUpdateUI = false )
	{
		if ( _currentZoombiniData.hair > -1 )
		{
			_hair.gameObject.SetActive(true);
			_hair.sprite = PartMap.Instance.GetPart( ZoombiniAttributes.HAIR, _currentZoombiniData.hair );
		}
		else
		{
			_hair.gameObject.SetActive(false);
		}

		if ( _currentZoombiniData.eyes > -1 )
		{
			_eyes.gameObject.SetActive(true);
			_eyes.sprite = PartMap.Instance.GetPart( ZoombiniAttributes.EYES, _currentZoombiniData.eyes );
		}
		else
		{
			_eyes.gameObject.SetActive(false);
		}

		if ( _currentZoombiniData.nose > -1 )
		{
			_nose.gameObject.SetActive(true);
			_nose.sprite = PartMap.Instance.GetPart( ZoombiniAttributes.NOSE, _currentZoombiniData.nose );
		}
		else
		{
			_nose.gameObject.SetActive(false);
		}

		if ( _currentZoombiniData.feet > -1 )
		{
			_feet.gameObject.SetActive(true);
			_feet.sprite = PartMap.Instance.GetPart( ZoombiniAttributes.FEET, _currentZoombiniData.feet );
		}
		else
		{
			_feet.gameObject.SetActive(false);
		}

		if ( !skipUpdateUI ) { UpdateUIElements(); }
	}

	public void OnNameClick()
	{
		// Picks a name that no grid occupant is using.
		_currentZoombiniData.name_id = GetRandomUntakenName();
		UpdateNameDisplay( true );
		MainController.Instance.PlayUI_SFX( "ROCbutton1" );
	}

	/// <summary>
	/// Collects the name_id of every grid occupant and passes that list to GetRandomIndex as the
	/// taken names.
	/// </summary>
	private int GetRandomUntakenName()
	{
		List<MultipartBodyController> groupZooms = _destinationGroup.Occupants;
		List<int> takenNames = new List<int>();
		foreach ( MultipartBodyController mbc in groupZooms ) {
			takenNames.Add( mbc.Data.name_id );
		}

		return _dm.names.GetRandomIndex(takenNames);
	}

	private void UpdateNameDisplay( bool show )
	{
		if ( show )
		{
			_name.text = _dm.names.GetNameByIndex( _currentZoombiniData.name_id );
			_nameButton.interactable = true;
		}
		else
		{
			_name.text = string.Empty;
			_nameButton.interactable = false;
		}
	}

	/// <summary>
	/// Spawns a copy of the parts and name, so the editor keeps the same parts for the next
	/// creation; only the editor's name is rerolled.
	/// </summary>
	public void OnArrowClick()
	{
		// The arrow stays disabled until AddCreationToGrid refreshes the UI, which happens after
		// the 0.1 second wait in SpawnZoombini.
		_arrowButton.interactable = false;
		_cannotCreateButton.gameObject.SetActive( false );

		Zoombini zCopy = new Zoombini();
		zCopy.hair = _currentZoombiniData.hair;
		zCopy.eyes = _currentZoombiniData.eyes;
		zCopy.nose = _currentZoombiniData.nose;
		zCopy.feet = _currentZoombiniData.feet;
		zCopy.name_id = _currentZoombiniData.name_id;
		StartCoroutine ( SpawnZoombini( zCopy ) );

		_currentZoombiniData.name_id = GetRandomUntakenName();
		// Skips UpdateUIElements here. While the copy is not yet in the grid, the editor's parts
		// would still test as unique and the arrow would be re-enabled. Once the copy joins the
		// grid, the same parts match it and the arrow stays off.
		RedrawCreation( true );

		UpdateNameDisplay( false );
		MainController.Instance.PlayUI_SFX( "ROCoutEcho" );

		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.SPAWN_ZOOMBINI, null);
		MainController.Instance.DataArcadeLog( zmbLogData );
	}

	/// <summary>
	/// Explains why a complete zoombini cannot be sent. A duplicate within the grid takes
	/// precedence over the CanMakeZoombini limit, and an incomplete zoombini gets no dialog at all.
	/// </summary>
	public void OnCannotCreateArrowClick()
	{
		if ( _currentZoombiniData.IsComplete() )
		{
			string dupeString = string.Empty;
			if ( !_destinationGroup.IsZoombiniUnique( _currentZoombiniData ) )
			{
				dupeString = _dm.GetGameString( "Creator_Unique_Party" );
			}
			else if ( !_dm.CurrentUserData.createdZoombinis.CanMakeZoombini( Zoombini.EncodeAppearance( _currentZoombiniData ) ) )
			{
				dupeString = _dm.GetGameString( "Creator_No_More_Than_Two" );
			}

			if ( dupeString != string.Empty )
			{
				List<string> buttons = new List<string>{ _dm.GetGameString( "Creator_Dialog_Confirm" ) };
				_creatorDialog = HUDController.Instance.ShowDialog( dupeString, buttons );
				_creatorDialog.dialogBoxButtonEvent += OnDialogDismiss;
			}
		}
	}

	private void OnDialogDismiss( int buttonIndex )
	{
		// Unsubscribes before hiding, so that a later dialog does not call this handler again.
		_creatorDialog.dialogBoxButtonEvent -= OnDialogDismiss;
		HUDController.Instance.HideDialog();
	}

	/// <summary>
	/// Generates one random zoombini checked against the current grid data, pushes its parts into
	/// the four attribute groups so their selections match, and gives it an untaken name.
	/// </summary>
	public void OnRandomClick()
	{
		_currentZoombiniData = Zoombini.GenerateRandomSet( 1, _destinationGroup.GetDataForAll() )[0];
		_hairGroup.CurrentSelection = _currentZoombiniData.hair;
		_noseGroup.CurrentSelection = _currentZoombiniData.nose;
		_eyesGroup.CurrentSelection = _currentZoombiniData.eyes;
		_feetGroup.CurrentSelection = _currentZoombiniData.feet;
		_currentZoombiniData.name_id = GetRandomUntakenName();
		RedrawCreation();
		MainController.Instance.PlayUI_SFX( "SNRDICE" );

		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.ROLL_DICE_ONE_ZOOMBINI, null);
		MainController.Instance.DataArcadeLog( zmbLogData );
	}

	/// <summary>
	/// Fills the remaining slots. For example, a cap of 16 with 5 filled generates 11. Nothing is
	/// generated while an earlier batch is still pending, but the dice event is logged either way.
	/// </summary>
	public void OnRandomAllClick()
	{
		List<Zoombini> filledSlots = _destinationGroup.GetDataForAll();
		int numToGenerate =  MAX_GROUP_SIZE - filledSlots.Count;
		if ( numToGenerate > 0 && ( _pendingRandomZoombinis == null || _pendingRandomZoombinis.Count == 0 ) )
		{
			_pendingRandomZoombinis = Zoombini.GenerateRandomSet( numToGenerate, filledSlots );
			MainController.Instance.PlayUI_SFX( "SNRDICE" );
			StartCoroutine( SpawnRandomZoombinisOverTime() );
		}

		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.ROLL_DICE_ALL_ZOOMBINIS, null);
		MainController.Instance.DataArcadeLog( zmbLogData );
	}

	/// <summary>
	/// Creates the controller immediately and adds it to the grid after 0.1 seconds.
	/// </summary>
	private IEnumerator SpawnZoombini( Zoombini z )
	{
		ZoombiniController zc = CreateZoombini( z );
		yield return new WaitForSeconds( 0.1f );
		AddCreationToGrid( zc );
	}

	/// <summary>
	/// Spawns pending zoombinis from the end of the list, one about every 1.55 seconds. Each entry
	/// is removed from the pending list only just before AddCreationToGrid, so UpdateUIElements
	/// counts it exactly once: first as pending, then as an occupant. If CreateZoombini returns
	/// null because the grid is full, all remaining entries are dropped.
	/// </summary>
	private IEnumerator SpawnRandomZoombinisOverTime()
	{
		while ( _pendingRandomZoombinis.Count > 0 )
		{
			Zoombini newZoombini = _pendingRandomZoombinis[ _pendingRandomZoombinis.Count - 1 ];
			// The name is chosen at spawn time against the current occupants, which include
			// earlier members of this batch.
			newZoombini.name_id = GetRandomUntakenName();
			ZoombiniController zc = CreateZoombini( newZoombini );
			if ( zc == null )
			{
				_pendingRandomZoombinis.Clear();
				UpdateUIElements();
				break;
			}
			yield return new WaitForSeconds( 0.1f );
			_pendingRandomZoombinis.RemoveAt( _pendingRandomZoombinis.Count - 1 );
			AddCreationToGrid( zc, true );

			yield return new WaitForSeconds(1.45f); //overlap animations for visual pleasantry
		}
	}

	/// <summary>
	/// True only for a complete zoombini that matches no grid occupant and that CanMakeZoombini
	/// allows. Uniqueness is checked only once the zoombini is complete.
	/// </summary>
	private bool IsZoombiniCompleteAndUnique()
	{
		bool isComplete = _currentZoombiniData.IsComplete();
		bool isUnique = false;
		if ( isComplete )
		{
			isUnique = _destinationGroup.IsZoombiniUnique( _currentZoombiniData ) &&
				_dm.CurrentUserData.createdZoombinis.CanMakeZoombini( Zoombini.EncodeAppearance( _currentZoombiniData ) );
		}
		return isComplete && isUnique;
	}

	/// <summary>
	/// Starts an empty zoombini with all four groups set to -1. Its random name is not checked
	/// against the grid.
	/// </summary>
	private void ResetCreation()
	{
		_currentZoombiniData = new Zoombini();
		_currentZoombiniData.name_id = _dm.names.GetRandomIndex();
		_hairGroup.CurrentSelection = -1;
		_noseGroup.CurrentSelection = -1;
		_eyesGroup.CurrentSelection = -1;
		_feetGroup.CurrentSelection = -1;
		RedrawCreation();
	}

	/// <summary>
	/// Returns null when the grid already holds MAX_GROUP_SIZE; pending random zoombinis are not
	/// counted here. Otherwise it takes a pooled controller and subscribes three handlers, which
	/// RemoveZoombini and OnDestroy unsubscribe.
	/// </summary>
	private ZoombiniController CreateZoombini( Zoombini z )
	{
		int numSlotsFilled = _destinationGroup.CountFilledSlots();
		if ( numSlotsFilled < MAX_GROUP_SIZE )
		{
			ZoombiniController zc = _zoombiniPool.GetZoombini();
			zc.InitWithData( z );
			zc.zoombiniPickedUp += OnZoombiniPickedUp;
			zc.zoombiniDropped += OnZoombiniDropped;
			zc.zoombiniWalking += OnZoombiniWalking;
			return zc;
		}
		return null;
	}

	/// <summary>
	/// Places the zoombini at the spawn point, then puts it in the next free slot. A random batch
	/// moves only the new zoombini. snapToPosition places it directly and leaves Draggable as it
	/// is. Otherwise every occupant walks into position.
	/// </summary>
	private void AddCreationToGrid( ZoombiniController zc, bool isFullRandomSet = false, bool snapToPosition = false )
	{
		// in this case they are direct copies from another list, so just need to update the visual
		zc.gameObject.transform.position = _spawnPoint.transform.position;
		zc.ReturnToDefaultSortLayer();

		// Walkers are made undraggable; OnZoombiniWalking re-enables dragging for all of them once
		// none are walking.
		if ( !snapToPosition) { zc.Draggable = false; }

		_destinationGroup.AddToNextAvailable( zc );
		if ( isFullRandomSet ) { _destinationGroup.OneZoombiniMoveIntoPosition( zc ); }
		else if ( snapToPosition ) { _destinationGroup.SnapIntoPosition( zc ); }
		else { _destinationGroup.AllZoombinisMoveIntoPosition(); }

		UpdateUIElements();
	}

	/// <summary>
	/// Snaps returning zoombinis into place without a walk. If CreateZoombini returns null, this
	/// prints a message and pauses the editor through Debug.Break.
	/// </summary>
	private void AddPreviousZoombinisToGrid()
	{
		foreach ( Zoombini z in _previousWaitingZoombinis )
		{
			ZoombiniController zc = CreateZoombini( z );
			if ( zc != null )
			{
				AddCreationToGrid( zc, false, true );
			}
			else
			{
				print("null case");
				Debug.Break();
			}
		}
	}

	/// <summary>
	/// The first walker to start disables dragging for all. When the last one stops, dragging is
	/// re-enabled, or, after the HUD arrow press, departure continues here only when sound effects
	/// are off. With sound effects on, the ExitEQ callback in OnHUDArrow continues instead.
	/// </summary>
	private void OnZoombiniWalking( ZoombiniController zc, bool isWalking )
	{
		if ( isWalking )
		{
			if ( _walkingCount == 0 ) { _destinationGroup.SetAllDraggable( false ); }
			_walkingCount++;
		}
		else
		{
			_walkingCount--;
			zc.SetOrientation( Orient.RIGHT );
			if ( _walkingCount == 0 )
			{
				if ( _arrowPressed )
				{
					if ( !_dm.CurrentUserData.sfx ) { ContinueWithCurrentSet(); }
				}
				else
				{
					_destinationGroup.SetAllDraggable( true );
				}
			}
		}
	}

	private void OnZoombiniPickedUp( ZoombiniController zc )
	{
		zc.MoveToDragLayer( true );
		zc.PlayAnimation( ZoombiniAnimations.DANGLE, true );

		Dictionary<string, string> eventData = new Dictionary<string, string>();
		eventData["objectID"] = zc.Data.ToDataArcadeString();
		eventData["previousLocation"] = ZMBLogLocation.ZOOMBINI_ISLE.ToString();
		eventData["location"] = ZMBLogLocation.ZOOMBINI_ISLE.ToString();
		MainController.Instance.DataArcadeLog( ZMBLogEventType.LIFT_OBJECT, eventData );
	}

	/// <summary>
	/// Any non-null drop target is logged and handled as the cave door: the zoombini is removed and
	/// its parts are loaded into the editor. A null target sends it back to its slot.
	/// </summary>
	private void OnZoombiniDropped( ZoombiniController zc, DropTargetController dt )
	{
		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.DROP_OBJECT, null);
		zmbLogData.eventData["objectID"] = zc.Data.ToDataArcadeString();
		zmbLogData.eventData["previousLocation"] = ZMBLogLocation.ZOOMBINI_ISLE.ToString();
		if ( dt == null )
		{
			zmbLogData.eventData["location"] = ZMBLogLocation.ZOOMBINI_ISLE.ToString();
		}
		else
		{
			zmbLogData.eventData["location"] = ZMBLogLocation.ZOOMBINI_ISLE_CAVE_DOOR.ToString();
		}
		MainController.Instance.DataArcadeLog( zmbLogData );

		if ( dt != null )
		{
			RemoveZoombini(zc);
			MainController.Instance.PlayUI_SFX("ROCinEcho");
		}
		else
		{
			zc.SendBackHome();
			zc.MoveToDragLayer( false );
			zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
		}
	}

	/// <summary>
	/// Closes the gap and walks everyone into place, then copies the removed zoombini's parts and
	/// name into the editor. A saved id (above -1) is also dropped from the created records and the
	/// creator party. Handlers are unsubscribed before the controller returns to the pool, so a
	/// reused controller does not call back into this class.
	/// </summary>
	private void RemoveZoombini( ZoombiniController zc )
	{
		_destinationGroup.RemoveAndCloseGap(zc);
		_destinationGroup.AllZoombinisMoveIntoPosition();

		Zoombini z = zc.Data;

		_currentZoombiniData = new Zoombini();
		_currentZoombiniData.name_id = z.name_id;
		_currentZoombiniData.hair = z.hair;
		_currentZoombiniData.nose = z.nose;
		_currentZoombiniData.eyes = z.eyes;
		_currentZoombiniData.feet = z.feet;
		_hairGroup.CurrentSelection = z.hair;
		_noseGroup.CurrentSelection = z.nose;
		_eyesGroup.CurrentSelection = z.eyes;
		_feetGroup.CurrentSelection = z.feet;
		if ( z.id > -1 ) { _dm.CurrentUserData.createdZoombinis.RemoveZoombini(z.id); }
		if ( z.id > -1 ) { _dm.CurrentUserData.creatorParty.RemoveFromParty(z.id); }
		RedrawCreation();

		zc.zoombiniPickedUp -= OnZoombiniPickedUp;
		zc.zoombiniDropped -= OnZoombiniDropped;
		zc.zoombiniWalking -= OnZoombiniWalking;
		_zoombiniPool.ReleaseZoombini(zc, true);

		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.RELEASE_ZOOMBINI, null);
		zmbLogData.eventData["objectID"] = _currentZoombiniData.ToDataArcadeString();
		zmbLogData.eventData["instanceID"] = "1";
		zmbLogData.eventData["location"] = ZMBLogLocation.ZOOMBINI_ISLE.ToString();
        // A zoombini that was among the previously waiting ones gets a cohortID and is removed
        // from that list. The break right after Remove stops the foreach from continuing over the
        // modified list.
        if (_previousWaitingZoombinis != null)
        {
            foreach (Zoombini waitingZoombini in _previousWaitingZoombinis)
            {
                if (waitingZoombini.id == z.id)
                {
                    zmbLogData.eventData["cohortID"] = CohortCounts.GetCohortNamePrefix(Module.ZoombiniIsle) + _dm.CurrentUserData.cohortCounts.GetCohortCount(Module.ZoombiniIsle, false);
                    _previousWaitingZoombinis.Remove(waitingZoombini);
                    break;
                }
            }
        }
        MainController.Instance.DataArcadeLog( zmbLogData );
	}

	/// <summary>
	/// Counts pending random zoombinis as filled. For example, with a cap of 16, 10 in the grid and
	/// 6 pending, the total is 16: the random-all button and the arrow are disabled, and the HUD
	/// arrow is enabled.
	/// </summary>
	private void UpdateUIElements()
	{
		int numSlotsFilled = _destinationGroup.CountFilledSlots();
		if ( _pendingRandomZoombinis != null )
		{
			numSlotsFilled += _pendingRandomZoombinis.Count;
		}

		_randomAllButton.interactable = numSlotsFilled < MAX_GROUP_SIZE;
		_randomAllActiveIcon.gameObject.SetActive( _randomAllButton.interactable );
		_randomAllInactiveIcon.gameObject.SetActive( !_randomAllButton.interactable );

		if ( IsZoombiniCompleteAndUnique() && numSlotsFilled < MAX_GROUP_SIZE )
		{
			_arrowButton.interactable = true;
			_cannotCreateButton.gameObject.SetActive( false );
			UpdateNameDisplay( true );
		}
		else
		{
			_arrowButton.interactable = false;
			_cannotCreateButton.gameObject.SetActive( true );
			UpdateNameDisplay( false );
		}

		// The MAX_GROUP_SIZE > 0 check keeps the HUD arrow off when the site holds no zoombinis,
		// where the cap and the filled count would both be 0.
		HUDController.Instance.EnableArrow( numSlotsFilled == MAX_GROUP_SIZE && MAX_GROUP_SIZE > 0);
	}

	/// <summary>
	/// The first press sends grid occupant 0 to the boat and stops the music. With sound effects
	/// on, the set continues when ExitEQ finishes; with them off, OnZoombiniWalking continues it
	/// when walking stops. Any later press continues at once.
	/// </summary>
	private void OnHUDArrow()
	{
		if ( !_arrowPressed )
		{
			_arrowPressed = true;
			ZoombiniController zc = _destinationGroup.GetControllerAtIndex( 0 ) as ZoombiniController;
			_boatDestination.AddToNextAvailable( zc );
			_boatDestination.AllZoombinisMoveIntoPosition();
			MusicController.Instance.StopMusic();

			if ( _dm.CurrentUserData.sfx )
			{
				SecondaryAudioController.PlayResource( "audio/sfx/ExitEQ", delegate() { ContinueWithCurrentSet(); } );
			}
			else
			{
				//needs to be handled by the walk event; set as bool
			}
		}
		else
		{
			ContinueWithCurrentSet();
		}
	}

	private void ContinueWithCurrentSet()
	{
		SaveCurrentSet();
		// Saves before breaking camp, so the group is recorded before the module changes.
		_dm.BreakCamp( Module.ZoombiniIsle, 0 );
	}

	private void OnMapButton()
	{
		SaveCurrentSet();
	}

	/// <summary>
	/// Saves the grid data plus any random zoombinis not yet spawned, so a batch interrupted by the
	/// map button or by departure is still saved.
	/// </summary>
	private void SaveCurrentSet()
	{
		List<Zoombini> currentZoombinis = _destinationGroup.GetDataForAll();
		if ( _pendingRandomZoombinis != null )
		{
			foreach ( Zoombini z in _pendingRandomZoombinis ) { currentZoombinis.Add( z ); }
		}
		_dm.SaveZoombinisFromCreator( currentZoombinis );
	}

	#endregion
}
