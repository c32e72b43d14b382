/*
 * Builds the animation sequences for one troll that demands a pizza, and holds the entree it
 * wants. Subclasses supply the frame labels through the virtual string-array properties. Each
 * sequence method plays a label through to the same label plus "_end", either on this troll's clip
 * or on a PizzaPassTrollPizza taken from customEntree. The return-to-rock sequence sets
 * carriedPizza, which the eat sequence and the two sorting handlers then use. Setting Active to
 * true creates the preferred entree and the given-entree list that the topping and repeat methods
 * read, and setting it false clears the entree.
 */
using UnityEngine; 
using System;
using System.Collections.Generic; 
using pumpkin.events;

public class PizzaPassTroll : SortedEntityAnimationController
{
	/// <summary>
	/// Base sorting order. The two "move behind" handlers place the troll 16 below it, and pizzas
	/// tossed to the rock add it to their order.
	/// </summary>
	[SerializeField] protected int _baseSortingOrderInLayer;
	/// <summary>
	/// Entree the troll wants. It is null until Active is set true and is cleared when Active is
	/// set false. Every topping query and change below reads or writes it.
	/// </summary>
	[SerializeField] private PizzaPassEntree preferedEntree; 
	[SerializeField] private SlotController discardSlots; 
	[SerializeField] private SlotController rejectSlots; 
	/// <summary>
	/// Template pizza object. GetCustomEntree hands this object out and replaces it with a fresh
	/// clone.
	/// </summary>
	[SerializeField] private PizzaPassTrollPizza customEntree; 
	/// <summary>
	/// Entrees already given to the troll, which IsThisEntreeRepeat checks. ValidateEntree creates
	/// this list together with a new preferred entree.
	/// </summary>
	private List<PizzaPassEntree> _givenEntrees; 
	/// <summary>
	/// Pizza the troll is holding. It is set when the hide step of the return-to-rock sequence runs
	/// and stays null until then.
	/// </summary>
	protected PizzaPassTrollPizza carriedPizza; 
	public bool willHaveCorrectPizza; 
	public bool hasCorrectPizza; 

	/// <summary>
	/// Frame-label lists. The base returns null for each one, so a subclass has to override every
	/// list whose sequence or random pick it uses.
	/// </summary>
	protected virtual string[] Accepts
	{
		get
		{ 
			return null;
		}
	} 
	protected virtual string[] Eats
	{
		get
		{ 
			return null;
		}
	}
	protected virtual string[] Rejects
	{
		get
		{ 
			return null;
		}
	}
	protected virtual string[] Toppings
	{
		get
		{ 
			return null;
		}
	}
	protected virtual string[] JumpDown
	{
		get
		{ 
			return null;
		}
	}
	protected virtual string[] Intros
	{
		get
		{ 
			return null;
		}
	}
	protected virtual string[] Repeats
	{
		get
		{ 
			return null;
		}
	}
	protected virtual string[] Throws
	{
		get
		{ 
			return null;
		}
	}
	protected virtual string[] ReturnToRocks
	{
		get
		{ 
			return null;
		}
	}
	protected virtual string[] Punch1
	{
		get
		{ 
			return null;
		}
	}
	protected virtual string[] Punch2
	{
		get
		{ 
			return null;
		}
	}

	public PizzaPassEntree PreferedEntree { get { return preferedEntree; } }

