/*
 * Drives the Zoombini Isle creator and the cliff scene through the in-process game host.
 * RegisterIsle and RegisterCliffScene return holders that the registered builder fills when its
 * module loads, so their fields are only set once the scene has loaded. IsleWithUser boots, waits
 * for the new-game panel and starts a game named "Ann". Trait clicks flip a toggle and then pass
 * it to its group. The tests cover building single Zoombinis, the look limits, random parties,
 * removal at the cave door, leaving by the HUD arrow with the saved party, and how the cliff scene
 * runs on to the first puzzle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ZoombiniIsleTests : IDisposable
{
	// the dice spawn a zoombini every 1.55 s; the last one then walks to its slot
	const float FillTime = 16 * 1.55f + 3f;
	/// <summary>
	/// The cave door's position is shared by the builder and by the drops that remove a Zoombini.
	/// </summary>
	static readonly Vector3 CaveDoor = new Vector3(-700f, 100f, 0f);

	readonly GameBoot _boot = new GameBoot();

	public void Dispose()
	{
		_boot.Dispose();
	}

	/// <summary>
	/// Holds the isle's parts for the test. It is filled inside the module builder.
	/// </summary>
	class IsleScene
	{
		public CreatorController creator;
		public AttributeGroup[] groups;
		public Image[] previews;
		public Text name;
		public Button arrow, cannotCreate, nameButton, random, randomAll;
		public DestinationGroup party, boat;
	}

	class CliffScene
	{
		public DestinationGroup group;
	}

	static Image RectImage(string name, Transform parent)
	{
		return UiParts.Add<RectTransform>(name, parent).gameObject.AddComponent<Image>();
	}

	/// <summary>
	/// The listener calls the creator directly, so UiClicks.Click on the button reaches the
	/// creator's handler.
	/// </summary>
	static Button WiredButton(string name, UnityAction onClick, Transform parent)
	{
		Button b = UiParts.Add<Button>(name, parent);
		b.onClick.AddListener(onClick);
		return b;
	}

	// A trait's toggles, each showing the part over a body, with its EventTrigger's pointer click sent to the group.
	static AttributeGroup Attributes(string name, Transform parent)
	{
		GameObject go = UiParts.Add<RectTransform>(name, parent).gameObject;
		// Five toggles per trait, matching the trait values 0–4 the tests pick.
		for (int i = 0; i < 5; i++)
		{
			Toggle toggle = UiParts.Add<Toggle>(name + " Toggle" + i, go.transform);
			AttributeImage image = toggle.gameObject.AddComponent<AttributeImage>();
			image.attribute = RectImage("Attribute", toggle.transform);
			image.body = RectImage("Body", toggle.transform);
		}
		return go.AddComponent<AttributeGroup>();
	}

	// The player's click on a trait toggle: the toggle flips, then its EventTrigger calls the group with the toggle selected.
	static void ClickTrait(IsleScene s, int group, int trait)
	{
		// The trait-th toggle in hierarchy order, so the value clicked equals the toggle's index.
		Toggle toggle = s.groups[group].GetComponentsInChildren<Toggle>()[trait];
		Assert.True(UiClicks.Click(toggle));
		BaseEventData data = new BaseEventData();
		// The group reads which toggle was chosen from selectedObject.
		data.selectedObject = toggle.gameObject;
		s.groups[group].OnToggleClick(data);
	}

	static IsleScene RegisterIsle()
	{
		IsleScene s = new IsleScene();
		GameBoot.RegisterModule(Module.ZoombiniIsle, delegate()
		{
			GameObject root = GameBoot.At("ZoombiniIsle", Vector3.zero);
			CreatorController creator = root.AddComponent<CreatorController>();
			s.creator = creator;
			Transform ui = UiParts.Add<RectTransform>("Creator UI", root.transform);
			s.groups = new AttributeGroup[4];
			s.previews = new Image[4];
			// Each trait name gives two creator fields, for example "_hairGroup" for the toggles
			// and "_hair" for the preview.
			string[] traits = { "_hair", "_eyes", "_nose", "_feet" };
			for (int i = 0; i < 4; i++)
			{
				s.groups[i] = Attributes(traits[i] + "Group", ui);
				s.previews[i] = RectImage(traits[i] + "Preview", ui);
				SceneFields.Set(creator, traits[i] + "Group", s.groups[i]);
				SceneFields.Set(creator, traits[i], s.previews[i]);
			}
			s.name = UiParts.Add<Text>("Name", ui);
			s.arrow = WiredButton("Arrow", creator.OnArrowClick, ui);
			s.cannotCreate = WiredButton("CannotCreate", creator.OnCannotCreateArrowClick, ui);
			s.nameButton = WiredButton("NameButton", creator.OnNameClick, ui);
			s.random = WiredButton("Random", creator.OnRandomClick, ui);
			s.randomAll = WiredButton("RandomAll", creator.OnRandomAllClick, ui);
			SceneFields.Set(creator, "_name", s.name);
			SceneFields.Set(creator, "_arrowButton", s.arrow);
			SceneFields.Set(creator, "_cannotCreateButton", s.cannotCreate);
			SceneFields.Set(creator, "_nameButton", s.nameButton);
			SceneFields.Set(creator, "_randomAllButton", s.randomAll);
			SceneFields.Set(creator, "_randomAllActiveIcon", UiParts.Add<Image>("RandomAllActive", s.randomAll.transform));
			SceneFields.Set(creator, "_randomAllInactiveIcon", UiParts.Add<Image>("RandomAllInactive", s.randomAll.transform));

			// The pool sits far below the view.
			SceneFields.Set(creator, "_zoombiniPool", GameBoot.At("ZoombiniPool", new Vector3(0f, -2000f, 0f)).AddComponent<ZoombiniPool>());
			SceneFields.Set(creator, "_spawnPoint", GameBoot.At("SpawnPoint", new Vector3(-600f, -300f, 0f)));
			SceneFields.Set(creator, "_caveDoor", DropTargets.Add<DropTargetController>("CaveDoor", CaveDoor, new Vector2(120f, 160f)).gameObject);
			// The party group is tied to this path by name. It runs from the spawn point toward
			// the party row.
			DropTargets.Path("IntoParty", new Vector3(-600f, -300f, 0f), new Vector3(-450f, -250f, 0f));
			s.party = DropTargets.Group("Party", "IntoParty", DropTargets.Row(new Vector3(-400f, -200f, 0f), 50f, 16));
			// Boat slots are 20 apart, and the leader's is index 0.
			s.boat = DropTargets.Group("Boat", null, DropTargets.Row(new Vector3(500f, -300f, 0f), 20f, 16));
			SceneFields.Set(creator, "_destinationGroup", s.party);
			SceneFields.Set(creator, "_boatDestination", s.boat);
		});
		return s;
	}

	static CliffScene RegisterCliffScene()
	{
		CliffScene s = new CliffScene();
		GameBoot.RegisterModule(Module.CliffScene, delegate()
		{
			GameObject root = GameBoot.At("CliffScene", Vector3.zero);
			CliffSceneController cliff = root.AddComponent<CliffSceneController>();
			// The cliff group's path starts off to the left, so the party walks in.
			DropTargets.Path("IntoCliff", new Vector3(-900f, 0f, 0f), new Vector3(-500f, 0f, 0f));
			s.group = DropTargets.Group("Party", "IntoCliff", DropTargets.Row(new Vector3(-400f, 0f, 0f), 40f, 16));
			SceneFields.Set(cliff, "_zoombiniPool", GameBoot.At("ZoombiniPool", new Vector3(0f, -2000f, 0f)).AddComponent<ZoombiniPool>());
			SceneFields.Set(cliff, "_destinationGroup", s.group);
			SceneFields.Set(cliff, "_wavesAnimation", ClipParts.Add<SortedEntityAnimationController>("Waves", Vector3.zero, root.transform));
			SceneFields.Set(cliff, "_crabAnimation", ClipParts.Add<SortedEntityAnimationController>("Crab", Vector3.zero, root.transform));
			SceneFields.Set(cliff, "_seagullAnimation", ClipParts.Add<SortedEntityAnimationController>("Seagull", Vector3.zero, root.transform));
		});
		return s;
	}

	// Types a name into the new-game panel that the isle shows when no game is open, and starts.
	static void NewGame(string name)
	{
		// The panel is reached through the HUD's user-management fields.
		NewGamePanel panel = Field<NewGamePanel>(Field<UserManagementController>(HUDController.Instance, "_userManagement"), "_newGamePanel");
		Field<InputField>(panel, "_inputField").text = name;
		Assert.True(UiClicks.Click(Field<Button>(panel, "_startButton")));
		GameHost.RunFrames(2);
	}

	static IsleScene IsleWithUser(bool sfx = true)
	{
		IsleScene s = RegisterIsle();
		GameBoot.MarkIntroPlayed();
		GameHost.Boot();
		// Four seconds is enough for the boot to reach the isle and show the new-game panel, as
		// the first test checks.
		GameHost.RunSeconds(4f);
		NewGame("Ann");
		// Set after the game exists, so it applies to Ann's data.
		DataManager.Instance.SetSFX(sfx);
		return s;
	}

	static T Field<T>(object target, string name)
	{
		return SceneFields.Get<T>(target, name);
	}

	static DialogBoxController Dialog()
	{
		return Field<DialogBoxController>(HUDController.Instance, "_dialogBox");
	}

	static void Build(IsleScene s, params int[] traits)
	{
		// Traits go in the order hair, eyes, nose, feet, so exactly four values are needed.
		for (int i = 0; i < 4; i++)
		{
			ClickTrait(s, i, traits[i]);
		}
	}

	static ZoombiniController Member(IsleScene s, int index)
	{
		return (ZoombiniController)s.party.GetControllerAtIndex(index);
	}

	static void AssertLook(Zoombini z, params int[] traits)
	{
		// The same trait order as Build.
		Assert.Equal(traits, new int[] { z.hair, z.eyes, z.nose, z.feet });
	}

	static void AssertLoaded(Module m)
	{
		Assert.Equal(GameBoot.Scene(m), Application.loadedLevelName);
	}

	[Fact]
	public void WithNoGameTheIsleAsksForANewOneAndStartsOnceItIsMade()
	{
		IsleScene s = RegisterIsle();
		GameBoot.MarkIntroPlayed();
		GameHost.Boot();
		GameHost.RunSeconds(4f);
		AssertLoaded(Module.ZoombiniIsle);
		UserManagementController users = Field<UserManagementController>(HUDController.Instance, "_userManagement");
		NewGamePanel panel = Field<NewGamePanel>(users, "_newGamePanel");
		Assert.True(panel.gameObject.activeInHierarchy);
		// While no game exists, the panel cannot be cancelled and time is stopped.
		Assert.False(Field<Button>(panel, "_cancelButton").interactable);
		Assert.Equal(0f, Time.timeScale);

		NewGame("Ann");
		Assert.Equal("Ann", DataManager.Instance.CurrentUserName);
		Assert.False(users.gameObject.activeSelf);
		// Starting the game restores time and plays the isle's music, with the party still empty.
		Assert.Equal(1f, Time.timeScale);
		AudioSource music = MusicController.Instance.GetAudioSource();
		Assert.True(music.isPlaying);
		Assert.Equal("ZoombiniIsle", music.clip.name);
		Assert.Equal(0, s.party.CountFilledSlots());
	}

	[Fact]
	public void WithSavedGamesTheIsleAsksToChooseOneAndGoesOnWhereItStands()
	{
		IsleWithUser();
		DataManager dm = DataManager.Instance;
		// The Zoombinis and the camp break below apply to Bob, who ends up on the first puzzle of
		// path 0.
		dm.AddNewUsername("Bob");
		dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(16));
		dm.BreakCamp(Module.ZoombiniIsle, 0);
		dm.GetNextPuzzleOnPath(true);
		GameHost.RunFrames(2);

		// Bob is on his way to the first puzzle of path 0; Ann has made no zoombini yet and stays on the isle
		string[] users = { "Bob", "Ann" };
		Module[] resumes = { Module.AllergicCliffs, Module.ZoombiniIsle };
		for (int i = 0; i < users.Length; i++)
		{
			EngineLoop.ResetWorld();
			// After the world reset, the prefs path is pointed back at this test's file so both
			// saved users persist.
			PlayerPrefs.FilePath = _boot.prefsPath;
			RegisterIsle();
			GameHost.Boot();
			GameHost.RunSeconds(4f);
			AssertLoaded(Module.ZoombiniIsle);
			UserManagementController management = Field<UserManagementController>(HUDController.Instance, "_userManagement");
			ChooseGamePanel panel = Field<ChooseGamePanel>(management, "_chooseGamePanel");
			Assert.True(panel.gameObject.activeInHierarchy);
			Assert.False(Field<Button>(panel, "_cancelButton").interactable);
			// Selects the toggle whose name matches this pass's user.
			foreach (NameToggle t in Field<GameObject>(panel, "_listOfNames").GetComponentsInChildren<NameToggle>())
			{
				if (t.GetName() == users[i])
				{
					Assert.True(UiClicks.Click(t.GetComponent<Toggle>()));
				}
			}
			Assert.True(UiClicks.Click(Field<Button>(panel, "_startButton")));
			GameHost.RunFrames(2);
			Assert.Equal(users[i], DataManager.Instance.CurrentUserName);
			Assert.False(management.gameObject.activeSelf);
			AssertLoaded(resumes[i]);
		}
		Assert.True(MusicController.Instance.GetAudioSource().isPlaying);
	}

	[Fact]
	public void AZoombiniBuiltTraitByTraitGoesIntoThePartyAndTheSameLookCannotFollow()
	{
		IsleScene s = IsleWithUser();
		// Before any trait is chosen, the arrow is off and the cannot-create button is shown.
		Assert.False(s.arrow.interactable);
		Assert.True(s.cannotCreate.gameObject.activeSelf);

		Build(s, 1, 2, 3, 4);
		ZoombiniAttributes[] kinds = { ZoombiniAttributes.HAIR, ZoombiniAttributes.EYES, ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET };
		for (int i = 0; i < 4; i++)
		{
			Assert.True(s.previews[i].gameObject.activeSelf);
			// Trait i shows part i + 1, which is the value chosen for it.
			Assert.Same(PartMap.Instance.GetPart(kinds[i], i + 1), s.previews[i].sprite);
			Assert.Equal(i + 1, s.groups[i].CurrentSelection);
		}
		Assert.True(s.arrow.interactable);
		Assert.False(s.cannotCreate.gameObject.activeSelf);
		string name = s.name.text;
		Assert.False(string.IsNullOrEmpty(name));

		Assert.True(UiClicks.Click(s.arrow));
		GameHost.RunSeconds(3f);
		Assert.Equal(1, s.party.CountFilledSlots());
		ZoombiniController zc = Member(s, 0);
		AssertLook(zc.Data, 1, 2, 3, 4);
		Assert.Equal(name, DataManager.Instance.names.GetNameByIndex(zc.Data.name_id));
		// After three seconds the new Zoombini stands in slot 0 and can be dragged.
		Assert.True(Vector3.Distance(s.party.GetSlotPosition(0), zc.transform.position) < 1f);
		Assert.True(zc.Draggable);

		// The same look again is refused. Clicking the cannot-create button explains that looks in
		// a party must be unique.
		Assert.False(s.arrow.interactable);
		Assert.True(s.cannotCreate.gameObject.activeSelf);
		Assert.True(UiClicks.Click(s.cannotCreate));
		DialogBoxController dialog = Dialog();
		Assert.True(dialog.gameObject.activeSelf);
		Assert.Equal(DataManager.Instance.GetGameString("Creator_Unique_Party"), Field<Text>(dialog, "_messageText").text);
		Assert.True(UiClicks.ClickDialogButton(dialog, 0));
		Assert.False(dialog.gameObject.activeSelf);

		// Clicking the selected feet toggle again clears it: selection -1 and the preview hidden.
		// Picking feet 0 makes a new look.
		ClickTrait(s, 3, 4);
		Assert.Equal(-1, s.groups[3].CurrentSelection);
		Assert.False(s.previews[3].gameObject.activeSelf);
		Assert.False(s.arrow.interactable);
		ClickTrait(s, 3, 0);
		Assert.True(s.arrow.interactable);
	}

	[Fact]
	public void ALookAlreadyMadeTwiceCannotBeMadeAThirdTime()
	{
		IsleScene s = IsleWithUser();
		CreatedZoombinis created = DataManager.Instance.CurrentUserData.createdZoombinis;
		// Look 0000 is made twice and 1111 once, so only 0000 is at its limit.
		created.AddNewZoombini(ZoombiniParts.Make(0, 0, 0, 0, -1));
		created.AddNewZoombini(ZoombiniParts.Make(0, 0, 0, 0, -1));
		created.AddNewZoombini(ZoombiniParts.Make(1, 1, 1, 1, -1));

		Build(s, 1, 1, 1, 1);
		Assert.True(s.arrow.interactable);

		Build(s, 0, 0, 0, 0);
		Assert.False(s.arrow.interactable);
		Assert.True(UiClicks.Click(s.cannotCreate));
		Assert.Equal(DataManager.Instance.GetGameString("Creator_No_More_Than_Two"), Field<Text>(Dialog(), "_messageText").text);
	}

	[Fact]
	public void TheNameRerollsAndTheDiceMakeOneOrAWholePartyOfUniqueLooks()
	{
		IsleScene s = IsleWithUser();
		Names names = DataManager.Instance.names;
		Assert.True(UiClicks.Click(s.random));
		int[] look = new int[4];
		for (int i = 0; i < 4; i++)
		{
			look[i] = s.groups[i].CurrentSelection;
			// The dice pick each trait from 0 to 4 and leave the look ready to create.
			Assert.InRange(look[i], 0, 4);
		}
		Assert.True(s.arrow.interactable);
		string first = s.name.text;
		HashSet<string> seen = new HashSet<string> { first };
		for (int i = 0; i < 5; i++)
		{
			Assert.True(UiClicks.Click(s.nameButton));
			seen.Add(s.name.text);
			Assert.Contains(s.name.text, names.names);
		}
		// Over five rerolls, every name comes from the name list and at least two differ.
		Assert.True(seen.Count > 1);

		Assert.True(UiClicks.Click(s.arrow));
		GameHost.RunSeconds(2f);
		AssertLook(Member(s, 0).Data, look);

		Assert.True(UiClicks.Click(s.randomAll));
		GameHost.RunFrames(1);
		// A second click one frame later; 0.2 seconds on, the button is disabled.
		Assert.True(UiClicks.Click(s.randomAll));
		GameHost.RunSeconds(0.2f);
		Assert.False(s.randomAll.interactable);
		GameHost.RunSeconds(FillTime);
		Assert.Equal(16, s.party.CountFilledSlots());
		HashSet<int> looks = new HashSet<int>();
		HashSet<int> nameIds = new HashSet<int>();
		foreach (Zoombini z in s.party.GetDataForAll())
		{
			Assert.True(z.IsComplete());
			looks.Add(Zoombini.EncodeAppearance(z));
			nameIds.Add(z.name_id);
		}
		// The random fill tops the party up to 16, all with distinct looks and name ids.
		Assert.Equal(16, looks.Count);
		Assert.Equal(16, nameIds.Count);
		Assert.True(Hud.Button("Arrow").interactable);
		Assert.False(s.arrow.interactable);
	}

	[Fact]
	public void AZoombiniDraggedToTheCaveDoorLeavesThePartyAndItsLookReturnsToTheEditor()
	{
		IsleScene s = IsleWithUser();
		Build(s, 1, 2, 3, 4);
		Assert.True(UiClicks.Click(s.arrow));
		GameHost.RunSeconds(0.5f);
		Build(s, 4, 3, 2, 1);
		Assert.True(UiClicks.Click(s.arrow));
		GameHost.RunSeconds(3f);
		ZoombiniController first = Member(s, 0);
		ZoombiniController second = Member(s, 1);

		Vector3 home = second.transform.position;
		// A drop on open space sends the Zoombini back to its slot.
		ZoombiniParts.DropAt(second, new Vector3(0f, 200f, 0f));
		Assert.Equal(home, second.transform.position);
		Assert.Equal(2, s.party.CountFilledSlots());

		ZoombiniParts.DropAt(first, CaveDoor);
		GameHost.RunSeconds(2f);
		// Unity's overloaded == reports the destroyed Zoombini as null.
		Assert.True(first == null);
		Assert.Equal(1, s.party.CountFilledSlots());
		Assert.Same(second, Member(s, 0));
		Assert.True(Vector3.Distance(s.party.GetSlotPosition(0), second.transform.position) < 1f);
		int[] selections = new int[4];
		for (int i = 0; i < 4; i++)
		{
			selections[i] = s.groups[i].CurrentSelection;
		}
		// The removed Zoombini's look 1, 2, 3, 4 is back in the editor and can be made again.
		Assert.Equal(new int[] { 1, 2, 3, 4 }, selections);
		Assert.True(s.arrow.interactable);
	}

	[Fact]
	public void AFullPartyLeavesByTheHudArrowSavedAndOnPathZeroForTheCliffScene()
	{
		IsleScene s = IsleWithUser();
		RegisterCliffScene();
		DataManager dm = DataManager.Instance;
		Assert.True(UiClicks.Click(s.randomAll));
		GameHost.RunSeconds(FillTime);
		List<Zoombini> party = s.party.GetDataForAll();
		ZoombiniController leader = Member(s, 0);

		Assert.True(Hud.PressArrow());
		GameHost.RunFrames(2);
		// Two frames after the HUD arrow, the leader is walking to boat slot 0. One second later
		// the cliff scene is loaded.
		Assert.Same(leader, s.boat.GetControllerAtIndex(0));
		Assert.True(leader.Walking);
		GameHost.RunSeconds(1f);
		AssertLoaded(Module.CliffScene);
		UserData user = dm.CurrentUserData;
		Assert.Equal(16, user.currentParty.CountParty());
		Assert.Equal(0, user.creatorParty.CountParty());
		Assert.Equal(16, user.createdZoombinis.CountZoombinis());
		Assert.Equal(0, user.currentPath);
		// The party is saved: 16 in the current party, none left in the creator party, on path 0,
		// with one isle cohort counted.
		Assert.Equal(1, user.cohortCounts.GetCohortCount(Module.ZoombiniIsle, false));
		for (int i = 0; i < party.Count; i++)
		{
			// Each current-party id maps to the very object the party group held, in slot order.
			Assert.Same(party[i], user.createdZoombinis.GetZoombiniByID(user.currentParty.IDs[i]));
		}
	}

	[Fact]
	public void WithSfxOffThePartyLeavesWhenTheLeaderReachesTheBoat()
	{
		IsleScene s = IsleWithUser(false);
		RegisterCliffScene();
		Assert.True(UiClicks.Click(s.randomAll));
		GameHost.RunSeconds(FillTime);
		Assert.True(Hud.PressArrow());
		GameHost.RunFrames(2);
		// With SFX off the isle does not leave at once, only after the leader has walked for about
		// three seconds.
		AssertLoaded(Module.ZoombiniIsle);
		GameHost.RunSeconds(3f);
		AssertLoaded(Module.CliffScene);
		Assert.Equal(16, DataManager.Instance.CurrentUserData.currentParty.CountParty());
	}

	[Fact]
	public void ZoombinisLeftOnTheIsleWaitThereAndASavedOneTakenOutIsForgotten()
	{
		IsleScene s = IsleWithUser();
		DataManager dm = DataManager.Instance;
		int[][] looks = { new int[] { 1, 2, 3, 4 }, new int[] { 4, 3, 2, 1 }, new int[] { 0, 0, 0, 0 } };
		foreach (int[] look in looks)
		{
			Build(s, look);
			Assert.True(UiClicks.Click(s.arrow));
			GameHost.RunSeconds(0.5f);
		}
		GameHost.RunSeconds(2f);
		Assert.True(UiClicks.Click(Hud.Button("Map")));
		List<int> ids = s.party.GetIdsForAll();
		// Leaving by the map saves the creator party's ids in slot order, with no empty slot (-1).
		Assert.Equal(ids, dm.CurrentUserData.creatorParty.IDs);
		Assert.DoesNotContain(-1, ids);
		GameHost.RunFrames(2);
		AssertLoaded(Module.Map);
		GameBoot.LoadModule(Module.ZoombiniIsle);

		// Reloading the isle puts the three Zoombinis back in their slots with the same looks.
		Assert.Equal(3, s.party.CountFilledSlots());
		Assert.Equal(ids, s.party.GetIdsForAll());
		for (int i = 0; i < 3; i++)
		{
			AssertLook(Member(s, i).Data, looks[i]);
			Assert.Equal(s.party.GetSlotPosition(i), Member(s, i).transform.position);
		}

		ZoombiniParts.DropAt(Member(s, 1), CaveDoor);
		Assert.Equal(2, s.party.CountFilledSlots());
		// A saved Zoombini dropped at the cave is removed from both the creator party and the
		// created list.
		Assert.Null(dm.CurrentUserData.createdZoombinis.GetZoombiniByID(ids[1]));
		Assert.Equal(new List<int> { ids[0], ids[2] }, dm.CurrentUserData.creatorParty.IDs);
		Assert.Equal(2, dm.CurrentUserData.createdZoombinis.CountZoombinis());
	}

	// A new game on the isle whose party is sent off as the isle does when it breaks camp.
	static CliffScene CliffSceneWithParty(bool sfx = true, bool captions = false)
	{
		// The cliff builder is registered before the boot so it is ready when breaking camp loads
		// that scene.
		CliffScene s = RegisterCliffScene();
		IsleWithUser(sfx);
		DataManager dm = DataManager.Instance;
		dm.SetCaptions(captions);
		dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(16));
		// Breaking camp from the isle on path 0 sends the new party to the cliff scene, two frames
		// later.
		dm.BreakCamp(Module.ZoombiniIsle, 0);
		GameHost.RunFrames(2);
		return s;
	}

	[Fact]
	public void TheCliffSceneWalksThePartyInPlaysThePathNarrationAndLoadsTheFirstPuzzle()
	{
		CliffScene s = CliffSceneWithParty(true, true);
		AssertLoaded(Module.CliffScene);
		ClosedCaptioningController captions = Field<ClosedCaptioningController>(HUDController.Instance, "_closedCaptioning");
		GameHost.RunSeconds(0.2f);
		Assert.True(captions.gameObject.activeSelf);
		// With captions on, 0.2 seconds in, the path's narration caption shows while the first
		// Zoombini is in.
		Assert.Equal(DataManager.Instance.GetCaptionString("Transition1A"), Field<Text>(captions, "_textField").text);
		Assert.Equal(1, s.group.CountFilledSlots());

		// Half a second later the first puzzle is loaded at index 0 of the path, with one journey
		// visit counted.
		GameHost.RunSeconds(0.5f);
		AssertLoaded(Module.AllergicCliffs);
		UserData user = DataManager.Instance.CurrentUserData;
		Assert.Equal(0, user.currentIndexInPath);
		Assert.Equal(1, user.visitedModules.CountVisitsJourneyMode(Module.AllergicCliffs));
	}

	[Fact]
	public void WithSfxOffTheCliffSceneEndsAfterTenSeconds()
	{
		CliffScene s = CliffSceneWithParty(false);
		GameHost.RunSeconds(9.5f);
		AssertLoaded(Module.CliffScene);
		// With SFX off the scene still holds at 9.5 seconds, with more than three Zoombinis in,
		// and moves on by 10.5 seconds.
		Assert.True(s.group.CountFilledSlots() > 3);
		GameHost.RunSeconds(1f);
		AssertLoaded(Module.AllergicCliffs);
	}

	[Fact]
	public void AClickEndsTheCliffSceneOnce()
	{
		CliffSceneWithParty();
		CliffSceneController cliff = (CliffSceneController)MainController.Instance.ActiveModule;
		// The second click adds nothing: the first puzzle gets a single journey visit.
		cliff.OnClick();
		cliff.OnClick();
		GameHost.RunSeconds(1f);
		AssertLoaded(Module.AllergicCliffs);
		Assert.Equal(1, DataManager.Instance.CurrentUserData.visitedModules.CountVisitsJourneyMode(Module.AllergicCliffs));
	}
}
