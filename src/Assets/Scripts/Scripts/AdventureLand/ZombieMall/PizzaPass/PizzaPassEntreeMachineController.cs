/*
 * Runs the topping machine. Each pizza or sundae toggle maps to one bit in a single lazily created
 * entree, and every change refreshes the preview, starts the submit highlight pulsing and logs
 * before and after states. Init must run first, because it subscribes to PizzaPassController input
 * toggling and wires the buttons. On submit, the factory spawns a launched view, the controller
 * receives it, and the toggles are cleared for the next order.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PizzaPassEntreeMachineController : MonoBehaviour
{
	[SerializeField]
	private ToggleExtended[] pizzaButtons;

	[SerializeField]
	private ToggleExtended[] sundaeButtons;

	[SerializeField]
	private Button submitButton;

	[SerializeField]
	private Image submitButtonHighlight;

	[SerializeField]
	private GameObject entreeViewSwfPrefab;

	[SerializeField]
	private PizzaPassEntreeView entreeDisplay;

	[SerializeField]
	private PizzaPassEntreeMachineAnimationController entreeMachineAnimation;

	[SerializeField]
	private GameObject entreeLaunchPosition;

	[SerializeField]
	private string[] _buttonSoundPaths;

	/// <summary>
	/// Each submit raises this before using it as the sorting order, so each new launched entree
	/// draws above earlier ones.
	/// </summary>
	private int _generatedPizzaCount;

	/// <summary>
	/// The highlight keeps white RGB and only its alpha is animated between these two colors.
	/// </summary>
	private Color submitButtonHighlightOn = new Color(1f, 1f, 1f, 1f);

	private Color submitButtonHighlightOff = new Color(1f, 1f, 1f, 0f);

	private bool shouldFlash;

	private float flashPingPong;

	private PizzaPassEntree currentlyConfiguredEntree;

	/// <summary>
	/// Created on first access and then reused for every order; it is not replaced between orders.
	/// </summary>
	public PizzaPassEntree CurrentlyConfiguredEntree
	{
		get
		{
			if (currentlyConfiguredEntree == null)
			{
				currentlyConfiguredEntree = new PizzaPassEntree();
			}
			return currentlyConfiguredEntree;
		}
	}

	public void Init()
	{
		PizzaPassController.Instance.OnInputToggle += HandleOnInputToggle;
		InitButtonHandlers();
		submitButtonHighlight.color = submitButtonHighlightOff;
	}

	private void StartSubmitFlash()
	{
		shouldFlash = true;
	}

	private void StopSubmitFlash()
	{
		shouldFlash = false;
	}

	private void Update()
	{
		// PingPong gives 0..1, so t runs from -0.1 to 0.9, and Lerp clamps it to 0..0.9 alpha.
		// After shouldFlash goes false, the pulse continues while t > 0, so it ends at its dark
		// point instead of cutting off mid-pulse.
		if ((shouldFlash || flashPingPong > 0f) && submitButton.interactable)
		{
			flashPingPong = Mathf.PingPong(Time.time, 1f) - 0.1f;
			submitButtonHighlight.color = Color.Lerp(submitButtonHighlightOff, submitButtonHighlightOn, flashPingPong);
		}
		else if (!shouldFlash && flashPingPong < 0f)
		{
			// Clamping to 0 lets the else branch set the highlight fully off on the next frame.
			flashPingPong = 0f;
		}
		else
		{
			submitButtonHighlight.color = submitButtonHighlightOff;
		}
	}

	private void HandleOnInputToggle(bool enabled)
	{
		// Disabling input also stops the flash request, and Update then turns the highlight off
		// because the button is not interactable.
		submitButton.interactable = enabled;
		if (!enabled)
		{
			shouldFlash = false;
		}
	}

	private void InitButtonHandlers()
	{
		for (int i = 0; i < pizzaButtons.Length; i++)
		{
			// isOn is reset before the listeners are re-added, so this reset cannot fire topping
			// handlers.
			pizzaButtons[i].isOn = false;
			pizzaButtons[i].gameObject.transform.parent.gameObject.SetActive(value: false);
			// Index i maps to bit 2^i: buttons 0..4 give 1, 2, 4, 8, 16. The value is a
			// per-iteration local, so each closure keeps its own mask.
			int bitMask = (int)Mathf.Pow(2f, i);
			pizzaButtons[i].onValueChanged.RemoveAllListeners();
			pizzaButtons[i].onClicked.RemoveAllListeners();
			pizzaButtons[i].onValueChanged.AddListener(delegate(bool isOn)
			{
				OnEntreeMachinePizzaButtonClick(bitMask, isOn);
			});
			pizzaButtons[i].onClicked.AddListener(delegate
			{
				PlayRandomButtonSound();
			});
		}
		for (int j = 0; j < sundaeButtons.Length; j++)
		{
			sundaeButtons[j].isOn = false;
			sundaeButtons[j].gameObject.transform.parent.gameObject.SetActive(value: false);
			int bitMask2 = (int)Mathf.Pow(2f, j);
			sundaeButtons[j].onValueChanged.RemoveAllListeners();
			sundaeButtons[j].onClicked.RemoveAllListeners();
			sundaeButtons[j].onValueChanged.AddListener(delegate(bool isOn)
			{
				OnEntreeMachineSundaeButtonClick(bitMask2, isOn);
			});
			sundaeButtons[j].onClicked.AddListener(delegate
			{
				PlayRandomButtonSound();
			});
		}
		// Unlike the toggles, this listener is added without clearing, so each Init call adds one
		// more.
		submitButton.onClick.AddListener(delegate
		{
			OnSubmitButtonClicked();
		});
		UpdateDisplay();
	}

	/// <summary>
	/// totalToppings must not exceed pizzaButtons.Length; buttons past the count keep the hidden
	/// state set in Init.
	/// </summary>
	public void AddPizzaToppingButtons(int totalToppings)
	{
		for (int i = 0; i < totalToppings; i++)
		{
			pizzaButtons[i].gameObject.transform.parent.gameObject.SetActive(value: true);
		}
	}

	public void AddSundaeToppingButtons(int totalToppings)
	{
		// -1 means no sundae buttons are shown for this order.
		if (totalToppings == -1)
		{
			return;
		}
		for (int i = 0; i < totalToppings; i++)
		{
			sundaeButtons[i].gameObject.transform.parent.gameObject.SetActive(value: true);
		}
	}

	public void OnEntreeMachinePizzaButtonClick(int topping, bool add)
	{
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.SELECT_PIZZA_TOPPING);
		// Taken before the change, so each log entry carries the entree string both before and
		// after the toggle.
		logData.eventData["previousObjectID"] = CurrentlyConfiguredEntree.ToDataArcadeString();
		if (add)
		{
			CurrentlyConfiguredEntree.AddPizzaTopping((PizzaPass_PizzaToppings)topping);
		}
		else
		{
			// The event type is switched after construction, so one code path can log both adding
			// and removing.
			logData.eventType = ZMBLogEventType.REMOVE_PIZZA_TOPPING;
			CurrentlyConfiguredEntree.RemovePizzaTopping((PizzaPass_PizzaToppings)topping);
		}
		UpdateDisplay();
		StartSubmitFlash();
		logData.eventData["objectID"] = CurrentlyConfiguredEntree.ToDataArcadeString();
		logData.eventData["previousLocation"] = ZMBLogLocation.PIZZA_MACHINE.ToString();
		logData.eventData["location"] = ZMBLogLocation.PIZZA_MACHINE.ToString();
		logData.eventData["topping"] = ((PizzaPass_PizzaToppings)topping).ToString();
		MainController.Instance.DataArcadeLog(logData);
	}

	public void OnEntreeMachineSundaeButtonClick(int topping, bool add)
	{
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.SELECT_ICE_CREAM_TOPPING);
		logData.eventData["previousObjectID"] = CurrentlyConfiguredEntree.ToDataArcadeString();
		if (add)
		{
			CurrentlyConfiguredEntree.AddSundaeTopping((PizzaPass_SundaeToppings)topping);
		}
		else
		{
			logData.eventType = ZMBLogEventType.REMOVE_ICE_CREAM_TOPPING;
			CurrentlyConfiguredEntree.RemoveSundaeTopping((PizzaPass_SundaeToppings)topping);
		}
		UpdateDisplay();
		StartSubmitFlash();
		logData.eventData["objectID"] = CurrentlyConfiguredEntree.ToDataArcadeString();
		logData.eventData["previousLocation"] = ZMBLogLocation.PIZZA_MACHINE.ToString();
		logData.eventData["location"] = ZMBLogLocation.PIZZA_MACHINE.ToString();
		logData.eventData["topping"] = ((PizzaPass_SundaeToppings)topping).ToString();
		MainController.Instance.DataArcadeLog(logData);
	}

	private void OnSubmitButtonClicked()
	{
		HandleOnInputToggle(enabled: false);
		entreeMachineAnimation.LaunchPizza();
		// The view gets its own copy of the flags, so ResetToggles afterwards does not alter the
		// launched entree.
		PizzaPassEntreeViewSWF entreeView = PizzaPassEntreeViewFactory.GenerateEntreeView(CurrentlyConfiguredEntree, needsImmediateVisible: true);
		entreeView._sortingLayerName = "Foreground";
		entreeView._orderInLayer = ++_generatedPizzaCount;
		entreeView.UpdateLayerSorting();
		entreeView.transform.position = entreeLaunchPosition.transform.position;
		PizzaPassController.Instance.TriggerEntreeDelivery(entreeView);
		StopSubmitFlash();
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.DELIVER_PIZZA_ICE_CREAM);
		// Logged before ResetToggles, so objectID still holds the delivered toppings.
		logData.eventData["objectID"] = CurrentlyConfiguredEntree.ToDataArcadeString();
		logData.eventData["location"] = ZMBLogLocation.MEAL_DELIVERY.ToString();
		MainController.Instance.DataArcadeLog(logData);
		// The entree is not replaced here; clearing its flags relies on each toggle's
		// onValueChanged handler firing as isOn turns false.
		ResetToggles();
	}

	private void ResetToggles()
	{
		for (int i = 0; i < pizzaButtons.Length; i++)
		{
			pizzaButtons[i].isOn = false;
		}
		for (int j = 0; j < sundaeButtons.Length; j++)
		{
			sundaeButtons[j].isOn = false;
		}
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		entreeDisplay.UpdateEntree(CurrentlyConfiguredEntree);
	}

	private void PlayRandomButtonSound()
	{
		// The int overload excludes the max, so the index falls in 0..Length-1, and at least one
		// path is needed.
		int index = UnityEngine.Random.Range(0, _buttonSoundPaths.Length);
		SecondaryAudioController.PlayResource(_buttonSoundPaths[index]);
	}
}
