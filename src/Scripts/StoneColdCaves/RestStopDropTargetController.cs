/*
 * Adds a pulsing child glow to a drop target: Show starts the glow only when drops are enabled,
 * and Hide always stops it.
 */
using UnityEngine;

public class RestStopDropTargetController : DropTargetController
{
  private SpriteFader _glow;
  
  public override void Start()
	{
    _glow = gameObject.GetComponentInChildren<SpriteFader>();
    
    base.Start();
  }
  
  public override void Show() 
  {
    if ( _glow != null && DropEnabled )
    {
      _glow.StartFadeLoop();
    }
    
    base.Show();
  }
  
  public override void Hide() 
  {
    if ( _glow != null )
    {
      _glow.StopFadeLoop();
    }
    
    base.Hide();
  }
}
