using System;

/// <summary>
/// Serializable achievement record: an id with English and Spanish names and descriptions.
/// </summary>
[Serializable]
public class Achievement
{
	public string id;
	public string name_en;
	public string description_en;
	public string name_es;
	public string description_es;
}
