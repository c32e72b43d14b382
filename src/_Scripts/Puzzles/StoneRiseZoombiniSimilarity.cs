/// <summary>
/// Object that holds data on how many unique similarity matches we have with other Zoombinis
/// </summary>
public class ZoombiniSimilarityInfo
{
	private ZoombiniController													_zoombini;		//Which Zoombini is this information about?
	private System.Collections.Generic.List<ZoombiniController>					_matches;		//ZCs that this ZC shares at least one attribute in common with
	private int																	_hairMatches;	//How many ZCs does this Zoombini have a common attribute of Hair with?
	private int																	_eyeMatches;	//How many ZCs does this Zoombini have a common attribute of Eyes with?
	private int																	_noseMatches;	//How many ZCs does this Zoombini have a common attribute of Nose with?
	private int																	_feetMatches;	//How many ZCs does this Zoombini have a common attribute of Feet with?

	/// <summary>
	/// Constructor parameters will determine the similarity data to store on this object
	/// </summary>
	/// <param name="zoombini"></param>
	/// <param name="potentialMatches"></param>
	public ZoombiniSimilarityInfo(ZoombiniController zoombini, System.Collections.Generic.List<ZoombiniController> potentialMatches)
	{
		_matches = new System.Collections.Generic.List<ZoombiniController> ();
		_zoombini = zoombini;

		// Self is skipped by reference. A Zoombini listed twice in potentialMatches is counted and
		// added twice.
		foreach (ZoombiniController zc in potentialMatches) {
			//Don't count self
			if(_zoombini != zc)
			{
				CheckMatch(zc);
			}
		}
	}

	/// <summary>
	/// Get reference to the zoombini this info object is about
	/// </summary>
	public ZoombiniController Zoombini
	{
		get{ return _zoombini;}
	}

	
	/// <summary>
	/// Get the total number of zoombini we are similar to
	/// </summary>
	public int MatchCount
	{
		// Counts shared traits, not Zoombinis. Example: one other Zoombini sharing hair and eyes
		// adds 2, so this can exceed the size of _matches.
		get{ return _hairMatches + _eyeMatches + _noseMatches + _feetMatches; }
	}
	
	/// <summary>
	/// Check to see if we have anything in common with this Zoombini
	/// </summary>
	/// <param name="potentialMatch"></param>
	private void CheckMatch(ZoombiniController potentialMatch)
	{
		bool match = false;
		if (_zoombini.Data.hair == potentialMatch.Data.hair) {
			_hairMatches++;
			match = true;
		}
		if (_zoombini.Data.eyes == potentialMatch.Data.eyes) {
			_eyeMatches++;
			match = true;
		}
		if (_zoombini.Data.nose == potentialMatch.Data.nose) {
			_noseMatches++;
			match = true;
		}
		if (_zoombini.Data.feet == potentialMatch.Data.feet) {
			_feetMatches++;
			match = true;
		}
		
		// A Zoombini is added once, however many traits it shares.
		if (match) {
			_matches.Add(potentialMatch);
		}
	}
	
	/// <summary>
	/// Determine if this Zoombini has any matches with others
	/// </summary>
	/// <returns></returns>
	public bool HasMatch()
	{
		return (_matches.Count == 0) ? false : true;
	}

	/// <summary>
	/// Returns a random Zoombini we have a match with, this does not remove the match from this ZC and the match
	/// </summary>
	public ZoombiniController GetRandomMatch()
	{
		//Pick one at random, we don't need to be choosy
		int rand = UnityEngine.Random.Range (0, _matches.Count);
		// Needs HasMatch() first: with an empty list, Random.Range(0, 0) returns 0 and the index
		// throws.
		return _matches [rand];
	}

	/// <summary>
	/// Returns all matches that this Zoombini has
	/// </summary>
	/// <returns></returns>
	public System.Collections.Generic.List<ZoombiniController> GetMatches()
	{
		// Returns the live list. RemoveZoombini changes it, so it must not be removed from while a
		// caller is iterating it.
		return _matches;
	}
	