	public bool Active
	{
		get
		{ 
			return gameObject.activeSelf;
		}
		// A true value runs ValidateEntree, which creates an entree and an empty given list only
		// when none exists, so re-activating an active troll keeps its state. A false value drops
		// the entree, so the next activation starts again with a new entree and a new list.
		set
		{ 
			if(value == true)
			{
				ValidateEntree();
			}
			else
			{ 
				preferedEntree = null; 
			}		
		
			gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// Hooks the two sorting handlers to named events from the troll's clip and forwards the start
	/// and stop of spoken text to closed captions, then runs the base start.
	/// </summary>
	override protected void Start()
	{
		Clip.addEventListener("MoveBehindRockPizzas", MoveBehindRockPizzas); 
		Clip.addEventListener("MoveBehindZoombinis", MoveBehindZoombinis); 

		onSpokenTextStart += OnShowCaption; 
		onSpokenTextStop += OnHideCaption; 

		base.Start();
	}

	/// <summary>
	/// Puts the troll on the NPC layer at 16 below its base order and any carried pizza one above
	/// it. For example, a base of 50 gives the troll 34 and the pizza 35.
	/// </summary>
	private void MoveBehindZoombinis(CEvent evt)
	{ 
		_sortingLayerName = "NPC"; 
		_orderInLayer = _baseSortingOrderInLayer - 16; 
		UpdateLayerSorting(); 

		if(carriedPizza != null)
		{ 
			carriedPizza._sortingLayerName = "NPC"; 
			carriedPizza._orderInLayer = _orderInLayer+1; 
			carriedPizza.UpdateLayerSorting(); 
		}
	} 

	/// <summary>
	/// Uses the same order numbers as MoveBehindZoombinis, but the troll goes to Midground while a
	/// carried pizza goes to Foreground.
	/// </summary>
	private void MoveBehindRockPizzas(CEvent evt)
	{ 
		_sortingLayerName = "Midground"; 
		_orderInLayer = _baseSortingOrderInLayer - 16; 
		UpdateLayerSorting(); 

		if(carriedPizza != null)
		{ 
			carriedPizza._sortingLayerName = "Foreground"; 
			carriedPizza._orderInLayer = _orderInLayer+1; 
			carriedPizza.UpdateLayerSorting(); 
		}
	}

	override protected void OnDestroy()
	{
		Clip.removeEventListener("MoveBehindRockPizzas", MoveBehindRockPizzas); 
		onSpokenTextStart -= OnShowCaption; 
		onSpokenTextStop -= OnHideCaption; 

		base.OnDestroy();
	}

	/// <summary>
	/// Queues each JumpDown label in order, each playing from the label to the label plus "_end",
	/// for example "intro" to "intro_end". Only when isLast is true is a single randomly chosen
	/// intro label appended.
	/// </summary>
	public virtual EventSequencer GetIntroSequence(bool isLast)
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
			EventSequence_PlayMovieClipRange playIntro = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
			playIntro.animationController = this;
			string introLabel = GetRandomString(Intros); 
			playIntro.startFrameName = introLabel;
			playIntro.endFrameName = String.Format("{0}{1}", introLabel, "_end"); 
			playIntro.actionFrameName = String.Format("{0}{1}", introLabel, "_end"); 
			introSeq.AddDataToQueue(playIntro);
		}

		return introSeq; 
	} 

	/// <summary>
	/// Wraps one given label in a sequence that plays it through to the label plus "_end".
	/// </summary>
	public virtual EventSequencer GetUniqueSequence(string uniqueAnimationLabel)
	{ 
		EventSequencer uniqueSeq = EventSequencer.GetNewSequencer(); 

		EventSequence_PlayMovieClipRange playIntro = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		playIntro.animationController = this;
		playIntro.startFrameName = uniqueAnimationLabel;
		playIntro.endFrameName = String.Format("{0}{1}", uniqueAnimationLabel, "_end"); 
		playIntro.actionFrameName = String.Format("{0}{1}", uniqueAnimationLabel, "_end"); 
		uniqueSeq.AddDataToQueue(playIntro);

		return uniqueSeq; 
	}

