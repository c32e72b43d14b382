/*
 * Animates a SpriteRenderer's alpha with iTween value tweens that call OnFadeUpdate each step.
 * StartFadeLoop shows the object and pulses alpha between 0 and 1, StopFadeLoop cancels that named
 * tween and hides the object, and DoSingleBlink fades out and back in once. Awake must run first
 * because every method uses the cached renderer.
 */
using UnityEngine;
using System.Collections;

public class SpriteFader : MonoBehaviour 
{
  private SpriteRenderer _theSprite;
  
	private void Awake()
  {
    _theSprite = GetComponent<SpriteRenderer>();
  }
  
  private void OnDestroy()
  {
    iTween.Stop( gameObject );
  }
	
  public void StartFadeLoop( bool ignoreTimescale = false )
  {
    _theSprite.gameObject.SetActive( true );
    
    Color c = _theSprite.color;                 
    // Alpha starts at 0 so the first pingPong leg fades in from invisible instead of jumping.
    c.a = 0f;
    _theSprite.color = c;                  
    
    Hashtable ht = new Hashtable();
    ht.Add( "name", "glow" );
    ht.Add( "from", 0f ); 
    ht.Add( "to", 1f );
    // Half a second per leg, so one fade in and out takes one second.
    ht.Add( "time", 0.5f );
    ht.Add( "easetype", iTween.EaseType.linear );
    ht.Add( "looptype", iTween.LoopType.pingPong );
    ht.Add( "onupdate", "OnFadeUpdate" );
    ht.Add( "ignoretimescale", ignoreTimescale );
    
    iTween.ValueTo( gameObject, ht );    
  }
  
  public void StopFadeLoop()
  {
    // Stops only the tween named "glow", leaving any "fade" tween from DoSingleBlink running.
    iTween.StopByName( _theSprite.gameObject, "glow" );
    _theSprite.gameObject.SetActive( false );
  }
  
  private void OnFadeUpdate( float val )         
  {      
    Color c = _theSprite.color;          
    c.a = val;        
    _theSprite.color = c;             
  }
  
  public IEnumerator DoSingleBlink()
  {
    float	fadeTime = 0.25f;
    float	pauseTime = 0.5f;
    
    Hashtable tweenParams = new Hashtable();
    tweenParams.Add( "name", "fade" );
    tweenParams.Add( "from", 1f );
    tweenParams.Add( "to", 0f );
    tweenParams.Add( "time", fadeTime );
    tweenParams.Add( "easetype", iTween.EaseType.linear );
    tweenParams.Add( "onupdate", "OnFadeUpdate" );
    iTween.ValueTo( gameObject, tweenParams );
    
    // Waiting the tween's duration lets the fade-out finish before the hold and the fade back in.
    yield return new WaitForSeconds( fadeTime );
    
    yield return new WaitForSeconds( 0.1f );  // keyframe delay in fla
    
    tweenParams = new Hashtable();
    tweenParams.Add( "name", "fade" );
    tweenParams.Add( "from", 0f );
    tweenParams.Add( "to", 1f );
    tweenParams.Add( "time", fadeTime );
    tweenParams.Add( "easetype", iTween.EaseType.linear );
    tweenParams.Add( "onupdate", "OnFadeUpdate" );
    iTween.ValueTo( gameObject, tweenParams );
    yield return new WaitForSeconds( fadeTime );
    
    // The trailing pause holds a caller that yields on this coroutine until after the sprite is
    // fully visible again.
    yield return new WaitForSeconds( pauseTime );
    
    yield return null;
  }
}
