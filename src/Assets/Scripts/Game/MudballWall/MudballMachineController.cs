/*
 * Runs the mud machine that builds each mudball and drives its panel of toggles. Initalize fills
 * the crystal container with one unit per attempt while pump sounds loop. When the fill ends, one
 * unit is deducted and a ball is formed. A chain of callbacks then plays the splat arm, the coil
 * move, the base paint and, on level 2 and up, the shape paint, before it re-enables the toggles
 * and notifies MudballWallController. The current color, shape and shape color live in fields that
 * the Change methods share, and ArrowButtonPressed sends them on.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class MudballMachineController : EntityAnimationController
{
	/// <summary>
	/// Labels in this entity's own clip: pipe1 loops while the container fills, pipe2 loops while
	/// mud goes into a ball, and the coil plays once per ball.
	/// </summary>
	private const string PIPE1_SLURP_LABEL = "pipe1_slurp";
	private const string PIPE2_SLURP_LABEL = "pipe2_slurp";
	private const string COIL_MOVE_LABEL = "coil_move";
	
	public MudballSplatArmController _splatArmController;
	public MudballClipController _mudballController;
	public MudballMachineCrystalController _crystalController;
	public MudBallMachineDiskController _diskController;
	public MudballWallArrowButton _arrowButton;

	public GameObject colorGroup;
	public GameObject shapeGroup;
	public GameObject shapeColorGroup;
	public Button arrowButton;

	/// <summary>
	/// Shown only when the level is below 2, in Initalize, where the shape-color toggles are also
	/// hidden.
	/// </summary>
	public SpriteRenderer hardButtonCoverUp;

	/// <summary>
	/// Set at the end of Initalize; until then ChangeShape, ChangeShapeColor and ChangeBallColor
	/// return without doing anything.
	/// </summary>
	private bool _initialized = false;
	/// <summary>
	/// Index into PUMP_SFX of the pump clip now playing; SFXClipFinished advances it.
	/// </summary>
	private int _pumpSFXIndex = 0;

	/// <summary>
	/// These start as None, are randomized in Initalize, are overwritten by the Change methods and
	/// are read by ArrowButtonPressed.
	/// </summary>
	private MudballWallColors _shapeColor = MudballWallColors.None;
	private MudballWallShapes _shape = MudballWallShapes.None;
	private MudballWallColors _color = MudballWallColors.None;

	/// <summary>
	/// Once true, SFXClipFinished stops chaining pump clips, so the pump loop ends after the clip
	/// that is playing.
	/// </summary>
	private bool _containerFilled = false;

	/// <summary>
	/// Entry 0 plays only as the first clip of a fill; the loop in SFXClipFinished cycles through
	/// entries 1 to 5.
	/// </summary>
	private readonly string[] PUMP_SFX = new string[]
	{
		"swf/MudballWall/audio/NETmudpump1a",
		"swf/MudballWall/audio/NETmudpump1b",
		"swf/MudballWall/audio/NETmudpump1c",
		"swf/MudballWall/audio/NETmudpump1d",
		"swf/MudballWall/audio/NETmudpump1e",
		"swf/MudballWall/audio/NETmudpump1f",
	};

	// Use this for initialization
	protected override void Start ()
	{
		base.Start();	

		Clip.stop();
		// Toggles and arrow stay disabled until a ball has finished forming.
		DisableAllButtons();
	}

	private void SplatLanded()
	{
		// Passed to the splat arm as its landed-event callback, so the ball's shape changes at the
		// moment the arm hits, not when its animation ends.
		_mudballController.ChangeShape(_shape);
	}

	private void ContainerFilled()
	{
		GoToAndStop(PIPE1_SLURP_LABEL);
		MudballWallController.Instance.OnMudContainerFilled(); // This has to come before the CreateMudball
		CreateMudball();

		// Stops the pump loop; this flag is set after the first ball has been started.
		_containerFilled = true;
	}

	private void MudballFormed()
	{
		// Parks the clip on the pipe1 label's frame, which ends the looping pipe2 slurp begun in
		// CreateMudball.
		GoToAndStop(PIPE1_SLURP_LABEL);
		// ArmFinished is the arm animation's end callback, so the coil waits for the whole swing.
		ChangeShape( _shape, ArmFinished );
	}

	private void ArmFinished()
	{
		GoToAndPlay(COIL_MOVE_LABEL, "coil_move_end", false, CoilFinished);
	}

	private void CoilFinished()
	{
		ChangeBallColor( _color, ColorFinished);
	}

	private void ColorFinished()
	{
		int levelNumber = DataManager.Instance.CurrentPuzzleLevel;
		// Levels 0 and 1 skip shape painting, which matches Initalize hiding the shape-color
		// toggles there.
		if(levelNumber < 2)
		{
			EnableMachineButtons();
			MudballWallController.MudballFormed();
		}
		else
		{
			ChangeShapeColor( _shapeColor, ShapeColorFinished);
		}
	}

	private void ShapeColorFinished()
	{
		EnableMachineButtons();
		MudballWallController.MudballFormed();
	}

	private void SFXClipFinished()
	{
		if (_containerFilled) return;

		// Trace with six clips: 1→2→…→5, then 6 % 6 = 0, which is bumped to 1, so the loop never
		// replays entry 0.
		_pumpSFXIndex++;
		_pumpSFXIndex = _pumpSFXIndex % PUMP_SFX.Length;
		if (_pumpSFXIndex == 0)
		{
			_pumpSFXIndex = 1;
		}
		SecondaryAudioController.PlayResource(PUMP_SFX[_pumpSFXIndex], SFXClipFinished);
	}

	public void Initalize(MudballWallConfig data)
	{
		// Fill starts a coroutine and returns at once; the random picks below happen before the
		// container is full.
		FillMudContainer(data._attempts);

		// we randomize the ball color
		_color = (MudballWallColors)UnityEngine.Random.Range(0, 5);
		// Integer Random.Range excludes its upper bound, so this pick, like the shape-color pick
		// below, is a value from 0 to 4.
		_shape = (MudballWallShapes)UnityEngine.Random.Range(0, 5);

		// Preselects the toggle that matches each random pick so the panel shows the starting
		// ball.
		ToggleBasePaintButton();
		ToggleShapeButton();

		int levelNumber = DataManager.Instance.CurrentPuzzleLevel;
		if(levelNumber < 2)
		{
			hardButtonCoverUp.enabled = true;
			HideShapeColorButtons();
		}
		else
		{
			_shapeColor = (MudballWallColors)UnityEngine.Random.Range(0, 5);
			ToggleShapePaintButton();
		}

		_initialized = true;
	}

	public int GetMudLevel()
	{
		return _crystalController.MudLevel;
	}

	public void FillMudContainer(int attempts)
	{
		GoToAndPlay(PIPE1_SLURP_LABEL, "pipe1_slurp_end", true, null);
		// The level equals attempts, with one frame tick every 0.3125 s; ContainerFilled runs once
		// the frame passes that level.
		_crystalController.Fill(attempts, 0.3125f, ContainerFilled);
		SecondaryAudioController.PlayResource(PUMP_SFX[0], SFXClipFinished );
	}
	
	public void CreateMudball()
	{
		// DeductMud returns false when the level is already 0, and that ends the puzzle as failed
		// instead of forming a ball.
		bool didDeduct = _crystalController.DeductMud();
		if (didDeduct)
		{
			GoToAndPlay(PIPE2_SLURP_LABEL, "pipe2_slurp_end", true, null);
			_mudballController.FormMudball( MudballFormed );
		}
		else
		{
			MudballWallController.PuzzleFailed();
		}
	}
	
	public void FireMudball( MudballWallTile tile, MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor, Action callback )
	{
		_diskController.FireMudball( tile, color, shape, fillColor, callback );
	}

	/// <summary>
	/// Walks the ToggleImage children in the order GetComponentsInChildren returns them and turns
	/// on the one whose position equals the enum value, e.g. value 2 picks the third. A value past
	/// the last child changes nothing.
	/// </summary>
	private void ToggleBasePaintButton()
	{
		ToggleImage[] toggles = colorGroup.GetComponentsInChildren<ToggleImage>();
		int index = (int)_color;
		int i = 0;
		foreach (ToggleImage toggle in toggles)
		{
			if (index == i)
			{
				toggle.isOn = true;
				toggle.DisableTargetImage();
				return;
			}
			i++;
		}
	}

	private void ToggleShapeButton()
	{
		ToggleImage[] toggles = shapeGroup.GetComponentsInChildren<ToggleImage>();
		int index = (int)_shape;
		int i = 0;
		foreach (ToggleImage toggle in toggles)
		{
			if (index == i)
			{
				toggle.isOn = true;
				toggle.DisableTargetImage();
				return;
			}
			i++;
		}
	}

	private void ToggleShapePaintButton()
	{
		ToggleImage[] toggles = shapeColorGroup.GetComponentsInChildren<ToggleImage>();
		int index = (int)_shapeColor;
		int i = 0;
		foreach (ToggleImage toggle in toggles)
		{
			if (index == i)
			{
				toggle.isOn = true;
				toggle.DisableTargetImage();
				return;
			}
			i++;
		}
	}

	public void DisableAllButtons()
	{
		DisableMachineButtons();
		DisableArrowButton();
	}

	public void EnableAllButtons()
	{
		EnableMachineButtons();
		EnableArrowButton();
	}

	public void EnableMachineButtons()
	{
		Toggle[] colorToggles = colorGroup.GetComponentsInChildren<Toggle>();
		foreach(Toggle t in colorToggles)
			t.interactable = true;

		Toggle[] shapeToggles = shapeGroup.GetComponentsInChildren<Toggle>();
		foreach(Toggle t in shapeToggles)
			t.interactable = true;
		
		Toggle[] shapeColorToggles = shapeColorGroup.GetComponentsInChildren<Toggle>();
		foreach(Toggle t in shapeColorToggles)
			t.interactable = true;
	}

	public void DisableMachineButtons()
	{
		Toggle[] colorToggles = colorGroup.GetComponentsInChildren<Toggle>();
		foreach(Toggle t in colorToggles)
			t.interactable = false;

		Toggle[] shapeToggles = shapeGroup.GetComponentsInChildren<Toggle>();
		foreach(Toggle t in shapeToggles)
			t.interactable = false;
		
		Toggle[] shapeColorToggles = shapeColorGroup.GetComponentsInChildren<Toggle>();
		foreach(Toggle t in shapeColorToggles)
			t.interactable = false;
	}

	public void HighlightArrowButton()
	{
		_arrowButton.Highlight();
	}

	public void EnableArrowButton()
	{
		arrowButton.interactable = true;
	}

	public void DisableArrowButton()
	{
		arrowButton.interactable = false;
	}

	public void HideShapeColorButtons()
	{
		// Deactivated toggles are skipped by the later GetComponentsInChildren calls, which leave
		// out inactive objects by default, so enabling the machine buttons does not bring them
		// back.
		Toggle[] toggles = shapeColorGroup.GetComponentsInChildren<Toggle>();
		foreach(Toggle t in toggles)
		{
			t.gameObject.SetActive( false );
		}
	}

	public void ChangeShape(MudballWallShapes shape, Action callback = null)
	{
		if(!_initialized) return;

		_shape = shape;
		// The shape is stored first, so SplatLanded applies the new value; callback runs at the
		// end of the arm animation.
		_splatArmController.PlaySplatAnimation(SplatLanded, callback);
	}

	public void ChangeShapeColor(MudballWallColors color, Action callback = null)
	{
		if(!_initialized) return;
		
		_shapeColor = color;
		_mudballController.PaintShape( color, callback );
	}

	public void ChangeBallColor(MudballWallColors color, Action callback = null)
	{
		if(!_initialized) return;
		
		_color = color;
		_mudballController.PaintBase( color, callback );
	}

	public void ArrowButtonPressed()
	{
		MudballWallController.ArrowButtonPressed(_color, _shape, _shapeColor);
	}
}
