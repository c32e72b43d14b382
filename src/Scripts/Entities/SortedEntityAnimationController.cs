/*
 * Applies the inspector-set sorting layer name and order to this object's Renderer at Start and
 * whenever UpdateLayerSorting is called after the fields change.
 */
using UnityEngine;

public class SortedEntityAnimationController : EntityAnimationController
{
	public string _sortingLayerName;
	public int _orderInLayer;

	protected override void Start()
	{
		base.Start();

		UpdateLayerSorting();
	}

	public void UpdateLayerSorting()
	{
		GetComponent<Renderer>().sortingLayerName = _sortingLayerName;
		GetComponent<Renderer>().sortingOrder = _orderInLayer;
	}
}
