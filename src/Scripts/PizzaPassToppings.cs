/*
 * Bit-flag topping sets for pizzas and sundaes, where toppings combine with bitwise OR and zero
 * means no topping.
 */
using System;

[Flags]
public enum PizzaPass_PizzaToppings
{
    SAUCEONLY = 0,
    PINEAPPLE = 1 << 0,
    PEPPER    = 1 << 1,
    PEPPERONI = 1 << 2,
    MUSHROOM  = 1 << 3,
    CHEESE =    1 << 4,
}

[Flags]
public enum PizzaPass_SundaeToppings
{
    ICECREAMONLY = 0,
    WHIP =          1 << 0,
    SPRINKLES =     1 << 1,
    FUDGE =         1 << 2,
}
