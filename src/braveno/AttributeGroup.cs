/*
 * Makes a group of UI toggles act as a single choice that may also be empty. Clicking one turns
 * the others off, sets the selection to its index (or -1 if it was turned off), and raises
 * attributeChanged. Setting CurrentSelection from code updates the toggles without raising the
 * event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AttributeGroup : MonoBehaviour
{
    Toggle[] _toggles;

    /// <summary>
    /// -1 means nothing is selected; any other value is an index into _toggles in the order
    /// GetComponentsInChildren returned them.
    /// </summary>
    int _currentSelection = -1;

    public delegate void AttributeChanged(int newValue);

    public event AttributeChanged attributeChanged;

    

    private void Awake()
    {
        _toggles = GetComponentsInChildren<Toggle>();       
    }

    /// <summary>
    /// Images are matched to toggles by index, so the array needs at least as many entries as there
    /// are toggles. yOffset shifts both the attribute and body images.
    /// </summary>
    public void InitWithImages(Sprite[] images, float yOffset)
    {
        int index = 0;
        foreach (Toggle toggle in _toggles)
        {
            AttributeImage image = toggle.gameObject.GetComponent<AttributeImage>();
            image.attribute.sprite = images[index];
            image.attribute.rectTransform.position = image.attribute.rectTransform.position + new Vector3(0, yOffset, 0);
            image.body.rectTransform.position = image.body.rectTransform.position + new Vector3(0, yOffset, 0);
            index++;
        }
    }

    public int CurrentSelection
    {
        get { return _currentSelection; }
        set { _currentSelection = value; UpdateTogglesToCurrentSelection(); }
    }

    private void UpdateTogglesToCurrentSelection()
    {
        for (int i = 0; i < _toggles.Length; ++i)
        {
            // A value with no matching toggle, such as -1, turns every toggle off.
            _toggles[i].isOn = i == (_currentSelection);
        }
    }

    public void OnToggleClick(BaseEventData eventData)
    {
        Toggle currentToggle = eventData.selectedObject.GetComponent<Toggle>();
        int toggleIndex = 0;
        int index = 0;

        foreach (Toggle toggle in _toggles)
        {
            if (toggle != currentToggle)
            {
                if (toggle.isOn == true)
                {
                    toggle.isOn = false;
                }
            }
            else
            {
                toggleIndex = index;
            }
            index++;
        }

        // Reads the clicked toggle's state after its own change: turning the third toggle on gives
        // 2, and clicking it again to turn it off gives -1.
        if (currentToggle.isOn) _currentSelection = toggleIndex;
        else _currentSelection = -1;

        if (attributeChanged != null)
        {
            attributeChanged(_currentSelection);
        }
    }



}
