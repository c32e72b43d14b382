using UnityEngine;
using System.Collections;

public class SplashController : MonoBehaviour 
{	
	private const float SPLASH1_DURATION = 0.5f;
	private const float SPLASH2_DURATION = 2f;
	private const float FADE_DURATION = 0.5f;
	
  [SerializeField]
  private bool _isSplitBinary = false;
  
	[SerializeField]
	private GameObject _splash1;

	/// <summary>
	/// Holds 0.5 s, starts a 0.5 s fade, then waits 2.5 s, so the main scene loads no sooner than 3
	/// s after start.
	/// </summary>
	private IEnumerator Start()
	{
		yield return new WaitForSeconds( SPLASH1_DURATION );
		
		iTween.FadeTo( _splash1, iTween.Hash( "alpha", 0f, "duration", FADE_DURATION ) );
				
		yield return new WaitForSeconds( SPLASH2_DURATION + FADE_DURATION );
		
    // if this is a split apk then we need to hold until Application.dataPath becomes the .obb data file
    if ( _isSplitBinary )
    {   
      // Checks once per frame with no time limit.
      while ( !Application.dataPath.Contains( ".obb" ) )
      {
        yield return null;
      }
    }
    
    // move on to main scene
		Application.LoadLevel( "MainScene" );
	}
}
