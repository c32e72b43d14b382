/*
 * Ties a map location to a module and shows one of its path images at a time, picked by list
 * index.
 */
using UnityEngine;
using System.Collections.Generic;

public class InterstitialLocationController : MonoBehaviour 
{
	[SerializeField] private Module _correspondingModule;

	[SerializeField] private List<GameObject> _pathImages;

	public Module CorrespondingModule
	{
		get
		{
			return _correspondingModule;
		}
	}

	void Start()
	{
	}

	/// <summary>
	/// A level outside the list leaves every image hidden; for example, level 1 with three images
	/// shows only the second image.
	/// </summary>
	public void SetPathLevel(int level, bool loopingFadeAnimation = false)
	{
		int i = 0;

		foreach (GameObject g in _pathImages)
		{
			if (level == i)
			{
				g.SetActive(true);

				if (loopingFadeAnimation) //animation override for the next puzzle
				{
					SpriteFader fader = g.GetComponent<SpriteFader>();

					if (fader != null)
					{
						fader.StartFadeLoop(false);
					}
				}
			}
			else
			{
				g.SetActive(false);
			}

			i++;
		}
	}

	public void DoPathAnimation()
	{
	}
}