	/// <summary>
	/// Returns the common attribute we have in common with the input Zoombini
	/// </summary>
	/// <param name="match"></param>
	/// <returns></returns>
	public ZoombiniAttributes GetRandomAttributeInCommon(ZoombiniController match)
	{
		System.Collections.Generic.List<ZoombiniAttributes> attributes = new System.Collections.Generic.List<ZoombiniAttributes> ();

		//Build list of attributes we have in common
		if (_zoombini.Data.hair == match.Data.hair) {
			attributes.Add(ZoombiniAttributes.HAIR);
		}
		if (_zoombini.Data.eyes == match.Data.eyes) {
			attributes.Add (ZoombiniAttributes.EYES);
		}
		if (_zoombini.Data.nose == match.Data.nose) {
			attributes.Add(ZoombiniAttributes.NOSE);
		}
		if (_zoombini.Data.feet == match.Data.feet) {
			attributes.Add(ZoombiniAttributes.FEET);
		}

		//Return an attribute of our match at random
		int rand = UnityEngine.Random.Range (0, attributes.Count);
		// The input must share at least one trait; otherwise attributes is empty and the index
		// throws.
		return attributes [rand];
	}

	/// <summary>
	/// Remove this Zoombini from the match list if it is there & update matchcounts appropriately
	/// </summary>
	/// <param name="zoombini"></param>
	public void RemoveZoombini(ZoombiniController zoombini)
	{
		// Counts are decremented only for Zoombinis still in _matches, which keeps them in step
		// with CheckMatch.
		bool contained = _matches.Contains (zoombini);
		if (contained) {
			_matches.Remove (zoombini);
			//Adjust matchcounts
			if (_zoombini.Data.hair == zoombini.Data.hair) {
				_hairMatches--;
			}
			if (_zoombini.Data.eyes == zoombini.Data.eyes) {
				_eyeMatches--;
			}
			if (_zoombini.Data.nose == zoombini.Data.nose) {
				_noseMatches--;
			}
			if (_zoombini.Data.feet == zoombini.Data.feet) {
				_feetMatches--;
			}
		}
	}
}

/// <summary>
/// A null _zoombiniB with NONE means no partner was found.
/// </summary>
public struct ZoombiniSimilarityPair
{
	public ZoombiniController							_zoombiniA;
	public ZoombiniController							_zoombiniB;
	public ZoombiniAttributes							_commonAttribute;

	public ZoombiniSimilarityPair(ZoombiniController zoombiniA, ZoombiniController zoombiniB, ZoombiniAttributes commonAttribute)
	{
		_zoombiniA = zoombiniA;
		_zoombiniB = zoombiniB;
		_commonAttribute = commonAttribute;
	}
}

/// <summary>
/// DetermineBestMatchInCommon builds both pairs with the same second Zoombini.
/// </summary>
public struct ZoombiniSimilarityTrio
{
	public ZoombiniSimilarityPair						_pairA;
	public ZoombiniSimilarityPair						_pairB;
	
	public ZoombiniSimilarityTrio(ZoombiniSimilarityPair pairA, ZoombiniSimilarityPair pairB)
	{
		_pairA = pairA;
		_pairB = pairB;
	}
}

/// <summary>
/// Object that holds all relevant information about the level of similarity between a set Zoombiniset of ZCs
/// </summary>
public class ZoombiniSimilarityMap
{
	/// <summary>
	/// Sorted ascending only at construction. The Prioritize methods reorder it, and counts lowered
	/// by RemoveZoombini are not re-sorted.
	/// </summary>
	private System.Collections.Generic.List<ZoombiniSimilarityInfo>		_matches;		//All ZCs in the set sorted in order of lowest to highest match count
	private System.Collections.Generic.Dictionary<ZoombiniController, ZoombiniSimilarityInfo> _matchMap; //ZC - ZCSI lookup map

	/// <summary>
	/// Parameter defines the set of ZCs used to build similarity information
	/// </summary>
	/// <param name="zoombinis"></param>
	public ZoombiniSimilarityMap(System.Collections.Generic.List<ZoombiniController> zoombinis)
	{
		_matches = new System.Collections.Generic.List<ZoombiniSimilarityInfo> ();
		_matchMap = new System.Collections.Generic.Dictionary<ZoombiniController, ZoombiniSimilarityInfo> ();

		//Build out all our zoombini info
		foreach (ZoombiniController zc in zoombinis) {
			// Passes the full list; ZoombiniSimilarityInfo skips the Zoombini itself.
			ZoombiniSimilarityInfo info = new ZoombiniSimilarityInfo(zc, zoombinis);

			//Build sorted list by num connected Zoombinis
			bool insert = true;
			for(int i=0; i<_matches.Count; i++)
			{
				ZoombiniSimilarityInfo toCompare = _matches[i];
				// The new entry goes before the first entry with an equal or higher count, so it
				// lands ahead of earlier ties. Example: counts [1, 3] plus a new 3 give [1, new 3,
				// 3].
				if(info.MatchCount <= toCompare.MatchCount)
				{
					_matches.Insert(i, info);
					// Add throws if the same ZoombiniController appears twice in the input.
					_matchMap.Add(zc, info);
					insert = false;
					break;
				}
			}

			// insert stays true when the list is empty or every existing count is lower, so the
			// entry goes at the end.
			if(_matches.Count == 0 || insert)
			{
				_matches.Add(info);
				_matchMap.Add(zc, info);
			}
		}
	}

