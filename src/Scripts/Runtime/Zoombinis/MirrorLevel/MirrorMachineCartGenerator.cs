/*
 * Hands out carts from a fixed pool in order, with _currentCart as the index of the next cart to
 * hand out. The two carts before that index are the ready and waiting carts, and the cart at it is
 * offscreen. AllocateInitialCarts moves the first two carts into place, and each
 * AdvanceWaitingCarts call shifts the line by one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MirrorMachineCartGenerator : MonoBehaviour
{
	private const int CART_COUNT = 16;

	[SerializeField]
	private GameObject _cartPrefab;
	[SerializeField]
	private List<MirrorMachineCartAnimationController> _cartPool;

	/// <summary>
	/// After AllocateFirstCarts this is 2, so cart 0 is ready, cart 1 waiting and cart 2 offscreen.
	/// </summary>
	private int _currentCart = 0;


    public void InitCartGenerator()
    {
		// Appends each cart's pool index to its name; calling this again appends a second suffix.
		for (int i = 0; i < _cartPool.Count; i++)
		{
			_cartPool[i].name += "_" + i.ToString();
		}

    }

	public void AllocateInitialCarts()
	{
		StartCoroutine(AllocateFirstCarts());
	}

	private IEnumerator AllocateFirstCarts()
	{
		MirrorMachineCartAnimationController firstCart = GetNextCart();

		if (firstCart != null)
		{
			firstCart.GoToAndPlay("enter", "position2");
			yield return new WaitForSeconds(.5f);
		}

		MirrorMachineCartAnimationController secondCart = GetNextCart();

		if (secondCart != null)
		{
			secondCart.GoToAndPlay("enter", "position1");
		}
	}

	public MirrorMachineCartAnimationController GetReadyCart()
	{
		int cartIndex = _currentCart - 2;

		if (cartIndex > _cartPool.Count - 1 ||
			cartIndex < 0)
		{
			return null;
		}

		return _cartPool[cartIndex];
	}

	public MirrorMachineCartAnimationController GetWaitingCart()
	{
		int cartIndex = _currentCart - 1;

		if (cartIndex > _cartPool.Count - 1 ||
			cartIndex < 0)
		{
			return null;
		}

		return _cartPool[cartIndex];
	}

	public MirrorMachineCartAnimationController GetOffscreenCart()
	{
		int cartIndex = _currentCart;

		if (cartIndex > _cartPool.Count - 1 ||
			cartIndex < 0)
		{
			return null;
		}

		return _cartPool[cartIndex];
	}

	public void AdvanceWaitingCarts()
	{
		MirrorMachineCartAnimationController waitingCart = GetWaitingCart();
		if (waitingCart != null)
		{
			waitingCart.GoToAndPlay("position1", "position2");
		}

		MirrorMachineCartAnimationController loadingCart = GetOffscreenCart();
		if (loadingCart != null)
		{
			loadingCart.GoToAndPlay("enter", "position1");
		}

		GetNextCart();
	}

	public MirrorMachineCartAnimationController GetNextCart()
	{
		// Past the end of the pool it still advances while returning null, so the ready, waiting
		// and offscreen offsets stay in step.
		if (_currentCart > _cartPool.Count - 1)
		{
			_currentCart++;
			return null;
		}

		MirrorMachineCartAnimationController retValue = _cartPool[_currentCart];

		_currentCart++;
		return retValue;
	}

	public MirrorMachineCartAnimationController GetCartAtIndex(int index)
	{
		// There is no bounds check, so an index outside the pool throws from the List indexer.
		return _cartPool[index];
	}

}
