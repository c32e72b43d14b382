/*
 * Spawns flying mudballs from a prefab through a static entry point that relies on the live
 * instance set in Awake. CreateMudball parents a new ball under the container, places it, and
 * picks its traveling, splat and shape sprites from the inspector fields. It then hands them to
 * Mudball.Initialize with MudballWallController.MudballHitWall as the landing callback. Splat size
 * depends on MudballWallController.Instance.IsHardMode at the time the ball is created.
 */
using UnityEngine;

public class MudballController : MonoBehaviour
{
    public GameObject _mudballPrefab;
	public GameObject _mudballContainer;
	
	public Sprite _redTraveling;
	public Sprite _redSplatLarge;
	public Sprite _redSplatSmall;
	
	public Sprite _blueTraveling;
	public Sprite _blueSplatLarge;
	public Sprite _blueSplatSmall;
	
	public Sprite _greenTraveling;
	public Sprite _greenSplatLarge;
	public Sprite _greenSplatSmall;
	
	public Sprite _yellowTraveling;
	public Sprite _yellowSplatLarge;
	public Sprite _yellowSplatSmall;
	
	public Sprite _pinkTraveling;
	public Sprite _pinkSplatLarge;
	public Sprite _pinkSplatSmall;
	
	//Shapes
	
	public Sprite _noneTriangle;
	public Sprite _redTriangle;
	public Sprite _blueTriangle;
	public Sprite _greenTriangle;
	public Sprite _yellowTriangle;
	public Sprite _pinkTriangle;
	
	public Sprite _noneSquare;
	public Sprite _redSquare;
	public Sprite _blueSquare;
	public Sprite _greenSquare;
	public Sprite _yellowSquare;
	public Sprite _pinkSquare;
	
	public Sprite _noneCircle;
	public Sprite _redCircle;
	public Sprite _blueCircle;
	public Sprite _greenCircle;
	public Sprite _yellowCircle;
	public Sprite _pinkCircle;

	public Sprite _noneStar;
	public Sprite _redStar;
	public Sprite _blueStar;
	public Sprite _greenStar;
	public Sprite _yellowStar;
	public Sprite _pinkStar;

	public Sprite _noneDiamond;
	public Sprite _redDiamond;
	public Sprite _blueDiamond;
	public Sprite _greenDiamond;
	public Sprite _yellowDiamond;
	public Sprite _pinkDiamond;
    
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; CreateMudball reads fields through this reference, so
    /// it must only be called while an instance exists.
    /// </summary>
    private static MudballController _singleton;
	
	protected void Awake()
	{
		// A later instance's Awake overwrites this, and destroying any instance clears it.
		_singleton = this;
	}

	protected void OnDestroy()
	{
		_singleton = null;
	}
	
	private Sprite GetTravelingSprite(MudballWallColors color)
	{
		// MudballWallColors.None and any other unlisted value return null, since no traveling
		// sprite exists for them.
		switch(color)
		{
			case MudballWallColors.Blue:
				return _blueTraveling;
			
			case MudballWallColors.Green:
				return _greenTraveling;
			
			case MudballWallColors.Pink:
				return _pinkTraveling;
			
			case MudballWallColors.Red:
				return _redTraveling;
			
			case MudballWallColors.Yellow:
				return _yellowTraveling;
				
			default:
				return null;
		}
	}
	
	private Sprite GetSplatSprite(MudballWallColors color)
	{
		// Blue shares its branch with default, so None or any unlisted color gets the blue splat.
		switch(color)
		{
			case MudballWallColors.Blue:
            default:
				// Hard mode picks the small splat and normal mode the large one; the mode is read
				// at the moment the ball is created.
				if (MudballWallController.Instance.IsHardMode)
				{
					return _blueSplatSmall;
				}
				else
				{
					return _blueSplatLarge;
				}
			
			case MudballWallColors.Green:
				if (MudballWallController.Instance.IsHardMode)
				{
					return _greenSplatSmall;
				}
				else
				{
					return _greenSplatLarge;
				}
			
			case MudballWallColors.Pink:
				if (MudballWallController.Instance.IsHardMode)
				{
					return _pinkSplatSmall;
				}
				else
				{
					return _pinkSplatLarge;
				}
			
			case MudballWallColors.Red:
				if (MudballWallController.Instance.IsHardMode)
				{
					return _redSplatSmall;
				}
				else
				{
					return _redSplatLarge;
				}
			
			case MudballWallColors.Yellow:
				if (MudballWallController.Instance.IsHardMode)
				{
					return _yellowSplatSmall;
				}
				else
				{
					return _yellowSplatLarge;
				}
		}
	}
	
