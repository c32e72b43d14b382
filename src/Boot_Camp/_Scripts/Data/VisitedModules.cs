/*
 * Records three visit counts for each Module: journey-mode visits, level-2 visits and visits in
 * any mode. Each count is kept in a list indexed by the Module's integer value. The lists are
 * sized to the number of Module values when built and padded to that size after loading. ToJSON
 * writes the three lists as arrays of number strings under "journey", "lev2" and "total", and
 * FromJSON reads them back. The increment method grows a list when a Module lies past its end, and
 * the getters return 0 or false there.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class VisitedModules : ISaveable {

    private List<int> _journeyVisitCounts;
    private List<int> _level2Counts;
    private List<int> _totalVisitCounts;


    public VisitedModules() {

        this._journeyVisitCounts = new List<int>();
        this._level2Counts = new List<int>();
        this._totalVisitCounts = new List<int>();

        // Each module is an element of the Module enum
        Array enumArray = System.Enum.GetValues(typeof(Module));
        foreach(Module m in enumArray)
        {
            this._journeyVisitCounts.Add(0);
            this._level2Counts.Add(0);
            this._totalVisitCounts.Add(0);
        }
    }

    /**
     * Build the visit counts from a JSON value, if one is given.
     */
	public VisitedModules( JSONNode initData ) : this() {

        // A null node leaves every count at zero from the parameterless constructor.
        if (initData != null) {
            this.FromJSON(initData);
        }
	}

    public JSONNode ToJSON() {
        JSONClass jsonData = new JSONClass();

        JSONArray journeyData = new JSONArray();
        JSONArray lev2Data = new JSONArray();
        JSONArray totalData = new JSONArray();

        foreach (int count in this._journeyVisitCounts)
        {
            // In SimpleJSON, assigning to index -1 appends a new element.
            journeyData[-1] = count.ToString();
        }

        foreach (int count in this._level2Counts)
        {
            lev2Data[-1] = count.ToString();
        }

        foreach (int count in this._totalVisitCounts)
        {
            totalData[-1] = count.ToString();
        }

        jsonData["journey"] = journeyData;
        jsonData["lev2"] = lev2Data;
        jsonData["total"] = totalData;

        return jsonData;
    }

    /**
     * Convert a data storage value into a runtime value.
     */
    public void FromJSON(JSONNode input)
    {
        this._journeyVisitCounts = new List<int>();
        this._level2Counts = new List<int>();
        this._totalVisitCounts = new List<int>();

        // The `as` cast yields null when a key is missing or is not an array, which the checks
        // below rely on.
        JSONArray journeys = input["journey"] as JSONArray;
        JSONArray lev2s = input["lev2"] as JSONArray;
        JSONArray totals = input["total"] as JSONArray;

        // it may be valid for one of these to be null, as the file format doesn't require that the visit data be present.
        // in the absence of info about the visit counts, we recreate a blank state
        if (journeys != null)
        {
            // Int32.Parse throws on any entry that is not an integer string, so one bad entry
            // stops the load.
            foreach (JSONNode j in journeys)
            {
                // JSON saves ints as strings, so we have to do the conversion to and from
                this._journeyVisitCounts.Add(Int32.Parse((string)j));
            }
        }

        if (lev2s != null)
        {
            foreach (JSONNode l in lev2s)
            {
                this._level2Counts.Add(Int32.Parse((string)l));
            }
        }
        
        if (totals != null)
        {
            foreach (JSONNode l in totals)
            {
                this._totalVisitCounts.Add(Int32.Parse((string)l));
            }
        }

        // Pads each list with zeros up to one entry per Module value, so a short or missing array
        // still gives every Module a count; longer lists are kept as read.
        Array enumArray = System.Enum.GetValues(typeof(Module));
        if (this._journeyVisitCounts.Count < enumArray.Length)
        {
            for (int i = this._journeyVisitCounts.Count; i < enumArray.Length; i++)
            {
                this._journeyVisitCounts.Add(0);
            }
        }

        if (this._level2Counts.Count < enumArray.Length)
        {
            for (int i = this._level2Counts.Count; i < enumArray.Length; i++)
            {
                this._level2Counts.Add(0);
            }
        }

        if (this._totalVisitCounts.Count < enumArray.Length)
        {
            for (int i = this._totalVisitCounts.Count; i < enumArray.Length; i++)
            {
                this._totalVisitCounts.Add(0);
            }
        }
    }

    public bool GetModuleVisitedInJourneyMode( Module m)
    {
        bool visited = false;
        // Modules past the end of the list read as not visited.
        if (m < (Module)this._journeyVisitCounts.Count)
        {
            visited = this._journeyVisitCounts[(int)m] > 0;
        }

        return visited;
    }

    public void IncrementModuleVisitCount( Module m, int level = 0, PuzzleMode mode = PuzzleMode.JOURNEY)
    {
        // Only journey mode touches the journey and level-2 lists; the total below rises in every
        // mode.
        if (mode == PuzzleMode.JOURNEY)
        {
            while (m >= (Module)this._journeyVisitCounts.Count)
            {
                this._journeyVisitCounts.Add(0);
            }

            int count = this._journeyVisitCounts[(int)m];
            // Capped at 9999; e.g. 9998 becomes 9999 and stays there on later visits.
            int newCount = UnityEngine.Mathf.Min(++count, 9999);

            this._journeyVisitCounts[(int)m] = newCount;

            // Only level 1 adds to the level-2 count, which stops at 3; e.g. a 4th such visit
            // leaves it at 3.
            if (level == 1) {
                while (m >= (Module)this._level2Counts.Count)
                {
                    this._level2Counts.Add(0);
                }

                int l2 = this._level2Counts[(int)m];
                int newL2 = UnityEngine.Mathf.Min(++l2, 3);

                this._level2Counts[(int)m] = newL2;
            }
        }

        // Adds zeros until m is a valid index.
        while (m >= (Module)this._totalVisitCounts.Count)
        {
            this._totalVisitCounts.Add(0);
        }
        int total = this._totalVisitCounts[(int)m];
        int newTotal = UnityEngine.Mathf.Min(++total, 9999);

        this._totalVisitCounts[(int)m] = newTotal;
    }

    public int CountVisitsJourneyMode( Module m)
    {
        int visits = 0;
        // Returns 0 for a Module past the end of the list; the two getters below do the same.
        if (m < (Module)this._journeyVisitCounts.Count)
        {
            visits = this._journeyVisitCounts[(int)m];
        }

        return visits;
    }

    public int CountLevel2Visits( Module m)
    {
        int visits = 0;
        if (m < (Module)this._level2Counts.Count)
        {
            visits = this._level2Counts[(int)m];
        }

        return visits;
    }

    public int CountTotalVisits( Module m)
    {
        int visits = 0;
        if (m < (Module)this._totalVisitCounts.Count)
        {
            visits = this._totalVisitCounts[(int)m];
        }

        return visits;
    }
}
