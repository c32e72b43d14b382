/*
 * Builds the Map scene's object tree in code and hands each piece to the game's controllers by
 * assigning their private fields by name through SceneFields.Set, with buttons and toggles bound
 * to the same handlers the scene uses. Register hooks Build into GameBoot so it runs on every load
 * of the Map module. Build goes through the legend, the map places, the path labels, the options
 * button and then the canvas panels, using the New* helpers to make repeated parts. The
 * MapController is created first because the helpers bind its handlers and record places.
 * ClickLanguage and ClickLogType let tests click toggles that have no value-changed listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The Map scene as its scene file holds it: MapController with the legend, one place per puzzle and camp, the path labels,
// the options button, the options panels (with their developer options), credits, achievements and the log panel, their
// controls wired as in the Inspector. Register() makes the game build it whenever it loads the Map; Last is the latest one.
public class MapScene
{
	/// <summary>
	/// Replaced each time the Map module is built, so it always refers to the most recent build.
	/// </summary>
	public static MapScene Last;

	/// <summary>
	/// This order becomes the order of the map's _puzzles list, and each module's ToString names
	/// its child object.
	/// </summary>
	public static readonly Module[] Puzzles = { Module.AllergicCliffs, Module.StoneColdCaves, Module.PizzaPass, Module.Ferryboat, Module.Toads, Module.StoneRise, Module.Fleens, Module.HotelDimensia, Module.MudballWall, Module.LionsLair, Module.MirrorMachine, Module.BubblewonderAbyss };
	/// <summary>
	/// Camps are built with isCamp true, so each one also gets a banner and a count text.
	/// </summary>
	public static readonly Module[] Camps = { Module.ZoombiniIsle, Module.ShelterRock, Module.ShadeTree, Module.Zoombiniville };

	public MapController map;
	public MapLegendController legend;
	public LegendButton journeyButton;
	public LegendButton practiceButton;
	/// <summary>
	/// Built in the same loop as levelIndicators, so entry i of each list belongs to level i, and
	/// both lists hold four entries.
	/// </summary>
	public List<LegendButton> levelButtons = new List<LegendButton>();
	public List<GameObject> levelIndicators = new List<GameObject>();
	/// <summary>
	/// Filled by NewPlace and keyed by module. Puzzles and Camps list 16 distinct modules, so it
	/// holds 16 entries after Build.
	/// </summary>
	public Dictionary<Module, MapLocationController> places = new Dictionary<Module, MapLocationController>();
	public List<MapController.PathLabel> pathLabels = new List<MapController.PathLabel>();
	public OptionsButtonController optionsButton;
	public Text optionsButtonText;
	public OptionsPanel options;
	public OptionsPanel optionsPublicBeta;
	public CreditsController credits;
	public GameObject creditsContainer;
	public Button creditsClose;
	public AchievementsPanel achievements;
	public GameObject achievementsList;
	public Text achievementsNone;
	public Button achievementsButton;
	public Button achievementsDismiss;
	public LogPanelController logPanel;
	public Text logField;
	public Toggle logToggle;
	public Toggle errorToggle;
	public Button logClear;
	public Button logDismiss;

	/// <summary>
	/// Holds the controls of one options panel. Build makes two of them, the standard panel and the
	/// public beta panel, and each has its own OptionsController.
	/// </summary>
	public class OptionsPanel
	{
		public OptionsController controller;
		public Text title;
		public Button user, credits, dismiss;
		public Toggle sfx, music, english, spanish, captions, debug;
		public GameObject developer;
		public Button reset, print, visitAll, addShelterRock, addShadeTree, addZoombiniville, showLog;
		public List<Button> pathLevel = new List<Button>();
		public List<Text> levelIndicators = new List<Text>();

		// The language toggles answer a click through their event trigger, which hands the clicked toggle to OnLanguageToggle.
		public void ClickLanguage(Toggle t)
		{
			// UiClicks.Click returns false and leaves isOn unchanged when the toggle is hidden or
			// not interactable, and then the controller is not told.
			if (UiClicks.Click(t))
			{
				// The event names the clicked toggle's object so that OnLanguageToggle can tell
				// whether English or Spanish was chosen.
				controller.OnLanguageToggle(new BaseEventData() { selectedObject = t.gameObject });
			}
		}
	}

	public static void Register()
	{
		// The delegate runs on every Map load, so each load makes a fresh MapScene and a fresh
		// object tree.
		GameBoot.RegisterModule(Module.Map, delegate() { Last = new MapScene(); Last.Build(); });
	}

	// The log panel's type toggles answer a click through their event trigger, as the language toggles do.
	public void ClickLogType(Toggle t)
	{
		// The Log and Error toggles are made with no value-changed listener, so this call is the
		// only way the log panel hears about a click.
		if (UiClicks.Click(t))
		{
			logPanel.OnLogTypeToggle(new BaseEventData() { selectedObject = t.gameObject });
		}
	}

	void Build()
	{
		GameObject root = new GameObject("Map");
		// Must come before the helpers run: NewOptions binds map.OnCredits and NewPlace writes
		// into places.
		map = root.AddComponent<MapController>();

		GameObject legendObject = GameHost.Child(root, "Legend");
		GameHost.Child(legendObject, "Container").AddComponent<SpriteRenderer>();
		for (int i = 0; i < 4; i++)
		{
			levelIndicators.Add(GameHost.Child(legendObject, "LevelIndicator" + i));
			// Each level button gets its loop index 0..3 as _buttonIndex.
			levelButtons.Add(NewLegendButton(legendObject, "Level" + i, i));
		}
		// The mode buttons take indexes 0 and 1 of their own, which overlap the first two level
		// button indexes.
		journeyButton = NewLegendButton(legendObject, "Journey", 0);
		practiceButton = NewLegendButton(legendObject, "Practice", 1);
		// Added after its child objects exist so the fields set below can point at them.
		legend = legendObject.AddComponent<MapLegendController>();
		SceneFields.Set(legend, "_levelIndicators", levelIndicators);
		SceneFields.Set(legend, "_levelButtons", levelButtons);
		SceneFields.Set(legend, "_journeyModeButton", journeyButton);
		SceneFields.Set(legend, "_practiceModeButton", practiceButton);
		SceneFields.Set(legend, "_legendText_en", GameHost.Child(legendObject, "LegendText_en"));
		SceneFields.Set(legend, "_legendText_es", GameHost.Child(legendObject, "LegendText_es"));
		SceneFields.Set(map, "_legend", legend);

		List<MapLocationController> puzzles = new List<MapLocationController>();
		foreach (Module m in Puzzles)
		{
			puzzles.Add(NewPlace(root, m, false));
		}
		List<MapLocationController> others = new List<MapLocationController>();
		foreach (Module m in Camps)
		{
			others.Add(NewPlace(root, m, true));
		}
		// Puzzles go to _puzzles and camps go to _otherModules, both lists in their array order.
		SceneFields.Set(map, "_puzzles", puzzles);
		SceneFields.Set(map, "_otherModules", others);

		for (int i = 0; i < 4; i++)
		{
			// Each of the four labels gets id 0..3, a shadow object and a Text named PathShadowN
			// and PathLabelN.
			MapController.PathLabel label = new MapController.PathLabel();
			label.id = i;
			label.shadow = GameHost.Child(root, "PathShadow" + i);
			label.label = GameHost.NewText(root, "PathLabel" + i);
			pathLabels.Add(label);
		}
		SceneFields.Set(map, "_pathLabels", pathLabels);

		GameObject optionsButtonObject = GameHost.Child(root, "OptionsButton");
		// Without a Collider2D, UiClicks.Tap would return false for this button.
		optionsButtonObject.AddComponent<PolygonCollider2D>();
		optionsButton = optionsButtonObject.AddComponent<OptionsButtonController>();
		SceneFields.Set(optionsButton, "_activeState", GameHost.Child(optionsButtonObject, "ActiveState"));
		optionsButtonText = GameHost.NewText(optionsButtonObject, "Text");
		SceneFields.Set(map, "_optionsButton", optionsButton);
		SceneFields.Set(map, "_optionsButtonText", optionsButtonText);

		GameObject canvas = GameHost.Child(root, "Canvas");
		canvas.AddComponent<Canvas>();
		// Both panels are children of the same canvas. The map receives only their controllers,
		// and the OptionsPanel records stay here for tests.
		options = NewOptions(canvas, "OptionsPanel");
		optionsPublicBeta = NewOptions(canvas, "OptionsPanelPublicBeta");
		SceneFields.Set(map, "_optionsPanel", options.controller);
		SceneFields.Set(map, "_optionsPanelPublicBeta", optionsPublicBeta.controller);

		GameObject creditsObject = GameHost.Child(canvas, "CreditsPanel");
		credits = creditsObject.AddComponent<CreditsController>();
		creditsContainer = GameHost.Child(creditsObject, "TextContainer");
		creditsContainer.transform.position = new Vector3(0f, -1700f, 0f);
		SceneFields.Set(credits, "_textContainer", creditsContainer);
		creditsClose = GameHost.NewButton(creditsObject, "Close", credits.OnCloseButton);
		SceneFields.Set(map, "_creditsPanel", credits);

		GameObject achievementsObject = GameHost.Child(canvas, "AchievementsPanel");
		achievements = achievementsObject.AddComponent<AchievementsPanel>();
		achievementsList = GameHost.Child(achievementsObject, "ScrollContainer");
		achievementsList.AddComponent<RectTransform>();
		// The RectTransform is added before the layout group, and the group stacks achievement
		// entries 120 units apart.
		achievementsList.AddComponent<VerticalLayoutGroup>().spacing = 120f;
		SceneFields.Set(achievements, "_scrollContainer", achievementsList);
		SceneFields.Set(achievements, "_title", GameHost.NewText(achievementsObject, "Title"));
		achievementsNone = GameHost.NewText(achievementsObject, "NoAchievements");
		SceneFields.Set(achievements, "_noAchievements", achievementsNone);
		achievementsDismiss = GameHost.NewButton(achievementsObject, "Dismiss", achievements.OnDismiss);
		SceneFields.Set(map, "_achievementsPanel", achievements);
		achievementsButton = GameHost.NewButton(canvas, "AchievementsButton", map.OnAchievementsButton);

		GameObject logObject = GameHost.Child(canvas, "LogPanel");
		logPanel = logObject.AddComponent<LogPanelController>();
		logField = GameHost.NewText(logObject, "LogField");
		GameObject logTypes = GameHost.Child(logObject, "LogTypes");
		ToggleGroup logGroup = logTypes.AddComponent<ToggleGroup>();
		// The Log and Error toggles share one ToggleGroup. Log starts on, so Log is the selected
		// type when the panel opens.
		logToggle = NewToggle(logTypes, "Log", null);
		logToggle.group = logGroup;
		logToggle.isOn = true;
		errorToggle = NewToggle(logTypes, "Error", null);
		errorToggle.group = logGroup;
		SceneFields.Set(logPanel, "_logField", logField);
		SceneFields.Set(logPanel, "_logToggle", logToggle);
		SceneFields.Set(logPanel, "_errorToggle", errorToggle);
		logClear = GameHost.NewButton(logObject, "Clear", logPanel.OnClear);
		logDismiss = GameHost.NewButton(logObject, "Dismiss", logPanel.OnDismiss);
		SceneFields.Set(map, "_logPanel", logPanel);
	}

	/// <summary>
	/// Builds one options panel under parent. The change-user, dismiss and developer buttons go to
	/// the panel's own controller c, while the credits button goes to the map.
	/// </summary>
	OptionsPanel NewOptions(GameObject parent, string name)
	{
		OptionsPanel p = new OptionsPanel();
		GameObject go = GameHost.Child(parent, name);
		OptionsController c = go.AddComponent<OptionsController>();
		p.controller = c;
		p.title = GameHost.NewText(go, "Title");
		p.user = GameHost.NewButton(go, "ChangeUser", c.OnChangeUser);
		p.credits = GameHost.NewButton(go, "Credits", map.OnCredits);
		p.dismiss = GameHost.NewButton(go, "Dismiss", c.OnDismiss);
		SceneFields.Set(c, "_titleText", p.title);
		SceneFields.Set(c, "_userButton", p.user);
		SceneFields.Set(c, "_creditsButtons", p.credits);

		GameObject audio = GameHost.Child(go, "AudioElements");
		p.sfx = NewToggle(audio, "SFX", c.OnSFXToggle);
		p.music = NewToggle(audio, "Music", c.OnMusicToggle);
		SceneFields.Set(c, "_audioElements", audio);
		SceneFields.Set(c, "_sfxToggle", p.sfx);
		SceneFields.Set(c, "_musicToggle", p.music);

		GameObject language = GameHost.Child(go, "LanguageElements");
		ToggleGroup languages = language.AddComponent<ToggleGroup>();
		// The language toggles get no listener. Tests click them through ClickLanguage, and they
		// share a group so only one language is on at a time.
		p.english = NewToggle(language, "English", null);
		p.english.group = languages;
		p.spanish = NewToggle(language, "Spanish", null);
		p.spanish.group = languages;
		p.captions = NewToggle(language, "Captions", c.OnCaptionsToggle);
		SceneFields.Set(c, "_languageElements", language);
		SceneFields.Set(c, "_englishToggle", p.english);
		SceneFields.Set(c, "_spanishToggle", p.spanish);
		SceneFields.Set(c, "_captionsToggle", p.captions);

		p.developer = GameHost.Child(go, "DeveloperElements");
		p.debug = NewToggle(p.developer, "Debug", c.OnDebugToggle);
		p.reset = GameHost.NewButton(p.developer, "ResetUserData", c.OnResetUserDataTapped);
		p.print = GameHost.NewButton(p.developer, "PrintUserData", c.OnPrintUserDataTapped);
		p.visitAll = GameHost.NewButton(p.developer, "VisitAll", c.VisitAll);
		p.addShelterRock = GameHost.NewButton(p.developer, "AddSixteenShelterRock", c.AddSixeenShelterRock);
		p.addShadeTree = GameHost.NewButton(p.developer, "AddSixteenShadeTree", c.AddSixteenShadeTree);
		p.addZoombiniville = GameHost.NewButton(p.developer, "AddSixteenZoombiniville", c.AddSixteenZoombiniville);
		p.showLog = GameHost.NewButton(p.developer, "ShowLog", c.ShowLog);
		for (int i = 0; i < 4; i++)
		{
			// The copy is needed because a for-loop variable is shared by all iterations. Without
			// it, all four delegates would read i after the loop ends and call ChangePathLevel(4).
			int path = i;
			p.pathLevel.Add(GameHost.NewButton(p.developer, "PathLevel" + i, delegate() { c.ChangePathLevel(path); }));
			p.levelIndicators.Add(GameHost.NewText(p.developer, "LevelIndicator" + i));
		}
		SceneFields.Set(c, "_developerElements", p.developer);
		SceneFields.Set(c, "_debugToggle", p.debug);
		// The controller receives the indicator texts as an array, and the path level buttons stay
		// in p.pathLevel.
		SceneFields.Set(c, "_levelIndicators", p.levelIndicators.ToArray());
		return p;
	}

	/// <summary>
	/// Builds one clickable map place for module m, with inactive, active and glow images and four
	/// path images, and records it in places.
	/// </summary>
	MapLocationController NewPlace(GameObject parent, Module m, bool isCamp)
	{
		GameObject go = GameHost.Child(parent, m.ToString());
		go.AddComponent<PolygonCollider2D>();
		MapLocationController place = go.AddComponent<MapLocationController>();
		SceneFields.Set(place, "_correspondingModule", m);
		SceneFields.Set(place, "_inactiveImage", GameHost.Child(go, "Inactive"));
		SceneFields.Set(place, "_activeImage", GameHost.Child(go, "Active"));
		SceneFields.Set(place, "_activeGlowImage", GameHost.Child(go, "ActiveGlow"));
		SceneFields.Set(place, "_downGlow", GameHost.Child(go, "DownGlow"));
		List<GameObject> paths = new List<GameObject>();
		List<GameObject> altPaths = new List<GameObject>();
		for (int i = 0; i < 4; i++)
		{
			paths.Add(GameHost.Child(go, "PathL" + i));
			// Only ShadeTree gets AltPathL0..3. Every other place receives an empty _altPathImages
			// list, not a null one.
			if (m == Module.ShadeTree)
			{
				altPaths.Add(GameHost.Child(go, "AltPathL" + i));
			}
		}
		SceneFields.Set(place, "_pathImages", paths);
		SceneFields.Set(place, "_altPathImages", altPaths);
		if (isCamp)
		{
			// Camps additionally get a Banner object and a Count object that carries both a Text
			// and a MeshRenderer.
			SceneFields.Set(place, "_bannerImage", GameHost.Child(go, "Banner"));
			GameObject count = GameHost.Child(go, "Count");
			count.AddComponent<Text>();
			count.AddComponent<MeshRenderer>();
			SceneFields.Set(place, "_countText", count);
		}
		// Uses the indexer, so a module built twice would replace its earlier entry instead of
		// throwing.
		places[m] = place;
		return place;
	}

	/// <summary>
	/// The SpriteRenderer and PolygonCollider2D let UiClicks.Tap reach the button. index becomes
	/// its _buttonIndex.
	/// </summary>
	static LegendButton NewLegendButton(GameObject parent, string name, int index)
	{
		GameObject go = GameHost.Child(parent, name);
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<PolygonCollider2D>();
		LegendButton b = go.AddComponent<LegendButton>();
		SceneFields.Set(b, "_buttonIndex", index);
		return b;
	}

	static Toggle NewToggle(GameObject parent, string name, UnityAction<bool> onValueChanged)
	{
		// Every toggle gets a Label text child.
		GameObject go = GameHost.Child(parent, name);
		Toggle t = go.AddComponent<Toggle>();
		GameHost.NewText(go, "Label");
		// A null listener leaves onValueChanged with no handler, as for the language and log type
		// toggles.
		if (onValueChanged != null)
		{
			t.onValueChanged.AddListener(onValueChanged);
		}
		return t;
	}
}
