/*
 * Creates a Gatekeeper in Start and exposes it; GateKeeper is null until Start has run.
 */
using UnityEngine;

public class CaveTrollController : MonoBehaviour
{
	private Gatekeeper _gateKeeper;

	public Gatekeeper GateKeeper {get{return _gateKeeper;}}

	void Start ()
	{
		_gateKeeper = new Gatekeeper();
	}
}
