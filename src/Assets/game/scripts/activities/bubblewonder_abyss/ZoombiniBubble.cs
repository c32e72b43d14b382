/*
 * Data record for one zoombini riding a bubble: its coordinate, destination, direction, motion
 * flags and animation controller, plus a lookup that turns the direction into a unit vector.
 */
using UnityEngine;

public class ZoombiniBubble {
  public ZoombiniController zc;
  public Vector2 coord;
  public Vector2 destination;
  
  public BubblewonderAbyssDirection direction;
  
  public bool moving = false;
  public bool complete = false;
  public bool falling = false;
  
  public Vector3 offset;
  public BubblewonderAbyssBubbleAnimationController bubble;
  
  public float yOscillation = 0.0f;
  public float t = 0.0f;
  
  public Vector2 GetBubbleDirectionAsVector2() {
    // Up and any unlisted direction give (0, -1); Down gives (0, 1).
    switch (direction) {
      case BubblewonderAbyssDirection.Up:
      default:
        return new Vector2(0.0f, -1.0f);
      case BubblewonderAbyssDirection.Down:
        return new Vector2(0.0f, 1.0f);
      case BubblewonderAbyssDirection.Right:
        return new Vector2(1.0f, 0.0f);
      case BubblewonderAbyssDirection.Left:
        return new Vector2(-1.0f, 0.0f);
    }
  }
}
