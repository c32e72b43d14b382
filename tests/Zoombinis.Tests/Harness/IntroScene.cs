using UnityEngine;
using UnityEngine.UI;

// The Intro scene as its scene file holds it: IntroController with the video object (a quad showing the movie), the two movies and the click-to-skip button.
public class IntroScene
{
	public static IntroScene Last;

	public IntroController intro;
	public GameObject video;
	public GameObject clickToSkip;
	public Button skipButton;

	public static void Register()
	{
		// The builder runs every time the game loads Intro, so Last is always the latest scene.
		GameBoot.RegisterModule(Module.Intro, delegate() { Last = new IntroScene(); Last.Build(); });
	}

	void Build()
	{
		GameObject root = new GameObject("Intro");
		intro = root.AddComponent<IntroController>();
		video = new GameObject("Video");
		video.AddComponent<MeshRenderer>();
		video.transform.SetParent(root.transform, false);
		// The video object starts hidden, as in the scene file.
		video.SetActive(false);
		clickToSkip = new GameObject("ClickToSkip");
		clickToSkip.transform.SetParent(root.transform, false);
		skipButton = clickToSkip.AddComponent<Button>();
		// Clicking the skip button calls the controller's OnPlayClick.
		skipButton.onClick.AddListener(intro.OnPlayClick);
		SceneFields.Set(intro, "_videoObject", video);
		SceneFields.Set(intro, "_clickToSkip", clickToSkip);
		// Resources.Load returns null when a movie is not in Resources, and that null is what the
		// controller gets.
		SceneFields.Set(intro, "_englishCaptionsVideo", Resources.Load<MovieTexture>("Intro/IntroVideo_en"));
		SceneFields.Set(intro, "_spanishCaptionsVideo", Resources.Load<MovieTexture>("Intro/IntroVideo_es"));
	}
}
