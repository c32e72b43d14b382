/*
 * Debug panel for checking the order verdicts by hand. Two columns of toggles, with index 0 as the
 * given order and index 1 as the wanted order, are rebuilt into two entrees on every OnGUI pass.
 * The Test button prints both orders and the results of IsExactlyCorrect, IsWrong and
 * IsAlmostCorrect.
 */
using System;
using UnityEngine;

public class PizzaPassLogicTest : MonoBehaviour
{
	/// <summary>
	/// Each array holds two slots: slot 0 for the given column and slot 1 for the wanted column.
	/// </summary>
	private bool[] hasCheese = new bool[2];

	private bool[] hasPepperoni = new bool[2];

	private bool[] hasPepper = new bool[2];

	private bool[] hasMushrooms = new bool[2];

	private bool[] hasPineapple = new bool[2];

	private bool[] hasWhip = new bool[2];

	private bool[] hasFudge = new bool[2];

	private bool[] hasSprinkles = new bool[2];

	/// <summary>
	/// Both entrees start with flags 0, so the -1 reset in the Add methods never applies here.
	/// </summary>
	private PizzaPassEntree given = new PizzaPassEntree();

	private PizzaPassEntree wants = new PizzaPassEntree();

	private string resultText = string.Empty;

	/// <summary>
	/// OnGUI can run several times per frame, once for each GUI event, and each pass redraws the
	/// toggles and rebuilds the entrees.
	/// </summary>
	private void OnGUI()
	{
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		hasCheese[0] = GUILayout.Toggle(hasCheese[0], "hasCheese");
		hasPepperoni[0] = GUILayout.Toggle(hasPepperoni[0], "hasPepperoni");
		hasPepper[0] = GUILayout.Toggle(hasPepper[0], "hasPepper");
		hasMushrooms[0] = GUILayout.Toggle(hasMushrooms[0], "hasMushrooms");
		hasPineapple[0] = GUILayout.Toggle(hasPineapple[0], "hasPineapple");
		hasWhip[0] = GUILayout.Toggle(hasWhip[0], "hasWhip");
		hasSprinkles[0] = GUILayout.Toggle(hasSprinkles[0], "hasSprinkles");
		hasFudge[0] = GUILayout.Toggle(hasFudge[0], "hasFudge");
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		hasCheese[1] = GUILayout.Toggle(hasCheese[1], "hasCheese");
		hasPepperoni[1] = GUILayout.Toggle(hasPepperoni[1], "hasPepperoni");
		hasPepper[1] = GUILayout.Toggle(hasPepper[1], "hasPepper");
		hasMushrooms[1] = GUILayout.Toggle(hasMushrooms[1], "hasMushrooms");
		hasPineapple[1] = GUILayout.Toggle(hasPineapple[1], "hasPineapple");
		hasWhip[1] = GUILayout.Toggle(hasWhip[1], "hasWhip");
		hasSprinkles[1] = GUILayout.Toggle(hasSprinkles[1], "hasSprinkles");
		hasFudge[1] = GUILayout.Toggle(hasFudge[1], "hasFudge");
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		// Rebuilding before the button check means Test always compares the toggles as they stand
		// now.
		BuildEntrees();
		if (GUILayout.Button("Test"))
		{
			DoTest();
		}
		GUILayout.TextArea(resultText);
	}

