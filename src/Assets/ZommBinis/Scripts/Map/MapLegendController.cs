/*
 * Map legend that switches between journey and practice layouts and turns clicks on its level and
 * mode buttons into events. Awake subscribes to every LegendButton. A level click is forwarded as
 * legendLevelChanged with the button's index, and a mode click as legendModeChanged. The legend
 * does not change its own layout on a click: a listener must call SetToJourneyMode or
 * SetToPracticeMode, as MapController does through UpdateButtonStates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MapLegendController : MonoBehaviour
{
    public delegate void LegendLevelChanged(int newLevel);
    public event LegendLevelChanged legendLevelChanged;

    public delegate void LegendModeChanged(PuzzleMode newMode);
    public event LegendModeChanged legendModeChanged;

    [SerializeField] private Sprite _journeySprite;
    [SerializeField] private Sprite _journeySprite_sp;
    [SerializeField] private Sprite _practiceSprite;
    [SerializeField] private Sprite _practiceSprite_sp;
    [SerializeField] private List<GameObject> _levelIndicators;
    private SpriteRenderer _container;

    [SerializeField] private List<LegendButton> _levelButtons;
    [SerializeField] private LegendButton _journeyModeButton;
    [SerializeField] private LegendButton _practiceModeButton;

    [SerializeField] private GameObject _legendText_en;
    [SerializeField] private GameObject _legendText_es;

    void Awake()
    {
        // The first SpriteRenderer found on this object or its children holds the legend
        // background.
        _container = gameObject.GetComponentInChildren<SpriteRenderer>();
        foreach (var levelButton in _levelButtons)
        {
            levelButton.legendButtonEvent += OnLevelButton;
        }

        _journeyModeButton.legendButtonEvent += OnModeButton;
        _practiceModeButton.legendButtonEvent += OnModeButton;
    }

    void Start()
    {

    }

    void OnDestroy()
    {
        foreach (var levelButton in _levelButtons)
        {
            levelButton.legendButtonEvent -= OnLevelButton;
        }

        _journeyModeButton.legendButtonEvent -= OnModeButton;
        _practiceModeButton.legendButtonEvent -= OnModeButton;
    }

    public void SetToJourneyMode(Language language = Language.ENGLISH)
    {
        // Only English and Spanish set a sprite. Any other language keeps the previous sprite and
        // hides both text objects.
        if (language == Language.ENGLISH)
        {
            _container.sprite = _journeySprite;
        }
        else if(language == Language.SPANISH)
        {
            _container.sprite = _journeySprite_sp;
        }

        _legendText_en.gameObject.SetActive((language == Language.ENGLISH));
        _legendText_es.gameObject.SetActive((language == Language.SPANISH));

        // The current mode's button is disabled so only the other mode can be chosen. Level
        // buttons and indicators are turned off because journey mode has no level choice.
        _journeyModeButton.IsActive = false;
        _practiceModeButton.IsActive = true;
        
        foreach(var levelButton in _levelButtons)
        {
            levelButton.IsActive = false;
        }

        foreach(GameObject obj in _levelIndicators)
        {
            obj.SetActive(false);
        }
    }

    public void SetToPracticeMode(int levelIndex, Language language = Language.ENGLISH)
    {
        if (language == Language.ENGLISH)
        {
            _container.sprite = _practiceSprite;
        }
        else if (language == Language.SPANISH)
        {
            _container.sprite = _practiceSprite_sp;
        }

        _legendText_en.gameObject.SetActive((language == Language.ENGLISH));
        _legendText_es.gameObject.SetActive((language == Language.SPANISH));

        _practiceModeButton.IsActive = false;
        _journeyModeButton.IsActive = true;

        int i = 0;
        foreach(var levelButton in _levelButtons)
        {
            // Every level button except the current one is clickable. For example, levelIndex 1
            // disables button 1 only, and only indicator 1 is shown below.
            levelButton.IsActive = (i == levelIndex) ? false : true;
            i++;
        }

        i = 0;
        foreach(GameObject obj in _levelIndicators)
        {
            obj.SetActive(i == levelIndex);
            i++;
        }
    }

    public void OnLevelButton(int levelIndex)
    {
        // Nothing is raised when no one has subscribed.
        if(legendLevelChanged != null)
        {
            legendLevelChanged(levelIndex);
        }
    }

    public void OnModeButton(int modeIndex)
    {
        if (legendModeChanged != null)
        {
            PuzzleMode mode;
            // Button index 0 means journey mode; any other index means practice.
            if(modeIndex == 0)
            {
                mode = PuzzleMode.JOURNEY;
            }
            else
            {
                mode = PuzzleMode.PRACTICE;
            }
            legendModeChanged(mode);
        }
    }
}
