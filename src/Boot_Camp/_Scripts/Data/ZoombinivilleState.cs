/*
 * Holds saved state: the travel parties that have arrived, the buildings awarded, and whether the
 * banner has been seen. ToJSON writes the parties through TravelParty.ToJSON, the awards as their
 * pipe-joined strings, and the banner flag as "1" or "0". FromJSON rebuilds the same three items
 * from those keys. AwardEarned adds at most one building per path and level, in the order earned,
 * and GetAwardForBuilding reads them back by a building id that starts at 1.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class ZoombinivilleState : ISaveable {
	
    private List<TravelParty> _parties;
    private List<ZoombinivilleAward> _awards;
    private bool _hasSeenBanner = false;

	public ZoombinivilleState() {
		this._parties = new List<TravelParty>();
        this._awards = new List<ZoombinivilleAward>();
	}

    public ZoombinivilleState(JSONNode initialData) : this() {
        // A null node leaves both lists empty and the banner flag false.
        if(initialData != null) {
            this.FromJSON(initialData);
        }
    }

    public int BuildingAwardCount {
        get { return _awards.Count; }
    }

    public bool HasSeenBanner {
        get { return _hasSeenBanner; }
        set { this._hasSeenBanner = value; }
    }

    public JSONNode ToJSON() {
        JSONClass jsonData = new JSONClass();

        JSONArray arrivedData = new JSONArray();
        foreach (TravelParty tp in this._parties) {
            arrivedData[-1] = tp.ToJSON();
        }
        jsonData["parties"] = arrivedData;

        JSONArray awardData = new JSONArray();
        foreach (ZoombinivilleAward za in _awards) {
            awardData[-1] = za.ToString();
        }
        jsonData["awards"] = awardData;

        jsonData["hasSeenBanner"] = this._hasSeenBanner ? "1" : "0";

        return jsonData;
    }

    public void FromJSON(JSONNode input) {
        this._parties = new List<TravelParty>();
        this._awards = new List<ZoombinivilleAward>();

        // Both the "parties" and "awards" arrays must be present; a missing one gives null here,
        // and the foreach over it throws.
        JSONArray arrived = input["parties"] as JSONArray;
        foreach (JSONNode node in arrived) {
            this._parties.Add( new TravelParty(node) );
        }

        JSONArray awards = input["awards"] as JSONArray;
        foreach (JSONNode node in awards) {
            ZoombinivilleAward za = new ZoombinivilleAward();
            za.FromString((string)node);
            this._awards.Add( za );
        }

        // When the key is absent or empty, the flag keeps its current value. Otherwise only 1 sets
        // it true, and a non-number makes int.Parse throw.
        if (input["hasSeenBanner"] != string.Empty && input["hasSeenBanner"] != null) {
            this._hasSeenBanner = int.Parse((string)input["hasSeenBanner"]) == 1 ? true : false;
        }
    }

    public void AddNewParty( TravelParty newParty ) {
        // Stores the result of Clone rather than the caller's object.
        TravelParty tp = newParty.Clone();
        if(this._parties == null) {
            this._parties = new List<TravelParty>();
        }
        this._parties.Add( tp );
    }

    public int CountOccupants() {
        int count = 0;
        // Sums TravelParty.CountParty over every stored party; 0 when there are none.
        foreach( TravelParty tp in this._parties ) {
            count += tp.CountParty();
        }

        return count;
    }

    public int CountParties() {
        return this._parties.Count;
    }

    public TravelParty GetMostRecentParty() {
        TravelParty mostRecent = null;
        if (this._parties != null && this._parties.Count > 0) {
            // Parties are appended in arrival order, so the last entry is the most recent.
            mostRecent = this._parties[this._parties.Count - 1];
        }
        return mostRecent;
    }

    /// <summary>
    /// A new award has been earned.  Currently this means a new building.
    /// </summary>
    public void AwardEarned(int path, int level) {
        // only add one building per path-level combo
        bool needsBuilding = true;
        foreach (ZoombinivilleAward award in _awards) {
            if (award.for_path == path && award.for_level == level) {
                needsBuilding = false;
                break;
            }
        }

        if (needsBuilding) {
            DateTime now = DateTime.Now;
            // The date uses commas, not "|", so it does not clash with the separator that
            // ZoombinivilleAward.ToString uses.
            string date = string.Format("{0},{1},{2}", now.Month, now.Day, now.Year);
            ZoombinivilleAward za = new ZoombinivilleAward();
            za.for_path = path;
            za.for_level = level;
            za.on_date = date;
            za.has_been_seen = false;

            _awards.Add(za);

            Debug.Log("Awarding building");


            // Sends an achievement event carrying the new building total to MainController's
            // arcade log.
            ZMBLogData data = new ZMBLogData(ZMBLogEventType.ACHIEVEMENT_ZOOMBINIVILLE_BUILDING, null);
            data.eventData["buildingCount"] = this._awards.Count.ToString();
            MainController.Instance.DataArcadeLog(data);
        }
    }

    public ZoombinivilleAward GetAwardForBuilding( int building_id ) {
        ZoombinivilleAward zoomAward = null;

        // Building ids start at 1, so id 1 reads the first award earned; an id past the count
        // gives null.
        int buildingArrayOffset = building_id - 1;
        if (buildingArrayOffset < this._awards.Count ) {
            zoomAward = this._awards[buildingArrayOffset];
        }

        return zoomAward;
    }

    public int GetFirstZoombiniArrived() {
        int zoombiniId = -1;
        if (this._parties.Count > 0) {
            TravelParty firstParty = this._parties[0];
            // Returns the first ID of the earliest stored party, or -1 when there are no parties.
            zoombiniId = firstParty.IDs[0];
        }

        return zoombiniId;
    }
}
