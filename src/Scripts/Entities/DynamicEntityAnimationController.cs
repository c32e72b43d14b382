/*
 * Base MonoBehaviour that drives the MovieClip of a MovieClipBehaviour on the same GameObject.
 * Play calls store a start frame, an end frame and callbacks. Update polls the clip: at the end it
 * either restarts the range and runs the loop callback, or stops, clears the range and runs the
 * completion callback once. Spoken text events are tracked by frame label and reported through
 * start and stop events, and most frame-changing methods close an open one first.
 */
using pumpkin.display;
using UnityEngine;
using System.Collections.Generic;
using pumpkin.events;
using System;

public class EntityAnimationController : MonoBehaviour
{
	protected MovieClip _clip;
	/// <summary>
	/// Looks the clip up again on every access; without a MovieClipBehaviour or clip it logs,
	/// destroys this component and returns null.
	/// </summary>
	public virtual MovieClip Clip
	{
		get
		{
			MovieClipBehaviour mcb = gameObject.GetComponent<MovieClipBehaviour>();
			if (mcb!=null && mcb.movieClip != null)
				_clip = mcb.movieClip;
			else
			{
				Debug.LogError("Unable to find MovieClipBehaviour on GameObject " + gameObject.name + ". Removing this component.");
				Destroy(this);
				return null;
			}
			return _clip;
		}
	}

	protected bool _loop = false;
	/// <summary>
	/// Reads the cached _clip, so it stays false until Clip has been read at least once.
	/// </summary>
	public bool IsPlaying {
		get { return _clip != null && _clip.isPlaying; }
	}

	protected Dictionary<int, EventDispatcher.EventCallback> frameCommandDictionary;
	protected Dictionary<int, EventDispatcher.EventCallback> FrameCommandDictionary
	{
		get
		{
			if (frameCommandDictionary == null)
			{
				frameCommandDictionary = new Dictionary<int, EventDispatcher.EventCallback>();
			}
			return frameCommandDictionary;
		}
	}

	protected Mesh _spriteMesh;
	/// <summary>
	/// Cached on first use; MeshFilter.mesh gives this object its own mesh instance, so SkewMesh
	/// changes only this sprite.
	/// </summary>
	public virtual Mesh SpriteMesh
	{
		get
		{
			if (_spriteMesh == null)
			{
				_spriteMesh = GetComponent<MeshFilter>().mesh;
			}
			return _spriteMesh;
		}
	}

	protected Vector3[] _originalMeshVerts = null;

	/// <summary>
	/// -1 means no range is tracked; Update acts only while _endFrame is not -1.
	/// </summary>
	protected int _startFrame = -1;
	protected int _endFrame = -1;

	protected Action _animationCompleteCallback;
	protected Action _animationLoopCallback;

	/// <summary>
	/// Label of the spoken text in progress; empty means none.
	/// </summary>
	string _spokenTextIsPlaying = string.Empty;

	public delegate void OnSpokenTextStart(string filename);
	public event OnSpokenTextStart onSpokenTextStart;
	public delegate void OnSpokenTextStop(string filename);
	public event OnSpokenTextStop onSpokenTextStop;

	/// <summary>
	/// Stops all playback until a play call, then listens for the clip's spokenText events.
	/// </summary>
	protected virtual void Start()
	{
		Clip.stopAll();
		Clip.addEventListener("spokenText", OnSpokenText);
	}

	protected virtual void OnDestroy()
	{
		if (Clip.hasEventListener("spokenText"))
		{
			Clip.removeEventListener("spokenText", OnSpokenText);
		}
	}

	/// <summary>
	/// Uses the MovieClip's getFrameLabel function to find the index of the passed in animation name
	/// </summary>
	/// <returns>The index of frame name.</returns>
	/// <param name="name">Name of the frame.</param>
	public int GetIndexOfFrameName(string name)
	{
		return Clip.getFrameLabel(name);
	}

	protected virtual void Update()
	{
		// The >= test also catches a clip that is already past the end frame.
		if (_endFrame != -1 && Clip.currentFrame >= _endFrame)
		{
			if (_loop)
			{
				Clip.gotoAndPlay(_startFrame);
				if (_animationLoopCallback != null)
				{
					_animationLoopCallback();
				}
			}
			else
			{
				Clip.stop();
				_startFrame = _endFrame = -1;

				if (_spokenTextIsPlaying != string.Empty)
				{
					EndSpokenText();
				}

				if (_animationCompleteCallback != null)
				{
					// Cleared before it runs, so a callback that starts a new animation keeps the
					// completion callback it just set.
					System.Action temp = _animationCompleteCallback;
					_animationCompleteCallback = null;
					temp();
				}
			}
		}
	}

