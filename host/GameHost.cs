/*
 * Assembles the splash and main scenes in code. Each builder creates GameObjects, adds components
 * and fills their private fields by name through SceneFields.Set, so every name string must match
 * a field on the target component. Boot registers both builders with Application under the
 * scene-name constants, then loads the splash scene. BuildMainScene wires the controllers, audio,
 * Data Arcade session and widget, and loading screen, and builds the HUD and its panels through
 * BuildHUD and BuildUserManagement. Child, NewText and NewButton are the shared building blocks,
 * and RunFrames and RunSeconds step EngineLoop with a fixed time step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameHost
{
	public const string SPLASH_SCENE = "Splash";
	public const string MAIN_SCENE = "MainScene";
	/// <summary>
	/// One frame of 1/30 s, about 33 ms. It is the default step for RunFrames and RunSeconds and
	/// the pacing target in Program.Main.
	/// </summary>
	public const float FRAME_TIME = 1f / 30f;

	// The Data Arcade settings that the scene gives DASession: the environment, or the local replacement server's defaults (README).
	public static int DataArcadeGameId = int.Parse(Setting("ZOOMBINIS_DA_GAME_ID", "42"));
	/// <summary>
	/// All three values are read once, when GameHost is first used, so environment changes made
	/// after that have no effect.
	/// </summary>
	public static string DataArcadeKey = Setting("ZOOMBINIS_DA_KEY", "0123456789abcdef");
	public static string DataArcadeApiPath = Setting("ZOOMBINIS_DA_API", "http://127.0.0.1:8080/");

	/// <summary>
	/// An unset or empty variable yields the fallback. A ZOOMBINIS_DA_GAME_ID that is not an
	/// integer makes int.Parse throw while GameHost is being initialized.
	/// </summary>
	static string Setting(string name, string fallback)
	{
		string value = System.Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? fallback : value;
	}

	public static void Boot()
	{
		// Both builders are registered before any scene loads, so a later load of "MainScene", for
		// example from ModuleControllerBase.CheckForMainScene, also finds its builder.
		Application.RegisterScene(SPLASH_SCENE, BuildSplash);
		Application.RegisterScene(MAIN_SCENE, BuildMainScene);
		Application.LoadLevel(SPLASH_SCENE);
	}

	public static void RunFrames(int count, float deltaTime = FRAME_TIME)
	{
		EngineLoop.RunFrames(count, deltaTime);
	}

	public static void RunSeconds(float seconds, float deltaTime = FRAME_TIME)
	{
		// The frame count rounds up, so the simulated time is at least what was asked: 0.6 s at a
		// 0.25 s step gives 2.4, rounded to 3 frames, or 0.75 s. Zero seconds runs zero frames.
		EngineLoop.RunFrames(Mathf.CeilToInt(seconds / deltaTime), deltaTime);
	}

	static void BuildSplash()
	{
		GameObject root = new GameObject("Splash");
		GameObject splash1 = Child(root, "Splash1");
		splash1.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Splash/Splash1");
		// SplashController receives its single sprite child through the private _splash1 field.
		SceneFields.Set(root.AddComponent<SplashController>(), "_splash1", splash1);
	}

	static void BuildMainScene()
	{
		GameObject root = new GameObject("MainScene");
		MainController main = root.AddComponent<MainController>();
		DataManager dm = root.AddComponent<DataManager>();
		// ModuleLookup goes into a private field, while mapPaths, MAX_ZOOMBINIS and
		// ShowDebugContent are public and set directly.
		SceneFields.Set(dm, "_moduleLookup", Resources.Load<ModuleLookup>("Main/ModuleLookup"));
		dm.mapPaths = Resources.Load<MapPaths>("Main/MapPaths");
		dm.MAX_ZOOMBINIS = 625;
		dm.ShowDebugContent = false;
		root.AddComponent<LogOutput>();
		root.AddComponent<CelebrationController>();
		PartMap parts = root.AddComponent<PartMap>();
		// Each part name loads five sprites numbered 0 to 4, for example "Creator/Parts/hair0" to
		// "Creator/Parts/hair4", and stores the array in the PartMap field named exactly after the
		// part.
		foreach (string part in new string[] { "hair", "eyes", "nose", "feet" })
		{
			Sprite[] sprites = new Sprite[5];
			for (int i = 0; i < sprites.Length; i++)
			{
				sprites[i] = Resources.Load<Sprite>("Creator/Parts/" + part + i);
			}
			SceneFields.Set(parts, part, sprites);
		}

		Camera camera = Child(root, "ModuleCamera").AddComponent<Camera>();
		GameObject music = Child(root, "Music");
		// The AudioSource is added before MusicController, whose Awake looks it up with
		// GetComponent. SFX follows the same order for SoundManager.
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicController>();
		GameObject sfx = Child(root, "SFX");
		sfx.AddComponent<AudioSource>();
		sfx.AddComponent<SoundManager>();

		GameObject dataArcade = Child(root, "DataArcade");
		DASession session = dataArcade.AddComponent<DASession>();
		// The session's game id, key and API path come from the environment-backed statics above.
		SceneFields.Set(session, "_game_id", DataArcadeGameId);
		SceneFields.Set(session, "_private_key", DataArcadeKey);
		SceneFields.Set(session, "_API_path", DataArcadeApiPath);
		GameObject widgetObject = Child(dataArcade, "DAUIWidget");
		DAUIWidget widget = widgetObject.AddComponent<DAUIWidget>();
		GameObject errorPanel = Child(widgetObject, "ErrorPanel");
		// Retry and Abort live under the error panel and call the widget. LogOut sits directly on
		// the widget object.
		NewButton(errorPanel, "Retry", widget.ErrorRetry);
		NewButton(errorPanel, "Abort", widget.ErrorAbort);
		NewButton(widgetObject, "LogOut", widget.OnButtonClick);
		SceneFields.Set(widget, "_nameField", NewText(widgetObject, "Name"));
		SceneFields.Set(widget, "_errorPanel", errorPanel);
		// DASession gets the widget last, after the widget's name field and error panel are
		// assigned.
		SceneFields.Set(session, "_dataArcadeWidget", widget);

		BuildHUD(root);

		// Text is added before DebugText and VersionNumber on the same object, so a Text is
		// already present when each is added.
		Child(root, "DebugText").AddComponent<Text>().gameObject.AddComponent<DebugText>();
		Child(root, "VersionNumber").AddComponent<Text>().gameObject.AddComponent<VersionNumber>();
		GameObject loading = Child(root, "LoadingScreen");
		List<Image> images = new List<Image>();
		// Four images, LoadingImage0 to LoadingImage3, each take their sprite from
		// Resources/Loading. The list keeps that order for LoadingScreen._images.
		for (int i = 0; i < 4; i++)
		{
			Image image = Child(loading, "LoadingImage" + i).AddComponent<Image>();
			image.sprite = Resources.Load<Sprite>("Loading/LoadingImage" + i);
			images.Add(image);
		}
		LoadingScreen loadingScreen = loading.AddComponent<LoadingScreen>();
		SceneFields.Set(loadingScreen, "_images", images);
		// MainController gets its camera and loading screen only at the end, once both exist.
		SceneFields.Set(main, "_moduleCamera", camera);
		SceneFields.Set(main, "_loadingScreen", loadingScreen);
	}

	static void BuildHUD(GameObject root)
	{
		GameObject hudObject = Child(root, "HUD");
		hudObject.AddComponent<Canvas>();
		HUDController hud = hudObject.AddComponent<HUDController>();
		GameObject group = Child(hudObject, "Buttons DEFAULT");
		// There is a single button group, typed DEFAULT, and HUDController._buttonGroups receives
		// a list holding only that group.
		HUDButtonGroup buttons = group.AddComponent<HUDButtonGroup>();
		buttons.type = HUD_TYPE.DEFAULT;
		// The group stores each button's GameObject rather than the Button, and each click goes to
		// the matching HUDController handler.
		SceneFields.Set(buttons, "_helpButton", NewButton(group, "Help", hud.OnHelp).gameObject);
		SceneFields.Set(buttons, "_mapButton", NewButton(group, "Map", hud.OnMap).gameObject);
		SceneFields.Set(buttons, "_arrowButton", NewButton(group, "Arrow", hud.OnArrow).gameObject);
		SceneFields.Set(buttons, "_skipButton", NewButton(group, "Skip", hud.OnSkip).gameObject);
		SceneFields.Set(hud, "_buttonGroups", new List<HUDButtonGroup>() { buttons });
		GameObject zoombiniName = Child(hudObject, "ActiveZoombiniName");
		// The name display is an Image on the holder object, with a separate Text child named
		// "Text".
		NewText(zoombiniName, "Text");
		SceneFields.Set(hud, "_activeZoombiniName", zoombiniName.AddComponent<Image>());
		GameObject popupObject = Child(hudObject, "AchievementPopup");
		SingleAchievementController achievement = popupObject.AddComponent<SingleAchievementController>();
		SceneFields.Set(achievement, "_nameField", NewText(popupObject, "Name"));
		SceneFields.Set(achievement, "_descriptionField", NewText(popupObject, "Description"));
		SceneFields.Set(hud, "_achievementPopup", popupObject.AddComponent<AchievementPopup>());
		// The popup is fully built and then deactivated, so it starts hidden.
		popupObject.SetActive(false);

		GameObject panels = Child(root, "HUD Panels");
		// The dialog box gets three buttons and the help box one. Both come from NewDialog, which
		// accepts HelpBoxController because it takes any DialogBoxController subtype.
		SceneFields.Set(hud, "_dialogBox", NewDialog<DialogBoxController>(panels, "DialogBox", 3));
		HelpBoxController help = NewDialog<HelpBoxController>(panels, "HelpBox", 1);
		SceneFields.Set(help, "_headerText", NewText(help.gameObject, "Header"));
		SceneFields.Set(help, "_levelText", NewText(help.gameObject, "Level"));
		SceneFields.Set(hud, "_helpBox", help);
		SceneFields.Set(hud, "_userManagement", BuildUserManagement(panels));
		GameObject captionObject = Child(panels, "ClosedCaptioning");
		// Closed captions get their own Canvas, separate from the HUD's.
		captionObject.AddComponent<Canvas>();
		ClosedCaptioningController captions = captionObject.AddComponent<ClosedCaptioningController>();
		SceneFields.Set(captions, "_textField", NewText(captionObject, "Text"));
		SceneFields.Set(hud, "_closedCaptioning", captions);
		SceneFields.Set(hud, "_dataArcadeContainer", Child(panels, "DataArcadeContainer").AddComponent<RectTransform>());
	}

	/// <summary>
	/// Builds the choose-game and new-game panels under one UserManagement object, then adds the
	/// controller and hands it both panels. HUDController stores the returned controller as
	/// _userManagement.
	/// </summary>
	static UserManagementController BuildUserManagement(GameObject parent)
	{
		GameObject users = Child(parent, "UserManagement");
		GameObject chooseObject = Child(users, "ChooseGamePanel");
		ChooseGamePanel choose = chooseObject.AddComponent<ChooseGamePanel>();
		GameObject names = Child(chooseObject, "ListOfNames");
		// A ToggleGroup lets the name entries act as one exclusive choice.
		names.AddComponent<ToggleGroup>();
		SceneFields.Set(choose, "_listOfNames", names);
		SetPanelTexts(choose, chooseObject);
		SetPanelButtons(choose, chooseObject, choose.OnCancelButton, choose.OnStartButton, choose.OnDeleteButton);
		NewButton(chooseObject, "ViewIntro", choose.OnViewIntroButton);

		GameObject newObject = Child(users, "NewGamePanel");
		NewGamePanel newGame = newObject.AddComponent<NewGamePanel>();
		SetPanelTexts(newGame, newObject);
		// New-game has no delete action, so its delete button and fields are still created but the
		// button has no click listener.
		SetPanelButtons(newGame, newObject, newGame.OnCancel, newGame.OnStart, null);
		NewButton(newObject, "ViewIntro", newGame.OnViewIntroButton);
		GameObject input = Child(newObject, "InputField");
		InputField field = input.AddComponent<InputField>();
		// Every edit of the input text is forwarded to NewGamePanel.OnValueChange.
		field.onValueChanged.AddListener(newGame.OnValueChange);
		SceneFields.Set(newGame, "_inputField", field);
		SceneFields.Set(newGame, "_placeholderTextField", NewText(input, "Placeholder"));

		UserManagementController controller = users.AddComponent<UserManagementController>();
		SceneFields.Set(controller, "_chooseGamePanel", choose);
		SceneFields.Set(controller, "_newGamePanel", newGame);
		return controller;
	}

	static void SetPanelTexts(MonoBehaviour panel, GameObject go)
	{
		SceneFields.Set(panel, "_titleText", NewText(go, "Title"));
		SceneFields.Set(panel, "_watchIntroText", NewText(go, "WatchIntro"));
	}

	/// <summary>
	/// The three arrays line up by index, and field names are derived from the button names:
	/// "cancel" fills _cancelButton and _cancelButtonText. The text comes from the "Text" child
	/// that NewButton always creates.
	/// </summary>
	static void SetPanelButtons(MonoBehaviour panel, GameObject go, UnityAction cancel, UnityAction start, UnityAction delete)
	{
		string[] names = { "cancel", "start", "delete" };
		UnityAction[] actions = { cancel, start, delete };
		for (int i = 0; i < names.Length; i++)
		{
			Button b = NewButton(go, names[i], actions[i]);
			SceneFields.Set(panel, "_" + names[i] + "Button", b);
			SceneFields.Set(panel, "_" + names[i] + "ButtonText", b.GetComponentInChildren<Text>());
		}
	}

	static T NewDialog<T>(GameObject parent, string name, int buttonCount) where T : DialogBoxController
	{
		GameObject go = Child(parent, name);
		T dialog = go.AddComponent<T>();
		List<Button> buttons = new List<Button>();
		// Buttons are named Button0 to Button(n-1) and are created without a direct action.
		for (int i = 0; i < buttonCount; i++)
		{
			Button b = NewButton(go, "Button" + i, null);
			// b is declared inside the loop, so each closure captures its own button. Each click
			// passes that button's GameObject as selectedObject in the event data.
			b.onClick.AddListener(delegate() { dialog.OnButtonClicked(new BaseEventData() { selectedObject = b.gameObject }); });
			buttons.Add(b);
		}
		SceneFields.Set(dialog, "_messageText", NewText(go, "Message"));
		SceneFields.Set(dialog, "_buttons", buttons);
		return dialog;
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		// With worldPositionStays false, the child's local position, rotation and scale stay as
		// they are instead of being adjusted to keep its world placement.
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	public static Text NewText(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<Text>();
	}

	public static Button NewButton(GameObject parent, string name, UnityAction onClick)
	{
		GameObject go = Child(parent, name);
		Button b = go.AddComponent<Button>();
		// Every button gets a child Text named "Text", which SetPanelButtons looks up afterwards.
		// A null action leaves the button without a listener.
		NewText(go, "Text");
		if (onClick != null)
		{
			b.onClick.AddListener(onClick);
		}
		return b;
	}
}