	/// <summary>
	/// Runs in three serial steps. First the first Punch1 label plays. Then a multi-action starts
	/// the caller's zoombini action and the first Punch2 label together. Finally a pause is
	/// released by the Punch2 callback, so the sequence only moves on after the second punch ends.
	/// Only element 0 of each list is used.
	/// </summary>
	public virtual EventSequencer GetPunchSequence(Action zoombiniCustomAnimationExecute)
	{
		EventSequencer punchSeq= EventSequencer.GetNewSequencer();

		EventSequence_MultiAction mA = EventSequence_MultiAction.GetNewMultiAction(); 

		EventSequence_PlayMovieClipRange playPunch1 = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		playPunch1.animationController = this;
		string punch1 = Punch1[0]; 
		playPunch1.startFrameName = punch1;
		playPunch1.endFrameName = String.Format("{0}{1}", punch1, "_end"); 
		playPunch1.actionFrameName = String.Format("{0}{1}", punch1, "_end");

		EventSequence_Action zoombinAnimation = EventSequence_Action.GetNewAction();
		zoombinAnimation.actionToExecute = zoombiniCustomAnimationExecute; 

		EventSequence_PlayMovieClipRange playPunch2 = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		playPunch2.animationController = this;
		string punch2 = Punch2[0]; 
		playPunch2.startFrameName = punch2;
		playPunch2.endFrameName = String.Format("{0}{1}", punch2, "_end"); 
		playPunch2.actionFrameName = String.Format("{0}{1}", punch2, "_end");

		EventSequence_PauseUntilEvent pauseUnitlAnimationComplete = EventSequence_PauseUntilEvent.GetNewPauseEvent(); 
		playPunch2.SetCallback(pauseUnitlAnimationComplete.ContinueExecution); 
		mA.AddAction(zoombinAnimation.Execute); // To run in Parallel 
		mA.AddAction(playPunch2.Execute); // To run in parallel 

		punchSeq.AddDataToQueue(playPunch1); // Run this Serially 
		punchSeq.AddDataToQueue(mA); // Run this Serialy
		punchSeq.AddDataToQueue(pauseUnitlAnimationComplete); // Run this serialy 
		return punchSeq;
	}

	/// <summary>
	/// Takes a pizza object from GetCustomEntree. When the sequence runs, the first step hides the
	/// view by moving it to the "Below" layer, copies the view's toppings onto the pizza and makes
	/// it carriedPizza. The troll and the pizza then play the same random return-to-rock label side
	/// by side. The pause waits on the troll's clip, not the pizza's.
	/// </summary>
	public virtual EventSequencer GetReturnToRockSequence(PizzaPassEntreeViewSWF entreeView)
	{ 
		PizzaPassTrollPizza entreeToAnimate = GetCustomEntree(entreeView.Entree);

		string frame = GetRandomReturnToRock(); 
		EventSequencer seq = EventSequencer.GetNewSequencer(); 

		// Hide the Entree View 
		EventSequence_MultiAction mA = EventSequence_MultiAction.GetNewMultiAction(); 

		EventSequence_Action hideEntreeView = EventSequence_Action.GetNewAction();
		hideEntreeView.actionToExecute = (() =>
		{ 
			entreeView._sortingLayerName = "Below";
			entreeView.UpdateLayerSorting(); 

			entreeToAnimate.UpdateEntreeView(entreeView.Entree);
			entreeToAnimate._sortingLayerName = "Foreground";
			// The pizza's order is the view's order plus the base plus 1000. For example, a view
			// at 3 with a base of 50 gives 1053.
			entreeToAnimate._orderInLayer = entreeView._orderInLayer + _baseSortingOrderInLayer + 1000;
			entreeToAnimate.UpdateLayerSorting(); 

			// carriedPizza is set here when the step executes, not when the sequence is built.
			// GetEatSequence reads carriedPizza while building, so it must be called after this
			// step has run.
			carriedPizza = entreeToAnimate;   
		});
		seq.AddDataToQueue(hideEntreeView);

		EventSequence_PlayMovieClipRange showPizza = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		showPizza.animationController = entreeToAnimate;
		showPizza.startFrameName = frame;
		showPizza.endFrameName = frame + "_end";
		showPizza.actionFrameName = frame + "_end";

		EventSequence_PlayMovieClipRange holdPizza = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		holdPizza.animationController = this;
		holdPizza.startFrameName = frame;
		holdPizza.endFrameName = frame + "_end"; 
		holdPizza.actionFrameName = frame + "_end"; 

		mA.AddAction(showPizza.Execute); 
		mA.AddAction(holdPizza.Execute);

		EventSequence_PauseUntilEvent pauseUntilFrameComplete = EventSequence_PauseUntilEvent.GetNewPauseEvent();
		holdPizza.SetCallback(pauseUntilFrameComplete.ContinueExecution); 

		seq.AddDataToQueue(mA); 
		seq.AddDataToQueue(pauseUntilFrameComplete);

		return seq; 
	}

