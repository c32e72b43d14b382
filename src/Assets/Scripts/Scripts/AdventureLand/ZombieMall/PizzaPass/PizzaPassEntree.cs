/*
 * Keeps one pizza-and-sundae order as two bit-flag ints plus two running counts, and compares a
 * wanted order with a given one. The flags feed the display checks (HasPizzaToppings,
 * HasSundaeToppings), an 8-character 0/1 log string, and three verdicts: exact, wrong and almost.
 * The two counters are private, so Unity's serializer does not save them. They also move on every
 * Add or Remove call, whether or not the bit actually changed.
 */
using System;
using UnityEngine;

[Serializable]
public class PizzaPassEntree
{
	public int pizzaToppingsFlags;

	public int sundaeToppingsFlags;

	private int totalPizzaToppings;

	private int totalSundaeToppings;

	/// <summary>
	/// Reads only the global puzzle level, not the sundae flags, so this is true for every order
	/// once the level is above 0, even an order with no sundae toppings.
	/// </summary>
	public bool DoesWantSundae => DataManager.Instance.CurrentPuzzleLevel > 0;

	public int TotalPizzaToppings => totalPizzaToppings;

	public int TotalSundaeToppings => totalSundaeToppings;

	public int TotalToppingCount => totalSundaeToppings + totalPizzaToppings;

	public void AddPizzaTopping(PizzaPass_PizzaToppings topping)
	{
		// A value of -1 is reset to 0 before the OR, so the new bit is not merged into an all-ones
		// value; the Remove methods have no such step.
		if (pizzaToppingsFlags == -1)
		{
			pizzaToppingsFlags = 0;
		}
		pizzaToppingsFlags |= (int)topping;
		totalPizzaToppings++;
	}

	public void RemovePizzaTopping(PizzaPass_PizzaToppings topping)
	{
		// Clearing a bit that is not set leaves the flags unchanged, but the counter still drops.
		pizzaToppingsFlags &= ~(int)topping;
		totalPizzaToppings--;
	}

	public void AddSundaeTopping(PizzaPass_SundaeToppings topping)
	{
		if (sundaeToppingsFlags == -1)
		{
			sundaeToppingsFlags = 0;
		}
		sundaeToppingsFlags |= (int)topping;
		totalSundaeToppings++;
	}

	public void RemoveSundaeTopping(PizzaPass_SundaeToppings topping)
	{
		sundaeToppingsFlags &= ~(int)topping;
		totalSundaeToppings--;
	}

	public override string ToString()
	{
		// The "G" format prints combined flag names, or the bare number when the bits match no
		// defined enum names.
		return $"Pizza: {(PizzaPass_PizzaToppings)pizzaToppingsFlags:G}, Sundae: {(PizzaPass_SundaeToppings)sundaeToppingsFlags:G}";
	}

	public string PizzaToDataArcadeString()
	{
		// Emits bits 1, 2, 4, 8 and 16 lowest first, so flags 0b00101 give "10100".
		string bit0 = ((pizzaToppingsFlags & 1) != 1) ? "0" : "1";
		string bit1 = ((pizzaToppingsFlags & 2) != 2) ? "0" : "1";
		string bit2 = ((pizzaToppingsFlags & 4) != 4) ? "0" : "1";
		string bit3 = ((pizzaToppingsFlags & 8) != 8) ? "0" : "1";
		string bit4 = ((pizzaToppingsFlags & 0x10) != 16) ? "0" : "1";
		return $"{bit0}{bit1}{bit2}{bit3}{bit4}";
	}

	public string SundaeToDataArcadeString()
	{
		string bit0 = ((sundaeToppingsFlags & 1) != 1) ? "0" : "1";
		string bit1 = ((sundaeToppingsFlags & 2) != 2) ? "0" : "1";
		string bit2 = ((sundaeToppingsFlags & 4) != 4) ? "0" : "1";
		return $"{bit0}{bit1}{bit2}";
	}

	public string ToDataArcadeString()
	{
		// Always five pizza characters followed by three sundae characters; higher bits are not
		// encoded.
		return $"{PizzaToDataArcadeString()}{SundaeToDataArcadeString()}";
	}

	public bool HasPizzaToppings(PizzaPass_PizzaToppings toppings)
	{
		// Every bit in the mask must be set, and a mask of 0 always returns true.
		return (pizzaToppingsFlags & (int)toppings) == (int)toppings;
	}

	public bool HasSundaeToppings(PizzaPass_SundaeToppings toppings)
	{
		return (sundaeToppingsFlags & (int)toppings) == (int)toppings;
	}

	public static bool IsExactlyCorrect(PizzaPassEntree trollWants, PizzaPassEntree trollGiven)
	{
		return trollWants.pizzaToppingsFlags == trollGiven.pizzaToppingsFlags && trollWants.sundaeToppingsFlags == trollGiven.sundaeToppingsFlags;
	}

	public static bool IsWrong(PizzaPassEntree trollWants, PizzaPassEntree trollGiven)
	{
		// Any bit given that was not wanted makes the order wrong; missing bits alone do not. For
		// wants 0b011 and given 0b001, 0b001 & ~0b011 = 0, so pizzaWithinWants is true.
		bool pizzaWithinWants = (trollGiven.pizzaToppingsFlags & ~trollWants.pizzaToppingsFlags) == 0;
		bool sundaeWithinWants = (trollGiven.sundaeToppingsFlags & ~trollWants.sundaeToppingsFlags) == 0;
		return !pizzaWithinWants || !sundaeWithinWants;
	}

	public static bool IsAlmostCorrect(PizzaPassEntree trollWants, PizzaPassEntree trollGiven)
	{
		// Works out to "neither exact nor wrong": with wants 0b011 and given 0b001, exact and
		// wrong are both false, so this returns true; with given 0b100 the order is wrong, so it
		// returns false.
		return !(IsExactlyCorrect(trollWants, trollGiven) ^ IsWrong(trollWants, trollGiven)) && !IsExactlyCorrect(trollWants, trollGiven);
	}
}
