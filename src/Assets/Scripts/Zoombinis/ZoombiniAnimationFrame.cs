/*
 * One serialized keyframe of a custom animation: a 1-based frame number, an X and Y offset, a
 * rotation, a subframe index for the body part controllers, and an optional audio path and action
 * name.
 */
using System;
using UnityEngine;

[Serializable]
public class ZoombiniAnimationFrame
{
	/// <summary>
	/// 1-based; the sync classes subtract 1 and add the begin frame's index to get the controller
	/// frame.
	/// </summary>
	[SerializeField] private int _frame;
	[SerializeField] private float _x;
	/// <summary>
	/// Subtracted from the origin's y, so larger values place the object lower.
	/// </summary>
	[SerializeField] private float _y;
	/// <summary>
	/// Frame index given to each body part controller's SetFrameAndStop.
	/// </summary>
	[SerializeField] private int _subframe;
	[SerializeField] private string _action;
	/// <summary>
	/// Applied as -Rotate, or as 360 minus Rotate in ManualAdvance.
	/// </summary>
	[SerializeField] private float _rotate;
	[SerializeField] private bool _finished;
	[SerializeField] private float _skewX;
	[SerializeField] private float _skewY;
	/// <summary>
	/// A null or empty path plays no sound.
	/// </summary>
	[SerializeField] private string _audio;

	public ZoombiniAnimationFrame(int frame, float x, float y, int subframe, float rotate, bool finished, float skewX, float skewY, string audio, string action)
	{
		_frame = frame;
		_x = x;
		_y = y;
		_subframe = subframe;
		_rotate = rotate;
		_finished = finished;
		_skewX = skewX;
		_skewY = skewY;
		_audio = audio;
		_action = action;
	}
	
	public int Frame
	{
		get
		{
			return _frame;
		}
		set
		{
			_frame = value;
		}
	}
	
	public float X
	{
		get
		{
			return _x;
		}
		set
		{
			_x = value;
		}
	}
	
	public float Y
	{
		get
		{
			return _y;
		}
		set
		{
			_y = value;
		}
	}
	
	public int Subframe
	{
		get
		{
			return _subframe;
		}
		set
		{
			_subframe = value;
		}
	}
	
	public float Rotate
	{
		get
		{
			return _rotate;
		}
		set
		{
			_rotate = value;
		}
	}
	
	public bool Finished
	{
		get
		{
			return _finished;
		}
		set
		{
			_finished = value;
		}
	}
	
	public float SkewX
	{
		get
		{
			return _skewX;
		}
		set
		{
			_skewX = value;
		}
	}
	
	public float SkewY
	{
		get
		{
			return _skewY;
		}
		set
		{
			_skewY = value;
		}
	}
	
	public string Audio
	{
		get
		{
			return _audio;
		}
		set
		{
			_audio = value;
		}
	}

	public string Act
	{
		get
		{
			return _action;
		}
		set
		{
			_action = value;
		}
	}

	public override string ToString()
	{
		// Frame and Finished both use the label f.
		return string.Format("f:{0}, x:{1}, y:{2}, s:{3}, r:{4}, f:{5}, sx:{6}, sy:{7}, a:{8}, act:{9}",Frame,X,Y,Subframe,Rotate,Finished,SkewX,SkewY,Audio,Act);
	}
}
