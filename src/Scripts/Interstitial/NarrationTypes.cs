/*
 * Chooses a module's narration from the current user's puzzle mode, path level and visit counts.
 * The module now running is not counted as a visit.
 */
using UnityEngine;

public static class NarrationTypes
{
	public static NarrationType GetNarrationTypeForModule(Module m, int pathIndex)
	{
		UserData user = DataManager.Instance.CurrentUserData;
		if (user.currentPuzzleMode == PuzzleMode.PRACTICE)
		{
			return NarrationType.PRACTICE;
		}
		bool visiting = MainController.Instance != null && MainController.Instance.CurrentModule == m;
		int pathLevel = user.pathLevels.GetLevelForPath(pathIndex);
		if (pathLevel == 0)
		{
			int visits = user.visitedModules.CountVisitsJourneyMode(m) - (visiting ? 1 : 0);
			return (visits <= 0) ? NarrationType.LEVEL1 : NarrationType.GENERIC;
		}
		// At level 1, two or more earlier level-2 visits fall through to GENERIC, and so does any
		// path level above 1.
		if (pathLevel == 1)
		{
			int visits = user.visitedModules.CountLevel2Visits(m) - (visiting ? 1 : 0);
			if (visits <= 0)
			{
				return NarrationType.LEVEL2_FIRST;
			}
			if (visits == 1)
			{
				return NarrationType.LEVEL2_SECOND;
			}
		}
		return NarrationType.GENERIC;
	}
}
