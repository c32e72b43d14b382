/*
 * Base for clickable extras: subclasses call OnEasterEggFound to raise easterEggFound with the id
 * assigned from outside.
 */
using UnityEngine;

public class EasterEggBase : MonoBehaviour 
{		
	public delegate void EasterEggFound( int id );
	public event EasterEggFound easterEggFound;
	
	[HideInInspector]
	public int id;
	
	protected void OnEasterEggFound()
	{
		if ( easterEggFound != null )
		{
			easterEggFound( id );
		}
	}
}
