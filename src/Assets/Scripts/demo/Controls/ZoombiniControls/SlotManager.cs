/*
 * Keeps Zoombini controllers in ordered rows of slot objects set in the inspector, with each row
 * holding at most as many controllers as it has slots. AddToNextAvailable fills the first row with
 * room, and Remove takes a controller out of the first row that holds it, shifting later entries
 * forward in that row's list. AllZoombinisMoveIntoPosition then tweens each controller to the slot
 * matching its list index. The remaining queries count filled entries, check appearance
 * uniqueness, collect data or toggle dragging across all rows.
 */
using System.Collections.Generic;

using UnityEngine;

public class SlotManager : MonoBehaviour
{
    /// <summary>
    /// A row's slots give target positions by index; pathToRow names an iTweenPath that newly
    /// placed controllers follow before reaching their slot.
    /// </summary>
    [System.Serializable]
    public class ObjectRow
    {
        public List<GameObject> slots;
        public string pathToRow;

        /// <summary>
        /// Entry i of this list is placed at slots[i]; AddToNextAvailable keeps Count at or below
        /// slots.Count.
        /// </summary>
        private List<ZoombiniController> _zoombinis = new List<ZoombiniController>();
        public List<ZoombiniController> Zoombinis { get { return _zoombinis; } set { _zoombinis = value; } }
    }

    [SerializeField]
    private List<ObjectRow> _rows;

    void Start()
    {
    }

    /// <summary>
    /// Null entries are skipped, and an empty manager returns true. The break leaves only the inner
    /// loop, so later rows are still scanned, but they cannot set the result back to true.
    /// </summary>
    public bool IsZoombiniUnique(Zoombini z)
    {
        bool unique = true;
        foreach (SlotManager.ObjectRow row in _rows)
        {
            foreach (ZoombiniController zc in row.Zoombinis)
            {
                if (zc != null)
                {
                    if (Zoombini.CheckAppearanceEquality(zc.Data, z)) {
                        unique = false;
                        break;
                    }
                }
            }
        }

        return unique;
    }

    public int CountFilledSlots()
    {
        int count = 0;
        foreach (SlotManager.ObjectRow row in _rows)
        {
            foreach (ZoombiniController zc in row.Zoombinis)
            {
                if (zc != null)
                {
                    ++count;
                }
            }
        }

        return count;
    }

    public void AddToNextAvailable(ZoombiniController newZoombini)
    {
        foreach (SlotManager.ObjectRow row in _rows)
        {
            // A full row is skipped; if every row is full, the controller is not added and nothing
            // reports it.
            if (row.Zoombinis.Count < row.slots.Count)
            {
                row.Zoombinis.Add(newZoombini);
                break;
            }
        }
    }

    public void Remove(ZoombiniController zc)
    {
        foreach (SlotManager.ObjectRow row in _rows)
        {
            int idx = row.Zoombinis.IndexOf(zc);
            if (idx > -1)
            {
                // List.Remove shifts later controllers down one index, so they move to the
                // previous slot the next time AllZoombinisMoveIntoPosition runs.
                row.Zoombinis.Remove(zc);
                break;
            }
        }
    }

    public void AllZoombinisMoveIntoPosition()
    {
        // Sorting order counts down from 16 across all rows, so earlier controllers draw above
        // later ones; for example, three controllers get 16, 15 and 14.
        int i = 16;
        foreach (SlotManager.ObjectRow row in _rows)
        {
            int j = 0;
            foreach (ZoombiniController zc in row.Zoombinis)
            {
                if (zc != null)
                {
                    zc.SetSortingOrder(i, true);
                    i--;

                    // j is incremented for every entry, nulls included, so each controller goes to
                    // the slot matching its list index.
                    GameObject slot = row.slots[j];
                    if (zc.transform.position != slot.transform.position)
                    {
                        Vector3[] tweenTo;
                        
                        // A controller with no last slot walks the row's named path and then to
                        // its slot; for example, a 3-point path gives a 4-point tween ending at
                        // the slot. With no path name, the array holds only the slot position.
                        if (zc.LastSlot == -1)
                        {
                            Vector3[] path = new Vector3[0];
                            if (!string.IsNullOrEmpty(row.pathToRow))
                            {
                                path = iTweenPath.GetPath(row.pathToRow);
                            }
                            tweenTo = new Vector3[path.Length + 1];

                            for (int k = 0; k < path.Length; ++k)
                            {
                                tweenTo[k] = path[k];
                            }
                            tweenTo[path.Length] = slot.transform.position;
                        }
                        else
                        {
                            // An already placed controller tweens straight from where it stands to
                            // its new slot.
                            tweenTo = new Vector3[2];

                            tweenTo[0] = zc.transform.position;
                            tweenTo[1] = slot.transform.position;
                        }

                        zc.TweenAlongPath(tweenTo, j);
                    }
                }
                j++;
            }
        }
    }

    public void SetAllDraggable(bool draggable)
    {
        foreach (SlotManager.ObjectRow row in _rows)
        {
            foreach (ZoombiniController zc in row.Zoombinis)
            {
                zc.Draggable = draggable;
            }
        }
    }

    /// <summary>
    /// Collects Data in row order and then list order, so the result lines up with slot placement.
    /// </summary>
    public List<Zoombini> GetDataForAll()
    {
        List<Zoombini> list = new List<Zoombini>();

        foreach (SlotManager.ObjectRow row in _rows)
        {
            foreach (ZoombiniController zc in row.Zoombinis)
            {
                list.Add(zc.Data);
            }
        }

        return list;
    }
}
