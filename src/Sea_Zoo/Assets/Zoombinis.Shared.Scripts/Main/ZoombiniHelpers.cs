/*
 * Keeps a stock of Zoombini controllers built from the Main/ZoombiniController resource, so scenes
 * can borrow and return them instead of instantiating on demand. Awake fills the inactive list.
 * GetZoombini moves one controller to the active list and switches it on. ReleaseZoombini either
 * parks the controller back under the pool or destroys it and adds a fresh replacement.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ZoombiniPool : MonoBehaviour
{
	private List<ZoombiniController>	_active;												// zombs that are around and active
	private List<ZoombiniController>	_inactive;												// zoombs ready to be used
	
	[SerializeField] private int 		MAX_POOL_SIZE = 51;
	
	private GameObject					prefab;
	
	//-----------------------------------------------------------
	// Use this for initialization
	void Awake()
	{
		_active = new List<ZoombiniController>();
		_inactive = new List<ZoombiniController>();
		
		prefab = Resources.Load("Main/ZoombiniController") as GameObject;
		
		for (int i=0; i<MAX_POOL_SIZE; ++i)
		{
			ZoombiniController zc = CreateNew();
			Zoombini zData = Zoombini.DecodeAppearance(0); // set it up to something, it'll be turned off anyway
			zc.InitWithData(zData);
			_inactive.Add( zc );
		}
	}
	
	//-----------------------------------------------------------
	//
	public ZoombiniController GetZoombini()
	{
		ZoombiniController zc = null;
		
		// Takes from the end of the list and returns null once all are handed out, since the pool
		// never grows.
		if (_inactive.Count > 0)
		{
			zc = _inactive[_inactive.Count - 1];
			_inactive.RemoveAt(_inactive.Count - 1);
			_active.Add(zc);
			zc.gameObject.SetActive(true);
		}
		
		return zc;
	}
	
	//-----------------------------------------------------------
	//
	public void ReleaseZoombini(ZoombiniController zc, Boolean destroy = true)
	{
		_active.Remove(zc);
		
		if (destroy)
		{
			Destroy(zc.gameObject);
			// The replacement gets no InitWithData call here, so it keeps whatever symbols the
			// prefab has until a caller sets its appearance.
			ZoombiniController newBie = CreateNew();
			_inactive.Add( newBie );
		}
		else
		{
			// Reused controllers are re-parented, moved to the pool's position and switched off,
			// taking them out of the scene they were used in.
			_inactive.Add( zc );
			zc.gameObject.transform.parent = this.gameObject.transform;
			zc.gameObject.transform.position = this.gameObject.transform.position;
			zc.gameObject.SetActive(false);
		}
	}
	
	//-----------------------------------------------------------
	//
	private ZoombiniController CreateNew()
	{
		ZoombiniController newZC = Instantiate<GameObject>(prefab).GetComponent<ZoombiniController>();
		newZC.gameObject.transform.parent = this.gameObject.transform;
		newZC.gameObject.transform.position = this.gameObject.transform.position;
		newZC.gameObject.SetActive(false);
		
		return newZC;
	}
}
