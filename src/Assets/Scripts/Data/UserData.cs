using UnityEngine;
using System;
using SimpleJSON;

public class UserData : ISaveable
{

	// Data about the Zoombinis created in Make A Zoombini
	// should always contain all the unassigned zoombinis the user has made
	public CreatedZoombinis createdZoombinis;
	
	// the party that is in the Make A Zoombini room, unassigned
	public TravelParty creatorParty;
	
	// the parties at shelter rock and shade tree
	// the parties at the ferry boat and in Zoombiniville are stored in the PathData / ZoombinivilleState objects
	public TravelParty shelterRockParty;
	public TravelParty shadeTreeParty;
	public TravelParty currentParty;
	
	// The cubby grids at the rest stops
	public CubbyData shelterRockCubbies;
	public CubbyData shadeTreeCubbies;
	
	// Scroll position and easter eggs found at the rest stops
	public RestStopState shelterRockState;
	public RestStopState shadeTreeState;
	
	// Zoombinville-related data
	public ZoombinivilleState zoombinivilleState;
	
	// cohorts (bugbears, fleens, etc.) that have been fed and are at Zoombinville
	public CohortCounts cohortCounts;

	// current puzzle mode 
	public PuzzleMode currentPuzzleMode;
	
	// current freeplay level chosen
	public int currentFreeplayLevel;
	
	// current path enum
	public int currentPath;

	// data about progress in each path (level and successes)
	public PathLevels pathLevels;
	
	// index of the current puzzle in the journey
	public int currentIndexInPath;
	
	// data on which modules have been visited
	public VisitedModules visitedModules;
	
	// data on the achievements that have been earned
	public EarnedAchievements earnedAchievements;
	
	// setting stuff
	public bool sfx;
	public bool music;
	public bool captions;
	public Language language;
	
	/// <summary>
	/// Not written by ToJSON or read by FromJSON, so it is true again on every construction.
	/// </summary>
	public bool ferryboatFirstTimeThisLaunch;
	
	public UserData()
	{
		createdZoombinis = new CreatedZoombinis();
		creatorParty = new TravelParty();
		shelterRockParty = new TravelParty();
		shadeTreeParty = new TravelParty();
		currentParty = new TravelParty();
		shelterRockCubbies = new CubbyData();
		shadeTreeCubbies = new CubbyData();
		shelterRockState = new RestStopState();
		shadeTreeState = new RestStopState();
		zoombinivilleState = new ZoombinivilleState();
		cohortCounts = new CohortCounts();
		currentPuzzleMode = PuzzleMode.JOURNEY;
		currentFreeplayLevel = 0;
		// Both stay -1 until set, and are saved and restored as is.
		currentPath = -1;
		currentIndexInPath = -1;
		pathLevels = new PathLevels();
		visitedModules = new VisitedModules();
		earnedAchievements = new EarnedAchievements();
		sfx = true;
		music = true;
		captions = false;
		language = Language.ENGLISH;
		ferryboatFirstTimeThisLaunch = true;
	}

	public UserData(JSONNode initialData) : this() 
	{
		if (initialData != null) 
		{
			FromJSON(initialData);
		}

	}
	
	public int CountZoombinis() 
	{
		// Sums the parties, both cubby grids and Zoombiniville. createdZoombinis is not counted
		// here.
		int total = creatorParty.CountParty() + shelterRockParty.CountParty() + shadeTreeParty.CountParty() + currentParty.CountParty() + shelterRockCubbies.CountZoombinis() + shadeTreeCubbies.CountZoombinis() + zoombinivilleState.CountOccupants();
		return total;
	}
	
	public int CountZoombinisAtSite(Module site) 
	{
		int num = 0;
		switch (site) 
		{
		case Module.ShelterRock:
			num = shelterRockParty.CountParty() + shelterRockCubbies.CountZoombinis();
			break;
		case Module.ShadeTree:
			num = shadeTreeParty.CountParty() + shadeTreeCubbies.CountZoombinis();
			break;
		case Module.Zoombiniville:
			num = zoombinivilleState.CountOccupants();
			break;
		case Module.ZoombiniIsle:
			// The isle holds the remainder of MAX_ZOOMBINIS after the other three sites. With 10
			// at ShelterRock, 5 at ShadeTree and 20 in Zoombiniville, it is MAX_ZOOMBINIS - 35.
			// Creator and current parties are not subtracted. Other Module values give 0.
			num = DataManager.Instance.MAX_ZOOMBINIS - CountZoombinisAtSite(Module.ShelterRock) - CountZoombinisAtSite(Module.ShadeTree) - CountZoombinisAtSite(Module.Zoombiniville);
			break;
		}
		return num;
	}
	
