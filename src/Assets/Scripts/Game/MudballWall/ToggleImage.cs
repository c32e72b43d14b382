using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Toggle with an optional extra Image that DisableTargetImage hides; it does nothing if none is
/// assigned.
/// </summary>
public class ToggleImage : Toggle
{
	[SerializeField] private Image _targetImage;

	public void DisableTargetImage()
	{
		if (_targetImage != null)
		{
			_targetImage.enabled = false;
		}
	}
}
