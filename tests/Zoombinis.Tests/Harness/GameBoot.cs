using System;
using System.IO;
using UnityEngine;
using Xunit;

// Boots the game as the host does, with PlayerPrefs in a temporary file; a test class makes one in its constructor and disposes it.
public class GameBoot : IDisposable
{
	public readonly string prefsPath;

	public GameBoot()
	{
		// Every object left from an earlier test is cleared before this one starts.
		EngineLoop.ResetWorld();
		// A fixed seed makes Unity's random values repeat from run to run.
		UnityEngine.Random.InitState(1);
		// A new file per instance, so no two tests share saved PlayerPrefs.
		prefsPath = Path.Combine(Path.GetTempPath(), "zoombinis-test-" + Guid.NewGuid().ToString("N") + ".json");
		PlayerPrefs.FilePath = prefsPath;
		Resources.RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");
	}

	public void Dispose()
	{
		EngineLoop.ResetWorld();
		// File.Delete does not throw when the file was never written.
		File.Delete(prefsPath);
	}

	// The game quit and launched again on the same saved PlayerPrefs.
	public void Relaunch()
	{
		EngineLoop.ResetWorld();
		// The same file, so data saved before the relaunch is read back.
		PlayerPrefs.FilePath = prefsPath;
		GameHost.Boot();
		GameHost.RunSeconds(4f);
	}

	public static string Scene(Module m)
	{
		return Resources.Load<ModuleLookup>("Main/ModuleLookup").GetSceneNameForModule(m);
	}

	public static void MarkIntroPlayed()
	{
		UserNames names = new UserNames();
		names.havePlayedIntro = true;
		PlayerPrefs.SetFloat("saveVersion", 0.4938f);
		PlayerPrefs.SetString("usernames", names.ToJSON().SaveToBase64());
	}

	// Registers the builder of a module's scene, as the scene file would hold it.
	public static void RegisterModule(Module m, Action builder)
	{
		Application.RegisterScene(Scene(m), builder);
	}

	// The game from its first scene to Zoombini Isle, with a new user (an empty isle scene unless a test registered one).
	public static DataManager BootWithNewUser(string name)
	{
		MarkIntroPlayed();
		GameHost.Boot();
		GameHost.RunSeconds(4f);
		DataManager.Instance.AddNewUsername(name);
		return DataManager.Instance;
	}

	// Loads a module as the game does and runs frames until its PostStart has run.
	public static void LoadModule(Module m, float seconds = 0.5f)
	{
		MainController.Instance.LoadModule(m);
		GameHost.RunSeconds(seconds);
	}

	// Runs frames until done() holds; false if it still does not after the seconds.
	public static bool RunUntil(Func<bool> done, float seconds)
	{
		// Seconds become whole frames rounded up; done() is checked before each frame and once
		// more at the end.
		int frames = Mathf.CeilToInt(seconds / GameHost.FRAME_TIME);
		for (int i = 0; i < frames && !done(); i++)
		{
			GameHost.RunFrames(1);
		}
		return done();
	}

	// Two frames on, the module's scene is the loaded one.
	public static void AssertLoaded(Module m)
	{
		// The scene change needs these frames before the loaded name is checked.
		GameHost.RunFrames(2);
		Assert.Equal(Scene(m), Application.loadedLevelName);
	}

	public static GameObject At(string name, Vector3 position, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			// Parented without keeping world position, then placed, so position is always in world
			// space.
			go.transform.SetParent(parent, false);
		}
		go.transform.position = position;
		return go;
	}
}
