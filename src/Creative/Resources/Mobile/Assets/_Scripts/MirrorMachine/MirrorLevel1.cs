/*
 * Builds and scores a mirror puzzle: a puzzle zoombini passed through fixed left-side filters is
 * compared with a shard passed through right-side filters. ConfigureShards runs first. It fills
 * the shared MirrorMachineController.MirrorShards list with eight distinct random shards,
 * randomizes the left filters, and then copies the left output's traits onto the right filters and
 * one shard. ConfigureShards, Submit and CountRemainingMatches all build the same two part lists
 * for FilterZoombiniList: the zoombini followed by the left filters in list order, and the shard
 * followed by the right filters from last to first. PuzzleZoombinis and _zoombiniControllers are
 * expected to stay aligned by index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MirrorLevel1 : MirrorLevel0
{
	protected const int ZMB_SHARD_MATCHES = 1;
	
	/// <summary>
	/// Filters fixed on the left platform; each gets one or two random traits in ConfigureShards
	/// and is applied after the zoombini in list order.
	/// </summary>
	[SerializeField] private List<MirrorShard> _leftFilters;
	/// <summary>
	/// Filters on the right platform; only indices 0 and 1 are given traits, so the list needs at
	/// least two entries, and they are combined after the shard from last to first.
	/// </summary>
	[SerializeField] private List<MirrorShard> _rightFilters;
	
	protected override void ConfigureShards()
	{
		MirrorMachineController.MirrorShards = new List<MirrorShard>();
		// Eight shards are created, and each one's pickup and drop events are routed to
		// OnShardPickedUp and OnShardDropped.
		for (int i = 0; i < 8; i++) {
			GameObject shardObj = MirrorMachineController.GetSmallShard();
			shardObj.transform.parent = transform;
			MirrorShard shard = shardObj.GetComponent<MirrorShard>();
			shard.InitWithRandom();
			shard.shardPickedUp += OnShardPickedUp;
			shard.shardDropped += OnShardDropped;
			MirrorMachineController.MirrorShards.Add(shard);
		}
		
		// Make sure the shards are all unique, and not in the puzzle zoombinis
		bool allUnique = false;
		// Rerolls any shard that looks like a puzzle zoombini or like another shard, and repeats
		// the whole pass until a pass changes nothing, since a reroll can create a new collision.
		while (!allUnique) {
			allUnique = true;
			for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
				for (int j = 0; j < MirrorMachineController.PuzzleZoombinis.Count; j++) {
					if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[i].Data, MirrorMachineController.PuzzleZoombinis[j])) {
						MirrorMachineController.MirrorShards[i].InitWithRandom();
						allUnique = false;
					}
				}
			}
			
			for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
				for (int j = 0; j < MirrorMachineController.MirrorShards.Count; j++) {
					if (j == i) continue;
					if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[i].Data, MirrorMachineController.MirrorShards[j].Data)) {
						MirrorMachineController.MirrorShards[i].InitWithRandom();
						allUnique = false;
					}
				}
			}
		}
		
		// Set the left filters to random traits, no trait used twice
		System.Random rand = new System.Random();
		// Records the values already given to each attribute across the left filters; a repeated
		// value is rerolled, so no two settings share the same attribute and value pair.
		Dictionary<ZoombiniAttributes, List<int>> takenTraits = new Dictionary<ZoombiniAttributes, List<int>>();
		for (int i = 0; i < _leftFilters.Count; i++) {
			// rand.Next(1, 3) returns 1 or 2, so each filter sets one or two attributes; drawing
			// the same attribute twice for one filter overwrites the first value.
			int numMods = rand.Next(1, 3);
			for (int j = 0; j < numMods; j++) {
				ZoombiniAttributes randAttribute = Zoombini.GetRandomZoombiniAttribute();
				int randValue = Zoombini.GetRandomZoombiniTrait();
				if (takenTraits.ContainsKey(randAttribute) == true) {
					while (takenTraits[randAttribute].Contains(randValue) == true) {
						randValue = Zoombini.GetRandomZoombiniTrait(); 
					}
					takenTraits[randAttribute].Add(randValue);
				} else {
					takenTraits.Add(randAttribute, new List<int>(new int[] { randValue }));
				}
				_leftFilters[i].Data.SetAttributeValue(randAttribute, randValue);
			}
			_leftFilters[i].InitWithDataPlatform();
		}
		
		List<MultipartBodyController> combinedParts = new List<MultipartBodyController>();
		// The left output comes from one randomly chosen puzzle zoombini run through all the left
		// filters.
		ZoombiniController zController = ListEx.GetRandomElement(_zoombiniControllers);
		combinedParts.Add(zController);
		for (int i = 0; i < _leftFilters.Count; i++) {
			combinedParts.Add(_leftFilters[i]);
		}
		Zoombini leftOutputZoombini = FilterZoombiniList(combinedParts);
		
		// Starts from a random zoombini; the loops below overwrite some of its traits with the
		// left output's.
		Zoombini bestShardZoombini = Zoombini.GenerateRandomSet(1)[0];
		
		// Spread the left side's output traits over the right filters and one shard
		List<int> usedPieces = new List<int>();
		List<int> usedAttributeIndices = new List<int>();
		// Pieces 1 to 3 map to right filter 1, right filter 0 and the best shard. Each pass gives
		// an unused piece an unused attribute index from 0 to 3, so after three passes each piece
		// holds one left output trait and one index remains.
		while (usedPieces.Count < 3) {
			int randPiece = rand.Next(1, 4);
			int randAttributeInd = rand.Next(0, 4);
			while (usedPieces.Contains(randPiece)) {
				randPiece = rand.Next(1, 4);
			}
			while (usedAttributeIndices.Contains(randAttributeInd)) {
				randAttributeInd = rand.Next(0, 4);
			}
			usedPieces.Add(randPiece);
			usedAttributeIndices.Add(randAttributeInd);
			if (randPiece == 1) {
				_rightFilters[1].Data.SetAttributeValue((ZoombiniAttributes)randAttributeInd, leftOutputZoombini.GetTraitValue((ZoombiniAttributes)randAttributeInd));
			}
			if (randPiece == 2) {
				_rightFilters[0].Data.SetAttributeValue((ZoombiniAttributes)randAttributeInd, leftOutputZoombini.GetTraitValue((ZoombiniAttributes)randAttributeInd));
			}
			if (randPiece == 3) {
				bestShardZoombini.SetAttributeValue((ZoombiniAttributes)randAttributeInd, leftOutputZoombini.GetTraitValue((ZoombiniAttributes)randAttributeInd));
			}
		}
		
		// The one remaining index goes to a random piece. For example, if indices 2, 0 and 3 were
		// used, index 1 is copied to whichever piece randPiece2 picks, so all four left output
		// traits land on the right side.
		int randPiece2 = rand.Next(1, 4);
		int randAttributeInd2 = rand.Next(0, 4);
		while (usedAttributeIndices.Contains(randAttributeInd2)) {
			randAttributeInd2 = rand.Next(0, 4);
		}
		if (randPiece2 == 1) {
			_rightFilters[1].Data.SetAttributeValue((ZoombiniAttributes)randAttributeInd2, leftOutputZoombini.GetTraitValue((ZoombiniAttributes)randAttributeInd2));
		}
		if (randPiece2 == 2) {
			_rightFilters[0].Data.SetAttributeValue((ZoombiniAttributes)randAttributeInd2, leftOutputZoombini.GetTraitValue((ZoombiniAttributes)randAttributeInd2));
		}
		if (randPiece2 == 3) {
			bestShardZoombini.SetAttributeValue((ZoombiniAttributes)randAttributeInd2, leftOutputZoombini.GetTraitValue((ZoombiniAttributes)randAttributeInd2));
		}
		
		for (int i = 0; i < _rightFilters.Count; i++) {
			_rightFilters[i].InitWithDataPlatform();
		}
		
		// One randomly chosen shard takes the best shard's traits in place of its random look.
		ListEx.GetRandomElement(MirrorMachineController.MirrorShards).InitWithData(bestShardZoombini.Clone());
		
		string debugString = string.Empty;
		debugString += "Left: ";
		debugString += Environment.NewLine;
		debugString += Zoombini.GetZoombiniDescription(zController.Data);
		debugString += Environment.NewLine;
		debugString += "Right: ";
		debugString += Environment.NewLine;
		
		// Adds to the debug text each shard whose right-side output matches the left output, using
		// the same part order as Submit.
		for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
			List<MultipartBodyController> combinedParts2 = new List<MultipartBodyController>();
			combinedParts2.Add(MirrorMachineController.MirrorShards[i]);
			
			for (int j = _rightFilters.Count - 1; j >= 0; j--) {
				combinedParts2.Add(_rightFilters[j]);
			}
			Zoombini rightOutputZoombini = FilterZoombiniList(combinedParts2);
			
			if (Zoombini.CheckAppearanceEquality(leftOutputZoombini, rightOutputZoombini)) {
				debugString += Zoombini.GetZoombiniDescription(MirrorMachineController.MirrorShards[i].Data);
				debugString += Environment.NewLine;
			}
		}		
		
		DebugText.Instance.SetText(debugString);
		
		// The shuffle comes after seeding, so the list order no longer shows which shard received
		// the seeded traits.
		ListEx.Randomize(MirrorMachineController.MirrorShards);
		for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
			MirrorMachineController.MirrorShards[i].FlattenImage();
			_shardIntroDestinationGroup.AddToRandomAvailable(MirrorMachineController.MirrorShards[i]);
			_shardIntroDestinationGroup.SnapIntoPosition(MirrorMachineController.MirrorShards[i]);
		}
	}
	
	public override void Submit()
	{
		List<MultipartBodyController> combinedParts = new List<MultipartBodyController>();
		// The dropped occupants go first, so they are combined before the filters.
		combinedParts.AddRange(_leftDroppedGroup.Occupants);
		// Left side filters never move over to the dropspot, they stay on the platform
		for (int i = 0; i < _leftFilters.Count; i++) {
			combinedParts.Add(_leftFilters[i]);
		}
		List<MultipartBodyController> combinedParts2 = new List<MultipartBodyController>();
		combinedParts2.AddRange(_rightDroppedGroup.Occupants);
		for (int i = _rightFilters.Count - 1; i >= 0; i--) {
			combinedParts2.Add(_rightFilters[i]);
		}
		
		Zoombini leftFilteredZoombini = FilterZoombiniList(combinedParts);
		Zoombini rightFilteredZoombini = FilterZoombiniList(combinedParts2);

		DoMirrorAnimation(_leftDroppedGroup.GetFirstZoombiniController() as ZoombiniController, leftFilteredZoombini, rightFilteredZoombini);
		// The submitted zoombini leaves both PuzzleZoombinis and _zoombiniControllers, which keeps
		// the two lists aligned by index for CountRemainingMatches.
		MirrorMachineController.PuzzleZoombinis.Remove(_leftDroppedGroup.GetFirstZoombiniController().Data);
		_zoombiniControllers.Remove(_leftDroppedGroup.GetFirstZoombiniController() as ZoombiniController);
		
		PostSubmit();
	}
	
	protected override int CountRemainingMatches()
	{
		int count = 0;
		// Tries every pair of a remaining puzzle zoombini and a shard; for example, 3 zoombinis
		// and 8 shards give 24 comparisons. Each matching pair adds one, so a shard that matches
		// two zoombinis adds 2. The controller is looked up with the PuzzleZoombinis index.
		for (int i = 0; i < MirrorMachineController.PuzzleZoombinis.Count; i++) {
			for (int j = 0; j < MirrorMachineController.MirrorShards.Count; j++) {
				List<MultipartBodyController> combinedParts = new List<MultipartBodyController>();
				combinedParts.Add(_zoombiniControllers[i]);
				for (int k = 0; k < _leftFilters.Count; k++) {
					combinedParts.Add(_leftFilters[k]);
				}
				List<MultipartBodyController> combinedParts2 = new List<MultipartBodyController>();
				combinedParts2.Add(MirrorMachineController.MirrorShards[j]);
				for (int k = _rightFilters.Count - 1; k >= 0; k--) {
					combinedParts2.Add(_rightFilters[k]);
				}
				Zoombini matchOne = FilterZoombiniList(combinedParts);
				Zoombini matchTwo = FilterZoombiniList(combinedParts2);
				
				if (Zoombini.CheckAppearanceEquality(matchOne, matchTwo)) {
					count++;
				}
			}
		}
		return count;
	}
	
	protected override void DestroyShards(Action callbackOnComplete)
	{
		// The platform filters are cleared first, and base destruction runs from the callback that
		// clearing passes on.
		ClearPlatformShards(()=>{ base.DestroyShards(callbackOnComplete); });
	}
	
	protected void ClearPlatformShards(Action callbackOnComplete)
	{
		for (int i = 0; i < _leftFilters.Count; i++) {
			_leftFilters[i].ClearDataPlatform();
		}
		for (int i = 0; i < _rightFilters.Count; i++) {
			// Only the last right filter carries the callback, so completion depends on that
			// filter's ClearDataPlatform; with no right filters, the callback is never called.
			_rightFilters[i].ClearDataPlatform(i == _rightFilters.Count-1 ? callbackOnComplete : null);
		}
	}
	
	protected override void SparkleAllTheCrystals()
	{
		// Plays the crystal effect on the crystal controller, every left and right filter, and
		// both drop target groups.
		MirrorMachineController.CrystalController.PlayCrystalSparkle();
		for (int i = 0; i < _leftFilters.Count; i++) {
			_leftFilters[i].PlayCrystalVisual();
		}
		for (int i = 0; i < _rightFilters.Count; i++) {
			_rightFilters[i].PlayCrystalVisual();
		}
		_leftDropTargets.PlayCrystalVisual();
		_rightDropTargets.PlayCrystalVisual();
	}
}