	/// <summary>
	/// Plays one random eat label on both the troll and carriedPizza at once, then pauses until the
	/// pizza's clip reports that its range has ended.
	/// </summary>
	public virtual EventSequencer GetEatSequence()
	{ 
		EventSequencer seq = EventSequencer.GetNewSequencer(); 
		EventSequence_MultiAction mA = EventSequence_MultiAction.GetNewMultiAction(); 

		string frame = GetRandomEat(); 
		EventSequence_PlayMovieClipRange trollEat = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		trollEat.animationController = this;
		trollEat.startFrameName = frame;
		trollEat.endFrameName = String.Format("{0}{1}", frame, "_end"); 
		trollEat.actionFrameName = String.Format("{0}{1}", frame, "_end");

		mA.AddAction(trollEat.Execute); 

		Debug.Log("Carried Pizza: " + carriedPizza + " on " + gameObject.name); 

		EventSequence_PlayMovieClipRange pizzaEat = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		// carriedPizza is captured at this point. If the hide step of the return-to-rock sequence
		// has not run yet, this value is null.
		pizzaEat.animationController = carriedPizza;
		pizzaEat.startFrameName = frame;
		pizzaEat.endFrameName = String.Format("{0}{1}", frame, "_end"); 
		pizzaEat.actionFrameName = String.Format("{0}{1}", frame, "_end");

		EventSequence_PauseUntilEvent pauseUntilComplete = EventSequence_PauseUntilEvent.GetNewPauseEvent();
		pizzaEat.SetCallback(pauseUntilComplete.ContinueExecution); 

		mA.AddAction(pizzaEat.Execute); 

		seq.AddDataToQueue(mA);
		seq.AddDataToQueue(pauseUntilComplete); 

		return seq; 
	} 

	/// <summary>
	/// Shows or hides the current template pizza object, which is not yet a pizza handed out by
	/// GetCustomEntree.
	/// </summary>
	public void EnableEntree(bool enabled)
	{ 
		customEntree.gameObject.SetActive(enabled); 
	}

	/// <summary>
	/// Each random pick draws with equal chance from its label list and gives null for an empty
	/// list.
	/// </summary>
	public virtual string GetRandomEat()
	{
		return GetRandomString(Eats); 
	}

	public virtual string GetRandomMoreTopping()
	{
		return GetRandomString(Toppings); 
	}

	public virtual string GetRandomReject()
	{
		return GetRandomString(Rejects); 
	}

	public virtual string GetRandomRepeat()
	{
		return GetRandomString(Repeats); 
	}

	public virtual string GetRandomAccept()
	{
		return GetRandomString(Accepts); 
	}

	public virtual string GetRandomThrow()
	{
		return GetRandomString(Throws); 
	}

	public virtual string GetRandomReturnToRock()
	{
		return GetRandomString(ReturnToRocks); 
	}

	/// <summary>
	/// Draws from Punch1, the same list from which GetPunchSequence uses element 0.
	/// </summary>
	public virtual string GetRandomPunch()
	{ 
		return GetRandomString(Punch1); 
	}


	/// <summary>
	/// The three counts read preferedEntree, so the troll must have been activated first.
	/// </summary>
	public int GetPizzaToppingCount 
	{  
		get 
		{ 
			return preferedEntree.TotalPizzaToppings;
		} 
	}

