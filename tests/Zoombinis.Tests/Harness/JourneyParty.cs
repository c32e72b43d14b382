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
		while (user.pathLevels.GetLevelForPath(path) != level)
		{
			user.pathLevels.CheatIncrementPathLevel(path);
		}
		List<int> ids = user.createdZoombinis.AddNewZoombinis(zoombinis);
		user.currentParty = new TravelParty();
		foreach (int id in ids)
		{
			user.currentParty.AddToParty(id);
		}
		return ids;
	}
}