	#region ISaveable implementation
	
	public JSONNode ToJSON()
	{
		JSONClass o = new JSONClass();
		// Enums are saved as their integer values.
		o["currentPuzzleMode"] = ((int)currentPuzzleMode).ToString();
		o["currentFreeplayLevel"] = currentFreeplayLevel.ToString();
		o["currentPath"] = currentPath.ToString();
		o["currentIndexInPath"] = currentIndexInPath.ToString();
		o["pathLevels"] = pathLevels.ToJSON();
		o["visitedModules"] = visitedModules.ToJSON();
		o["achievements"] = earnedAchievements.ToJSON();
		// Booleans are saved as "1" or "0" and read back with int.Parse.
		o["sfx"] = (sfx ? "1" : "0");
		o["music"] = (music ? "1" : "0");
		// Saved as a number. Enum.Parse accepts the numeric string when reading back.
		o["language"] = Convert.ToInt32(language).ToString();
		o["captions"] = (captions ? "1" : "0");
		
		o["creatorParty"] = creatorParty.ToJSON();
		o["shelterRockParty"] = shelterRockParty.ToJSON();
		o["shadeTreeParty"] = shadeTreeParty.ToJSON();
		o["currentParty"] = currentParty.ToJSON();
		o["shelterRockCubbies"] = shelterRockCubbies.ToJSON();
		o["shadeTreeCubbies"] = shadeTreeCubbies.ToJSON();
		o["shelterRockState"] = shelterRockState.ToJSON();
		o["shadeTreeState"] = shadeTreeState.ToJSON();
		o["zoombiniville"] = zoombinivilleState.ToJSON();
		o["cohortCounts"] = cohortCounts.ToJSON();
		o["zoombinis"] = createdZoombinis.ToJSON();
		return o;
	}


	public void FromJSON(JSONNode input)
	{
		// The saved integer is cast without checking that it is a defined PuzzleMode.
		currentPuzzleMode = (PuzzleMode) (input["currentPuzzleMode"].AsInt);
		currentFreeplayLevel = input["currentFreeplayLevel"].AsInt;
		currentPath = input["currentPath"].AsInt;
		currentIndexInPath = input["currentIndexInPath"].AsInt;
		// Each child constructor skips FromJSON only when its node is null.
		pathLevels = new PathLevels(input["pathLevels"]);
		visitedModules = new VisitedModules(input["visitedModules"]);
		earnedAchievements = new EarnedAchievements(input["achievements"]);
		// Guarded so that saves without these keys keep the constructor defaults. A value that is
		// not an integer makes int.Parse throw FormatException.
		if (input["sfx"] != null) 
		{
			sfx = int.Parse(input["sfx"]) == 1 ? true : false;
		}
		if (input["music"] != null) 
		{
			music = int.Parse(input["music"]) == 1 ? true : false;
		}
		if (input["language"] != null) 
		{
			language = (Language)(Enum.Parse(typeof(Language), input["language"]));
		}
		if (input["captions"] != null) 
		{
			captions = int.Parse(input["captions"]) == 1 ? true : false;
		}
		
		creatorParty = new TravelParty(input["creatorParty"]);
		shelterRockParty = new TravelParty(input["shelterRockParty"]);
		shadeTreeParty = new TravelParty(input["shadeTreeParty"]);
		currentParty = new TravelParty(input["currentParty"]);
		shelterRockCubbies = new CubbyData(input["shelterRockCubbies"]);
		shadeTreeCubbies = new CubbyData(input["shadeTreeCubbies"]);
		shelterRockState = new RestStopState(input["shelterRockState"]);
		shadeTreeState = new RestStopState(input["shadeTreeState"]);
		zoombinivilleState = new ZoombinivilleState(input["zoombiniville"]);
		cohortCounts = new CohortCounts(input["cohortCounts"]);
		// A fresh CreatedZoombinis starts with zeroed appearance counts, so reloading does not add
		// to the previous counts. Its load also marks names as taken in
		// DataManager.Instance.names.
		createdZoombinis = new CreatedZoombinis(input["zoombinis"]);
	}
	
	#endregion
}