	/// <summary>
	/// Clearing the range keeps Update from looping or completing the previous animation.
	/// </summary>
	public void GoToAndStop(string frameName)
	{
		if (IsPlaying && _spokenTextIsPlaying != string.Empty)
		{
			EndSpokenText();
		}
		Clip.gotoAndStop(frameName);
		_loop = false;
		_startFrame = _endFrame = -1;
	}

	public void GoToAndPlayByIndex(int startFrameIndex, int endFrameIndex = -1, bool looping = false, System.Action callback = null)
	{
		GoToAndPlay(startFrameIndex, endFrameIndex, looping, callback);
	}

	public void GoToAndPlayLoopCallback(string startFrameName, string endFrameName = null, bool looping = false, System.Action callback = null, System.Action loopCallback = null)
	{
		// A null end name leaves the end at -1, so the clip plays on without Update stopping,
		// looping or calling back.
		int startFrameIndex = Clip.getFrameLabel(startFrameName);
		int endFrameIndex = -1;
		if (endFrameName != null)
		{
			endFrameIndex = Clip.getFrameLabel(endFrameName);
		}
		GoToAndPlayLoopCallback(startFrameIndex, endFrameIndex, looping, callback, loopCallback);
	}

	public void GoToAndPlay(string startFrameName, string endFrameName = null, bool looping = false, System.Action callback = null)
	{
		int startFrameIndex = Clip.getFrameLabel(startFrameName);
		int endFrameIndex = -1;
		if (endFrameName != null)
		{
			endFrameIndex = Clip.getFrameLabel(endFrameName);
		}
		GoToAndPlay(startFrameIndex, endFrameIndex, looping, callback);
	}

	/// <summary>
	/// A request for the range already tracked is ignored, callbacks included; two calls with 10
	/// and 20 keep the first callback. After a non-looping range completes, both values reset to
	/// -1, so the same range can play again.
	/// </summary>
	public void GoToAndPlayLoopCallback(int startFrameIndex, int endFrameIndex = -1, bool looping = false, System.Action callback = null, System.Action loopCallback = null)
	{
		if (startFrameIndex == _startFrame && _endFrame == endFrameIndex)
		{
			Debug.Log("Stopping frame because startFrameIndex or EndFrameIndex aren't new");
			return;
		}

		if (IsPlaying && _spokenTextIsPlaying != string.Empty)
		{
			EndSpokenText();
		}
		_animationCompleteCallback = callback;
		_animationLoopCallback=loopCallback;
		_startFrame = startFrameIndex;
		_endFrame = endFrameIndex;
		_loop = looping;
		Clip.gotoAndPlay(_startFrame);
	}

	/// <summary>
	/// Leaves _animationLoopCallback as an earlier call set it, so that loop callback still fires
	/// when this range loops.
	/// </summary>
	public void GoToAndPlay(int startFrameIndex, int endFrameIndex = -1, bool looping = false, System.Action callback = null)
	{

		if (startFrameIndex == _startFrame && _endFrame == endFrameIndex)
		{
			Debug.Log("Stopping frame because startFrameIndex or EndFrameIndex aren't new");
			return;
		}

		if (IsPlaying && _spokenTextIsPlaying != string.Empty)
		{
			EndSpokenText();
		}
		_animationCompleteCallback = callback;
		_startFrame = startFrameIndex;
		_endFrame = endFrameIndex;
		_loop = looping;
		Clip.gotoAndPlay(_startFrame);
	}

	/// <summary>
	/// Stops on the frame but keeps the tracked range, so if the frame is at or past _endFrame the
	/// next Update still loops or completes it.
	/// </summary>
	public void SetFrame(int frame)
	{
		if (IsPlaying && _spokenTextIsPlaying != string.Empty)
		{
			EndSpokenText();
		}
		Clip.stop();
		Clip.setFrame(frame);
	}

	public void SetFrameAndPlay(int frame)
	{
		if (IsPlaying && _spokenTextIsPlaying != string.Empty)
		{
			EndSpokenText();
		}
		Clip.gotoAndPlay(frame);
	}

	/// <summary>
	/// Clearing only _endFrame keeps Update from finishing the range, but _startFrame keeps its
	/// value, so a later play with the same start and end -1 is ignored.
	/// </summary>
	public void SetFrameAndStop(int frame)
	{
		if (IsPlaying && _spokenTextIsPlaying != string.Empty)
		{
			EndSpokenText();
		}
		_endFrame = -1;
		Clip.gotoAndStop(frame);
		Clip.stop();
	}

