/*
 * Places and scales the clock for the intro or game layout, and shows a time value in two ways: it
 * sets the dusk overlay's alpha, and it moves the clip to a frame label built from that time.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClockController : SortedEntityAnimationController {

	// metrics
	private const float startingDimness = (float)0.0;
	private const float endingDimness = (float)0.4;
	public Vector2 introPos;
	public Vector2 gamePos;
	public float introScaleFactor;
	public float gameScaleFactor;
	
	// exposed editor variables
	[SerializeField] private Image _duskImage;
	
	// local variables
	public int max_time = 10;

	// set display for game mode
	public void SetDisplayForGameMode(HotelDimensiaController.GAME_MODE mode, int puzzleLevel){
		Vector3 pos = gameObject.transform.position;
		Vector3 scale = Vector3.one; 
		switch(mode){
			case HotelDimensiaController.GAME_MODE.Intro:
				pos.x = introPos.x;
				pos.y = introPos.y;
				scale.x = introScaleFactor;
				scale.y = introScaleFactor;
				break;
			case HotelDimensiaController.GAME_MODE.Game:
				if (puzzleLevel == 3){
					// At puzzle level 3 the clip is hidden, but its position and scale are still
					// set below.
					Clip.visible = false;
				}
				pos.x = gamePos.x;
				pos.y = gamePos.y;
				scale.x = gameScaleFactor;
				scale.y = gameScaleFactor;
				break;
		}
		gameObject.transform.position = pos;
		gameObject.transform.localScale = scale;	
	}
	
	// set time
	public void SetTime(int time, bool animateTransition){
		// Worked example with max_time 10: time 4 gives ratio 0.6 and dimness 0.24. Time 0 gives
		// the darkest value, 0.4, and time 10 gives 0. The float casts keep the division from
		// truncating to an integer.
		float ratio = (float)(max_time-time)/(float)max_time;
		float dimness = startingDimness + (ratio*endingDimness);
		Color col = _duskImage.color;
		col.a = dimness;
		_duskImage.color = col;	
		// For time 4 this plays from "time_4" to "time_4_end" when animated, and otherwise stops
		// on "time_4".
		string label = "time_"+time;
		string endLabel = label+"_end";	
		if (animateTransition){
			GoToAndPlay(label, endLabel);	
		}else{
			GoToAndStop("time_"+time);	
		}
	}
}
