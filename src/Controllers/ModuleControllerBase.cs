/*
 * Base class for a module scene's controller. Awake records the scene root, loads the shared
 * custom animation data once, registers with MainController and schedules PostStart a frame later;
 * PostStart shows the HUD. Update tracks idle time and calls DoTimeout after 20 seconds without
 * any left mouse input. CheckForMainScene lets a module scene opened on its own switch to
 * MainScene.
 */
using UnityEngine;
using System.Collections;

public abstract class ModuleControllerBase : MonoBehaviour
{
	private const float IDLE_TIMEOUT = 20f;

	/// <summary>
	/// Root of the most recently awakened module.
	/// </summary>
	private static GameObject _sceneRootObject;
	private float _idleTime;

	public static GameObject SceneRootObject
	{
		get { return _sceneRootObject; }
	}

	/// <summary>
	/// Loaded once by the first module to awaken and shared by all later ones.
	/// </summary>
	public static CustomZoombiniAnimations CustomAnimationData { get; set; }

	/// <summary>
	/// Returns false and loads MainScene when no MainController exists.
	/// </summary>
	protected bool CheckForMainScene()
	{
		if (MainController.Instance != null)
		{
			return true;
		}
		Application.LoadLevel("MainScene");
		return false;
	}

	protected virtual void Awake()
	{
		_sceneRootObject = gameObject;
		if (CustomAnimationData == null)
		{
			CustomAnimationData = Resources.Load<CustomZoombiniAnimations>("CustomAnimations/CustomZoombiniAnimations");
		}
		// Without a MainController the module does not register and PostStart never runs.
		if (MainController.Instance != null)
		{
			MainController.Instance.SetActiveModule(this);
			StartCoroutine(PostStartAfterSceneStart());
		}
	}

	private IEnumerator PostStartAfterSceneStart()
	{
		// Waiting one frame lets every Start in the new scene run before PostStart.
		yield return null;
		PostStart();
	}

	protected virtual void PostStart()
	{
		if (HUDController.Instance != null)
		{
			HUDController.Instance.ShowHUD();
		}
	}

	protected virtual void Update()
	{
		// Any left-button state, whether held, pressed or released, restarts the idle timer.
		if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
		{
			_idleTime = 0f;
			return;
		}
		_idleTime += Time.deltaTime;
		if (_idleTime >= IDLE_TIMEOUT)
		{
			// Resetting before DoTimeout makes the timeout repeat: 50 idle seconds call it at 20
			// and at 40.
			_idleTime = 0f;
			DoTimeout();
		}
	}

	protected virtual void DoTimeout()
	{
	}

	public virtual void LogLocationQuit()
	{
	}
}
