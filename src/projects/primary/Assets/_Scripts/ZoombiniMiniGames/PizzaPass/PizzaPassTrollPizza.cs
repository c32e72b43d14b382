/*
 * Shows an entree's toppings on a pizza clip by removing the child layers of its "pizzaContainer"
 * clip for each topping the stored entree lacks. UpdateEntreeView stores a new entree that takes
 * the given flags. The clip's ENTER_FRAME event and Update both reapply that stored definition
 * every frame, so the layers keep matching it while the clip plays. PizzaPassTroll sets the
 * definition when it takes or tosses a pizza.
 */
using UnityEngine; 
using pumpkin.events;

public class PizzaPassTrollPizza : SortedEntityAnimationController
{
	public PizzaPassEntree entreeDefinition;

	/// <summary>
	/// Sorts the clip at start and subscribes to its ENTER_FRAME event, which OnDestroy
	/// unsubscribes.
	/// </summary>
	override protected void Start()
	{
		UpdateLayerSorting(); 
		Clip.addEventListener(CEvent.ENTER_FRAME, OnEnterFrame); 
	}

	override  protected void OnDestroy()
	{
		Clip.removeEventListener(CEvent.ENTER_FRAME, OnEnterFrame); 
		base.OnDestroy();
	}

	public void OnEnterFrame(CEvent e)
	{
		UpdateEntreeView(entreeDefinition);
	}

	/// <summary>
	/// A null entree leaves both the stored definition and the display unchanged. The flags are
	/// stored before the container check, so the definition is updated even when the clip has no
	/// "pizzaContainer" child.
	/// </summary>
	public void UpdateEntreeView(PizzaPassEntree entreeDef)
	{ 
		if(entreeDef == null)
		{ 
			return; 
		}

		entreeDefinition = new PizzaPassEntree(); 
		entreeDefinition.pizzaToppingsFlags = entreeDef.pizzaToppingsFlags; 
		entreeDefinition.sundaeToppingsFlags = entreeDef.sundaeToppingsFlags; 

		if(Clip.getChildByName("pizzaContainer") == null)
		{ 
			return; 
		}

		pumpkin.display.MovieClip pizzaContainer = Clip.getChildByName<pumpkin.display.MovieClip>("pizzaContainer");
		pumpkin.display.MovieClip displayObject; 

		if(!entreeDefinition.HasPizzaToppings(PizzaPass_PizzaToppings.CHEESE))
		{ 
			displayObject = pizzaContainer.getChildByName<pumpkin.display.MovieClip>(PizzaPassEntreeViewSWF.EntreeLayers.cheese_mc.ToString()); 
			pizzaContainer.removeChildInternal(displayObject); 
		} 

		if(!entreeDefinition.HasPizzaToppings(PizzaPass_PizzaToppings.MUSHROOM))
		{ 
			displayObject = pizzaContainer.getChildByName<pumpkin.display.MovieClip>(PizzaPassEntreeViewSWF.EntreeLayers.mushrooms_mc.ToString()); 
			pizzaContainer.removeChildInternal(displayObject); 
		} 

		if(!entreeDefinition.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPERONI))
		{ 
			displayObject = pizzaContainer.getChildByName<pumpkin.display.MovieClip>(PizzaPassEntreeViewSWF.EntreeLayers.pepperoni_mc.ToString()); 
			pizzaContainer.removeChildInternal(displayObject); 
		} 

		if(!entreeDefinition.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPER))
		{ 
			displayObject = pizzaContainer.getChildByName<pumpkin.display.MovieClip>(PizzaPassEntreeViewSWF.EntreeLayers.peppers_mc.ToString()); 
			pizzaContainer.removeChildInternal(displayObject); 
		} 

		if(!entreeDefinition.HasPizzaToppings(PizzaPass_PizzaToppings.PINEAPPLE))
		{ 
			displayObject = pizzaContainer.getChildByName<pumpkin.display.MovieClip>(PizzaPassEntreeViewSWF.EntreeLayers.pineapple_mc.ToString()); 
			pizzaContainer.removeChildInternal(displayObject); 
		} 

		// The ice-cream base depends on DoesWantSundae rather than on a single flag. The three
		// sundae layers after it each follow one sundae flag.
		if(!entreeDefinition.DoesWantSundae)
		{ 
			displayObject = pizzaContainer.getChildByName<pumpkin.display.MovieClip>(PizzaPassEntreeViewSWF.EntreeLayers.icecream_base_mc.ToString()); 
			pizzaContainer.removeChildInternal(displayObject); 
		} 

		if(!entreeDefinition.HasSundaeToppings(PizzaPass_SundaeToppings.FUDGE))
		{ 
			displayObject = pizzaContainer.getChildByName<pumpkin.display.MovieClip>(PizzaPassEntreeViewSWF.EntreeLayers.chocolate_mc.ToString()); 
			pizzaContainer.removeChildInternal(displayObject); 
		} 

		if(!entreeDefinition.HasSundaeToppings(PizzaPass_SundaeToppings.WHIP))
		{ 

			displayObject = pizzaContainer.getChildByName<pumpkin.display.MovieClip>(PizzaPassEntreeViewSWF.EntreeLayers.cream_mc.ToString());
			pizzaContainer.removeChildInternal(displayObject); 
		} 

		if(!entreeDefinition.HasSundaeToppings(PizzaPass_SundaeToppings.SPRINKLES))
		{ 
			displayObject = pizzaContainer.getChildByName<pumpkin.display.MovieClip>(PizzaPassEntreeViewSWF.EntreeLayers.extras_mc.ToString()); 
			pizzaContainer.removeChildInternal(displayObject); 
		}
	}

	/// <summary>
	/// Update skips the refresh until a definition is stored, then runs it before the base update.
	/// </summary>
	override protected void Update()
	{ 
		if(entreeDefinition != null)
		{ 
			UpdateEntreeView(entreeDefinition);
		}

		base.Update();
	}
}
