/*
 * Controls a launcher button that faces up or right, idles in that direction, and blows a zoombini
 * into its linked bubble. SetDirection and SetBubble must run before the button's clip raises its
 * events. Start picks the idle clip from the direction. The DisplayBubble and LaunchZoombini
 * events tell the bubble to show its pre-form frame and then to form. A launch plays the button's
 * blow clip in step with the zoombini's matching clip.
 */
using UnityEngine;
using pumpkin.events;
using pumpkin.display;
using System;

public class BubblewonderAbyssButtonAnimationController : SortedEntityAnimationController {
  /// <summary>
  /// Custom zoombini clip data handed to every launch sync; Unity serializes this public field.
  /// </summary>
  public CustomZoombiniAnimations _customZoombiniAnimations;
  
  private enum ButtonAnimations { IdleRight, BlowRight, IdleUp, BlowUp }
  /// <summary>
  /// Ordinals index the clip name arrays; BlowRight is 1 and BlowUp is 3 in both enums, so either
  /// enum selects the same blow entry.
  /// </summary>
  private enum ZoombiniButtonAnimations { TravelRight, BlowRight, TravelUp, BlowUp }
  
  /// <summary>
  /// Keeps the enum's default value until SetDirection runs; Start plays an idle clip only when the
  /// direction is Up or Right.
  /// </summary>
  private BubblewonderAbyssDirection _direction;
  private DropTargetController _dropTargetController;
  private BubblewonderAbyssBubbleAnimationController _bubble;
  
  private string[] _buttonAnimationClipNames = new string[]{
    "idle_right",
    "blow_right",
    "idle_up",
    "blow_up"
  };
  
  private string[] _zoombiniAnimationClipNames = new string[]{
    "travel_right",
    "blow_right",
    "travel_up",
    "blow_up"
  };
  
  private string[] _animationSetNames = new string[]{
    "zmb_bubble_wheels",
    "zmb_bubble_propeller",
    "zmb_bubble_spring",
    "zmb_bubble_shoes",
    "zmb_bubble_skates"
  };
  
  // Use this for initialization
  protected override void Start () {
    base.Start();
    
    // Cached here, so EnableDropTarget and DisableDropTarget only work after Start.
    _dropTargetController = GetComponent<DropTargetController>();

    if (_direction == BubblewonderAbyssDirection.Up) {
      PlayAnimation(ButtonAnimations.IdleUp, false);
    }
    
    if (_direction == BubblewonderAbyssDirection.Right) {
      PlayAnimation(ButtonAnimations.IdleRight, false);
    }
    
    Clip.addEventListener("DisplayBubble", DisplayBubble);
    Clip.addEventListener("LaunchZoombini", PlayBubbleFormationAnimation);
  }
  
  private void DisplayBubble(CEvent evt) {
    _bubble.PlayPreFormingAnimation(_direction);
  }
  
  private void PlayBubbleFormationAnimation(CEvent evt) {
    _bubble.PlayFormingAnimation(_direction);
  }
  
  private void PlayAnimation(ButtonAnimations animation, bool looping = false) {
    string animationFrame = this._buttonAnimationClipNames[(int)animation];
    
    GoToAndPlay(animationFrame, animationFrame + "_end", looping, null);
  }
  
  private string GetAnimationSetFromFoot(int footValue) {
    return _animationSetNames[footValue];
  }
  
  /// <summary>
  /// Adds another listener on each call; the clip raises the event, and this method only registers
  /// the callback.
  /// </summary>
  public void SetZoombiniPassedThroughHoopCallback(EventDispatcher.EventCallback callback) {
    Clip.addEventListener("ZoombiniPassedIntoHoop", callback);
  }
  
  public void SetDirection(BubblewonderAbyssDirection direction) {
    if (direction == BubblewonderAbyssDirection.Up) {
      _direction = BubblewonderAbyssDirection.Up;
    } else if (direction == BubblewonderAbyssDirection.Right) {
      _direction = BubblewonderAbyssDirection.Right;
    } else {
      // An unsupported direction keeps the previous value.
      Debug.LogError("Direction not supported");  
    }
  }
  
  public void SetBubble(BubblewonderAbyssBubbleAnimationController bubble) {
    _bubble = bubble;
  }
  
  public void EnableDropTarget() {
    _dropTargetController.DropEnabled = true;
  }
  
  public void DisableDropTarget() {
    _dropTargetController.DropEnabled = false;
  }
  
  /// <summary>
  /// Any direction other than Up or Right plays nothing and never calls the callback.
  /// </summary>
  public void PlayFormAnimation(ZoombiniController zc, Action callback = null) {
    if (_direction == BubblewonderAbyssDirection.Up) {
      PlayLaunchAnimation(zc, BubblewonderAbyssDirection.Up, callback);
    } else if (_direction == BubblewonderAbyssDirection.Right) {
      PlayLaunchAnimation(zc, BubblewonderAbyssDirection.Right, callback);
    }
  }
  
  public void PlayLaunchAnimation(ZoombiniController zc, BubblewonderAbyssDirection direction, Action callback = null) {
    CustomZoombiniAnimationSync customZoombiniAnimationSync = new CustomZoombiniAnimationSync();
    customZoombiniAnimationSync.SetAutoOrientZoombini(false);
    customZoombiniAnimationSync.SetSyncedZoombiniController(zc);
    customZoombiniAnimationSync.SetAnimationController(this);
    // The foot value indexes _animationSetNames, so it must be 0 to 4.
    int zoombiniFootValue = customZoombiniAnimationSync.GetSyncedZoombiniFootValue();
    string animationSet = GetAnimationSetFromFoot(zoombiniFootValue);
    string zoombiniAnimationFrame = string.Empty;
    string buttonAnimationFrame = string.Empty;
    
    if (direction == BubblewonderAbyssDirection.Up) {
      zoombiniAnimationFrame = _zoombiniAnimationClipNames[(int)ZoombiniButtonAnimations.BlowUp];
      buttonAnimationFrame = _buttonAnimationClipNames[(int)ZoombiniButtonAnimations.BlowUp];
    } else {
      zoombiniAnimationFrame = _zoombiniAnimationClipNames[(int)ZoombiniButtonAnimations.BlowRight];
      buttonAnimationFrame = _buttonAnimationClipNames[(int)ZoombiniButtonAnimations.BlowRight];
    }
    
    customZoombiniAnimationSync.SetAnimationBeginFrameName(buttonAnimationFrame, buttonAnimationFrame + "_end");
    customZoombiniAnimationSync.LoadDataForAnimation(animationSet, zoombiniAnimationFrame, true, _customZoombiniAnimations);
    customZoombiniAnimationSync.SyncAndPlay(callback);
  }
}