	public int GetSundaeToppingCount
	{ 
		get 
		{ 
			return preferedEntree.TotalSundaeToppings; 
		}
	}

	public int GetTotalToppingCount
	{ 
		get 
		{ 
			return preferedEntree.TotalToppingCount; 
		}
	}


	/// <summary>
	/// Returns a topping the preferred entree has, with its sign showing the kind. A coin flip
	/// picks pizza or sundae, then a random bit value is tried: 1 to 16 for pizza, 1 to 4 for
	/// sundae. Drawing repeats until the entree has the topping. Pizza toppings come back positive
	/// and sundae toppings negated, for example a sundae flag of 2 returns -2, so the result is
	/// never 0.
	/// </summary>
	public int GetRandomLikedTopping()
	{ 
		int selectedTopping = 0;
		int[] bitOptions = { 1, 2, 4, 8, 16 }; 
	
		while(selectedTopping == 0)
		{ 
			if(UnityEngine.Random.Range(0,2) == 0)
			{ 
				PizzaPass_PizzaToppings pizza = (PizzaPass_PizzaToppings)bitOptions[UnityEngine.Random.Range(0,5)]; 

				if(preferedEntree.HasPizzaToppings(pizza))
				{ 
					selectedTopping = (int)pizza; 
				}	 
			} 
			else 
			{ 
				PizzaPass_SundaeToppings sundae = (PizzaPass_SundaeToppings)bitOptions[UnityEngine.Random.Range(0,3)]; 
				
				if(preferedEntree.HasSundaeToppings(sundae))
				{ 
					selectedTopping = (int)sundae * -1;  
				}	 
			}
		}
		return selectedTopping; 
	}

	public void AddPizzaTopping(PizzaPass_PizzaToppings topping)
	{ 
		preferedEntree.AddPizzaTopping(topping);
	}

	public void RemovePizzaTopping(PizzaPass_PizzaToppings topping)
	{ 
		preferedEntree.RemovePizzaTopping(topping); 
	}

	public void AddSundaeTopping(PizzaPass_SundaeToppings topping)
	{ 
		preferedEntree.AddSundaeTopping(topping);
	}

	public void RemoveSundaeTopping(PizzaPass_SundaeToppings topping)
	{ 
		preferedEntree.RemoveSundaeTopping(topping);
	}

	public bool HasPizzaTopping(PizzaPass_PizzaToppings topping)
	{ 
		return preferedEntree.HasPizzaToppings(topping); 
	}

	public bool HasSundaeTopping(PizzaPass_SundaeToppings topping)
	{ 
		return preferedEntree.HasSundaeToppings(topping); 
	}

	/// <summary>
	/// Random.Range with int bounds excludes the upper bound, so any index from 0 to Length-1 can
	/// be chosen.
	/// </summary>
	private string GetRandomString(string[] stringArray)
	{ 
		if(stringArray.Length > 0)
		{ 
			return stringArray[UnityEngine.Random.Range(0, stringArray.Length)];
		}
		return null; 
	}

	/// <summary>
	/// Needs _givenEntrees, which exists only after the troll has been activated once.
	/// </summary>
	public void GiveEntree(PizzaPassEntree entree)
	{ 
		_givenEntrees.Add(entree); 
	}

	/// <summary>
	/// An entree counts as a repeat if IsExactlyCorrect matches it against any entree given before.
	/// The list is scanned from the start, and the first match returns true.
	/// </summary>
	public bool IsThisEntreeRepeat(PizzaPassEntree entree)
	{
		for(int i = 0; i <  _givenEntrees.Count; i++)
		{ 
			if(PizzaPassEntree.IsExactlyCorrect(_givenEntrees[i], entree))
			{ 
				return true; 
			} 
		} 

		return false; 
	}

	/// <summary>
	/// Updates the held pizza only while the troll is active, does not yet have the correct pizza
	/// and is carrying one. Otherwise the call does nothing.
	/// </summary>
	public void SetCustomEntree(PizzaPassEntree entree)
	{ 
		if(Active)
		{ 
			if(!hasCorrectPizza)
			{ 
				if(carriedPizza != null)
				{ 
					carriedPizza.UpdateEntreeView(entree); 
				}
			}
		}
	}

