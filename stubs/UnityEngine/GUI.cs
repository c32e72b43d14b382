// Stand-in for Unity's immediate-mode GUI (no engine here): nothing is drawn; Button/Toggle/TextArea answer clicks, toggles and text a test queued for the next OnGUI pass (a click or toggle names which of the frame's controls with its label it is for: 0 is the first).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		public static bool enabled { get; set; } = true;
	}

	public class GUIContent
	{
		public string text;
		public Texture image;

		public GUIContent() : this("", null)
		{
		}

		public GUIContent(string text) : this(text, null)
		{
		}

		public GUIContent(string text, Texture image)
		{
			this.text = text;
			this.image = image;
		}
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption()
		{
		}
	}

	public static class GUILayout
	{
		static readonly List<(string, int)> s_queuedClicks = new List<(string, int)>();
		static readonly Dictionary<(string, int), bool> s_queuedToggles = new Dictionary<(string, int), bool>();
		static readonly Queue<string> s_queuedTexts = new Queue<string>();
		static readonly List<(string, int)> s_clicks = new List<(string, int)>();
		static readonly Dictionary<(string, int), bool> s_toggles = new Dictionary<(string, int), bool>();
		static readonly Queue<string> s_texts = new Queue<string>();
		static readonly Dictionary<string, int> s_buttonsDrawn = new Dictionary<string, int>();
		static readonly Dictionary<string, int> s_togglesDrawn = new Dictionary<string, int>();

		public static void QueueClick(string label, int index = 0) { s_queuedClicks.Add((label, index)); }
		public static void QueueToggle(string label, bool value, int index = 0) { s_queuedToggles[(label, index)] = value; }
		public static void QueueText(string text) { s_queuedTexts.Enqueue(text); }

		internal static void BeginFrame()
		{
			s_clicks.AddRange(s_queuedClicks);
			s_queuedClicks.Clear();
			foreach (KeyValuePair<(string, int), bool> kv in s_queuedToggles)
				s_toggles[kv.Key] = kv.Value;
			s_queuedToggles.Clear();
			while (s_queuedTexts.Count > 0)
				s_texts.Enqueue(s_queuedTexts.Dequeue());
		}

		internal static void EndFrame()
		{
			s_clicks.Clear();
			s_toggles.Clear();
			s_texts.Clear();
			s_buttonsDrawn.Clear();
			s_togglesDrawn.Clear();
		}

		static (string, int) Drawn(Dictionary<string, int> drawn, string label)
		{
			int count;
			drawn.TryGetValue(label, out count);
			drawn[label] = count + 1;
			return (label, count);
		}

		/// <summary>
		/// The option carries no size, so widths and heights are ignored; in Unity they constrain
		/// the control's layout.
		/// </summary>
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void Space(float pixels) { }
		public static void Label(string text, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			(string, int) control = Drawn(s_buttonsDrawn, text);
			return GUI.enabled && s_clicks.Remove(control);
		}

		public static bool Button(GUIContent content, params GUILayoutOption[] options)
		{
			// A button with empty text and an image is matched by the image's name, so a test
			// queues its click under that name; Unity draws the image.
			string label = string.IsNullOrEmpty(content.text) && content.image != null ? content.image.name : content.text;
			return Button(label, options);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			(string, int) control = Drawn(s_togglesDrawn, text);
			bool queued;
			if (!GUI.enabled || !s_toggles.TryGetValue(control, out queued))
				return value;
			s_toggles.Remove(control);
			return queued;
		}

		public static string TextArea(string text, params GUILayoutOption[] options)
		{
			return GUI.enabled && s_texts.Count > 0 ? s_texts.Dequeue() : text;
		}
	}
}
