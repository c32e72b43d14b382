/*
 * Holds sprite arrays for the four zoombini parts. It returns one sprite by index, or a whole
 * array by part type; HAIR and any unmatched type both use the hair array.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartMap : SingletonBehavior<PartMap>
{
	[SerializeField] private Sprite[] hair;
	[SerializeField] private Sprite[] eyes;
	[SerializeField] private Sprite[] nose;
	[SerializeField] private Sprite[] feet;

	public Sprite GetPart(ZoombiniAttributes type, int index)
	{
		Sprite[] selection = hair;
		switch ( type )
		{
		case ZoombiniAttributes.EYES:
			selection = eyes;
			break;
		case ZoombiniAttributes.NOSE:
			selection = nose;
			break;
		case ZoombiniAttributes.FEET:
			selection = feet;
			break;
		}
		// An index at or past the end gives null, which RedrawCreation then assigns as the image's
		// sprite.
		if ( selection.Length > index ) { return selection[ index ]; }
		return null;
	}

	public Sprite[] GetAllPartsOfType( ZoombiniAttributes type )
	{
		Sprite[] selection = hair;
		switch ( type )
		{
		case ZoombiniAttributes.EYES:
			selection = eyes;
			break;
		case ZoombiniAttributes.NOSE:
			selection = nose;
			break;
		case ZoombiniAttributes.FEET:
			selection = feet;
			break;
		}
		return selection;
	}
}
