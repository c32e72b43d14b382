/*
 * Groups serialized drop targets so they can be enabled and lit together. SetEnabled stores the
 * flag and pushes it to each target's DropEnabled. The visual on and off calls do nothing until
 * SetEnabled(true) has been called, since the flag starts false.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropTargetCollection : MonoBehaviour
{

    [SerializeField]
    private List<DropTargetController> _dropTargetControllers;
    private bool _isEnabled;

    public void TurnOnTargetsVisual()
    {
        if (!_isEnabled)
        {
            return;     // if they aren't enabled, don't do anything!
        }

        for (int i = 0; i < this._dropTargetControllers.Count; i++)
        {
            this._dropTargetControllers[i].SolidOn();
        }
    }

    public void TurnOffTargetsVisual()
    {
        if (!_isEnabled)
        {
            return;     // if they aren't enabled, don't do anything!
        }

        for (int i = 0; i < this._dropTargetControllers.Count; i++)
        {
            this._dropTargetControllers[i].SolidOff();
        }
    }

    public void SetEnabled(bool isEnabled)
    {
        this._isEnabled = isEnabled;

        for (int i = 0; i < this._dropTargetControllers.Count; i++)
        {
            this._dropTargetControllers[i].DropEnabled = this._isEnabled;
        }
    }

    /// <summary>
    /// Compares references in list order and returns the first match, or -1 when the target is not
    /// in this collection.
    /// </summary>
    public int GetIndexOfDropTarget(DropTargetController dt)
    {
        for (int i = 0; i < this._dropTargetControllers.Count; i++)
        {
            if (this._dropTargetControllers[i] == dt)
            {
                return i;
            }
        }

        return -1;  // couldn't find it, for whatever reason
    }

}
