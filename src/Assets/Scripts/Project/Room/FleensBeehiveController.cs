/*
 * Tracks a beehive shake state and plays the matching "hive_shake<N>" labelled range. When the
 * state field is 3, PlayState appends one of three suffixes chosen by GetRandomElement. An example
 * result is "hive_shake3_shark" through "hive_shake3_shark_end".
 */
using UnityEngine;
using System.Collections.Generic;

public class FleensBeehiveController : SortedEntityAnimationController
{
	private int state = 0;

	private readonly string kLabelBase;
	private readonly string kEnd;
	private readonly List<string> kFinalAnimaiton;

	public FleensBeehiveController() : base()
	{

		kLabelBase = "hive_shake";
		kEnd = "_end";
		
		kFinalAnimaiton = new List<string>{"_arrow", "_shark", "_scissors"};
	}

	public int IncrementState()
	{
		state++;
		return state;
	}
	
	/// <summary>
	/// A start count of 2 gives state 1 and a count of 1 gives state 2; every other count gives 0.
	/// </summary>
	public void SetStateForLevelStart(int totalZoombiniCountAtLevelStart)
	{
		state = 0;

		if(totalZoombiniCountAtLevelStart == 2)
		{
			state = 1;
		}

		if(totalZoombiniCountAtLevelStart == 1)
		{
			state = 2;
		}
	}
	
	public void PlayState(int stateIndex)
	{
		string beginLabel = kLabelBase + stateIndex;
		string endLabel = beginLabel + kEnd;
		
		// The label comes from stateIndex, but the suffix choice checks the state field.
		if(state != 3)
		{	
			GoToAndPlay(beginLabel, endLabel);
		}
		else
		{
			beginLabel += kFinalAnimaiton.GetRandomElement();

			endLabel = beginLabel + kEnd;
			
			GoToAndPlay(beginLabel, endLabel);
		}
	}
}
