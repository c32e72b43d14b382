/// <summary>
/// Plays the machine's "newpizza" segment through to "newpizza_end" when an entree launches.
/// </summary>
public class PizzaPassEntreeMachineAnimationController : SortedEntityAnimationController
{
	public void LaunchPizza()
	{
		GoToAndPlay("newpizza", "newpizza_end");
	}
}
