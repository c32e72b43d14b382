/*
 * Drives a bubble sprite that carries one zoombini. It starts hidden, can hold a still pre-form
 * frame, and plays a forming clip that hands off to a looping idle. It ends with a pop, swirl or
 * collide clip played in step with the zoombini. AssignZoombini must run before any synced clip
 * starts or the clip's DestroyZoombini event fires. When a synced clip finishes, the bubble
 * destroys itself and then runs the stored callback, if there is one, passing it the zoombini.
 */
using UnityEngine;
using System;
using pumpkin.events;
using pumpkin.display;

public class BubblewonderAbyssBubbleAnimationController : SortedEntityAnimationController {
  public delegate void ZoombiniCallback(ZoombiniController zc);
  
  /// <summary>
  /// Each member's ordinal indexes _animationClipNames, so both must keep the same order; Hidden at
  /// 8 selects "hidden".
  /// </summary>
  private enum BubbleAnimations {
    PreFormRight,
    FormRight,
    PreFormUp,
    FormUp,
    Idle,  
    Pop,
    Swirl,
    Collide,
    Hidden
  }
  
  /// <summary>
  /// Ordinals index _zoombiniAnimationClipNames; for example, Pop_Fall at 1 selects "pop_fall".
  /// </summary>
  private enum ZoombiniAnimations {
    Vortex,
    Pop_Fall,
    Collide
  }
  
  private ZoombiniController _zc;
  private ZoombiniCallback _callback;
  
  private string[] _animationClipNames = new string[]{
    "pre_form_right",
    "form_right",
    "pre_form_up",
    "form_up",
    "idle",
    "pop",
    "swirl",
    "collide",
    "hidden"
  };
  
  private string[] _zoombiniAnimationClipNames = new string[]{
    "vortex",
    "pop_fall",
    "collide"
  };
  
  /// <summary>
  /// Indexed directly by the zoombini's foot value, so only values 0 to 4 work; a value of 2 picks
  /// "zmb_bubble_spring".
  /// </summary>
  private string[] _animationSetNames = new string[]{
    "zmb_bubble_wheels",
    "zmb_bubble_propeller",
    "zmb_bubble_spring",
    "zmb_bubble_shoes",
    "zmb_bubble_skates"
  };
  
  /// <summary>
  /// The renderer stays off until Start has parked the clip on the hidden frame, so the default
  /// frame is not drawn before then.
  /// </summary>
  protected void Awake() {
    GetComponent<MeshRenderer>().enabled = false;
  }
  
  // Use this for initialization
	protected override void Start () {
    UpdateLayerSorting();
		// Hide bubble
    int displayFrame = this.GetIndexOfFrameName(this._animationClipNames[(int)BubbleAnimations.Hidden]);
    
    this.SetFrameAndStop(displayFrame);
    
    GetComponent<MeshRenderer>().enabled = true;

    // The clip raises this event during a synced animation, and the handler needs _zc to be
    // assigned already.
    base.Clip.addEventListener("DestroyZoombini", DestroyZoombini);
  }
  
  private void DestroyZoombini(CEvent evt) {
    GameObject.Destroy(_zc.gameObject);
  }
  
  private void DestroyBubble() {
    GameObject.Destroy(gameObject);
  }
  
  private string GetAnimationSetFromFoot(int footValue) {
    return _animationSetNames[footValue];
  }
  
