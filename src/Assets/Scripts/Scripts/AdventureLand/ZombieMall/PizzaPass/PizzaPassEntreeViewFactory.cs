/*
 * Spawns launched entree views from a prefab through a static instance that this component sets in
 * Start and clears in OnDestroy. GenerateEntreeView works only between those two points.
 */
using UnityEngine;

public class PizzaPassEntreeViewFactory : MonoBehaviour
{
	[SerializeField]
	private GameObject entreeViewPrefab;

	private static PizzaPassEntreeViewFactory _instance;

	private void Start()
	{
		_instance = this;
	}

	private void OnDestroy()
	{
		_instance = null;
	}

	public static PizzaPassEntreeViewSWF GenerateEntreeView(PizzaPassEntree entree, bool needsImmediateVisible)
	{
		GameObject gameObject = Object.Instantiate(_instance.entreeViewPrefab);
		// Parents the new view under the module's scene root, not under the factory.
		gameObject.transform.parent = ModuleControllerBase.SceneRootObject.transform;
		PizzaPassEntreeViewSWF component = gameObject.GetComponent<PizzaPassEntreeViewSWF>();
		component.UpdateEntree(entree, needsImmediateVisible);
		return component;
	}
}