	/// <summary>
	/// Uses the same hide step as the return-to-rock sequence but does not set carriedPizza. When
	/// the pizza's throw range ends, the callback moves the pizza to (100, 1000, 0), restarts it at
	/// the "pizzaZeroPosition" range, moves it to Midground with the base order added, plays the
	/// pan sound and sends it to the discard slots. After that move it starts the "pizza_wobble"
	/// animation and calls callbackOnComplete. No pause event is queued, so completion is reported
	/// only through callbackOnComplete.
	/// </summary>
	public EventSequencer GetTossEntreeToRockSequence(PizzaPassEntreeViewSWF entreeView, Action callbackOnComplete = null)
	{ 
		PizzaPassTrollPizza entreeToToss = GetCustomEntree(entreeView.Entree); 

		string frame = GetRandomThrow(); 
		EventSequencer seq = EventSequencer.GetNewSequencer(); 
		
		EventSequence_MultiAction mA = EventSequence_MultiAction.GetNewMultiAction(); 

		EventSequence_Action hideEntreeView = EventSequence_Action.GetNewAction();
		hideEntreeView.actionToExecute = (() =>
		{ 
			entreeView._sortingLayerName = "Below";
			entreeView.UpdateLayerSorting();
			entreeToToss.UpdateEntreeView(entreeView.Entree); 
			entreeToToss._sortingLayerName = "Foreground";
			entreeToToss._orderInLayer = entreeView._orderInLayer;
			entreeToToss.UpdateLayerSorting(); 
							
		});
		seq.AddDataToQueue(hideEntreeView);


		EventSequence_PlayMovieClipRange showPizza = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		showPizza.animationController = entreeToToss;
		showPizza.startFrameName = frame;
		showPizza.endFrameName = frame + "_end";
		showPizza.actionFrameName = frame + "_end";
		showPizza.SetCallback( () =>
		{ 
			entreeToToss.UpdateEntreeView(entreeView.Entree); 

			entreeToToss.transform.position = new Vector3(100f,1000f,0f); 
			entreeToToss.GoToAndPlay("pizzaZeroPosition", "pizzaZeroPosition_end"); 

			entreeToToss._sortingLayerName = "Midground";
			// For example, an order of 3 copied from the view becomes 53 with a base of 50.
			entreeToToss._orderInLayer += _baseSortingOrderInLayer;
			entreeToToss.UpdateLayerSorting(); 

			SoundManager.instance.PlaySfxStr("swf/PizzaPass/audio/PIZpanPit");

			discardSlots.OneGameObjectIntoPosition(entreeToToss.gameObject, 15f, ()=>
			{ 
				CustomZoombiniAnimationSync anim = new CustomZoombiniAnimationSync(); 
				anim.SetSyncedGameObject(entreeToToss.gameObject); 
				anim.LoadDataForAnimation("pizza_wobble", "wobble", true); 
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(anim,15); 
				if(callbackOnComplete != null)
				{ 
					callbackOnComplete.Invoke(); 
				}
			}); 
		});

		EventSequence_PlayMovieClipRange holdPizza = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		holdPizza.animationController = this;
		holdPizza.startFrameName = frame;
		holdPizza.endFrameName = frame + "_end"; 
		holdPizza.actionFrameName = frame + "_end"; 

		mA.AddAction(showPizza.Execute); 
		mA.AddAction(holdPizza.Execute);


		seq.AddDataToQueue(mA); 

		return seq; 

	}

