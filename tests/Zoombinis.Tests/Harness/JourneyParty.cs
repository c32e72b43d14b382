using System.Collections.Generic;

// The current user on a journey: the given zoombinis made and travelling in the party, on a path at a level.
public static class JourneyParty
{
	public static List<int> Set(List<Zoombini> zoombinis, int path, int index, int level)
	{
		UserData user = DataManager.Instance.CurrentUserData;
		user.currentPuzzleMode = PuzzleMode.JOURNEY;
		user.currentPath = path;
		user.currentIndexInPath = index;
		// The level only ever goes up, so it must be reachable from the path's current level or
		// this never ends.
		while (user.pathLevels.GetLevelForPath(path) != level)
		{
			user.pathLevels.CheatIncrementPathLevel(path);
		}
		List<int> ids = user.createdZoombinis.AddNewZoombinis(zoombinis);
		// A new party replaces any earlier one and holds only these ids, in the order they were
		// made.
		user.currentParty = new TravelParty();
		foreach (int id in ids)
		{
			user.currentParty.AddToParty(id);
		}
		return ids;
	}

	// A new user "Ann" with the party on the journey, the module loaded and run for the seconds.
	public static List<int> Arrive(List<Zoombini> party, Module m, int path, int index, int level, float seconds)
	{
		GameBoot.BootWithNewUser("Ann");
		List<int> ids = Set(party, path, index, level);
		GameBoot.LoadModule(m, seconds);
		return ids;
	}

	// Sixteen new zoombinis made on the isle and sent off on path 0: the game is at the cliff scene.
	public static List<int> LeaveIsle(DataManager dm)
	{
		// Breaking camp from the isle on path 0 must bring the cliff scene within two frames.
		List<int> ids = dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(16));
		dm.BreakCamp(Module.ZoombiniIsle, 0);
		GameBoot.AssertLoaded(Module.CliffScene);
		return ids;
	}
}
