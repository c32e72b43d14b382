/*
 * Drives the main map screen. It listens to the legend, the map locations and the options button,
 * stores the chosen puzzle mode and level in DataManager, and redraws the map to match.
 * UpdateButtonStates is the central redraw: for each puzzle, other location and path label it
 * decides whether it is shown, whether it can be clicked and which path image it uses. That choice
 * depends on journey or practice mode, visit history, path levels and the public beta flag. Input
 * handlers are ignored while the options, achievements or log panel is open, and mode, level and
 * puzzle choices are sent to the arcade log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapController : ModuleControllerBase
{
    [SerializeField] private MapLegendController _legend;
    private DataManager _dm;

    [SerializeField] private List<MapLocationController> _puzzles;
    [SerializeField] private List<MapLocationController> _otherModules;

    [SerializeField] private OptionsController _optionsPanel;
    [SerializeField] private OptionsController _optionsPanelPublicBeta;
    [SerializeField] private CreditsController _creditsPanel;
    [SerializeField]
    private List<PathLabel> _pathLabels;
    /// <summary>
    /// Pairs a map path id with its name label and the shadow object that is shown or hidden with
    /// it.
    /// </summary>
    [Serializable]
    public class PathLabel
    {
        public int id;
        public GameObject shadow;
        public Text label;
    }
    [SerializeField] private OptionsButtonController _optionsButton;
    [SerializeField] private Text _optionsButtonText;

    [SerializeField] private AchievementsPanel _achievementsPanel;

    [SerializeField] private LogPanelController _logPanel;

    // Use this for initialization
    void Start ()
    {
        // Subscriptions and panel setup happen only when CheckForMainScene returns true; _dm stays
        // unset otherwise.
        if(CheckForMainScene())
        {
            _legend.legendModeChanged += OnModeChanged;
            _legend.legendLevelChanged += OnLevelChanged;

            foreach(var puzzle in _puzzles)
            {
                puzzle.mapLocationClick += OnMapLocationSelected;
            }
            foreach(var other in _otherModules)
            {
                other.mapLocationClick += OnMapLocationSelected;
            }

            _optionsButton.optionsButtonClicked += OnOptionsButton;

            // UpdateButtonStates and the handlers read _dm, so it must be set before they run.
            _dm = DataManager.Instance;
            if (_dm != null)
            {
                UpdateButtonStates();
            }

            _optionsPanel.SetParent(this);
            _optionsPanel.languageChanged += OnLanguageChanged;
            _optionsPanel.levelsChanged += OnLevelsChanged;
            // All overlay panels start hidden. The handlers below ignore map input while the
            // options, achievements or log panel is visible.
            _optionsPanel.Hide();

            _optionsPanelPublicBeta.SetParent(this);
            _optionsPanelPublicBeta.Hide();

            _creditsPanel.Hide();
            _achievementsPanel.Hide();
            _logPanel.Hide();

            // Also calls UpdateButtonStates, so the map is drawn once at startup.
            UpdateScreenText();

        }
    }

    /// <summary>
    /// Unsubscribes from the same sources Start subscribed to, so no handlers of this destroyed
    /// object stay on the legend, the locations or the button.
    /// </summary>
    private void OnDestroy()
    {
        _legend.legendModeChanged -= OnModeChanged;
        _legend.legendLevelChanged -= OnLevelChanged;
        _optionsButton.optionsButtonClicked -= OnOptionsButton;

        foreach (var puzzle in _puzzles)
        {
            puzzle.mapLocationClick -= OnMapLocationSelected;
        }

        foreach (var other in _otherModules)
        {
            other.mapLocationClick -= OnMapLocationSelected;
        }

    }

    public void OnModeChanged(PuzzleMode newMode)
    {
        // Ignored while the options, achievements or log panel is open.
        if (!_optionsPanel.IsVisible() && !_achievementsPanel.IsVisible() && !_logPanel.IsVisible())
        {
            _dm.CurrentPuzzleMode = newMode;
            UpdateButtonStates();
            MainController.Instance.PlayUIClick();

            // The event starts as PRACTICE_MODE_ON and is switched to PRACTICE_MODE_OFF when
            // journey mode is chosen.
            ZMBLogData log = new ZMBLogData(ZMBLogEventType.PRACTICE_MODE_ON, null);
            if (newMode == PuzzleMode.JOURNEY)
            {
                log.eventType = ZMBLogEventType.PRACTICE_MODE_OFF;
            }

            MainController.Instance.DataArcadeLog(log);
        }
    }

    public void OnLevelChanged(int newLevel)
    {
        if (!_optionsPanel.IsVisible() && !_achievementsPanel.IsVisible() && !_logPanel.IsVisible())
        {
            _dm.CurrentPuzzleLevel = newLevel;
            UpdateButtonStates();
            MainController.Instance.PlayUIClick();

            ZMBLogData log = new ZMBLogData(ZMBLogEventType.SELECT_PUZZLE_LEVEL, null);
            // Records the highest unlocked path level with the selection.
            log.eventData["highestLevel"] = _dm.CurrentUserData.pathLevels.GetHighestLevelUnlocked().ToString();
            MainController.Instance.DataArcadeLog(log);
        }
    }

    public void OnMapLocationSelected(MapLocationController c)
    {
        // Also requires the location to be active, meaning its collider is enabled.
        if (!_optionsPanel.IsVisible() && c.IsActive && !_achievementsPanel.IsVisible() && !_logPanel.IsVisible())
        {
            MainController.Instance.PlayUI_SFX("MapPlace");
            MainController.Instance.LoadModule(c.CorrespondingModule);

            // Only locations in the puzzle list are logged as puzzle selections; other modules
            // load without a log entry.
            if (_puzzles.IndexOf(c) > -1)
            {
                ZMBLogData log = new ZMBLogData(ZMBLogEventType.SELECT_PUZZLE, null);
                MainController.Instance.DataArcadeLog(log);
            }
        }
    }

    /// <summary>
    /// Redraws every map location, the legend and the path labels from the current mode, level and
    /// user data; call it whenever any of these change.
    /// </summary>
    public void UpdateButtonStates()
    {
        PuzzleMode mode = DataManager.Instance.CurrentPuzzleMode;
        foreach (MapLocationController puzzle in _puzzles)
        {
            MapPaths.MapPath pathForPuzzle = _dm.mapPaths.GetPathContainingPuzzle(puzzle.CorrespondingModule);
            // In public beta, puzzles on any path other than id 0 are hidden in every mode.
            if(_dm.IsPublicBeta && pathForPuzzle.id != 0)
            {
                puzzle.gameObject.SetActive(false);
            }
            else if (mode == PuzzleMode.JOURNEY)
            {
                // Journey mode shows only visited puzzles, and shows them inactive and unclickable
                // at their own path's level. Practice mode, below, shows every puzzle clickable at
                // the chosen practice level.
                if(_dm.CurrentUserData.visitedModules.GetModuleVisitedInJourneyMode(puzzle.CorrespondingModule))
                {
                    puzzle.gameObject.SetActive(true);
                    int pathLevel = _dm.CurrentUserData.pathLevels.GetLevelForPath(pathForPuzzle.id);
                    puzzle.SetPathLevel(pathLevel);
                    puzzle.SetDisplayMode(MapLocationDisplayMode.INACTIVE);
                    puzzle.IsActive = false;
                }
                else
                {
                    puzzle.gameObject.SetActive(false);
                }
            }
            else
            {
                puzzle.gameObject.SetActive(true);
                puzzle.IsActive = true;
                puzzle.SetDisplayMode(MapLocationDisplayMode.ACTIVE);
                puzzle.SetPathLevel(_dm.CurrentPuzzleLevel);
            }
        }

        foreach (MapLocationController other in _otherModules)
        {
            // Only the first path ending at this module decides whether public beta hides it.
            List<MapPaths.MapPath> pathsEndingAtModule = _dm.mapPaths.GetPathsEndingAtModule(other.CorrespondingModule);
            MapPaths.MapPath pathContainingModule = null;
            if (pathsEndingAtModule.Count > 0)
            {
                pathContainingModule = pathsEndingAtModule[0];
            }

            if(_dm.IsPublicBeta && pathContainingModule != null && pathContainingModule.id != 0)
            {
                other.gameObject.SetActive(false);
                other.HideBanner();
            }
            else if (mode == PuzzleMode.JOURNEY)
            {
                // Zoombini Isle is shown in journey mode even if it was never visited.
                if(_dm.CurrentUserData.visitedModules.GetModuleVisitedInJourneyMode(other.CorrespondingModule) || other.CorrespondingModule == Module.ZoombiniIsle)
                {
                    other.gameObject.SetActive(true);

                    foreach(var path in pathsEndingAtModule)
                    {
                        int pathLevel = _dm.CurrentUserData.pathLevels.GetLevelForPath(path.id);
                        // A path still at level 0 that has never been completed gets -1, which
                        // matches no image index in SetPathLevel and hides all of that path's
                        // images. For example, level 0 on a completed path shows image 0.
                        if (pathLevel == 0 && !_dm.CurrentUserData.pathLevels.GetPathCompleted(path.id))
                        {
                            pathLevel = -1;
                        }
                        // At Shade Tree, path 1 drives the alternate image set and every other
                        // path writes the primary set. When several paths end at one module, the
                        // last one in the list decides what each set shows.
                        if (other.CorrespondingModule == Module.ShadeTree)
                        {
                            if (path.id == 1)
                            {
                                other.SetPathLevel(pathLevel, true);
                            }
                            else
                            {
                                other.SetPathLevel(pathLevel);
                            }
                        }
                        else
                        {
                            other.SetPathLevel(pathLevel);
                        }
                    }

                    other.SetDisplayMode(MapLocationDisplayMode.ACTIVE);
                    // In journey mode the banner shows the count from CountZoombinisAtSite for
                    // this module.
                    other.ShowBannerWithCount(_dm.CurrentUserData.CountZoombinisAtSite(other.CorrespondingModule));
                    other.IsActive = true;
                }
                else
                {
                    other.gameObject.SetActive(false);
                    other.HideBanner();
                }
            }
            else
            {
                // Practice mode shows the other modules but makes them unclickable, the reverse of
                // how it treats the puzzles.
                other.gameObject.SetActive(true);
                other.HideBanner();
                other.SetDisplayMode(MapLocationDisplayMode.INACTIVE);
                other.IsActive = false;
                other.SetPathLevel(_dm.CurrentPuzzleLevel);
                if(other.CorrespondingModule == Module.ShadeTree)
                {
                    // Other mode path should be different for Shade Tree
                    other.SetPathLevel(_dm.CurrentPuzzleLevel);
                    other.SetPathLevel(_dm.CurrentPuzzleLevel, true);
                }
            }
        }

        // The legend is redrawn with the user's language so its sprite and text match.
        if (mode == PuzzleMode.JOURNEY)
        {
            _legend.SetToJourneyMode(_dm.CurrentUserData.language);
        }
        else
        {
            _legend.SetToPracticeMode(_dm.CurrentPuzzleLevel, _dm.CurrentUserData.language);
        }

        foreach(var label in _pathLabels)
        {
            int id = label.id;
            // Public beta hides every label except the one for path 0.
            if(_dm.IsPublicBeta && id > 0)
            {
                label.label.gameObject.SetActive(false);
                label.shadow.SetActive(false);
            }
            else
            {
                MapPaths.MapPath p = _dm.mapPaths.GetPathByID(id);
                // A path's label appears once the first puzzle on it has been visited in journey
                // mode, and always in practice mode.
                Module m = p.puzzles[0];
                if (_dm.CurrentUserData.visitedModules.GetModuleVisitedInJourneyMode(m) || mode == PuzzleMode.PRACTICE)
                {
                    label.label.gameObject.SetActive(true);
                    // Text comes from the localized game strings, upper-cased.
                    label.label.text = _dm.GetGameString(p.displayName).ToUpper();
                    label.shadow.SetActive(true);
                }
                else 
                {
                    label.label.gameObject.SetActive(false);
                    label.shadow.SetActive(false);
                }
            }
        }
        
    }

    public void UpdateScreenText()
    {
        _optionsPanel.UpdateScreenText();

        UpdateButtonStates(); // Necessary to update path names

        _optionsButtonText.text = _dm.GetGameString("Options_Title").ToUpper();
    }

    private void OnLanguageChanged()
    {
        UpdateScreenText();
    }

    public void OnOptionsButton()
    {
        // The options panel opens only while the achievements panel is closed, but the click sound
        // plays either way. Public beta builds open their own options panel.
        if (!_achievementsPanel.IsVisible())
        {
            if (_dm.IsPublicBeta)
            {
                _optionsPanelPublicBeta.Show();
            }
            else
            {
                _optionsPanel.Show();
            }
        }
        MainController.Instance.PlayUIClick();
    }

    /// <summary>
    /// Increments the journey-mode visit count of every map location. The map is not redrawn here,
    /// so the change shows after the next UpdateButtonStates call.
    /// </summary>
    public void CheatVisitAll()
    {
        foreach(var puzzle in _puzzles)
        {
            _dm.CurrentUserData.visitedModules.IncrementModuleVisitCount(puzzle.CorrespondingModule, 0, PuzzleMode.JOURNEY);
        }

        foreach(var other in _otherModules)
        {
            _dm.CurrentUserData.visitedModules.IncrementModuleVisitCount(other.CorrespondingModule, 0, PuzzleMode.JOURNEY);
        }
    }

    /// <summary>
    /// Raised by the options panel; redraws the map so level changes show at once.
    /// </summary>
    private void OnLevelsChanged()
    {
        UpdateButtonStates();
    }

    public void OnCredits()
    {
        _creditsPanel.Show();
        MainController.Instance.PlayUIClick();
    }

    public void OnAchievementsButton()
    {
        MainController.Instance.PlayUIClick();
        _achievementsPanel.Show();
    }

    public void OnLogButton()
    {
        _logPanel.Show();
    }
}
