using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class SavedProgressTests : IDisposable
{
	readonly string _prefs;

	public SavedProgressTests()
	{
		EngineLoop.ResetWorld();
		_prefs = Path.Combine(Path.GetTempPath(), "zoombinis-progress-" + Guid.NewGuid().ToString("N") + ".json");
		PlayerPrefs.FilePath = _prefs;
		Resources.RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");
	}

	public void Dispose()
	{
		EngineLoop.ResetWorld();
		File.Delete(_prefs);
	}

	static DataManager BootWithUser(string name, bool isNew = true)
	{
		GameHost.Boot();
		GameHost.RunSeconds(4f);
		if (isNew)
		{
			DataManager.Instance.AddNewUsername(name);
		}
		else
		{
			DataManager.Instance.SetCurrentUser(name);
		}
		return DataManager.Instance;
	}

	static string Scene(Module m)
	{
		return DataManager.Instance.GetSceneNameForModule(m);
	}

	static void AssertLoaded(Module m)
	{
		GameHost.RunFrames(2);
		Assert.Equal(Scene(m), Application.loadedLevelName);
	}

	[Fact]
	public void ProgressIsSavedAndReadBackAfterARelaunch()
	{
		DataManager dm = BootWithUser("Ann");
		List<int> ids = dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(16));
		dm.BreakCamp(Module.ZoombiniIsle, 0);
		AssertLoaded(Module.CliffScene);
		dm.GetNextPuzzleOnPath(true);
		UserData user = dm.CurrentUserData;
		for (int i = 0; i < 3; i++)
		{
			user.pathLevels.IncrementPerfectCountForPath(0);
		}
		string achievement = user.pathLevels.TryToLevelUpPath(0);
		user.earnedAchievements.SetAchievementAsEarned(achievement);
		user.language = Language.SPANISH;
		user.captions = true;
		dm.SaveCurrentUserData();

		EngineLoop.ResetWorld();
		PlayerPrefs.FilePath = _prefs;
		dm = BootWithUser("Ann", false);
		UserData back = dm.CurrentUserData;
		Assert.NotSame(user, back);
		Assert.Equal(new List<string> { "Ann" }, dm.GetUserNames());
		Assert.Equal(1, back.cohortCounts.GetCohortCount(Module.ZoombiniIsle, false));
		Assert.Equal(16, back.cohortCounts.GetZoombiniCount(Module.ZoombiniIsle, false));
		Assert.Equal(0, back.cohortCounts.GetCohortCount(Module.ShelterRock, true));
		Assert.Equal(ids, back.currentParty.IDs);
		Assert.Equal(0, back.creatorParty.CountParty());
		Assert.Equal(16, back.createdZoombinis.CountZoombinis());
		Assert.Equal(0, back.currentPath);
		Assert.Equal(0, back.currentIndexInPath);
		Assert.Equal(1, back.pathLevels.GetLevelForPath(0));
		Assert.Equal(new List<string> { "PATH_0_COMPLETE_LEVEL_0" }, back.earnedAchievements.GetEarnedAchievementIds());
		Assert.NotNull(dm.AchievementData.GetAchievement(achievement));
		Assert.Equal(Language.SPANISH, back.language);
		Assert.True(back.captions);
	}

	[Fact]
	public void TheShippedPathsDriveTheJourney()
	{
		DataManager dm = BootWithUser("Ann");
		List<int> ids = dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(16));
		dm.BreakCamp(Module.ZoombiniIsle, 0);
		AssertLoaded(Module.CliffScene);

		List<Module> puzzles = new List<Module> { Module.AllergicCliffs, Module.StoneColdCaves, Module.PizzaPass };
		foreach (Module puzzle in puzzles)
		{
			Assert.Equal(puzzle, dm.GetNextPuzzleOnPath(true));
			dm.MapInterstitialDone();
			AssertLoaded(puzzle);
			dm.PuzzleDone(puzzle == Module.AllergicCliffs ? new List<int> { ids[0] } : new List<int>());
			AssertLoaded(Module.MapInterstitial);
		}
		Assert.Equal(Module.ShelterRock, dm.GetNextPuzzleOnPath(true));
		dm.MapInterstitialDone();
		AssertLoaded(Module.ShelterRock);
		Assert.Equal(new List<int> { ids[0] }, dm.CurrentUserData.creatorParty.IDs);

		int arrived;
		dm.GetZoombinisForNonPuzzle(Module.ShelterRock, true, out arrived);
		Assert.Equal(15, arrived);
		Assert.Equal(1, dm.CurrentUserData.cohortCounts.GetCohortCount(Module.ShelterRock, true));
		Assert.Equal(15, dm.CurrentUserData.cohortCounts.GetZoombiniCount(Module.ShelterRock, true));

		dm.BreakCamp(Module.ShelterRock, 2);
		AssertLoaded(Module.MapInterstitial);
		Assert.Equal(Module.Fleens, dm.GetNextPuzzleOnPath(true));
		dm.MapInterstitialDone();
		AssertLoaded(Module.Fleens);
		dm.PuzzleDone(new List<int> { ids[1] });
		AssertLoaded(Module.MapInterstitial);
		Assert.Equal(new List<int> { ids[1] }, dm.CurrentUserData.shelterRockParty.IDs);

		dm.CurrentUserData.currentPath = 3;
		dm.CurrentUserData.currentIndexInPath = 2;
		dm.MapInterstitialDone();
		AssertLoaded(Module.BubblewonderAbyss);
		dm.PuzzleDone();
		AssertLoaded(Module.RoadToZoombiniville);
	}

	[Fact]
	public void GameStringsAndCaptionsFollowTheUsersLanguage()
	{
		DataManager dm = BootWithUser("Ann");
		Assert.Equal("Zoombiniville", dm.GetGameString("Zoombiniville"));
		Assert.Equal("Every zoombini made it!", dm.GetCaptionString("audio/narrator/Succeed2"));

		dm.CurrentUserData.language = Language.SPANISH;
		Assert.Equal("Zoombinilandia", dm.GetGameString("Zoombiniville"));
		Assert.Equal("¡Todos los zoombinis lo lograron!", dm.GetCaptionString("audio/narrator/Succeed2"));
	}

	[Fact]
	public void ANameIsNotHandedOutTwiceUntilItsZoombiniIsGone()
	{
		DataManager dm = BootWithUser("Ann");
		CreatedZoombinis created = dm.CurrentUserData.createdZoombinis;
		List<Zoombini> zoombinis = Zoombini.GenerateRandomSet(dm.names.names.Count);
		HashSet<int> handedOut = new HashSet<int>();
		foreach (Zoombini z in zoombinis)
		{
			z.name_id = dm.names.GetRandomIndex();
			Assert.True(handedOut.Add(z.name_id));
			created.AddNewZoombini(z);
		}

		Zoombini gone = zoombinis[5];
		created.RemoveZoombini(gone.id);
		Assert.Equal(gone.name_id, dm.names.GetRandomIndex());
		Assert.Equal(gone.name_id, dm.names.GetRandomIndex(new List<int> { zoombinis[0].name_id }));
	}
}
