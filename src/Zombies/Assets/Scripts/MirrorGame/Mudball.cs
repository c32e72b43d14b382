/*
 * Moves a thrown mudball in a straight line from where it was spawned to a target, then swaps its
 * sprite for a splat, plays a sound and fires the completion callback. Initialize must run first;
 * it records the start position and sets up the sprites and sorting.
 */
using UnityEngine;

public class Mudball : MonoBehaviour
{
	private Vector2 _startPosition;
	private Vector2 _endPosition;

	private const float SPEED = 8f;
	
	public SpriteRenderer _base;
	public SpriteRenderer _shape;

	private Sprite _travelingImage;
	private Sprite _splatImage;
	private Sprite _shapeImage;

	private System.Action _callback;
	
	private float t;
	
	// Update is called once per frame
	protected void Update()
	{
		// Uses t before this frame's increment and ends when t*SPEED reaches 1, so the flight
		// takes 1/8 s; at t = 0.0625 s the ball is halfway.
		Vector2 p = Vector2.Lerp(_startPosition, _endPosition, t * SPEED);
		
		t += Time.deltaTime;
		
		transform.position = new Vector3(p.x, p.y, transform.position.z);
		
		if (t * SPEED >= 1)
		{
			SecondaryAudioController.PlayResource(SPLAT_SFX);
			
			transform.position = _endPosition;
			
			_base.sprite = _splatImage;
			_base.GetComponent<RectTransform>().sizeDelta = new Vector2(_splatImage.rect.width, _splatImage.rect.height);


			_callback();
			// Removes only this component, so the splat stays on screen and Update stops running.
			Destroy(this);
		}
	}

	private const string SPLAT_SFX = "swf/MudballWall/audio/NETsplat";
	
	public void Initialize(Sprite traveling, Sprite splat, Sprite shape, Vector2 travelPosition, System.Action callback)
	{
		_startPosition  = new Vector2(transform.position.x, transform.position.y);
		_travelingImage = traveling;
		_splatImage     = splat;
		_shapeImage     = shape;
		_endPosition    = travelPosition;
		_callback       = callback;

		//drop base to the back
		_base.sprite = _travelingImage;
		_base.GetComponent<RectTransform>().sizeDelta = new Vector2(_travelingImage.rect.width, _travelingImage.rect.height);

		//For some reason, need to set sorting order here, even if only updating shape

		_base.sortingLayerName 	= "Background";
		_base.sortingOrder		= 1;
		
		//move new shape behind base
		_shape.sprite = _shapeImage;
		_shape.GetComponent<RectTransform>().sizeDelta = new Vector2(_shapeImage.rect.width, _shapeImage.rect.height);
		_shape.GetComponent<Renderer>().sortingLayerName	= "Background";
		// Order 2 in the same layer draws the shape above the base at order 1.
		_shape.GetComponent<Renderer>().sortingOrder		= 2;
	}
}
