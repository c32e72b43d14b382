using pumpkin.display;

// The length of a clip's timeline as its art has it (a placeholder clip starts MovieClip.DefaultFrames long and grows only with its labels).
public static class ClipTimelines
{
	public static void SetLength(EntityAnimationController part, int frames)
	{
		MovieClip clip = part.Clip;
		int frame = clip.currentFrame;
		// Seeking to the given length and back leaves the clip on the frame it was on.
		clip.currentFrame = frames;
		clip.currentFrame = frame;
	}
}
