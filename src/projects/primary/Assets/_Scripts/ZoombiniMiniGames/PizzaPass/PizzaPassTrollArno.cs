/*
 * Supplies Arno's frame labels by overriding each label list of PizzaPassTroll with the arrays
 * below, so the base sequence builders and random picks draw from them. Its intro differs from the
 * base one: after the jump-down it plays every intro label in order instead of one random label.
 */
using UnityEngine; 
using System;

public class PizzaPassTrollArno : PizzaPassTroll
{
	/// <summary>
	/// The base sequence builders play each label from itself through to the same name plus "_end".
	/// </summary>
	protected string[] intros = {"grunt", "make_me_a_pizza"}; 
	protected string[] jumpDown = {"intro"};
	/// <summary>
	/// GetRandomMoreTopping picks one of these five labels with equal chance.
	/// </summary>
	protected string[] toppings = {"more_toppings_1", "more_toppings_2", "more_toppings_3", "more_toppings_4", "more_toppings5"}; 
	protected string[] rejects = {"reject1", "reject2", "reject3", "reject4"}; 
	protected string[] eats = {"eat1", "eat2"}; 
	protected string[] accepts = {"accept1", "accept2", "accept3"}; 
	protected string[] repeats = {"repeat_bad_topping1", "repeat_bad_topping2"}; 
	protected string[] throws = {"throw_pizza"}; 
	protected string[] returnToRocks = {"carry_pizza_to_rock"}; 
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
	protected override string[] Punch1 { get { return punch1; }} 
	protected override string[] Punch2 { get { return punch2; }} 

	/// <summary>
	/// Uses the same jump-down step as the base. When isLast is true, it queues "grunt" and then
	/// "make_me_a_pizza", each through its "_end" label, instead of a single random pick.
	/// </summary>
	public override EventSequencer GetIntroSequence(bool isLast)
	{ 
		Debug.Log("Get Intro Sequence: " + gameObject.name); 
		EventSequencer introSeq = EventSequencer.GetNewSequencer(); 

		// Play the troll entrance
		for(int i = 0; i < JumpDown.Length; i++)
		{ 
			EventSequence_PlayMovieClipRange playJump = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange(); 
			playJump.animationController = this;
			playJump.startFrameName = JumpDown[i]; 
			playJump.endFrameName = String.Format("{0}{1}", JumpDown[i], "_end"); 
			playJump.actionFrameName = String.Format("{0}{1}", JumpDown[i], "_end");
			introSeq.AddDataToQueue(playJump);  
		}

		if(isLast)
		{
			for(int i = 0; i < Intros.Length; i++)
			{ 
				EventSequence_PlayMovieClipRange playIntro = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
				playIntro.animationController = this;
				playIntro.startFrameName = Intros[i];
				playIntro.endFrameName = String.Format("{0}{1}", Intros[i], "_end"); 
				playIntro.actionFrameName = String.Format("{0}{1}", Intros[i], "_end");
				introSeq.AddDataToQueue(playIntro);
			}   
		} 

		return introSeq; 
	}

}