	/// <summary>
	/// Copy Constructor to Create a copy of the current similarity map
	/// </summary>
	/// <param name="toCopy"></param>
	public ZoombiniSimilarityMap(ZoombiniSimilarityMap toCopy)
	{
		_matches = new System.Collections.Generic.List<ZoombiniSimilarityInfo> ();
		_matchMap = new System.Collections.Generic.Dictionary<ZoombiniController, ZoombiniSimilarityInfo> ();
		
		foreach (ZoombiniSimilarityInfo zcsi in toCopy._matches) {
			// Each copy is rebuilt from the entry's current matches, which gives independent lists
			// and recomputed counts while keeping the source order.
			ZoombiniSimilarityInfo copy = new ZoombiniSimilarityInfo(zcsi.Zoombini, zcsi.GetMatches());
			_matches.Add(copy);
			_matchMap.Add(copy.Zoombini, copy);
		}
	}

	/// <summary>
	/// Check if we have any matches left to make
	/// </summary>
	/// <returns></returns>
	public bool HasZoombinisRemaining()
	{
		return (_matches.Count == 0) ? false : true;
	}

	/// <summary>
	/// Returns the number of ZCs remaining
	/// </summary>
	/// <returns></returns>
	public int Matches()
	{
		return _matches.Count;
	}

	/// <summary>
	/// Returns a list of all Zoombinis
	/// </summary>
	/// <returns></returns>
	public System.Collections.Generic.List<ZoombiniController> GetZoombiniControllers()
	{
		System.Collections.Generic.List<ZoombiniController> zoombinis = new System.Collections.Generic.List<ZoombiniController> ();
		foreach (ZoombiniSimilarityInfo zsi in _matches) {
			zoombinis.Add(zsi.Zoombini);
		}
		return zoombinis;
	}

	/// <summary>
	/// Determine if more similarities will exist in this group
	/// </summary>
	/// <returns></returns>
	public bool MoreSimilaritiesExist()
	{
		foreach (ZoombiniSimilarityInfo zcsi in _matches) {
			if(zcsi.HasMatch())
			{
				return true;
			}
		}
		//No similarities exist
		return false;
	}

	/// <summary>
	/// Promotes a set of Zoombinis up the priority chain
	/// This is used when dealing with sub groups
	/// </summary>
	/// <param name="zoombinis"></param>
	public void PrioritizeZoombinisAsLeastConnected(System.Collections.Generic.List<ZoombiniController> zoombinis)
	{
		//Promote the parent zoombini to the front of the list
		foreach (ZoombiniController zc in zoombinis) {
			// Each listed Zoombini must still be in the map, or the indexer throws. Each is moved
			// to the front in turn, so the last listed ends up first. Example: [A, B] gives B, A,
			// then the rest.
			ZoombiniSimilarityInfo info = _matchMap[zc];
			_matches.Remove(info);
			_matches.Insert(0, info);
		}
	}

	/// <summary>
	/// Promotes a set of Zoombinis up the priority chain
	/// This is used when dealing with sub groups
	/// </summary>
	/// <param name="zoombinis"></param>
	public void PrioritizeZoombinisAsMostConnected(System.Collections.Generic.List<ZoombiniController> zoombinis)
	{
		//Move the parent zoombini to the end of the list
		foreach (ZoombiniController zc in zoombinis) {
			// Appended in order, so the last listed ends up at the very end, where
			// GetMostConnectedZoombini reads.
			ZoombiniSimilarityInfo info = _matchMap[zc];
			_matches.Remove(info);
			_matches.Add(info);
		}
	}

