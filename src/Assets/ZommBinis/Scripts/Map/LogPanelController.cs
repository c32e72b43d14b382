/*
 * Panel that shows either the log text or the error text kept by LogOutput, chosen by two toggles,
 * and can clear both.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LogPanelController : MonoBehaviour
{
    [SerializeField] private Text _logField;
    [SerializeField] private Toggle _logToggle;
    [SerializeField] private Toggle _errorToggle;

    private void Start()
    {

    }

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public void Show()
    {
        gameObject.SetActive(true);

        // If neither toggle is on, the field keeps whatever text it had.
        if(_logToggle.isOn)
        {
            UpdateText(LogPanelType.LOG);
        }
        else if(_errorToggle.isOn)
        {
            UpdateText(LogPanelType.ERROR);
        }

        
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnDismiss()
    {
        Hide();
    }

    public void OnClear()
    {
        _logField.text = string.Empty;
        LogOutput.Instance.ClearAll();
    }

    public void OnLogTypeToggle(BaseEventData e)
    {
        // Any toggle other than the log toggle selects the error text.
        Toggle t = e.selectedObject.GetComponent<Toggle>();
        if (t == _logToggle)
        {
            UpdateText(LogPanelType.LOG);
        }
        else
        {
            UpdateText(LogPanelType.ERROR);
        }
    }

    private void UpdateText(LogPanelType type = LogPanelType.LOG)
    {
        string logString = LogOutput.Instance.GetLogString(type);
        // Drops the oldest line of that log and rebuilds the string until it is at most 15600
        // characters, so trimming shortens the stored log as well as the display.
        while (logString.Length > 15600)
        {
            LogOutput.Instance.RemoveFirstLine(type);
            logString = LogOutput.Instance.GetLogString(type);
        }

        _logField.text = logString;
    }
}