	/// <summary>
	/// Adding or removing every topping on each pass keeps the flags equal to the toggles: OR and
	/// AND-NOT give the same result when repeated. The topping counts drift with each pass, but
	/// none of the verdicts read them.
	/// </summary>
	private void BuildEntrees()
	{
		if (hasCheese[0])
		{
			given.AddPizzaTopping(PizzaPass_PizzaToppings.CHEESE);
		}
		else
		{
			given.RemovePizzaTopping(PizzaPass_PizzaToppings.CHEESE);
		}
		if (hasPepperoni[0])
		{
			given.AddPizzaTopping(PizzaPass_PizzaToppings.PEPPERONI);
		}
		else
		{
			given.RemovePizzaTopping(PizzaPass_PizzaToppings.PEPPERONI);
		}
		if (hasPineapple[0])
		{
			given.AddPizzaTopping(PizzaPass_PizzaToppings.PINEAPPLE);
		}
		else
		{
			given.RemovePizzaTopping(PizzaPass_PizzaToppings.PINEAPPLE);
		}
		if (hasMushrooms[0])
		{
			given.AddPizzaTopping(PizzaPass_PizzaToppings.MUSHROOM);
		}
		else
		{
			given.RemovePizzaTopping(PizzaPass_PizzaToppings.MUSHROOM);
		}
		if (hasPepper[0])
		{
			given.AddPizzaTopping(PizzaPass_PizzaToppings.PEPPER);
		}
		else
		{
			given.RemovePizzaTopping(PizzaPass_PizzaToppings.PEPPER);
		}
		// The sundae flags are set even at puzzle level 0; the verdicts compare flags only and
		// ignore DoesWantSundae.
		if (hasWhip[0])
		{
			given.AddSundaeTopping(PizzaPass_SundaeToppings.WHIP);
		}
		else
		{
			given.RemoveSundaeTopping(PizzaPass_SundaeToppings.WHIP);
		}
		if (hasFudge[0])
		{
			given.AddSundaeTopping(PizzaPass_SundaeToppings.FUDGE);
		}
		else
		{
			given.RemoveSundaeTopping(PizzaPass_SundaeToppings.FUDGE);
		}
		if (hasSprinkles[0])
		{
			given.AddSundaeTopping(PizzaPass_SundaeToppings.SPRINKLES);
		}
		else
		{
			given.RemoveSundaeTopping(PizzaPass_SundaeToppings.SPRINKLES);
		}
		// The same mapping as for the given column, applied to the wanted entree from slot 1.
		if (hasCheese[1])
		{
			wants.AddPizzaTopping(PizzaPass_PizzaToppings.CHEESE);
		}
		else
		{
			wants.RemovePizzaTopping(PizzaPass_PizzaToppings.CHEESE);
		}
		if (hasPepperoni[1])
		{
			wants.AddPizzaTopping(PizzaPass_PizzaToppings.PEPPERONI);
		}
		else
		{
			wants.RemovePizzaTopping(PizzaPass_PizzaToppings.PEPPERONI);
		}
		if (hasPineapple[1])
		{
			wants.AddPizzaTopping(PizzaPass_PizzaToppings.PINEAPPLE);
		}
		else
		{
			wants.RemovePizzaTopping(PizzaPass_PizzaToppings.PINEAPPLE);
		}
		if (hasMushrooms[1])
		{
			wants.AddPizzaTopping(PizzaPass_PizzaToppings.MUSHROOM);
		}
		else
		{
			wants.RemovePizzaTopping(PizzaPass_PizzaToppings.MUSHROOM);
		}
		if (hasPepper[1])
		{
			wants.AddPizzaTopping(PizzaPass_PizzaToppings.PEPPER);
		}
		else
		{
			wants.RemovePizzaTopping(PizzaPass_PizzaToppings.PEPPER);
		}
		if (hasWhip[1])
		{
			wants.AddSundaeTopping(PizzaPass_SundaeToppings.WHIP);
		}
		else
		{
			wants.RemoveSundaeTopping(PizzaPass_SundaeToppings.WHIP);
		}
		if (hasFudge[1])
		{
			wants.AddSundaeTopping(PizzaPass_SundaeToppings.FUDGE);
		}
		else
		{
			wants.RemoveSundaeTopping(PizzaPass_SundaeToppings.FUDGE);
		}
		if (hasSprinkles[1])
		{
			wants.AddSundaeTopping(PizzaPass_SundaeToppings.SPRINKLES);
		}
		else
		{
			wants.RemoveSundaeTopping(PizzaPass_SundaeToppings.SPRINKLES);
		}
	}

	private void DoTest()
	{
		// Cleared first so each Test press shows only the latest result.
		resultText = string.Empty;
		resultText = resultText + "Given: " + given.ToString() + Environment.NewLine;
		resultText = resultText + "Wants: " + wants.ToString() + Environment.NewLine;
		// Arguments go wants first, then given. IsWrong is not symmetric, so swapping them changes
		// its answer.
		resultText = resultText + "Is Exactly Correct: " + PizzaPassEntree.IsExactlyCorrect(wants, given) + Environment.NewLine;
		resultText = resultText + "Is Wrong: " + PizzaPassEntree.IsWrong(wants, given) + Environment.NewLine;
		// Example: given cheese only, wanted cheese and pepperoni gives exact False, wrong False,
		// almost True; adding pineapple to given makes wrong True and almost False.
		resultText = resultText + "Is Almost Correct: " + PizzaPassEntree.IsAlmostCorrect(wants, given) + Environment.NewLine;
	}
}
