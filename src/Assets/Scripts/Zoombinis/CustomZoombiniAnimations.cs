/*
 * A ScriptableObject asset that maps names to ZoombiniAnimationSet objects through two parallel
 * lists; the key at each index names the set at the same index.
 */
using System;
using UnityEngine;

[Serializable]
public class CustomZoombiniAnimations : ScriptableObject
{
	[SerializeField] private System.Collections.Generic.List<string> _keys;
	[SerializeField] private System.Collections.Generic.List<ZoombiniAnimationSet> _animationSets;
	
	private CustomZoombiniAnimations()
	{
		_keys = new System.Collections.Generic.List<string>();
		_animationSets = new System.Collections.Generic.List<ZoombiniAnimationSet>();
	}
	
	public void AddAnimationSet(string animationBodyPart, ZoombiniAnimationSet animationSet)
	{
		_keys.Add(animationBodyPart);
		_animationSets.Add(animationSet);
	}
	
	public ZoombiniAnimationSet GetAnimationSet(string name)
	{
		// An unknown name returns null, and with duplicate keys the first one added wins.
		if(_keys.Contains(name))
		{
			int index = _keys.IndexOf(name);
			return _animationSets[index];
		}
		return null;
	}
}
