/// <summary>
/// Immutable pair of an attribute ID and a trait ID. ToString names the attribute and the trait,
/// while ToDataArcadeString appends a 1-based trait number, so trait 0 of EYES gives EYES1.
/// </summary>
public class ZoombiniAttribute
{
	private int _attributeID;
	private int _traitID;

	public ZoombiniAttribute(int attributeID, int traitID)
	{
		_attributeID = attributeID;
		_traitID = traitID;
	}

	public int AttributeID
	{
		get { return _attributeID; }
	}

	public int TraitID
	{
		get { return _traitID; }
	}

	public override string ToString()
	{
		return ((ZoombiniAttributes)_attributeID).ToString() + " , trait: " + Zoombini.GetTraitName((ZoombiniAttributes)_attributeID, _traitID);
	}

	public string ToDataArcadeString()
	{
		return ((ZoombiniAttributes)_attributeID).ToString() + (_traitID + 1).ToString();
	}
}
