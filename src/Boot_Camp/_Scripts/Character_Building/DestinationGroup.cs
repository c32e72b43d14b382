/*
 * Keeps an ordered row of Zoombinis at marked screen positions and moves them there. It keeps two
 * index-aligned lists: the serialized slots (marker object, optional iTween path name, custom sort
 * order) and the occupants, where a null entry is an empty slot. The add, remove and shift methods
 * edit the occupants and then call DetermineNextAvailableSlot so that nextAvailable stays in step.
 * The move methods read each occupant's index to pick its slot, set its sorting order, and tween
 * or snap it to the marker. A LastSlot of -1 makes a Zoombini's next move follow the slot's path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DestinationGroup : MonoBehaviour
{
    /// <summary>
    /// Distance in world units on x or y; within it a Zoombini counts as already at its marker and
    /// is not moved.
    /// </summary>
    private const int MOVE_THRESHOLD_SHALLOW = 1; // amount of distance to check between Zoombinis position and ready to start moving to signal that they have already moved
    /// <summary>
    /// CUSTOM takes each slot's customSortOrder, and NONE leaves the sorting order untouched.
    /// </summary>
    public enum SortingType { BACK_TO_FRONT, FRONT_TO_BACK, NONE, CUSTOM } // after moving, should the Zoombini be sorted back to front or front to back
    [SerializeField]
    private SortingType _sortingType;
    [SerializeField]
    private int baseSortingOrder;

    [Serializable]
    public class Slot
    {
        public GameObject marker;
        public string pathName;
        public int customSortOrder;
    }
    [SerializeField]
    private List<Slot> _slots;
    /// <summary>
    /// May hold null gaps. When it grows past _slots, AddToNextAvailable adds a slot so that both
    /// lists keep the same length.
    /// </summary>
    private List<MultipartBodyController> _occupants = new List<MultipartBodyController>();
    /// <summary>
    /// Index where the next AddToNextAvailable places a Zoombini: the first null in _occupants, or
    /// _occupants.Count if there is none. It is 0 until the first recomputation.
    /// </summary>
    private int nextAvailable;

    /// <summary>
    /// These settings are stored in fields because the coroutine reads them while it runs; a second
    /// call replaces them for a run already in progress.
    /// </summary>
    private float singleFileTimeBetween;
    private float singleFileTimeToEnd;
    private Action singleFileCallbackOnComplete;
    private Action singleFileCallbackPerMoved;

    public List<MultipartBodyController> Occupants
    {
        get { return _occupants; }
        set { _occupants = value; }
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Finds the first null entry; e.g. [A, null, B] gives 1, [A, B] gives 2, and an empty list
    /// gives 0.
    /// </summary>
    private void DetermineNextAvailableSlot() {
        nextAvailable = -1;

        for (int slot = 0; slot < _occupants.Count; slot++) {
            if (_occupants[slot] == null) {
                nextAvailable = slot;
                break;
            }
        }

        if (nextAvailable == -1) {
            nextAvailable = _occupants.Count;
        }
    }


    public void SetSortingType(SortingType type) {
        _sortingType = type;
    }

    /// <summary>
    /// Compares appearance through Zoombini.CheckAppearanceEquality, not identity, and skips empty
    /// slots; returns true for an empty group.
    /// </summary>
    public bool IsZoombiniUnique(Zoombini z) {
        bool isUnique = true;

        foreach(MultipartBodyController zbc in _occupants) {
            if(zbc != null && Zoombini.CheckAppearanceEquality(zbc.Data, z)) {
                isUnique = false;
                break;
            }
        }

        return isUnique;
    }


    /// <summary>
    /// Counts only occupied entries, while CountAllSlots counts slots whether filled or not.
    /// </summary>
    public int CountFilledSlots() {
        int count = 0;

        for (int i = 0; i < _occupants.Count; i++)
        {
            if (_occupants[i] != null)
            {
                count++;
            }
        }

        return count;
    }

    public int CountAllSlots()
    {
        return _slots.Count;
    }

    /// <summary>
    /// Runs once per slot of the origin group, each time taking its first or last remaining
    /// Zoombini, so reverseOrder=true puts the origin's last Zoombini into this group's first free
    /// slot.
    /// </summary>
    public void TransferInEntireGroup(DestinationGroup originGroup, bool reverseOrder=false) {

        int numSlots = originGroup.CountAllSlots();
        for (int i = 0; i < numSlots; i++) {

            MultipartBodyController zbc = null;
            if (reverseOrder) {
                zbc = originGroup.GetLastZoombiniController();
            }
            else {
                zbc = originGroup.GetFirstZoombiniController();
            }

            // remove the zoombini from this group
            originGroup.Remove(zbc);

            // add it to the next available slot in this group
            this.AddToNextAvailable(zbc);
        }
    }

    // add the new Zoombini to the next available slot (last one in the slots list if all are full)
    public void AddToNextAvailable(MultipartBodyController newZoombini)
    {
        if (nextAvailable < _occupants.Count)
        {
            // Fills the first gap left by an earlier Remove instead of appending.
            _occupants[nextAvailable] = newZoombini;
        }
        else
        {

            _occupants.Add(newZoombini);
            if (_occupants.Count > _slots.Count)
            {
                // With more Zoombinis than slots, the extra slot copies the last slot's marker,
                // path and sort order, so overflow Zoombinis stand on the last marker; e.g. 3
                // slots and a 4th occupant give a 4th slot that shares the 3rd slot's marker.
                Slot lastSlot = _slots[_slots.Count - 1];
                Slot newSlot = new Slot();
                newSlot.marker = lastSlot.marker;
                newSlot.pathName = lastSlot.pathName;
                newSlot.customSortOrder = lastSlot.customSortOrder;
                _slots.Add(newSlot);
            }
        }

        DetermineNextAvailableSlot();
    }

    public void AddToRandomAvailable(MultipartBodyController newZoombini)
    {
        // With every slot filled, the random search below would never end, so this case appends
        // instead.
        if (this.CountFilledSlots() == this.CountAllSlots())
        {
            // if there are no available slots, tack the new Zoombini on the end
            this.AddToNextAvailable(newZoombini);
            return;
        }

        // The int overload excludes the upper bound, so this picks 0 to slot count - 1 and retries
        // until it finds a free slot.
        int randIndex = UnityEngine.Random.Range(0, this.CountAllSlots());
        while (this.SlotIsOccupied(randIndex)) {
            randIndex = UnityEngine.Random.Range(0, this.CountAllSlots());
        }
        this.AddToSlot(newZoombini, randIndex);
    }

    public bool Contains(MultipartBodyController zc)
    {
        return _occupants.Contains(zc);
    }

    public void RemoveAll()
    {
        // Remove sets entries to null rather than deleting them, so the list keeps its length and
        // the loop reaches every entry.
        for (int i = 0; i < _occupants.Count; i++)
        {
            this.Remove(_occupants[i]);
        }
        DetermineNextAvailableSlot();
    }

    public void Remove(MultipartBodyController zc)
    {
        // With duplicates, only the first match is cleared; other Zoombinis keep their indices.
        int index = _occupants.IndexOf(zc);
        if (index != -1)
        {
            _occupants[index] = null;
            DetermineNextAvailableSlot();
        }
    }

    // remove one Zoombini from the group and shift the ones after it down to close the gap
    public void RemoveAndCloseGap(MultipartBodyController zc)
    {
        int removeIndex = _occupants.IndexOf(zc);

        if (removeIndex != -1)
        {
            // Unlike Remove, this deletes the entry, so later Zoombinis shift down one index; [A,
            // B, C] minus B gives [A, C], with C now at index 1 and its LastSlot unchanged until
            // its next move.
            _occupants.RemoveAt(removeIndex);
            DetermineNextAvailableSlot();
        }
    }

    // check to see if a slot is occupied by a Zoombini or is an empty space
    public bool SlotIsOccupied(int index)
    {
        bool isOccupied = false;

        // Indices past the end of _occupants are reported as empty.
        if (index < _occupants.Count)
        {
            if (_occupants[index] != null)
            {
                isOccupied = true;
            }
        }

        return isOccupied;
    }

    // add a Zoombini to a specific index
    public void AddToSlot(MultipartBodyController newZoombini, int index)
    {
        // Indices at or beyond the slot count are ignored, though the next free index is still
        // recomputed.
        if (index < _slots.Count)
        {
            if (index < _occupants.Count)
            {
                _occupants[index] = newZoombini;
            }
            else
            {
                // Pads with nulls so the new Zoombini lands exactly at index; e.g. Count 2 and
                // index 4 add two nulls (i = 4, 3) and then put the Zoombini at position 4.
                int numToFill = _occupants.Count;
                for (int i = index; i > numToFill; i--)
                {
                    _occupants.Add(null);
                }
                _occupants.Add(newZoombini);
            }
        }

        DetermineNextAvailableSlot();
    }

    /// <summary>
    /// Returns null when the group has no Zoombinis; GetLastZoombiniController does the same from
    /// the other end.
    /// </summary>
    public MultipartBodyController GetFirstZoombiniController()
    {
        for (int i = 0; i < _occupants.Count; i++)
        {
            MultipartBodyController zc = _occupants[i];
            if (zc != null)
            {
                return zc;
            }
        }

        return null;
    }

    public MultipartBodyController GetLastZoombiniController()
    {
        for (int i = _occupants.Count - 1; i >= 0; i--)
        {
            MultipartBodyController zc = _occupants[i];
            if (zc != null)
            {
                return zc;
            }
        }

        return null;
    }

    // move all Zoombinis up or down and return a list of Zoombinis that will fall off the end
    public List<MultipartBodyController> IncrementAll(int count)
    {
        List<MultipartBodyController> removed = new List<MultipartBodyController>();

        // Works from a copy so that _occupants can be rebuilt as exactly one null per slot before
        // it is refilled.
        List<MultipartBodyController> temp = new List<MultipartBodyController>(_occupants);
        _occupants.Clear();
        for (int i = 0; i < _slots.Count; i++)
        {
            _occupants.Add(null);
        }

        for (int i = 0; i < temp.Count; i++)
        {
            MultipartBodyController zc = temp[i];
            if (zc != null)
            {
                if (count >= 0)
                {
                    // A positive count moves toward the end; e.g. with 5 slots and count 1, index
                    // 3 goes to 4, and index 4 would reach 5, so it is returned.
                    if (i + count < _slots.Count)
                    {
                        _occupants[i + count] = temp[i];
                        // Recording the new index makes a later OneZoombiniMoveIntoPosition take
                        // the straight two-point route rather than the slot path.
                        temp[i].LastSlot = i + count;
                    }
                    else
                    {
                        if (temp[i] != null)
                        {
                            removed.Add(temp[i]);
                        }
                    }
                }
                else
                {
                    // A negative count moves toward the start; e.g. with count -2, index 1 would
                    // reach -1, so it is returned.
                    if (i + count >= 0)
                    {
                        _occupants[i + count] = temp[i];
                        temp[i].LastSlot = i + count;
                    }
                    else
                    {
                        if (temp[i] != null)
                        {
                            removed.Add(temp[i]);
                        }
                    }
                }
            }
        }
        DetermineNextAvailableSlot();
        return removed;
    }

    public MultipartBodyController GetControllerAtIndex(int index)
    {
        MultipartBodyController zc = null;

        // Returns null for an index past the end as well as for an empty slot.
        if (index < _occupants.Count)
        {
            zc = _occupants[index];
        }

        return zc;
    }

    public int GetIndexOfController(MultipartBodyController zc)
    {
        return _occupants.IndexOf(zc);
    }

    public Vector3[] GetPathToNextAvailableSpot()
    {
        // Returns null when the next free index has no slot, that is when the group is full, or
        // when the slot names no path.
        if (nextAvailable == -1 || nextAvailable >= _slots.Count)
        {
            return null;
        }
        Slot s = _slots[nextAvailable];
        string pathName = s.pathName;
        if (!string.IsNullOrEmpty(pathName))
        {
            return iTweenPath.GetPath(pathName);
        }
        return null;
    }

    public void AllZoombinisMoveIntoPosition()
    {
        // Starts every move at once; the single-file version below staggers them.
        foreach (MultipartBodyController zbc in _occupants)
        {
            if (zbc != null)
            {
                OneZoombiniMoveIntoPosition(zbc);
            }
        }
    }

    public void AllZoombiniMoveIntoPositionSingleFile(float timeBetween = 1f, float timeToEnd = -1, Action callbackOnComplete=null, Action callbackPerMoved=null)
    {
        singleFileTimeBetween = timeBetween;
        singleFileTimeToEnd = timeToEnd;
        singleFileCallbackOnComplete = callbackOnComplete;
        singleFileCallbackPerMoved = callbackPerMoved;
        StartCoroutine(DoAllZoombiniMoveIntoPositionSingleFile());
    }

    /// <summary>
    /// Waits only after a Zoombini that actually moved, so ones already at their marker add no
    /// delay. The per-move callback runs before that wait, and the completion callback runs after
    /// the loop.
    /// </summary>
    private IEnumerator DoAllZoombiniMoveIntoPositionSingleFile()
    {
        for (int i = 0; i < _occupants.Count; i++)
        {
            MultipartBodyController zbc = _occupants[i];
            if (zbc != null)
            {
                bool moved = OneZoombiniMoveIntoPosition(zbc, singleFileTimeToEnd);
                if (moved)
                {
                    if (singleFileCallbackPerMoved != null)
                    {
                        singleFileCallbackPerMoved();
                    }
                    yield return new WaitForSeconds(singleFileTimeBetween);
                }
            }
        }

        if (singleFileCallbackOnComplete != null)
        {
            singleFileCallbackOnComplete();
        }
        yield return 0;
    }

    public bool OneZoombiniMoveIntoPosition(MultipartBodyController zc, float timeToComplete=-1)
    {
        bool moved = false;

        // The Zoombini must be in this group, since its occupant index is used directly as the
        // slot index.
        int index = GetIndexOfController(zc);
        Slot s = _slots[index];
        GameObject marker = s.marker;
        string pathName = s.pathName;

        // E.g. with 5 slots, baseSortingOrder 10 and index 1, BACK_TO_FRONT gives 11,
        // FRONT_TO_BACK gives 14, and CUSTOM gives the slot's value. With NONE the order is not
        // set here, but the plain index is still passed to TweenAlongPath.
        int sortOrder = index;
        if (_sortingType != SortingType.NONE)
        {
			if (_sortingType == SortingType.BACK_TO_FRONT) 				{ sortOrder = index + baseSortingOrder; }
			else if (_sortingType == SortingType.FRONT_TO_BACK) 		{ sortOrder = _slots.Count - index + baseSortingOrder; }
			else if (_sortingType == SortingType.CUSTOM) 				{ sortOrder = s.customSortOrder; }

			zc.SetSortingOrder(sortOrder, true);
        }

        float distanceX = Mathf.Abs (zc.transform.position.x - marker.transform.position.x);
        float distanceY = Mathf.Abs (zc.transform.position.y - marker.transform.position.y);

        if ((distanceX > MOVE_THRESHOLD_SHALLOW) || (distanceY > MOVE_THRESHOLD_SHALLOW)) {
			Vector3[] path;

			Vector3[] tweenPath = null;
			if (!string.IsNullOrEmpty (pathName))
			{
				tweenPath = iTweenPath.GetPath (pathName);
			}

			// Without a path name, even a Zoombini with no last slot takes the two-point route
			// below.
			if (zc.LastSlot == -1 && tweenPath != null) {
				// if it doesn't have a last slot, it's new, so do the iTween path and finish it
				path = new Vector3[tweenPath.Length+1];
				for (int i=0; i<tweenPath.Length; i++) {
					// Keeps the Zoombini's own z on every point, so only x and y change along the
					// route.
					path [i] = new Vector3 (tweenPath [i].x, tweenPath [i].y, zc.transform.position.z);
				}
				path [tweenPath.Length] = new Vector3 (marker.transform.position.x, marker.transform.position.y, zc.transform.position.z);

			} else {
				// if it's already established, do a simple one-step motion to its new position
				path = new Vector3[2];
				path[0] = zc.transform.position;
				path[1] = new Vector3 (marker.transform.position.x, marker.transform.position.y, zc.transform.position.z);

			}

			zc.TweenAlongPath(path, sortOrder, timeToComplete);
            moved = true;
		}

        return moved;
    }

    public void SnapIntoPosition(MultipartBodyController zc)
    {

        int index = GetIndexOfController(zc);
        Slot s = _slots[index];
        GameObject marker = s.marker;

        // Unlike OneZoombiniMoveIntoPosition and SortOrderOfSlotIndex, these orders leave out
        // baseSortingOrder; e.g. index 1 of 5 slots gives 1 or 4.
        if (_sortingType != SortingType.NONE)
        {
            int sortOrder = 0;
			if (_sortingType == SortingType.BACK_TO_FRONT) 				{ sortOrder = index; }
			else if (_sortingType == SortingType.FRONT_TO_BACK) 		{ sortOrder = _slots.Count - index; }
			else if (_sortingType == SortingType.CUSTOM) 				{ sortOrder = s.customSortOrder; }

			zc.SetSortingOrder (sortOrder, true);
        }

        zc.transform.position = new Vector3(marker.transform.position.x, marker.transform.position.y, zc.transform.position.z);
        // Marks the Zoombini as placed, so later moves use the two-point route.
        zc.LastSlot = index;
    }

    public void SetAllDraggable(bool draggable)
    {
        foreach (MultipartBodyController zbc in this._occupants)
        {
            if (zbc != null)
            {
                zbc.Draggable = draggable;
            }
        }
    }

    /// <summary>
    /// Setting -1 makes each Zoombini's next move follow its slot path again, if that slot names
    /// one.
    /// </summary>
    public void SetAllLastSlots(int newLastSlot)
    {
        foreach (MultipartBodyController zbc in this._occupants)
        {
            if (zbc != null)
            {

                zbc.LastSlot = newLastSlot;
            }
        }
    }

    public List<Zoombini> GetDataForAll() {
        List<Zoombini> all = new List<Zoombini>();

        // Skips empty slots and keeps slot order; e.g. [A, null, B] gives A's data then B's, as
        // the two methods below do for ids and controllers.
        foreach (MultipartBodyController zbc in this._occupants)
        {
            if (zbc != null)
            {

                all.Add(zbc.Data);
            }
        }

        return all;
    }

    public List<int> GetIdsForAll() {
        List<int> ids = new List<int>();

        foreach (MultipartBodyController zc in this._occupants)
        {
            if (zc != null)
            {
                ids.Add(zc.Data.id);
            }
        }

        return ids;
    }

    public List<MultipartBodyController> GetControllersForAll() {
        List<MultipartBodyController> allControllers = new List<MultipartBodyController>();

        foreach (MultipartBodyController zbc in this._occupants) {
            if (zbc != null) {

                allControllers.Add(zbc);
            }
        }

        return allControllers;
    }

    public void RemoveSlot(int indexToRemove)
    {
        // Only _slots changes; occupants after this index keep their positions and so now map to
        // the slot that followed.
        this._slots.RemoveAt(indexToRemove);
    }

    public Slot SlotAtIndex(int index) {
        Slot s = null;
        // Returns null past the end.
        if (index < this._slots.Count) {
            s = this._slots[index];
        }
        return s;
    }

    /// <summary>
    /// Gives the same order OneZoombiniMoveIntoPosition would use for that index, without moving
    /// anything.
    /// </summary>
    public int SortOrderOfSlotIndex( int slotIndex ) {
        Slot s = this.SlotAtIndex(slotIndex);

        int zcSortOrder = slotIndex;
        if ( _sortingType != SortingType.NONE )
        {
			if (_sortingType == SortingType.BACK_TO_FRONT) 				{ zcSortOrder = slotIndex + baseSortingOrder; }
			else if (_sortingType == SortingType.FRONT_TO_BACK) 		{ zcSortOrder = _slots.Count - slotIndex + baseSortingOrder; }
			else if (_sortingType == SortingType.CUSTOM) 				{ zcSortOrder = s.customSortOrder; }
        }

        return zcSortOrder;
    }

    public List<int> GetOpenSlotIndices()
    {
        List<int> openIndices = new List<int>();

        for (int i = 0; i < this._slots.Count; i++)
        {
            // Slots beyond the end of _occupants count as open.
            if (i >= this._occupants.Count || this._occupants[i] == null)
            {
                openIndices.Add(i);
            }
        }

        return openIndices;
    }

    public Vector3 GetSlotPosition( int index )
    {
        Slot s = this._slots[index];
        return s.marker.transform.position;
    }

    /// <summary>
    /// Measures in x and y only. Returns -1 with distance float.MaxValue when no slot is open; on a
    /// tie the lower index wins, since only a strictly shorter distance replaces the current best.
    /// </summary>
    public int FindNearestEmptySlot(Transform t, out float distance) {
        int nearestSlot = -1;
        float shortestDistance = float.MaxValue;

        Vector2 dragPosition = new Vector2(t.position.x, t.position.y);
        List<int> emptyIndices = GetOpenSlotIndices();
        foreach(int index in emptyIndices) {
            Slot s = this._slots[index];

            Vector2 slotPosition = new Vector2(s.marker.transform.position.x, s.marker.transform.position.y);
            float testDistance = Vector2.Distance(slotPosition, dragPosition);
            if (testDistance < shortestDistance) {
                shortestDistance = testDistance;
                nearestSlot = index;
            }
        }

        distance = shortestDistance;
        return nearestSlot;
    }

    /// <summary>
    /// Assigns orders 0, 1, 2... from the highest y down, so Zoombinis lower on screen get higher
    /// orders; this ignores _sortingType and baseSortingOrder.
    /// </summary>
    public void DepthSortOccupants() {
        List<MultipartBodyController> zbcs = GetControllersForAll();
        zbcs.Sort(SortByPosition);

        for (int index = 0; index < zbcs.Count; index++) {
            MultipartBodyController zbc = zbcs[index];
            zbc.SetSortingOrder(index, true);
        }
    }

    
    /// <summary>
    /// Comparison for List.Sort that puts higher y first. Equal y returns 0, and List.Sort does not
    /// keep the original order of such ties.
    /// </summary>
    public static int SortByPosition(MultipartBodyController o1, MultipartBodyController o2) {
        Vector3 pos1 = o1.gameObject.transform.position;
        Vector3 pos2 = o2.gameObject.transform.position;

        if(pos1.y < pos2.y) {
            return 1;
        }
        else if(pos1.y == pos2.y) {
            return 0;
        }
        else {
            return -1;
        }
    }

}
