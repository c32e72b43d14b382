// Stand-in for uniSWF's MovieClipBehaviour (global namespace here): holds a placeholder MovieClip and advances its timeline one frame per engine frame.
using System;
using pumpkin.display;
using UnityEngine;

public class MovieClipBehaviour : MonoBehaviour
{
	[NonSerialized]
	public MovieClip movieClip = new MovieClip();

	void Update()
	{
		movieClip.advance();
	}
}
