using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Used as a dictionary key. Struct equality compares both fields. (-1, -1) is returned as the "not
/// found" value.
/// </summary>
public struct AttributeInfo
{
    public int attributeValue;
    public int traitValue;

    public AttributeInfo(int attribute, int trait)
    {
        attributeValue = attribute;
        traitValue = trait;
    }
}

/// <summary>
/// Counts how many Zoombinis in the set carry each attribute/trait pair. Pairs no Zoombini carries
/// are left out of the dictionary and kept in _absentAttributes.
/// </summary>
public class ZoombiniAttributePool
{
    private List<Zoombini> _zoombiniData;
    private Dictionary<AttributeInfo, int> _attributePool;
    private List<AttributeInfo> _absentAttributes;

    //Default constructor - use this when first loading into level
    public ZoombiniAttributePool(List<Zoombini> zoombinis)
    {
        _attributePool = new Dictionary<AttributeInfo, int>();
        _zoombiniData = new List<Zoombini>(zoombinis);
        // The absent list must be filled before counting, because Add takes each pair off it the
        // first time that pair appears.
        InitializeAbsentAttributeList();
        foreach (Zoombini zoombini in zoombinis)
        {
            Add((int)ZoombiniAttributes.EYES, zoombini.eyes);
            Add((int)ZoombiniAttributes.HAIR, zoombini.hair);
            Add((int)ZoombiniAttributes.NOSE, zoombini.nose);
            Add((int)ZoombiniAttributes.FEET, zoombini.feet);
        }
    }

    //Copy constructor
    public ZoombiniAttributePool(ZoombiniAttributePool toCopy)
    {
        _attributePool = new Dictionary<AttributeInfo, int>(toCopy._attributePool);
        _zoombiniData = new List<Zoombini>(toCopy._zoombiniData);
        // The collections are copied, so edits to the copy leave the source pool unchanged.
        _absentAttributes = new List<AttributeInfo>(toCopy._absentAttributes);
    }

    public int SetTotal { get { return _zoombiniData.Count; } }
    /// <summary>
    /// Counts distinct pairs present, not Zoombinis.
    /// </summary>
    public int TraitTotal { get { return _attributePool.Keys.Count; } }
    public int AbsentTotal { get { return _absentAttributes.Count; } }

    void InitializeAbsentAttributeList()
    {
        _absentAttributes = new List<AttributeInfo>();
        for (int i = 0; i < Zoombini.HAIR_CHOICE_COUNT; ++i)
        {
            _absentAttributes.Add(new AttributeInfo((int)ZoombiniAttributes.HAIR, i));
        }
        for (int i = 0; i < Zoombini.NOSE_CHOICE_COUNT; ++i)
        {
            _absentAttributes.Add(new AttributeInfo((int)ZoombiniAttributes.NOSE, i));
        }
        for (int i = 0; i < Zoombini.FEET_CHOICE_COUNT; ++i)
        {
            _absentAttributes.Add(new AttributeInfo((int)ZoombiniAttributes.FEET, i));
        }
        for (int i = 0; i < Zoombini.EYES_CHOICE_COUNT; ++i)
        {
            _absentAttributes.Add(new AttributeInfo((int)ZoombiniAttributes.EYES, i));
        }
    }

    void Add(int attributeValue, int traitValue)
    {
        AttributeInfo attributeInfo = new AttributeInfo(attributeValue, traitValue);
        Add(attributeInfo);
    }

    /// <summary>
    /// The first occurrence stores a count of 1 and takes the pair off the absent list. Later
    /// occurrences only increment the count.
    /// </summary>
    void Add(AttributeInfo info)
    {
        if (!_attributePool.ContainsKey(info))
        {
            _attributePool.Add(info, 1);
            _absentAttributes.Remove(info);
        }
        else
        {
            _attributePool[info]++;
        }
    }

    /// <summary>
    /// Drops the pair whatever its count. The Zoombini list and the absent list are left as they
    /// are, so TraitTotal falls while SetTotal does not.
    /// </summary>
    void Remove(AttributeInfo attribute)
    {
        if (_attributePool.ContainsKey(attribute))
        {
            _attributePool.Remove(attribute);
        }
    }

