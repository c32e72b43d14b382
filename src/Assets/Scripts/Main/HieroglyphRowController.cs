/*
 * Shows one row of hieroglyph clues: UpdateDisplay sets each spot to the part sprite for the row's
 * attribute and trait value, or hides it when the value is -1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HieroglyphRowController : MonoBehaviour
{
	[SerializeField] List<SpriteRenderer> _spots;

	private ZoombiniAttributes _attribute;
	public ZoombiniAttributes Attribute
	{
		set	{_attribute = value;}
	}

	private List<int> _traitValues = new List<int>{-1, -1, -1, -1, -1};	// -1 means leave blank
	public List<int> TraitValues
	{
		set	{_traitValues = value;}
	}

	public void UpdateDisplay()
	{
		// _spots needs at least as many entries as the trait list.
		for(int i=0; i<_traitValues.Count; i++)
		{
			SpriteRenderer spot = _spots[i];
			if(_traitValues[i] > -1)
			{
				Sprite part = PartMap.Instance.GetPart(_attribute, _traitValues[i]);
				spot.sprite = part;
			}
			else
			{
				spot.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Waits 3.5 s, then blinks the spots from last to first, each blink finishing before the next
	/// starts.
	/// </summary>
	public IEnumerator BlinkSequence()
	{
		// initial delay
		yield return new WaitForSeconds(3.5f);

		for(int i=_spots.Count-1; i>=0; i--)
		{
			SpriteRenderer spot = _spots[i];
			SpriteFader fader = spot.GetComponent<SpriteFader>();
			yield return StartCoroutine( fader.DoSingleBlink() );
		}
		
		yield return null;
	}
}