	/// <summary>
	/// Returns the least connected pair from this map
	/// </summary>
	/// <returns></returns>
	public ZoombiniSimilarityPair GetLeastConnectedPair()
	{
		//Get the fist node in the sorted list & find the node that is least connected
		ZoombiniSimilarityInfo zcsi1 = _matches[0];
		// Needs at least one Zoombini remaining. The front entry depends on the current order,
		// which the Prioritize methods may have changed.
		System.Collections.Generic.List<ZoombiniController> matches = zcsi1.GetMatches();
		ZoombiniSimilarityInfo zcsiHold = null;
		//Iterate through all known matches to find the topological node
		foreach (ZoombiniController zc in matches) {
			ZoombiniSimilarityInfo zcsi2 = _matchMap[zc];
			// The strict > keeps the first match found on ties.
			if(zcsiHold == null || zcsiHold.MatchCount > zcsi2.MatchCount)
			{
				zcsiHold = zcsi2;
			}
		}

		//Singleton Trim - If we can't find a match, return this Zoombini
		if (zcsiHold == null) {
			// A Zoombini with no matches left is removed and returned alone, with a null partner
			// and NONE.
			RemoveZoombini (zcsi1.Zoombini);
			return new ZoombiniSimilarityPair (zcsi1.Zoombini, null, ZoombiniAttributes.NONE);
		}

		//Get a common attribute we will be using in matching
		ZoombiniAttributes attribute = zcsi1.GetRandomAttributeInCommon(zcsiHold.Zoombini);

		//Remove these Zoombinis from the Map
		RemoveZoombini(zcsi1.Zoombini);
		// Removal strips both Zoombinis from every other entry's matches and counts, so the next
		// call sees the reduced set.
		RemoveZoombini(zcsiHold.Zoombini);

		//Return pair holding the ZoombiniControllers
		return new ZoombiniSimilarityPair (zcsi1.Zoombini, zcsiHold.Zoombini, attribute);
	}

	/// <summary>
	/// Returns the most connected ZC from the top most connected list
	/// </summary>
	/// <returns></returns>
	public ZoombiniController GetMostConnectedZoombini()
	{
		// Needs at least one remaining entry.
		return _matches [_matches.Count - 1].Zoombini;
	}

	/// <summary>
	/// Returns the 2nd most connected ZC from the top most connected list
	/// </summary>
	/// <returns></returns>
	public ZoombiniController GetSecondMostConnectedZoombini()
	{
		// Needs at least two remaining entries.
		return _matches [_matches.Count - 2].Zoombini;
	}

	/// <summary>
	/// Find the closest node relative to the input Zoombini
	/// If a legit Zoombini exists return a similarity pair with data, otherwise just returns a Pair with an input zoombini
	/// </summary>
	/// <param name="zc"></param>
	/// <returns></returns>
	public ZoombiniSimilarityPair GetMatchWithLeastConnections(ZoombiniController zc, ZoombiniController ignore = null)
	{
		//Get the info of the input Zoombini & find the match that is least connected
		ZoombiniSimilarityInfo zcsi1 = _matchMap[zc];
		System.Collections.Generic.List<ZoombiniController> matches = zcsi1.GetMatches();
		ZoombiniSimilarityInfo zcsiHold = null;
		//Iterate through all known matches to find the topological node
		foreach (ZoombiniController zcMatch in matches) {
			ZoombiniSimilarityInfo zcsi2 = _matchMap[zcMatch];
			if(zcsiHold == null || zcsiHold.MatchCount > zcsi2.MatchCount)
			{
				// Unlike GetLeastConnectedPair, this removes nothing from the map. The default
				// null ignore matches no entry.
				if(zcsi2.Zoombini != ignore)
				{
				zcsiHold = zcsi2;
				}
			}
		}
		//Singleton Trim - If we can't find a match, return this Zoombini
		if (zcsiHold == null) {
			// No partner: returns the input alone with NONE.
			return new ZoombiniSimilarityPair (zcsi1.Zoombini, null, ZoombiniAttributes.NONE);
		}
		//Get a common attribute we will be using in matching
		ZoombiniAttributes attribute = zcsiHold.GetRandomAttributeInCommon(zcsi1.Zoombini);
		//Return pair holding the ZoombiniControllers
		return new ZoombiniSimilarityPair (zcsi1.Zoombini, zcsiHold.Zoombini, attribute);
	}

	/// <summary>
	/// Find the closest node relative to the input Zoombini
	/// If a legit Zoombini exists return a similarity pair with data, otherwise just returns a Pair with an input zoombini
	/// </summary>
	/// <param name="zc"></param>
	/// <returns></returns>
	public ZoombiniSimilarityPair GetMatchWithMostConnections(ZoombiniController zc, ZoombiniController ignore = null)
	{
		//Get the info of the input Zoombini & find the match that is most connected
		ZoombiniSimilarityInfo zcsi1 = _matchMap[zc];
		System.Collections.Generic.List<ZoombiniController> matches = zcsi1.GetMatches();
		ZoombiniSimilarityInfo zcsiHold = null;
		//Iterate through all known matches to find the topological node
		foreach (ZoombiniController zcMatch in matches) {
			ZoombiniSimilarityInfo zcsi2 = _matchMap[zcMatch];
			// The strict < keeps the first match found on ties. Nothing is removed from the map.
			if(zcsiHold == null || zcsiHold.MatchCount < zcsi2.MatchCount)
			{
				if(zcsi2.Zoombini != ignore)
				{
				zcsiHold = zcsi2;
				}
			}
		}
		//Singleton Trim - If we can't find a match, return this Zoombini
		if (zcsiHold == null) {
			return new ZoombiniSimilarityPair (zcsi1.Zoombini, null, ZoombiniAttributes.NONE);
		}
		//Get a common attribute we will be using in matching
		ZoombiniAttributes attribute = zcsiHold.GetRandomAttributeInCommon(zcsi1.Zoombini);
		//Return pair holding the ZoombiniControllers
		return new ZoombiniSimilarityPair (zcsi1.Zoombini, zcsiHold.Zoombini, attribute);
	}