    void Print()
    {
        foreach (AttributeInfo key in _attributePool.Keys)
        {
            Debug.Log(((ZoombiniAttributes)key.attributeValue) + " " + key.traitValue + " -- " + _attributePool[key]);
        }
    }

    #region Public Methods

    public void Add(Zoombini zoombini)
    {
        _zoombiniData.Add(zoombini);
        Add((int)ZoombiniAttributes.EYES, zoombini.eyes);
        Add((int)ZoombiniAttributes.HAIR, zoombini.hair);
        Add((int)ZoombiniAttributes.NOSE, zoombini.nose);
        Add((int)ZoombiniAttributes.FEET, zoombini.feet);
    }

    /// <summary>
    /// Checks if any attribute-trait pair exist with a given occurance rate
    /// </summary>
    /// <param name="occurance"></param>
    /// <returns></returns>
    public bool HasTraitWithOccurance(int occurance)
    {
        // Matches exact counts only. Stored counts start at 1, so 0 never matches.
        foreach (int value in _attributePool.Values)
        {
            if (occurance == value)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the number of occurances of an attribute/trait pair
    /// </summary>
    /// <param name="attributeIndex"></param>
    /// <param name="traitIndex"></param>
    /// <returns></returns>
    public int GetTraitOccurances(int attributeIndex, int traitIndex)
    {
        // A pair not present gives 0 here, while GetSetCount gives -1.
        if (_attributePool != null)
        {
            AttributeInfo attributeInfo = new AttributeInfo(attributeIndex, traitIndex);
            if (_attributePool.ContainsKey(attributeInfo))
            {
                return _attributePool[attributeInfo];
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns a random existing attribute/trait pair from the pool
    /// This is the "pivot"
    /// </summary>
    /// <returns></returns>
    public AttributeInfo GetRandomTrait()
    {
        if (_attributePool.Keys.Count == 0)
        {
            return new AttributeInfo(-1, -1);
        }
        List<AttributeInfo> list = new List<AttributeInfo>(_attributePool.Keys);
        int count = list.Count;
        int idx = UnityEngine.Random.Range(0, count);
        return list[idx]; 
    }

    /// <summary>
    /// Get a pivot attribute info with capped number of pivot
    /// </summary>
    /// <param name="pivotCap">Maximum value of occurrence the pivot could have</param>
    /// <returns>Attribute info with occurrence smaller than the pivotCap</returns>
    public AttributeInfo GetPivotInfo(float pivotCap)
    {
        // Picks the pair with the highest count strictly below pivotCap, and ties keep the pair
        // enumerated first. For example, counts 1, 3 and 5 with a cap of 4 give the pair counted
        // 3. If no pair is below the cap, the result is (-1, -1).
        List<AttributeInfo> list = new List<AttributeInfo>(_attributePool.Keys);

        // -1 marks "nothing chosen yet". Stored counts are at least 1, so the marker cannot clash
        // with a real count.
        float minOccurance = -1f;
        AttributeInfo pivotInfo = new AttributeInfo(-1, -1);

        foreach (AttributeInfo key in list)
        {
            int occMatch = _attributePool[key];

            if (occMatch < pivotCap)
            {
                if (minOccurance == -1f || occMatch > minOccurance)
                {
                    minOccurance = occMatch;
                    pivotInfo = key;
                }
            }
        }

        return pivotInfo;
    }

    /// <summary>
    /// Returns a random trait with a given occurance match
    /// If no trait is found for the occurance, return an invalid
    /// attributeInfo
    /// </summary>
    /// <param name="occurances">The number of times the attribute should appear in the set</param>
    /// <returns></returns>
    public AttributeInfo GetRandomTrait(int occurances)
    {
        List<AttributeInfo> traitsWithOccurance = new List<AttributeInfo>();
        foreach (AttributeInfo key in _attributePool.Keys)
        {
            int value = _attributePool[key];
            if (value == occurances)
            {
                traitsWithOccurance.Add(key);
            }
        }
        if (traitsWithOccurance.Count != 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, traitsWithOccurance.Count);
            return traitsWithOccurance[randomIndex];
        }

        return new AttributeInfo(-1, -1);
    }

    /// <summary>
    /// Gets a random trait in the pool that is not the trait in the given zoombini
    /// </summary>
    /// <param name="filter"></param>
    /// <returns></returns>
    public AttributeInfo GetRandomTrait(Zoombini filter)
    {
        // The pool is rebuilt from the Zoombini list, so pairs dropped earlier with
        // RemoveAttributeInfo count again here. The filter's own four pairs are then removed.
        ZoombiniAttributePool filteredPool = new ZoombiniAttributePool(_zoombiniData);
        filteredPool.RemoveAttributeInfo(new AttributeInfo((int)ZoombiniAttributes.EYES, filter.eyes));
        filteredPool.RemoveAttributeInfo(new AttributeInfo((int)ZoombiniAttributes.HAIR, filter.hair));
        filteredPool.RemoveAttributeInfo(new AttributeInfo((int)ZoombiniAttributes.FEET, filter.feet));
        filteredPool.RemoveAttributeInfo(new AttributeInfo((int)ZoombiniAttributes.NOSE, filter.nose));

        List<AttributeInfo> list = new List<AttributeInfo>(filteredPool._attributePool.Keys);
        int count = list.Count;
        if (count == 0)
        {
            return new AttributeInfo(-1, -1);
        }
        int idx = UnityEngine.Random.Range(0, count);
        return list[idx];
    }

    /// <summary>
    /// Returns a random attribute/trait set that is not in the pool
    /// </summary>
    /// <returns></returns>
    public AttributeInfo GetRandomAbsentTrait()
    {
        // Needs at least one absent pair. Range(0, 0) returns 0, and indexing an empty list
        // throws.
        int count = _absentAttributes.Count;
        int randomIndex = UnityEngine.Random.Range(0, count);
        return _absentAttributes[randomIndex];
    }

    /// <summary>
    /// Returns a random attribute/trait set that is not in the pool
    /// Allows for filtering out a specific attributeInfo to ensure
    /// the same trait is not being returned
    /// </summary>
    /// <param name="toIgnore"></param>
    /// <returns></returns>
    public AttributeInfo GetRandomAbsentTrait(AttributeInfo toIgnore)
    {
        // When toIgnore is absent, at least two absent pairs are needed, otherwise the list left
        // to pick from is empty.
        List<AttributeInfo> list = new List<AttributeInfo>(_absentAttributes);
        if (_absentAttributes.Contains(toIgnore))
        {
            list.Remove(toIgnore);
        }
        int count = list.Count;
        int randomIndex = UnityEngine.Random.Range(0, count);

        return list[randomIndex];
    }

    /// <summary>
    /// Returns a random attribute/trait pairing with an existing value that occurs the least amount in the set
    /// </summary>
    /// <returns></returns>
    public AttributeInfo GetLeastCommonTrait()
    {
        // -1 marks "no count seen yet". The method collects every pair sharing the lowest count
        // and picks one at random. It needs a non-empty pool.
        int key = -1;
        List<AttributeInfo> attributeInfos = new List<AttributeInfo>();
        foreach (AttributeInfo attributeInfo in _attributePool.Keys)
        {
            int value = _attributePool[attributeInfo];

            if (key == -1)
            {
                key = value;
                attributeInfos.Add(attributeInfo);
            }

            if (value <= key)
            {
                if (value == key)
                {
                    attributeInfos.Add(attributeInfo);
                }
                else
                {
                    key = value;
                    attributeInfos.Clear();
                    attributeInfos.Add(attributeInfo);
                }
            }
        }
        int randomIndex = UnityEngine.Random.Range(0, attributeInfos.Count);
        return attributeInfos[randomIndex];
    }

    /// <summary>
    /// Returns the least common trait out of the given zoombini
    /// </summary>
    /// <param name="z"></param>
    /// <returns></returns>
    public AttributeInfo GetLeastCommonTrait(Zoombini z)
    {
        ZoombiniAttributes leastCommonAttrib = ZoombiniAttributes.NONE;
        int leastCommonValue = -1;
        int occurancesOfLeastCommon = -1;

        //Check eyes
        int eyesOccurances = GetTraitOccurances((int)ZoombiniAttributes.EYES, z.eyes);
        // The eye count sets the starting value that the later attributes must beat.
        if (eyesOccurances > 0)
        {
            leastCommonAttrib = ZoombiniAttributes.EYES;
            leastCommonValue = z.eyes;
            occurancesOfLeastCommon = eyesOccurances;
        }

        //Check Nose
        int noseOccurances = GetTraitOccurances((int)ZoombiniAttributes.NOSE, z.nose);
        // The comparison is strict, so on a tie the attribute checked earlier is kept. For
        // example, eyes 2, nose 2 and hair 1 give hair.
        if (noseOccurances > 0 && noseOccurances < occurancesOfLeastCommon)
        {
            leastCommonAttrib = ZoombiniAttributes.NOSE;
            leastCommonValue = z.nose;
            occurancesOfLeastCommon = noseOccurances;
        }

        //Check Hair
        int hairOccurances = GetTraitOccurances((int)ZoombiniAttributes.HAIR, z.hair);
        if (hairOccurances > 0 && hairOccurances < occurancesOfLeastCommon)
        {
            leastCommonAttrib = ZoombiniAttributes.HAIR;
            leastCommonValue = z.hair;
            occurancesOfLeastCommon = hairOccurances;
        }

        //Check Feet
        int feetOccurances = GetTraitOccurances((int)ZoombiniAttributes.FEET, z.feet);
        if (feetOccurances > 0 && feetOccurances < occurancesOfLeastCommon)
        {
            leastCommonAttrib = ZoombiniAttributes.FEET;
            leastCommonValue = z.feet;
            occurancesOfLeastCommon = feetOccurances;
        }

        //If None is still the least common attribute choose hair by default
        if (leastCommonAttrib == ZoombiniAttributes.NONE)
        {
            leastCommonAttrib = ZoombiniAttributes.HAIR;
            leastCommonValue = z.hair;
        }

        return new AttributeInfo((int)leastCommonAttrib, leastCommonValue);
    }

    /// <summary>
    /// Returns a random Zoombini in the pool
    /// </summary>
    /// <returns></returns>
    public Zoombini GetRandomZoombini()
    {
        // Needs a non-empty set.
        int count = _zoombiniData.Count;
        int randomIndex = UnityEngine.Random.Range(0, count);
        return _zoombiniData[randomIndex];
    }

    /// <summary>
    /// Returns the internal list itself. Changing it alters SetTotal but not the trait counts.
    /// </summary>
    public List<Zoombini> GetZoombinis()
    {
        return _zoombiniData;
    }

    /// <summary>
    /// Returns a list of Zoombinis containing the Attribute, Trait combination
    /// </summary>
    /// <param name="attributeInfo">Attribute and trait</param>
    /// <returns></returns>
    public List<Zoombini> GetZoombinisWithTrait(AttributeInfo attributeInfo)
    {
        List<Zoombini> matchingZoombinis = new List<Zoombini>();
        foreach (Zoombini zoombini in _zoombiniData)
        {
            // An attribute value outside these four cases matches nothing.
            switch ((ZoombiniAttributes)attributeInfo.attributeValue)
            {
                case ZoombiniAttributes.EYES:
                    {
                        if (zoombini.eyes == attributeInfo.traitValue)
                        {
                            matchingZoombinis.Add(zoombini);
                        }
                        break;
                    }
                case ZoombiniAttributes.FEET:
                    {
                        if (zoombini.feet == attributeInfo.traitValue)
                        {
                            matchingZoombinis.Add(zoombini);
                        }
                        break;
                    }
                case ZoombiniAttributes.NOSE:
                    {
                        if (zoombini.nose == attributeInfo.traitValue)
                        {
                            matchingZoombinis.Add(zoombini);
                        }
                        break;
                    }
                case ZoombiniAttributes.HAIR:
                    {
                        if (zoombini.hair == attributeInfo.traitValue)
                        {
                            matchingZoombinis.Add(zoombini);
                        }
                        break;
                    }
            }

        }
        return matchingZoombinis;
    }

    /// <summary>
    /// Gets the set count of a given attribute info
    /// </summary>
    /// <param name="attributeInfo"></param>
    /// <returns></returns>
    public int GetSetCount(AttributeInfo attributeInfo)
    {
        if (_attributePool.ContainsKey(attributeInfo))
            return _attributePool[attributeInfo];
        else
            return -1;
    }

    /// <summary>
    /// Adds an attribute info to the given set
    /// </summary>
    /// <param name="info"></param>
    public void AddAttributeInfo(AttributeInfo info)
    {
        // Raises the count without adding a Zoombini, so counts can exceed SetTotal.
        Add(info.attributeValue, info.traitValue);
    }

    /// <summary>
    /// Removes an attribute info from the given set
    /// </summary>
    /// <param name="info"></param>
    public void RemoveAttributeInfo(AttributeInfo info)
    {
        Remove(info);
    }

    /// <summary>
    /// Filters out all zoombinis with a given attribute/trait
    /// without any zoombinis containing the attribute/trait
    /// </summary>
    /// <param name="attribute"></param>
    /// <returns></returns>
    public ZoombiniAttributePool Filter(AttributeInfo attribute)
    {
        // Counts are rebuilt from the remaining Zoombinis, so earlier AddAttributeInfo or
        // RemoveAttributeInfo edits are not carried over. An unrecognised attribute yields an
        // empty pool.
        List<Zoombini> filteredZoombinis = new List<Zoombini>();
        foreach (Zoombini zoombini in _zoombiniData)
        {
            switch ((ZoombiniAttributes)attribute.attributeValue)
            {
                case ZoombiniAttributes.EYES:
                    {
                        if (zoombini.eyes != attribute.traitValue)
                        {
                            filteredZoombinis.Add(zoombini);
                        }
                        break;
                    }
                case ZoombiniAttributes.FEET:
                    {
                        if (zoombini.feet != attribute.traitValue)
                        {
                            filteredZoombinis.Add(zoombini);
                        }
                        break;
                    }
                case ZoombiniAttributes.NOSE:
                    {
                        if (zoombini.nose != attribute.traitValue)
                        {
                            filteredZoombinis.Add(zoombini);
                        }
                        break;
                    }
                case ZoombiniAttributes.HAIR:
                    {
                        if (zoombini.hair != attribute.traitValue)
                        {
                            filteredZoombinis.Add(zoombini);
                        }
                        break;
                    }
            }

        }
        ZoombiniAttributePool filteredPool = new ZoombiniAttributePool(filteredZoombinis);
        return filteredPool;
    }

    /// <summary>
    /// /// Filters out all zoombinis with a given attribute/trait
    /// without any zoombinis containing the attribute/trait of the given zoombini
    /// </summary>
    /// <param name="filterZoombini"></param>
    /// <returns></returns>
    public ZoombiniAttributePool Filter(Zoombini filterZoombini)
    {
        // Keeps only Zoombinis that differ from filterZoombini in all four attributes. Sharing one
        // trait is enough to drop a Zoombini.
        List<Zoombini> filteredZoombinis = new List<Zoombini>();
        foreach (Zoombini zoombini in _zoombiniData)
        {
            if (zoombini.eyes == filterZoombini.eyes) continue;
            if (zoombini.feet == filterZoombini.feet) continue;
            if (zoombini.nose == filterZoombini.nose) continue;
            if (zoombini.hair == filterZoombini.hair) continue;
            filteredZoombinis.Add(zoombini);
        }
        ZoombiniAttributePool filteredPool = new ZoombiniAttributePool(filteredZoombinis);
        return filteredPool;
    }

    /// <summary>
    /// Returns a copy of the pool with ONLY zoombinis containing the given
    /// attribute/trait
    /// </summary>
    /// <param name="attribute"></param>
    /// <returns></returns>
    public ZoombiniAttributePool Isolate(AttributeInfo attribute)
    {
        // In the result, the isolated pair's count equals the new SetTotal.
        List<Zoombini> filteredZoombinis = new List<Zoombini>();
        foreach (Zoombini zoombini in _zoombiniData)
        {
            switch ((ZoombiniAttributes)attribute.attributeValue)
            {
                case ZoombiniAttributes.EYES:
                    {
                        if (zoombini.eyes == attribute.traitValue)
                        {
                            filteredZoombinis.Add(zoombini);
                        }
                        break;
                    }
                case ZoombiniAttributes.FEET:
                    {
                        if (zoombini.feet == attribute.traitValue)
                        {
                            filteredZoombinis.Add(zoombini);
                        }
                        break;
                    }
                case ZoombiniAttributes.NOSE:
                    {
                        if (zoombini.nose == attribute.traitValue)
                        {
                            filteredZoombinis.Add(zoombini);
                        }
                        break;
                    }
                case ZoombiniAttributes.HAIR:
                    {
                        if (zoombini.hair == attribute.traitValue)
                        {
                            filteredZoombinis.Add(zoombini);
                        }
                        break;
                    }
            }

        }
        ZoombiniAttributePool filteredPool = new ZoombiniAttributePool(filteredZoombinis);
        return filteredPool;
    }

    /// <summary>
    /// Returns a copy of the pool with a given zoombini removed
    /// </summary>
    /// <param name="z"></param>
    /// <returns></returns>
    public ZoombiniAttributePool RemoveZoombini(Zoombini z)
    {
        List<Zoombini> copiedZoombinis = new List<Zoombini>(_zoombiniData);
        if (copiedZoombinis.Contains(z))
        {
            // Remove takes out only the first equal entry, so one duplicate survives. If z is not
            // found, the error is logged and an unchanged copy is returned.
            copiedZoombinis.Remove(z);
            ZoombiniAttributePool removedSet = new ZoombiniAttributePool(copiedZoombinis);
            return removedSet;
        }
        else
        {
            Debug.LogError("Unable to remove Zoombini " + Zoombini.GetZoombiniDescription(z) + ". Returning copy of pool");
            ZoombiniAttributePool copiedPool = new ZoombiniAttributePool(copiedZoombinis);
            return copiedPool;
        }
    }

    /// <summary>
    /// Returns a copy of the pool with the given zoombinis removed
    /// </summary>
    /// <param name="removeList"></param>
    /// <returns></returns>
    public ZoombiniAttributePool RemoveZoombini(List<Zoombini> removeList)
    {
        List<Zoombini> copiedZoombinis = new List<Zoombini>(_zoombiniData);
        // Each entry in removeList takes out one match, so listing a Zoombini twice removes two
        // equal entries.
        foreach (Zoombini z in removeList)
        {
            if (copiedZoombinis.Contains(z))
            {
                copiedZoombinis.Remove(z);
            }
            else
            {
                Debug.LogError("Unable to remove Zoombini " + Zoombini.GetZoombiniDescription(z) + ". Does not exist in pool.");
            }
        }

        ZoombiniAttributePool removedSet = new ZoombiniAttributePool(copiedZoombinis);
        return removedSet;
    }

    /// <summary>
    /// Returns a random Attribute/Trait combo as attribute info
    /// </summary>
    /// <returns></returns>
    public static AttributeInfo GetRandomPossibleTrait()
    {
        // The integer Range excludes its upper bound, so the attribute is 0 to 3 and the trait is
        // 0 to 4 whatever the per-attribute choice counts are.
        int randomAttribute = UnityEngine.Random.Range(0, 4);
        int randomTrait = UnityEngine.Random.Range(0, 5);
        return new AttributeInfo(randomAttribute, randomTrait);
    }

    #endregion
}
