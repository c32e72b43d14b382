using System.Collections.Generic;

// The narration MainController plays (the clip's name, e.g. "Succeed2"), heard while frames run.
public static class Narration
{
	public static string Playing()
	{
		SecondaryAudioSource source = SceneFields.Get<SecondaryAudioSource>(MainController.Instance, "_narration");
		// Returns null while MainController has no narration source. The name is that of the clip
		// on the source's AudioSource.
		return source == null ? null : source.GetComponent<UnityEngine.AudioSource>().clip.name;
	}

	// Runs frames for the given seconds and returns each narration that started meanwhile, in order.
	public static List<string> Heard(float seconds)
	{
		List<string> heard = new List<string>();
		SecondaryAudioSource last = SceneFields.Get<SecondaryAudioSource>(MainController.Instance, "_narration");
		// Rounds up, so at least `seconds` run; e.g. a ratio of 2.4 runs 3 frames.
		int frames = UnityEngine.Mathf.CeilToInt(seconds / GameHost.FRAME_TIME);
		for (int i = 0; i < frames; i++)
		{
			GameHost.RunFrames(1);
			SecondaryAudioSource now = SceneFields.Get<SecondaryAudioSource>(MainController.Instance, "_narration");
			// Only a new source object counts as a new narration. A clip replayed on the same
			// source is not reported.
			if (now != null && now != last)
			{
				heard.Add(Playing());
			}
			last = now;
		}
		return heard;
	}
}
