/*
 * Shows the entree being built on the machine by turning layer objects on for the flags that are
 * set. The ice cream base follows DoesWantSundae, that is the puzzle level, rather than any sundae
 * flag. The pizza base is always shown.
 */
using UnityEngine;

public class PizzaPassEntreeView : MonoBehaviour
{
	public GameObject basePizzaLayer;

	public GameObject cheesePizzaLayer;

	public GameObject pepperoniPizzaLayer;

	public GameObject pepperPizzaLayer;

	public GameObject mushroomPizzaLayer;

	public GameObject pineapplePizzaLayer;

	public GameObject baseIceCreamLayer;

	public GameObject whipIceCreamLayer;

	public GameObject fudgeIceCreamLayer;

	public GameObject sprinklesIceCreamLayer;

	public void UpdateEntree(PizzaPassEntree entree)
	{
		// The base stays on even for an entree with no toppings.
		basePizzaLayer.SetActive(value: true);
		cheesePizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.CHEESE));
		pepperoniPizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPERONI));
		pepperPizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.PEPPER));
		mushroomPizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.MUSHROOM));
		pineapplePizzaLayer.SetActive(entree.HasPizzaToppings(PizzaPass_PizzaToppings.PINEAPPLE));
		baseIceCreamLayer.SetActive(entree.DoesWantSundae);
		whipIceCreamLayer.SetActive(entree.HasSundaeToppings(PizzaPass_SundaeToppings.WHIP));
		fudgeIceCreamLayer.SetActive(entree.HasSundaeToppings(PizzaPass_SundaeToppings.FUDGE));
		sprinklesIceCreamLayer.SetActive(entree.HasSundaeToppings(PizzaPass_SundaeToppings.SPRINKLES));
	}
}
