/*
 * Plays the short map scene shown between puzzles on a path. Start loads the path's prefab set,
 * works out the next puzzle, decides which locations and path images to show, and starts spawning
 * zoombinis from DataManager one by one into a destination group. PostStart starts the narration
 * coroutine, which enables click-to-skip after 0.1 s and ends the scene through the narration
 * clip's callback, or after 10 s when sound effects are off. Both the click and the narration path
 * reach DataManager.MapInterstitialDone through EndInterstitial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapInterstitialController : ModuleControllerBase 
{
	private DataManager _dm;

	/// <summary>
	/// Indexed by the current path number; an empty entry means that path spawns no set.
	/// </summary>
	[SerializeField] private List<string> _prefabSetNames;
	private InterstitialSet _prefabSet;

	private int _pathIndex;

	private Module _next;

	[SerializeField] private ZoombiniPool _zoombiniPool;
	[SerializeField] private DestinationGroup _destinationGroup;
	private List<Zoombini> _zoombinis;

	/// <summary>
	/// Stays false until the first 0.1 s wait in PlayNarration, so earlier clicks are ignored.
	/// </summary>
	private bool _allowClickToSkip = false;

	void Start()
	{
		// Setup runs only when CheckForMainScene passes, a DataManager exists, and the path has a
		// prefab name.
		if (CheckForMainScene())
		{
			_dm = DataManager.Instance;

			if (_dm != null)
			{
				_pathIndex = _dm.CurrentUserData.currentPath;

				string prefabName = _prefabSetNames[_pathIndex];

				if (prefabName != string.Empty)
				{
					// Loads from a Resources folder named MapInterstitial and parents the instance
					// under this object.
					GameObject setPrefab = Resources.Load("MapInterstitial/" + prefabName)as GameObject;
					GameObject inst = Instantiate(setPrefab);

					inst.transform.parent = gameObject.transform;
					_prefabSet = inst.GetComponent<InterstitialSet>();

					// _next must be known before InitializeLocations runs, because it compares
					// every location's module to it.
					_next = _dm.GetNextPuzzleOnPath(true);

					InitializeLocations();
					InitializeZoombinis();
				}
			}
		}
	}

	protected override void PostStart()
	{
		StartCoroutine(PlayNarration());
		base.PostStart();
	}

	void OnDestroy()
	{
		StopCoroutine("SpawnZoombinisOverTime");
		StopCoroutine("PlayNarration");
	}

	/// <summary>
	/// Clearing the flag first makes a second click do nothing.
	/// </summary>
	public void OnClick()
	{
		if (_allowClickToSkip)
		{
			_allowClickToSkip = false;
			EndInterstitial();
		}
	}

	private void EndInterstitial()
	{
		_dm.MapInterstitialDone();
	}

	/// <summary>
	/// The next puzzle's location is always shown, the last location (the path's puzzle) only when
	/// the path is completed, and any other only if it was visited in journey mode. On a path with
	/// a level above 0 that is not completed, locations after the next one use one level lower.
	/// Example: level 2, not completed, _next is the third of five locations: visited locations one
	/// and two and location three show image 2, the third with a fade loop; location four, if
	/// visited, shows image 1; the last stays hidden.
	/// </summary>
	private void InitializeLocations()
	{
		int pathLevel = _dm.CurrentUserData.pathLevels.GetLevelForPath(_pathIndex);
		bool completed = _dm.CurrentUserData.pathLevels.GetPathCompleted(_pathIndex);

		bool onNewlyCompletedPath = pathLevel > 0 && !completed;
		bool passedNextModule = false;

		int i = 0;

		foreach (InterstitialLocationController loc in _prefabSet.locations)
		{
			Module module = loc.CorrespondingModule;
			bool isPuzzle = (i == (_prefabSet.locations.Count - 1));
			bool show = false;

			if (module == _next)
			{
				show = true;
			}
			else if (isPuzzle)
			{
				show = completed;
			}
			else
			{
				show = _dm.CurrentUserData.visitedModules.GetModuleVisitedInJourneyMode(module);
			}

			if (show)
			{
				loc.gameObject.SetActive(true);

				int lvl = pathLevel;

				// passedNextModule is set only after _next's own level is chosen, so _next itself
				// keeps the full level.
				if (onNewlyCompletedPath && passedNextModule)
				{
					lvl--;
				}

				loc.SetPathLevel(lvl, module == _next);

				if (module == _next)
				{
					passedNextModule = true;
				}
			}
			else
			{
				loc.gameObject.SetActive(false);
			}

			i++;
		}
	}

	/// <summary>
	/// Asks for 16 zoombinis; the spawn loop handles whatever count comes back, including none.
	/// </summary>
	private void InitializeZoombinis()
	{
		_zoombinis = _dm.GetZoombinisForPuzzle(16);

		StartCoroutine(SpawnZoombinisOverTime());
	}

	/// <summary>
	/// Takes zoombinis from the front of the list, so they appear in list order. Each cycle waits
	/// 0.1 s before the move and 0.95 s after it, about 1.05 s per zoombini, so 16 of them take
	/// roughly 17 s.
	/// </summary>
	private IEnumerator SpawnZoombinisOverTime()
	{
		while (_zoombinis.Count > 0)
		{
			Zoombini newZoombini = _zoombinis[0];
			_zoombinis.RemoveAt(0);

			ZoombiniController zc = _zoombiniPool.GetZoombini();
			zc.InitWithData(newZoombini);

			zc.ReturnToDefaultSortLayer();

			// The slot is claimed before the pause, and the move toward it starts only after the
			// pause.
			_destinationGroup.AddToNextAvailable(zc);

			yield return new WaitForSeconds(0.1f); //pause so that the previous zoombini can get sorted (kind of silly, I know)

			_destinationGroup.OneZoombiniMoveIntoPosition(zc, 10.0f);

			yield return new WaitForSeconds(0.95f); //don't        spawn as fast as possible, give the water sounds a rest
		}
	}

	/// <summary>
	/// The sfx setting, not the music setting, decides whether narration plays. When it is on,
	/// EndInterstitial runs from the clip's completion callback; otherwise a fixed 10 s wait takes
	/// the clip's place.
	/// </summary>
	private IEnumerator PlayNarration()
	{
		yield return new WaitForSeconds(0.1f); //let the zoombinis get moving
		_allowClickToSkip = true;

		if (_dm.CurrentUserData.sfx)
		{
			string narration = GetNarrationForModule();

			SecondaryAudioController.PlayResource(narration, delegate()
			{
				EndInterstitial();
			});
		}
		else //just wait
		{
			yield return new WaitForSeconds(10.0f);
			EndInterstitial();
		}
	}

	/// <summary>
	/// Picks a narrator clip from the next module, its narration type for this path, and the path
	/// level, choosing at random among variants where allowed. Random.Range with integers excludes
	/// its upper bound, so Range(0,3) yields 0, 1 or 2. The result is the clip name under
	/// audio/narrator/.
	/// </summary>
	private string GetNarrationForModule()
	{
		string narration = string.Empty;
		NarrationType tNarration = NarrationTypes.GetNarrationTypeForModule(_next, _pathIndex);

		int pathLevel = _dm.CurrentUserData.pathLevels.GetLevelForPath(_pathIndex);

		switch(_next)
		{
			case Module.StoneColdCaves:
				switch(tNarration)
				{
					case NarrationType.GENERIC:
						switch(Random.Range(0,3))
						{
							case 0:
								narration = "MapTrans1a";
								break;
							case 1:
								narration = "MapTrans1b";
								break;
							case 2:
								narration = "MapTrans1c";
								break;
						}
						break;
					default:
						narration = "MapTrans1b";
						break;
				}

				break;
			case Module.PizzaPass:
				// default is listed before GENERIC, but C# matches case labels by value, not by
				// position, so GENERIC still reaches its own branch.
				switch (tNarration)
				{
					case NarrationType.LEVEL1:
						narration = "MapTrans2a";
						break;
					default:
						narration = "MapTrans2b";
						break;
					case NarrationType.GENERIC:
						//teaches level 1, generic, then anything after it uses generic 1 and 2
						if (pathLevel >= 1)
						{
							switch(Random.Range(0,2))
							{
								case 0:
									narration = "MapTrans2b";
									break;
								case 1:
									narration = "MapTrans2c";
									break;
							}
						}
						else
						{
							switch(Random.Range(0,2))
							{
								case 0:
									narration = "MapTrans2a";
									break;
								case 1:
									narration = "MapTrans2c";
									break;
							}
						}
						break;
				}

				break;
			// Shelter Rock ignores the narration type and picks one of two clips named for other
			// modules.
			case Module.ShelterRock:
				switch(Random.Range(0,2))
				{
					case 0:
						narration = "MapTrans1c";
						break;
					case 1:
						narration = "MapTrans2c";
						break;
				}
				break;
			case Module.Ferryboat:
				switch (tNarration)
				{
					case NarrationType.LEVEL1:
						narration = "MapTrans3b";
						break;
					default:
						narration = "MapTrans3c";
						break;
					case NarrationType.GENERIC:
						//teaches level 1, generic, then anything after it uses generic 1,2, and 3
						if (pathLevel > 0)
						{
							// At level 0 the generic pool leaves out 3c, so three variants remain;
							// from level 1 up all four are possible.
							switch(Random.Range(0,4))
							{
								case 0:
									narration = "MapTrans3a";
									break;
								case 1:
									narration = "MapTrans3b";
									break;
								case 2: 
									narration = "MapTrans3c";
									break;
								case 3:
									narration = "MapTrans3d";
									break;
							}
						}
						else
						{
							switch(Random.Range(0,3))
							{
								case 0:
									narration = "MapTrans3a";
									break;
								case 1:
									narration = "MapTrans3b";
									break;
								case 2: 
									narration = "MapTrans3d";
									break;
							}
						}
						break;
				}

				break;
			case Module.Toads:
				switch (tNarration)
				{
					case NarrationType.LEVEL1:
						narration = "MapTrans4b";
						break;
					default:
						narration = "MapTrans4c";
						break;
					case NarrationType.GENERIC:
						//teaches level 1, generic, then anything after it uses generic 1,2, and 3
						if (pathLevel > 0)
						{
							switch(Random.Range(0,4))
							{
								case 0:
									narration = "MapTrans4a";
									break;
								case 1:
									narration = "MapTrans4b";
									break;
								case 2: 
									narration = "MapTrans4c";
									break;
								case 3:
									narration = "MapTrans4d";
									break;
							}
						}
						else
						{
							switch(Random.Range(0,3))
							{
								case 0:
									narration = "MapTrans4a";
									break;
								case 1:
									narration = "MapTrans4b";
									break;
								case 2: 
									narration = "MapTrans4d";
									break;
							}
						}
						break;
				}

				break;
			case Module.StoneRise:
				switch(tNarration)
				{
					case NarrationType.GENERIC:
						switch(Random.Range(0,3))
						{
							case 0:
								narration = "MapTrans5a";
								break;
							case 1:
								narration = "MapTrans5b";
								break;
							case 2:
								narration = "MapTrans5d";
								break;
						}
						break;
					default:
						narration = "MapTrans5b";
						break;
				}

				break;
			case Module.Fleens:
				switch(tNarration)
				{
					case NarrationType.GENERIC:
						// Levels 0 and 2 leave 6c out of the random pool; every other level allows
						// all four variants.
						if (pathLevel == 0 || pathLevel == 2)
						{
							switch(Random.Range(0,3))
							{
								case 0:
									narration = "MapTrans6a";
									break;
								case 1:
									narration = "MapTrans6b";
									break;
								case 2: 
									narration = "MapTrans6d";
									break;
							}
						}
						else
						{
							switch(Random.Range(0,4))
							{
								case 0:
									narration = "MapTrans6a";
									break;
								case 1:
									narration = "MapTrans6b";
									break;
								case 2: 
									narration = "MapTrans6c";
									break;
								case 3:
									narration = "MapTrans6d";
									break;
							}
						}
						break;
					default:
						narration = "MapTrans6b";
						break;
				}

				break;
			case Module.HotelDimensia:
				switch(tNarration)
				{
					case NarrationType.GENERIC:
						switch(Random.Range(0,3))
						{
							case 0:
								narration = "MapTrans7a";
								break;
							case 1:
								narration = "MapTrans7b";
								break;
							case 2:
								narration = "MapTrans7c";
								break;
						}
						break;
					default:
						narration = "MapTrans7b";
						break;
				}

				break;
			case Module.MudballWall:
				switch(tNarration)
				{
					case NarrationType.GENERIC:
						switch(Random.Range(0,3))
						{
							case 0:
								narration = "MapTrans8a";
								break;
							case 1:
								narration = "MapTrans8b";
								break;
							case 2:
								narration = "MapTrans8c";
								break;
						}
						break;
					default:
						narration = "MapTrans8b";
						break;
				}

				break;
			case Module.ShadeTree:
				// Chosen by path index rather than narration type; for any index other than 1 or
				// 2, no clip name is set.
				switch(_pathIndex)
				{
					case 1:
						switch(Random.Range(0,3))
						{
							case 0:
								narration = "MapTrans3d";
								break;
							case 1:
								narration = "MapTrans4d";
								break;
							case 2:
								narration = "MapTrans5d";
								break;
						}
						break;
					case 2:
						switch(Random.Range(0,3))
						{
							case 0:
								narration = "MapTrans6d";
								break;
							case 1:
								narration = "MapTrans7c";
								break;
							case 2:
								narration = "MapTrans8c";
								break;
						}
						break;
				}

				break;
			case Module.LionsLair:
				switch(tNarration)
				{
					case NarrationType.GENERIC:
						switch(Random.Range(0,3))
						{
							case 0:
								narration = "MapTrans9a";
								break;
							case 1:
								narration = "MapTrans9b";
								break;
							case 2:
								narration = "MapTrans9c";
								break;
						}
						break;
					default:
						narration = "MapTrans9b";
						break;
				}

				break;
			case Module.MirrorMachine:
				switch(tNarration)
				{
					case NarrationType.LEVEL1:
						narration = "MapTrans10c";
						break;
					// Mirror Machine's default branch depends on level: 10c once the path level is
					// above 0, and 10b at level 0.
					default:
						if (pathLevel > 0)
						{
							narration = "MapTrans10c";
						}
						else
						{
							narration = "MapTrans10b";
						}
						break;
					case NarrationType.GENERIC:
						if (pathLevel > 0)
						{
							switch(Random.Range(0,4))
							{
								case 0:
									narration = "MapTrans10a";
									break;
								case 1:
									narration = "MapTrans10b";
									break;
								case 2: 
									narration = "MapTrans10c";
									break;
								case 3:
									narration = "MapTrans10d";
									break;
							}
						}
						else
						{
							switch(Random.Range(0,3))
							{
								case 0:
									narration = "MapTrans10a";
									break;
								case 1:
									narration = "MapTrans10b";
									break;
								case 2: 
									narration = "MapTrans10d";
									break;
							}
						}
						break;
				}

				break;
			case Module.BubblewonderAbyss:
				switch(tNarration)
				{
					case NarrationType.GENERIC:
						switch(Random.Range(0,3))
						{
							case 0:
								narration = "MapTrans11a";
								break;
							case 1:
								narration = "MapTrans11b";
								break;
							case 2:
								narration = "MapTrans11c";
								break;
						}
						break;
					default:
						narration = "MapTrans11b";
						break;
				}

				break;
		}

		return "audio/narrator/" + narration;
	}
}
