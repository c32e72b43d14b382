/*
 * These tests check that a user's progress survives a save and a relaunch, and how DataManager
 * orders the journey, localizes strings and hands out names. Each test boots one new user through
 * GameBoot, then drives DataManager and the user's data directly instead of clicking through the
 * UI. The relaunch test changes progress, saves it, relaunches through the same GameBoot field and
 * selects the user again, so every value is read back from storage. xUnit builds a new instance of
 * the class for each test and calls Dispose after it, so the boot is torn down every time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SavedProgressTests : IDisposable
{
	/// <summary>
	/// The single boot harness for this test instance. Relaunch and Dispose both act on it, so a
	/// relaunching test must keep using this field.
	/// </summary>
	readonly GameBoot _boot = new GameBoot();

	public void Dispose()
	{
		_boot.Dispose();
	}

	[Fact]
	public void ProgressIsSavedAndReadBackAfterARelaunch()
	{
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		// LeaveIsle returns the IDs of the party that left the isle. The checks below expect 16
		// created zoombinis and one isle cohort.
		List<int> ids = JourneyParty.LeaveIsle(dm);
		dm.GetNextPuzzleOnPath(true);
		UserData user = dm.CurrentUserData;
		// Three perfect counts on path 0 are enough for TryToLevelUpPath to raise the path to
		// level 1. It returns the achievement id PATH_0_COMPLETE_LEVEL_0, which is then marked as
		// earned.
		for (int i = 0; i < 3; i++)
		{
			user.pathLevels.IncrementPerfectCountForPath(0);
		}
		string achievement = user.pathLevels.TryToLevelUpPath(0);
		user.earnedAchievements.SetAchievementAsEarned(achievement);
		user.language = Language.SPANISH;
		user.captions = true;
		// Only what is saved here survives the relaunch. A change made after this call would not
		// show up in back.
		dm.SaveCurrentUserData();

		_boot.Relaunch();
		dm = DataManager.Instance;
		// After the relaunch no user is current until one is chosen by name, which loads that
		// user's saved data.
		dm.SetCurrentUser("Ann");
		UserData back = dm.CurrentUserData;
		// NotSame proves that the values below come from the reloaded save and not from the object
		// held before the relaunch.
		Assert.NotSame(user, back);
		Assert.Equal(new List<string> { "Ann" }, dm.GetUserNames());
		Assert.Equal(1, back.cohortCounts.GetCohortCount(Module.ZoombiniIsle, false));
		Assert.Equal(16, back.cohortCounts.GetZoombiniCount(Module.ZoombiniIsle, false));
		// No party has reached the camp yet, so the camp's cohort count with the flag set is 0.
		Assert.Equal(0, back.cohortCounts.GetCohortCount(Module.ShelterRock, true));
		Assert.Equal(ids, back.currentParty.IDs);
		Assert.Equal(0, back.creatorParty.CountParty());
		Assert.Equal(16, back.createdZoombinis.CountZoombinis());
		// GetNextPuzzleOnPath was called once but no puzzle was finished, so both path and index
		// read back as 0.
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
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		List<int> ids = JourneyParty.LeaveIsle(dm);

		List<Module> puzzles = new List<Module> { Module.AllergicCliffs, Module.StoneColdCaves, Module.PizzaPass };
		foreach (Module puzzle in puzzles)
		{
			Assert.Equal(puzzle, dm.GetNextPuzzleOnPath(true));
			dm.MapInterstitialDone();
			GameBoot.AssertLoaded(puzzle);
			// Only the first puzzle reports a returned zoombini (ids[0]). It goes into the creator
			// party, and the other puzzles return none.
			dm.PuzzleDone(puzzle == Module.AllergicCliffs ? new List<int> { ids[0] } : new List<int>());
			GameBoot.AssertLoaded(Module.MapInterstitial);
		}
		Assert.Equal(Module.ShelterRock, dm.GetNextPuzzleOnPath(true));
		dm.MapInterstitialDone();
		GameBoot.AssertLoaded(Module.ShelterRock);
		Assert.Equal(new List<int> { ids[0] }, dm.CurrentUserData.creatorParty.IDs);

		int arrived;
		// arrived is an out count. With one zoombini gone it is 15, and the camp records one
		// cohort of 15.
		dm.GetZoombinisForNonPuzzle(Module.ShelterRock, true, out arrived);
		Assert.Equal(15, arrived);
		Assert.Equal(1, dm.CurrentUserData.cohortCounts.GetCohortCount(Module.ShelterRock, true));
		Assert.Equal(15, dm.CurrentUserData.cohortCounts.GetZoombiniCount(Module.ShelterRock, true));

		// Breaking camp goes back to the interstitial, and the next puzzle is Fleens. A zoombini
		// returned there (ids[1]) joins the camp's party, not the creator party.
		dm.BreakCamp(Module.ShelterRock, 2);
		GameBoot.AssertLoaded(Module.MapInterstitial);
		Assert.Equal(Module.Fleens, dm.GetNextPuzzleOnPath(true));
		dm.MapInterstitialDone();
		GameBoot.AssertLoaded(Module.Fleens);
		dm.PuzzleDone(new List<int> { ids[1] });
		GameBoot.AssertLoaded(Module.MapInterstitial);
		Assert.Equal(new List<int> { ids[1] }, dm.CurrentUserData.shelterRockParty.IDs);
	}

	[Fact]
	public void GameStringsAndCaptionsFollowTheUsersLanguage()
	{
		// Strings are looked up by key in the current user's language. Setting the language field
		// alone changes the next lookups, with no save or reload.
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		Assert.Equal("Zoombiniville", dm.GetGameString("Zoombiniville"));
		Assert.Equal("Every zoombini made it!", dm.GetCaptionString("audio/narrator/Succeed2"));

		dm.CurrentUserData.language = Language.SPANISH;
		Assert.Equal("Zoombinilandia", dm.GetGameString("Zoombiniville"));
		Assert.Equal("¡Todos los zoombinis lo lograron!", dm.GetCaptionString("audio/narrator/Succeed2"));
	}

	[Fact]
	public void ANameIsNotHandedOutTwiceUntilItsZoombiniIsGone()
	{
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		CreatedZoombinis created = dm.CurrentUserData.createdZoombinis;
		// As many zoombinis are made as there are names, so every draw must be distinct and the
		// pool ends up exhausted.
		List<Zoombini> zoombinis = Zoombini.GenerateRandomSet(dm.names.names.Count);
		HashSet<int> handedOut = new HashSet<int>();
		foreach (Zoombini z in zoombinis)
		{
			z.name_id = dm.names.GetRandomIndex();
			// HashSet.Add returns false on a repeat, so this fails if a name index is handed out
			// twice while its zoombini exists.
			Assert.True(handedOut.Add(z.name_id));
			created.AddNewZoombini(z);
		}

		Zoombini gone = zoombinis[5];
		// Removing one zoombini frees its name, which becomes the only index left to draw.
		created.RemoveZoombini(gone.id);
		Assert.Equal(gone.name_id, dm.names.GetRandomIndex());
		// Excluding another name that is still in use still leaves the freed name as the answer.
		Assert.Equal(gone.name_id, dm.names.GetRandomIndex(new List<int> { zoombinis[0].name_id }));
	}
}