	/// <summary>
	/// Return a list of matches in common from the 2 input Zoombinis
	/// </summary>
	/// <param name="zc1"></param>
	/// <param name="zc2"></param>
	/// <returns></returns>
	public System.Collections.Generic.List<ZoombiniController> FindMatchesInCommon(ZoombiniController zc1, ZoombiniController zc2)
	{
		//Get Matches of each Zoombini in question
		ZoombiniSimilarityInfo zcsi1 = _matchMap[zc1];
		ZoombiniSimilarityInfo zcsi2 = _matchMap[zc2];
		System.Collections.Generic.List<ZoombiniController> zoombinis1 = zcsi1.GetMatches();
		System.Collections.Generic.List<ZoombiniController> zoombinis2 = zcsi2.GetMatches();

		System.Collections.Generic.List<ZoombiniController> zoombinisInCommon = new System.Collections.Generic.List<ZoombiniController>();

		//Determine which zoombinis they both match with
		foreach (ZoombiniController t1 in zoombinis1) {
			// The result keeps zc1's match order.
			if(zoombinis2.Contains(t1))
			{
				//Found a match in common
				zoombinisInCommon.Add(t1);
			}
		}

		//Return the list
		return zoombinisInCommon;
	}

	/// <summary>
	/// Determines which match of the three compared Zoombinis should be removed from the set of Zoombinis visiable in the puzzle
	/// </summary>
	/// <param name="zc1"></param>
	/// <param name="zc2"></param>
	/// <param name="matches"></param>
	/// <returns></returns>
	public ZoombiniSimilarityTrio DetermineBestMatchInCommon(ZoombiniController zc1, ZoombiniController zc2, System.Collections.Generic.List<ZoombiniController> matches)
	{
		// matches must be non-empty, and each must share a trait with both zc1 and zc2, as
		// FindMatchesInCommon's output does. Nothing is removed from the map.
		ZoombiniSimilarityInfo zcsiHold = null;

		//Remove the match that has the fewest connections to improve our chances of finding a match 
		//later on and to eliminate the most occurances of
		foreach (ZoombiniController zc in matches) {
			ZoombiniSimilarityInfo zcsi = _matchMap[zc];
			if(zcsiHold == null || zcsi.MatchCount < zcsiHold.MatchCount)
			{
				zcsiHold = zcsi;
			}
		}

		//Get common attribute values
		ZoombiniAttributes attribute1 = zcsiHold.GetRandomAttributeInCommon (zc1);
		// Chosen separately, so the two pairs may name different traits.
		ZoombiniAttributes attribute2 = zcsiHold.GetRandomAttributeInCommon (zc2);

		//Create pairs
		ZoombiniSimilarityPair pair1 = new ZoombiniSimilarityPair (zc1, zcsiHold.Zoombini, attribute1);
		ZoombiniSimilarityPair pair2 = new ZoombiniSimilarityPair (zc2, zcsiHold.Zoombini, attribute2);

		//Create trio
		ZoombiniSimilarityTrio trio = new ZoombiniSimilarityTrio (pair1, pair2);

		//Return the trio
		return trio;
	}

	/// <summary>
	/// Remove this ZC from the map
	/// </summary>
	/// <param name="zoombini"></param>
	public void RemoveZoombini(ZoombiniController zoombini)
	{
		ZoombiniSimilarityInfo removal = null;
		foreach (ZoombiniSimilarityInfo zsi in _matches) {
			// One pass strips the Zoombini from every other entry and finds its own entry.
			if(zsi.Zoombini != zoombini){zsi.RemoveZoombini(zoombini);}else{removal = zsi;}
		}
		// For a Zoombini not in the map, removal stays null and both Remove calls do nothing.
		_matches.Remove (removal);
		_matchMap.Remove (zoombini);
	}
}
