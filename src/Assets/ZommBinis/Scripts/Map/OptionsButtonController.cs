/*
 * Options button that shows a pressed state while held and raises optionsButtonClicked on release,
 * ignoring input while the game is paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OptionsButtonController : MonoBehaviour
{
    public delegate void OptionsButtonClicked();
    public event OptionsButtonClicked optionsButtonClicked;

    [SerializeField] private GameObject _activeState;

    void Start()
    {
        _activeState.SetActive(false);
    }

    void OnMouseDown()
    {
        if (!DataManager.Instance.GameIsPaused)
        {
            _activeState.SetActive(true);
        }
    }

    void OnMouseUp()
    {
        if (!DataManager.Instance.GameIsPaused)
        {
            _activeState.SetActive(false);
        }
    }

    void OnMouseUpAsButton()
    {
        if (!DataManager.Instance.GameIsPaused)
        {
            // Clears the pressed state before raising the event, so it is already off when
            // listeners run.
            _activeState.SetActive(false);

            if (optionsButtonClicked != null)
            {
                optionsButtonClicked();
            }
        }
    }
}
