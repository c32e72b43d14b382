/*
 * Hides every listed image at start, then shows one chosen at random each time loading images are
 * requested.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
	[SerializeField]
	private List<Image>_images;

	// Use this for initialization
	void Start ()
	{
		HideAllImages ();
	}

	public void ShowLoadingImages (bool show)
	{
		HideAllImages ();
		if (show) {
			int index = UnityEngine.Random.Range (0, 3); // index will give value from 0 - 2
			// A 1-in-100 draw replaces the 0–2 pick with index 3, so the list needs at least four
			// images.
			bool useLeo = UnityEngine.Random.Range(0, 100) == 0;
			if (useLeo) {
				index = 3;
			}
			Image image = _images [index];
			image.gameObject.SetActive (true);
		}
	}

	void HideAllImages ()
	{
		foreach (Image img in _images) {
			img.gameObject.SetActive (false);
		}
	}
}