	/// <summary>
	/// Starts at jumpFrameIndex but loops back to startFrameIndex: with jump 15, start 10, end 20
	/// and looping, the clip plays 15 to 20 and then 10 to 20. Repeating the tracked range returns
	/// silently.
	/// </summary>
	public void JumpToFrameAndPlay(int jumpFrameIndex, int startFrameIndex, int endFrameIndex = -1, bool looping = false, System.Action callback = null)
	{
		if (startFrameIndex == _startFrame && _endFrame == endFrameIndex)
		{
			return;
		}

		if (IsPlaying && _spokenTextIsPlaying != string.Empty)
		{
			EndSpokenText();
		}
		_animationCompleteCallback = callback;
		_startFrame = startFrameIndex;
		_endFrame = endFrameIndex;
		_loop = looping;
		Clip.setFrame(jumpFrameIndex);
		Clip.play();
	}

	/// <summary>
	/// Adds the callback action to frame number of Asset.
	/// NOTE: Action is called every time frame is entered, do not use in combination with 'GoToAndStop()' 
	/// </summary>
	/// <param name="onFrameAction">On frame action.</param>
	/// <param name="frameNumber">Frame number.</param>
	public void AddFrameCommand(System.Action onFrameAction, int frameNumber)
	{
		// The wrapper is kept in the dictionary because removeFrameScript needs the same delegate
		// instance that was added.
		EventDispatcher.EventCallback fireAction = (CEvent e) => 
		{
			onFrameAction();
		};
		// One command per frame: an existing one is removed first, which also keeps Dictionary.Add
		// from throwing on a duplicate key.
		if (FrameCommandDictionary.ContainsKey(frameNumber))
		{
			RemoveFrameCommand(frameNumber);
		}
		Clip.addFrameScript(frameNumber, fireAction);
		FrameCommandDictionary.Add(frameNumber, fireAction);
	}

	/// <summary>
	/// The frame must have a command, or the dictionary lookup throws KeyNotFoundException.
	/// </summary>
	public void RemoveFrameCommand(int frameNumber)
	{
		Clip.removeFrameScript(frameNumber, FrameCommandDictionary[frameNumber]);
		frameCommandDictionary.Remove(frameNumber);
	}

	/// <summary>
	/// Shears the four corner vertices of the sprite quad, using the angles converted to radians
	/// directly as shear factors, so skewX 45 moves x by about 0.785 times y. Vertices always come
	/// from the first unskewed copy, so repeated calls replace the skew instead of adding to it.
	/// </summary>
	public void SkewMesh(float skewX, float skewY)
	{
		Matrix4x4 matrix = Matrix4x4.identity;
		matrix.SetRow(0, new Vector4(1, skewX * Mathf.Deg2Rad, 0, 0));
		matrix.SetRow(1, new Vector4(-skewY * Mathf.Deg2Rad, 1, 0, 0));
		matrix.SetRow(2, new Vector4(0, 0, 1, 0));
		matrix.SetRow(3, new Vector4(0, 0, 0, 1));
		Vector3[] vertices = SpriteMesh.vertices;
		if (_originalMeshVerts == null)
		{
			_originalMeshVerts = SpriteMesh.vertices;
		}
		vertices[0] = matrix * _originalMeshVerts[0];
		vertices[1] = matrix * _originalMeshVerts[1];
		vertices[2] = matrix * _originalMeshVerts[2];
		vertices[3] = matrix * _originalMeshVerts[3];
		SpriteMesh.vertices = vertices;
	}

	/// <summary>
	/// Closes any spoken text still open, records the current frame label as the new one and raises
	/// onSpokenTextStart with it.
	/// </summary>
	void OnSpokenText(CEvent e)
	{
		EndSpokenText();
		_spokenTextIsPlaying = Clip.currentLabel;
		if (onSpokenTextStart != null)
		{
			onSpokenTextStart(Clip.currentLabel);
		}
	}
	
	/// <summary>
	/// Raises onSpokenTextStop only while a label is stored, then clears it, so repeated calls
	/// raise one stop.
	/// </summary>
	void EndSpokenText()
	{
		if (_spokenTextIsPlaying != string.Empty)
		{
			if (onSpokenTextStop != null)
			{
				onSpokenTextStop(_spokenTextIsPlaying);
			}
			_spokenTextIsPlaying = string.Empty;
		}
	}
	
}
