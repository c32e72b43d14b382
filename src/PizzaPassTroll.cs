/*
 * Two PizzaPassTroll subclasses each supply their own name arrays, one per kind of moment such as
 * intros, rejects or throws, through overridden read-only properties. Shyler also handles two Clip
 * events that shift its sorting order in the NPC layer, carrying any held pizza along when it
 * moves behind. It registers them in Start before base setup and removes them in OnDestroy.
 */
using pumpkin.events;
using UnityEngine;

public class PizzaPassTrollShyler : PizzaPassTroll
{
    /// <summary>
    /// Each array lists the names used for one kind of moment; several hold alternatives rather
    /// than a single entry.
    /// </summary>
    protected string[] intros = { "intro1", "intro2", "intro3", "intro4" };
    protected string[] jumpDown = { "jump_down" };
    protected string[] toppings = { "more_toppings1", "more_toppings2", "more_toppings3", "more_toppings4", "more_toppings5" };
    protected string[] rejects = { "reject1", "reject2", "reject3", "reject4", "reject5", "reject6" };
    protected string[] eats = { "eat" };
    protected string[] accepts = { "accept1", "accept2", "accept3" };
    /// <summary>
    /// Repeats reuses the same five topping names as toppings, so both properties return matching
    /// contents.
    /// </summary>
    protected string[] repeats = { "more_toppings1", "more_toppings2", "more_toppings3", "more_toppings4", "more_toppings5" };
    protected string[] throws = { "throw" };
    protected string[] returnToRocks = { "carryToRock" };
    protected string[] punch1 = {"punch1"};
    protected string[] punch2 = {"punch2"};

    protected override string[] Accepts { get { return accepts; } }
    protected override string[] Eats { get { return eats; } }
    protected override string[] Intros { get { return intros; } }
    protected override string[] JumpDown { get { return jumpDown; } }
    protected override string[] Rejects { get { return rejects; } }
    protected override string[] Toppings { get { return toppings; } }
    protected override string[] Repeats { get { return repeats; } }
    protected override string[] Throws { get { return throws; } }
    protected override string[] ReturnToRocks { get { return returnToRocks; } }
    protected override string[] Punch1 { get { return punch1; } }
    protected override string[] Punch2 { get { return punch2; } }

    protected override void Start()
    {
        // Listeners are added before base.Start runs, so they are registered before any base setup
        // on Clip happens.
        Clip.addEventListener("MoveBehindWilla", MoveBehindWilla);
        Clip.addEventListener("MoveInFrontOfWilla", MoveInFrontOfWilla);
        base.Start();
    }

    private void MoveBehindWilla(CEvent evt)
    {
        // Offset 16 sits well below the 101 used by MoveInFrontOfWilla; for a base order of 200
        // this gives 216.
        _sortingLayerName = "NPC";
        _orderInLayer = _baseSortingOrderInLayer + 16;
        UpdateLayerSorting();
        // A carried pizza is drawn one order above Shyler so it stays visible over the troll
        // holding it.
        if (carriedPizza != null)
        {
            carriedPizza._sortingLayerName = "NPC";
            carriedPizza._orderInLayer = _orderInLayer + 1;
            carriedPizza.UpdateLayerSorting();
        }
    }

    private void MoveInFrontOfWilla(CEvent evt)
    {
        _sortingLayerName = "NPC";
        // Unlike MoveBehindWilla, the carried pizza is not re-sorted here, so it keeps the order
        // last given to it.
        _orderInLayer = _baseSortingOrderInLayer + 101;
        UpdateLayerSorting();
    }

    protected override void OnDestroy()
    {
        // Removes the same two handlers added in Start so Clip holds no references to a destroyed
        // troll.
        Clip.removeEventListener("MoveBehindWilla", MoveBehindWilla);
        Clip.removeEventListener("MoveInFrontOfWilla", MoveInFrontOfWilla);
        base.OnDestroy();
    }
}

public class PizzaPassTrollWilla : PizzaPassTroll
{
    /// <summary>
    /// Willa supplies its own arrays and overrides no Start or OnDestroy, so it registers no Clip
    /// listeners.
    /// </summary>
    protected string[] intros = { "intro1", "intro2" };
    protected string[] jumpDown = { "open" };
    protected string[] toppings = { "more_toppings1", "more_toppings2", "more_toppings3" };
    protected string[] rejects = { "reject1", "reject2", "reject3", "reject4", "reject5", "reject6" };
    protected string[] eats = { "eat1" };
    protected string[] accepts = { "accept1", "accept2" };
    protected string[] repeats = { "repeat_bad_topping1", "repeat_bad_topping2" };
    protected string[] throws = { "throws_pizza" };
    protected string[] returnToRocks = { "carryToRock" };
    protected string[] punch1 = {"punch1"};
    protected string[] punch2 = {"punch2"};

    protected override string[] Accepts { get { return accepts; } }
    protected override string[] Eats { get { return eats; } }
    protected override string[] Intros { get { return intros; } }
    protected override string[] JumpDown { get { return jumpDown; } }
    protected override string[] Rejects { get { return rejects; } }
    protected override string[] Toppings { get { return toppings; } }
    protected override string[] Repeats { get { return repeats; } }
    protected override string[] Throws { get { return throws; } }
    protected override string[] ReturnToRocks { get { return returnToRocks; } }
    protected override string[] Punch1 { get { return punch1; } }
    protected override string[] Punch2 { get { return punch2; } }
}