	private Sprite GetShapeSprite(MudballWallShapes shape, MudballWallColors fillColor)
	{
		//For these purposes, I'm considering a 'circle/cylinder' shape have more of a 'circle'
		
		switch(shape)
		{
			case MudballWallShapes.Square:
				switch(fillColor)
				{
					case MudballWallColors.None:
						return _noneSquare;
						
					case MudballWallColors.Blue:
						return _blueSquare;
						
					case MudballWallColors.Green:
						return _greenSquare;
						
					case MudballWallColors.Pink:
						return _pinkSquare;
						
					case MudballWallColors.Red:
						return _redSquare;
						
					case MudballWallColors.Yellow:
						return _yellowSquare;
				}
				break;

			case MudballWallShapes.Star:
				switch(fillColor)
				{
					case MudballWallColors.None:
						return _noneStar;
						
					case MudballWallColors.Blue:
						return _blueStar;
						
					case MudballWallColors.Green:
						return _greenStar;
						
					case MudballWallColors.Pink:
						return _pinkStar;
						
					case MudballWallColors.Red:
						return _redStar;
						
					case MudballWallColors.Yellow:
						return _yellowStar;
				}
				break;

			case MudballWallShapes.Triangle:
				switch(fillColor)
				{
					case MudballWallColors.None:
						return _noneTriangle;
					
					case MudballWallColors.Blue:
						return _blueTriangle;
					
					case MudballWallColors.Green:
						return _greenTriangle;
					
					case MudballWallColors.Pink:
						return _pinkTriangle;
					
					case MudballWallColors.Red:
						return _redTriangle;
					
					case MudballWallColors.Yellow:
						return _yellowTriangle;
				}
				break;	

			case MudballWallShapes.Circle:
				switch(fillColor)
				{
					case MudballWallColors.None:
						return _noneCircle;
					
					case MudballWallColors.Blue:
						return _blueCircle;
					
					case MudballWallColors.Green:
						return _greenCircle;
					
					case MudballWallColors.Pink:
						return _pinkCircle;
					
					case MudballWallColors.Red:
						return _redCircle;
					
					case MudballWallColors.Yellow:
						return _yellowCircle;
				}
				break;

			case MudballWallShapes.Diamond:
				switch(fillColor)
				{
					case MudballWallColors.None:
						return _noneDiamond;
					
					case MudballWallColors.Blue:
						return _blueDiamond;
					
					case MudballWallColors.Green:
						return _greenDiamond;
					
					case MudballWallColors.Pink:
						return _pinkDiamond;
					
					case MudballWallColors.Red:
						return _redDiamond;
					
					case MudballWallColors.Yellow:
						return _yellowDiamond;
				}
				break;
		}
		
		// Reached for a shape outside the five cases or an unlisted fill color.
		return null;
	}

	public static void CreateMudball(Vector2 position, Vector2 destination, MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor)
	{
		GameObject newMudball = Instantiate(_singleton._mudballPrefab, Vector3.zero, Quaternion.identity);
		
		newMudball.transform.parent = _singleton._mudballContainer.transform;
		// Set after parenting and in world space, with z forced to 0.
		newMudball.transform.position = new Vector3(position.x, position.y, 0);

		Sprite traveling  = _singleton.GetTravelingSprite(color);
		Sprite splat      = _singleton.GetSplatSprite(color);
		// color sets the ball body and splat, while fillColor only tints the shape icon, so the
		// two can differ.
		Sprite shapeIcon  = _singleton.GetShapeSprite(shape, fillColor);
		
		// Initialize reads the ball's current position as its start, so the position must be set
		// before this call.
		newMudball.GetComponent<Mudball>().Initialize(traveling, splat, shapeIcon, new Vector2(destination.x, destination.y), MudballWallController.MudballHitWall);
	}
}