	/// <summary>
	/// Pit version of the toss. It runs the same steps but sends the pizza to rejectSlots, and its
	/// callback leaves the pizza's sorting layer and order as the hide step set them.
	/// </summary>
	public EventSequencer GetTossEntreeToPitSequence(PizzaPassEntreeViewSWF entreeView, Action callbackOnComplete = null)
	{ 
		PizzaPassTrollPizza entreeToToss = GetCustomEntree(entreeView.Entree); 

		string frame = GetRandomThrow(); 
		EventSequencer seq = EventSequencer.GetNewSequencer(); 
		
		EventSequence_MultiAction mA = EventSequence_MultiAction.GetNewMultiAction(); 

		EventSequence_Action hideEntreeView = EventSequence_Action.GetNewAction();
		hideEntreeView.actionToExecute = (() =>
		{ 
			entreeView._sortingLayerName = "Below";
			entreeView.UpdateLayerSorting();
			entreeToToss.UpdateEntreeView(entreeView.Entree); 
			entreeToToss._sortingLayerName = "Foreground";
			entreeToToss._orderInLayer = entreeView._orderInLayer;
			entreeToToss.UpdateLayerSorting(); 
		});
		seq.AddDataToQueue(hideEntreeView);


		EventSequence_PlayMovieClipRange showPizza = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		showPizza.animationController = entreeToToss;
		showPizza.startFrameName = frame;
		showPizza.endFrameName = frame + "_end";
		showPizza.actionFrameName = frame + "_end";
		showPizza.SetCallback( () =>
	    {
			entreeToToss.transform.position = new Vector3(100f,1000f,0f); // It's hard to get rid of this guy, so do it the easy way, run this on the callback.
			entreeToToss.GoToAndPlay("pizzaZeroPosition", "pizzaZeroPosition_end"); 
			entreeToToss.UpdateEntreeView(entreeView.Entree); 
			SoundManager.instance.PlaySfxStr("swf/PizzaPass/audio/PIZpanPit");
			rejectSlots.OneGameObjectIntoPosition(entreeToToss.gameObject, 15f, ()=>{ 

				CustomZoombiniAnimationSync anim = new CustomZoombiniAnimationSync(); 
				anim.SetSyncedGameObject(entreeToToss.gameObject); 
				anim.LoadDataForAnimation("pizza_wobble", "wobble", true); 
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(anim,15); 
				if(callbackOnComplete != null)
				{ 
					callbackOnComplete.Invoke(); 
				}
			}); 
		});

		EventSequence_PlayMovieClipRange holdPizza = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		holdPizza.animationController = this;
		holdPizza.startFrameName = frame;
		holdPizza.endFrameName = frame + "_end"; 
		holdPizza.actionFrameName = frame + "_end"; 
		mA.AddAction(showPizza.Execute); 
		mA.AddAction(holdPizza.Execute);


		seq.AddDataToQueue(mA); 

		return seq; 

	}

	/// <summary>
	/// Returns the current template and leaves a new clone in its place, so each call hands out a
	/// different pizza object. The clone is placed at the template's position under the scene root
	/// before the swap, and the pizza that is returned then gets the given toppings.
	/// </summary>
	private PizzaPassTrollPizza GetCustomEntree(PizzaPassEntree view)
	{
		GameObject clone = GameObject.Instantiate(customEntree.gameObject); 
		clone.transform.position = customEntree.transform.position; 
		clone.transform.parent = ModuleControllerBase.SceneRootObject.transform; 
		PizzaPassTrollPizza cpt = customEntree; 
		customEntree = clone.GetComponent<PizzaPassTrollPizza>(); 

		cpt.UpdateEntreeView(view);

		return cpt; 
	}

	private void ValidateEntree()
	{ 
		if(preferedEntree == null)
		{ 
			preferedEntree = new PizzaPassEntree();  
			_givenEntrees = new List<PizzaPassEntree>();  
		}
	}

	/// <summary>
	/// Both caption handlers pass the spoken file name on to the main controller.
	/// </summary>
	private void OnShowCaption(string filename)
	{ 
		MainController.Instance.CheckForClosedCaptioning(filename); 
	}

	private void OnHideCaption(string filename)
	{ 
		MainController.Instance.HideClosedCaptioning(filename);
	}
}
