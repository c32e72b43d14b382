/*
 * Animated clip of one launched entree. It keeps a flag-only copy of the order, shows or hides
 * named child clips for each topping, and can play a labelled segment or follow a named tween
 * path, with a callback when either ends. The PizzaPassEntreeMachineController creates it through
 * the factory and then hands it to the PizzaPassController.
 */
using System;
using pumpkin.display;
using pumpkin.events;
using UnityEngine;

public class PizzaPassEntreeViewSWF : SortedEntityAnimationController
{
	/// <summary>
	/// Each name is used through ToString as a child clip name inside "pizzaContainer", so renaming
	/// a member breaks that lookup.
	/// </summary>
	public enum EntreeLayers
	{
		cream_mc,
		extras_mc,
		chocolate_mc,
		icecream_base_mc,
		pineapple_mc,
		peppers_mc,
		pepperoni_mc,
		mushrooms_mc,
		cheese_mc,
		pizza_base_mc
	}

	public PizzaPassEntree Entree;

	private TweenPathFollower follower;

	private Action tweenCompleteCallback;

	public int[] depth;

	public TweenPathFollower Follower
	{
		get
		{
			if (follower == null)
			{
				follower = GetComponent<TweenPathFollower>();
			}
			return follower;
		}
		set
		{
			follower = value;
		}
	}

	protected override void Start()
	{
		// Pushes the clip far along z, then applies the sorting layer and order set by the caller.
		Clip.zWorldOffset = -1000f;
		UpdateLayerSorting();
	}

	public void UpdateSymbolForFeetType(int footType)
	{
	}

	public void UpdateEntree(PizzaPassEntree entree, bool needsImmediateVisible)
	{
		// Only the flags are copied, so this copy's topping counts stay at 0.
		Entree = new PizzaPassEntree
		{
			pizzaToppingsFlags = entree.pizzaToppingsFlags,
			sundaeToppingsFlags = entree.sundaeToppingsFlags
		};
		// Chooses between a segment that is visible at once and a zero-position start segment.
		if (needsImmediateVisible)
		{
			GoToAndPlay(Clip.getFrameLabel("visible"), Clip.getFrameLabel("visible_end"));
		}
		else
		{
			GoToAndPlay(Clip.getFrameLabel("pizzaZeroPosition"), Clip.getFrameLabel("pizzaZeroPosition_end"));
		}
		DisplayObjectContainer pizzaContainer = Clip.getChildByName("pizzaContainer") as DisplayObjectContainer;
		pizzaContainer.getChildByName(EntreeLayers.pizza_base_mc.ToString()).visible = true;
		// Visibility is read from the argument, not the copy, although both hold the same flags.
		pizzaContainer.getChildByName(EntreeLayers.cheese_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.CHEESE);
		pizzaContainer.getChildByName(EntreeLayers.mushrooms_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.MUSHROOM);
		pizzaContainer.getChildByName(EntreeLayers.pepperoni_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPERONI);
		pizzaContainer.getChildByName(EntreeLayers.peppers_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPER);
		pizzaContainer.getChildByName(EntreeLayers.pineapple_mc.ToString()).visible = entree.HasPizzaToppings(PizzaPass_PizzaToppings.PINEAPPLE);
		pizzaContainer.getChildByName(EntreeLayers.icecream_base_mc.ToString()).visible = entree.DoesWantSundae;
		pizzaContainer.getChildByName(EntreeLayers.chocolate_mc.ToString()).visible = entree.HasSundaeToppings(PizzaPass_SundaeToppings.FUDGE);
		pizzaContainer.getChildByName(EntreeLayers.cream_mc.ToString()).visible = entree.HasSundaeToppings(PizzaPass_SundaeToppings.WHIP);
		pizzaContainer.getChildByName(EntreeLayers.extras_mc.ToString()).visible = entree.HasSundaeToppings(PizzaPass_SundaeToppings.SPRINKLES);
	}

	public void PlayAnimation(string animationStartLabel, Action callbackOnLanding)
	{
		// The end label is found by convention as the start label plus "_end", and the callback
		// runs from that frame's script.
		string endLabel = animationStartLabel + "_end";
		Clip.addFrameScript(endLabel, delegate
		{
			callbackOnLanding?.Invoke();
		});
		GoToAndPlay(Clip.getFrameLabel(animationStartLabel), Clip.getFrameLabel(endLabel));
	}

	public void FollowPath(string pathName, Action onCompleteCallback)
	{
		// Only one pending callback is held, so a second call before completion replaces the
		// first.
		tweenCompleteCallback = onCompleteCallback;
		Follower.OnTweenComplete += OnTweenCompleteCallback;
		Follower.TweenAlongPath(iTweenPath.GetPath(pathName));
	}

	private void OnTweenCompleteCallback()
	{
		tweenCompleteCallback?.Invoke();
		Follower.ClearAllCallbacks();
	}
}
