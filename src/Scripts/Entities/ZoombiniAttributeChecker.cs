/*
 * Abstract base that keeps a list of attribute/trait pairs for subclasses to test Zoombinis
 * against; pairs can be added or all cleared, not removed singly.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ZoombiniAttributeChecker
{
	protected List<ZoombiniAttribute> _attributes;
	
	public ZoombiniAttributeChecker ()
	{
		_attributes = new List<ZoombiniAttribute>();
	}

	public void AddAttribute(ZoombiniAttribute attribute)
	{
		_attributes.Add(attribute);
	}

	/// <summary>
	/// Linear scan for an exact attribute and trait match; an empty list gives false and duplicate
	/// pairs change nothing.
	/// </summary>
	public bool HasTrait(int attributeID, int traitID)
	{
		foreach (ZoombiniAttribute attribute in _attributes)
		{
			if (attribute.AttributeID == attributeID && attribute.TraitID == traitID)
			{
				return true;
			}
		}
		return false;
	}

	public void ClearTraits()
	{
		_attributes.Clear();
	}
}
