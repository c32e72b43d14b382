/*
 * Decides whether a Zoombini may pass by comparing its hair, eyes, nose and feet traits with the
 * attribute/trait pairs held by the base checker. RejectAll fails every Zoombini. Otherwise a
 * match on any of the four attributes lets it pass, and Controller inverts this so it passes only
 * when nothing matches. GetMismatchString repeats the same checks to name the attributes behind a
 * rejection.
 */
using UnityEngine;
using System.Collections.Generic;

public class Gatekeeper : ZoombiniAttributeChecker
{
	protected bool _controller;
	protected bool _rejectAll;

	public bool Controller
	{
		get{return _controller;}
		set{_controller=value;}
	}

	public bool RejectAll
	{
		get{return _rejectAll;}
		set{_rejectAll=value;}
	}
	/// <summary>
	/// Looks up the Zoombini's trait for one attribute and asks the base list whether that exact
	/// attribute/trait pair was added.
	/// </summary>
	public bool HasTrait(Zoombini zoombini, ZoombiniAttributes attribute)
	{
		int traitID = zoombini.GetTraitValue(attribute);
		return HasTrait((int)attribute, traitID);
	}

	/// <summary>
	/// Example: with one pair for eyes trait 2, a Zoombini whose eyes trait is 2 passes in normal
	/// mode and fails with Controller set; any other eyes value reverses both results.
	/// </summary>
	public bool CheckZoombini(Zoombini zoombini)
	{
		if (_rejectAll)
		{
			return false;
		}

		bool hasHair = HasTrait(zoombini, ZoombiniAttributes.HAIR);
		bool hasEyes = HasTrait(zoombini, ZoombiniAttributes.EYES);
		bool hasNose = HasTrait(zoombini, ZoombiniAttributes.NOSE);
		bool hasFeet = HasTrait(zoombini, ZoombiniAttributes.FEET);
		bool anyTrait = hasHair || hasEyes || hasNose || hasFeet;
		
		if (_controller)
		{
			if (anyTrait)
				return false;
			else
				return true;
		}
		else if (!anyTrait)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Always starts with "Mismatch" and appends "_" plus attribute names in hair, eyes, nose, feet
	/// order, so RejectAll gives Mismatch_HAIR_EYES_NOSE_FEET; a Zoombini that would pass gets
	/// plain Mismatch.
	/// </summary>
	public string GetMismatchString(Zoombini zoombini)
	{
		string mismatchText = "Mismatch";
		
		if (_rejectAll)
		{
			mismatchText += "_" + ZoombiniAttributes.HAIR.ToString() + "_" + ZoombiniAttributes.EYES.ToString() + "_" + ZoombiniAttributes.NOSE.ToString() + "_" + ZoombiniAttributes.FEET.ToString();
		}
		else
		{
			bool hasHair = HasTrait(zoombini, ZoombiniAttributes.HAIR);
			bool hasEyes = HasTrait(zoombini, ZoombiniAttributes.EYES);
			bool hasNose = HasTrait(zoombini, ZoombiniAttributes.NOSE);
			bool hasFeet = HasTrait(zoombini, ZoombiniAttributes.FEET);
			bool anyTrait = hasHair || hasEyes || hasNose || hasFeet;
			
			// In Controller mode the matches are what reject the Zoombini, so each matched
			// attribute is named.
			if (_controller)
			{
				if (hasHair)
				{
					mismatchText += "_" + ZoombiniAttributes.HAIR.ToString();
				}
				if (hasEyes)
				{
					mismatchText += "_" + ZoombiniAttributes.EYES.ToString();
				}
				if (hasNose)
				{
					mismatchText += "_" + ZoombiniAttributes.NOSE.ToString();
				}
				if (hasFeet)
				{
					mismatchText += "_" + ZoombiniAttributes.FEET.ToString();
				}
			}
			else if (!anyTrait)
			{
				// In normal mode the Zoombini matched nothing, so every attribute the gate checks
				// is named, using attribute IDs 0 to 3 for hair, eyes, nose and feet.
				List<int> attributeIds = new List<int>();
				foreach (ZoombiniAttribute attribute in _attributes)
				{
					attributeIds.Add(attribute.AttributeID);
				}

				// order is important because it determines animation ordering on the Gatekeeper
				if (!hasHair && attributeIds.IndexOf(0) > -1)
				{
					mismatchText += "_" + ZoombiniAttributes.HAIR.ToString();
				}
				if (!hasEyes && attributeIds.IndexOf(1) > -1)
				{
					mismatchText += "_" + ZoombiniAttributes.EYES.ToString();
				}
				if (!hasNose && attributeIds.IndexOf(2) > -1)
				{
					mismatchText += "_" + ZoombiniAttributes.NOSE.ToString();
				}
				if (!hasFeet && attributeIds.IndexOf(3) > -1)
				{
					mismatchText += "_" + ZoombiniAttributes.FEET.ToString();
				}
				
			}
		}
		
		return mismatchText;
	}

}
