// Stand-in for Unity's asset types (no engine here): ScriptableObject, TextAsset and blank Sprite/Texture/Texture2D/MovieTexture/Material/Mesh/AudioClip/RuntimeAnimatorController that keep what is set on them (a movie plays for a short fixed time).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal static ScriptableObject CreateRaw(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			return so;
		}

		internal static void Enable(ScriptableObject so)
		{
			Messages.Call(so, "Awake");
			Messages.Call(so, "OnEnable");
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; private set; }

		public override string ToString() { return text; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; } = 100;
		public virtual int height { get; set; } = 100;
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_Pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				m_Pixels[y * width + x] = color;
		}

		/// <summary>
		/// Apply does nothing; Unity uploads the pixels to the GPU.
		/// </summary>
		public void Apply()
		{
		}
	}

	public class MovieTexture : Texture
	{
		float m_EndTime = -1f;

		/// <summary>
		/// Each movie lasts five seconds; Unity gives the clip's own length.
		/// </summary>
		public float duration { get; } = 5f;

		public bool isPlaying { get { return Time.time < m_EndTime; } }

		public void Play()
		{
			m_EndTime = Time.time + duration;
		}
	}

	public class Sprite : Object
	{
		public Rect rect { get; } = new Rect(0f, 0f, 100f, 100f);
		public Texture2D texture { get; internal set; }
	}

	public class Material : Object
	{
		public int renderQueue { get; set; } = 3000;

		public Texture mainTexture { get; set; }

		public void SetColor(string name, Color value) { }

		public void SetFloat(string name, float value) { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
	}

	public class AudioClip : Object
	{
		/// <summary>
		/// Each clip is half a second; Unity gives its real length.
		/// </summary>
		public float length { get; } = 0.5f;
	}

	public class RuntimeAnimatorController : Object
	{
	}
}
