/*
 * MonoBehaviour whose Start and Update callbacks are both empty, so attaching it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheatsController : MonoBehaviour
{
	//-----------------------------------------------------------
	//
	void Start()
	{

	}

	//-----------------------------------------------------------
	//
	void Update()
	{

	}
}
