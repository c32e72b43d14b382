/*
 * Fleen is a Zoombini variant. It carries a table of trait names, and SetTraitByInt stores an
 * integer value into hair, eyes, nose or feet, chosen by a ZoombiniAttributes value.
 */
using UnityEngine;

public class Fleen : Zoombini 
{
	public static string[,] TRAIT_NAMES = 
	{
		{"shaggy", "ponytail", "mohawk", "rag", "viking"},
		{"lashes", "mask", "visor", "sunglasses", "triclops"},
		{"blue", "yellow", "green", "purple", "red"},
		{"boots", "heels", "rocket", "tank", "wheels"}
	};

	public Fleen()
	{
		
	}

	public void SetTraitByInt(int traitMap, int attributeMap)
	{
		// Any traitMap outside the four attribute values falls through the switch, so nothing is
		// changed.
		switch(traitMap)
		{
		case (int)ZoombiniAttributes.HAIR:
			hair = attributeMap;
			break;
		case (int)ZoombiniAttributes.EYES:
			eyes = attributeMap;
			break;
		case (int)ZoombiniAttributes.NOSE:
			nose = attributeMap;
			break;
		case (int)ZoombiniAttributes.FEET:
			feet = attributeMap;
			break;
		}
	}
}