  /// <summary>
  /// Builds a one-off sync. It plays the bubble clip from its label to label + "_end" (e.g. "pop"
  /// to "pop_end"), while the zoombini plays its matching clip from the set chosen by its foot
  /// value, and then calls callback.
  /// </summary>
  private void PlaySyncedAnimation(ZoombiniAnimations zoombiniAnimation, BubbleAnimations bubbleAnimation, Action callback = null) {
    // Sync Zoombini
    CustomZoombiniAnimations customZoombiniAnimations = BubblewonderAbyssController.GetCustomZoombiniAnimationSet();
    CustomZoombiniAnimationSync customZoombiniSyncAnimation = new CustomZoombiniAnimationSync();
    customZoombiniSyncAnimation.SetAutoOrientZoombini(false);
    customZoombiniSyncAnimation.SetSyncedZoombiniController(_zc);
    customZoombiniSyncAnimation.SetAnimationController(this);
    int zoombiniFootValue = customZoombiniSyncAnimation.GetSyncedZoombiniFootValue();
    string animationSet = GetAnimationSetFromFoot(zoombiniFootValue);
    string zoombiniAnimationFrame = _zoombiniAnimationClipNames[(int)zoombiniAnimation];
    string bubbleAnimationFrame = _animationClipNames[(int)bubbleAnimation];
    
    customZoombiniSyncAnimation.SetAnimationBeginFrameName(bubbleAnimationFrame, bubbleAnimationFrame + "_end");
    customZoombiniSyncAnimation.LoadDataForAnimation(animationSet, zoombiniAnimationFrame, true, customZoombiniAnimations);
    customZoombiniSyncAnimation.SyncAndPlay(callback);
  }
  
  /// <summary>
  /// The callback is cleared before it runs, so it fires once and any new callback set from inside
  /// it is kept. Unity defers the destroy, so the callback still runs.
  /// </summary>
  private void SyncedAnimationComplete() {
    DestroyBubble();
    
    if (_callback != null) {
      ZoombiniCallback executeCallback = _callback;
      _callback = null;
      
      executeCallback(_zc);
    }
  }
  
  public void AssignZoombini(ZoombiniController zc) {
    _zc = zc;
  }
  
  /// <summary>
  /// Holds a single frame instead of playing; only Up and Right have clips, and any other direction
  /// logs an error and leaves the frame unchanged.
  /// </summary>
  public void PlayPreFormingAnimation(BubblewonderAbyssDirection direction) {
    string animationFrame = string.Empty;
    
    if (direction == BubblewonderAbyssDirection.Up) {
      animationFrame = _animationClipNames[(int)BubbleAnimations.PreFormUp];
    } else if (direction == BubblewonderAbyssDirection.Right) {
      animationFrame = _animationClipNames[(int)BubbleAnimations.PreFormRight];
    } else {
      Debug.LogError("Attempting to play a forming direction, " + direction.ToString() + " that does not have an animation.");
      return;
    }
    
    GoToAndStop(animationFrame);
  }
  
  public void PlayFormingAnimation(BubblewonderAbyssDirection direction) {
    string animationFrame = string.Empty;
    
    if (direction == BubblewonderAbyssDirection.Up) {
      animationFrame = _animationClipNames[(int)BubbleAnimations.FormUp];
    } else if (direction == BubblewonderAbyssDirection.Right) {
      animationFrame = _animationClipNames[(int)BubbleAnimations.FormRight];
    } else {
      Debug.LogError("Attempting to play a forming direction, " + direction.ToString() + " that does not have an animation.");
      return;
    }
    
    // Plays once, then hands off to PlayIdleAnimation, which loops.
    GoToAndPlay(animationFrame, animationFrame + "_end", false, PlayIdleAnimation);
  }
  
  public void PlayIdleAnimation() {
    string animationFrame = _animationClipNames[(int)BubbleAnimations.Idle];
    
    GoToAndPlay(animationFrame, animationFrame + "_end", true, null);
  }
  
  /// <summary>
  /// Replaces any earlier stored callback; the callback receives the zoombini after the bubble's
  /// destroy is requested.
  /// </summary>
  public void PlayPopAnimation(ZoombiniCallback callback) {
    _callback = callback;
    
    PlaySyncedAnimation(ZoombiniAnimations.Pop_Fall, BubbleAnimations.Pop, SyncedAnimationComplete);
  }
  
  public void PlayVortexAnimation() {
    PlaySyncedAnimation(ZoombiniAnimations.Vortex, BubbleAnimations.Swirl, SyncedAnimationComplete);
    
    // The object will be off by a bit because of how the generated asset from the Animator is setup.
    // This will fix it.
    transform.position -= new Vector3(60.0f, 30.0f, 0.0f);
  }
  
  public void PlayCollideAnimation(ZoombiniCallback callback) {
    _callback = callback;
    
    PlaySyncedAnimation(ZoombiniAnimations.Collide, BubbleAnimations.Collide, SyncedAnimationComplete);
  }
}
