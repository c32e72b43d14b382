// Stand-in for uniSWF's pumpkin.display: the SWF art is missing, so a MovieClip is a blank placeholder with a working timeline (frames from 1 to totalFrames, labels numbered on first use, frame scripts, ENTER_FRAME) and children made on demand by name.
using System.Collections.Generic;
using pumpkin.events;

namespace pumpkin.display
{
	public class DisplayObject : EventDispatcher
	{
		internal Dictionary<string, DisplayObject> children = new Dictionary<string, DisplayObject>();

		public bool visible { get; set; } = true;

		/// <summary>
		/// An unknown name makes and stores a new blank MovieClip here, so the result is never
		/// null. uniSWF, like Flash, gives null when no child has that name.
		/// </summary>
		public DisplayObject getChildByName(string name)
		{
			DisplayObject child;
			if (!children.TryGetValue(name, out child))
			{
				child = new MovieClip();
				children[name] = child;
			}
			return child;
		}
	}

	public class DisplayObjectContainer : DisplayObject
	{
		public T getChildByName<T>(string name) where T : DisplayObject
		{
			return getChildByName(name) as T;
		}

		public void removeChildInternal(DisplayObject child)
		{
			foreach (KeyValuePair<string, DisplayObject> kv in children)
			{
				if (kv.Value == child)
				{
					children.Remove(kv.Key);
					return;
				}
			}
		}
	}

	public class MovieClip : DisplayObjectContainer
	{
		public const int DefaultFrames = 30;
		public const int LabelLength = 10;
		const string EndSuffix = "_end";

		int frame = 1;
		int frames = DefaultFrames;
		int nextLabelFrame = 1;
		bool playing = true;
		Dictionary<string, int> labels = new Dictionary<string, int>();
		Dictionary<int, List<EventCallback>> frameScripts = new Dictionary<int, List<EventCallback>>();

		public float zWorldOffset { get; set; }

		public int totalFrames { get { return frames; } }

		public bool isPlaying { get { return playing; } }

		public int currentFrame
		{
			get { return frame; }
			set { enterFrame(value); }
		}

		public string currentLabel
		{
			get
			{
				string best = null;
				int bestFrame = 0;
				foreach (KeyValuePair<string, int> kv in labels)
				{
					if (kv.Value <= frame && kv.Value >= bestFrame)
					{
						best = kv.Key;
						bestFrame = kv.Value;
					}
				}
				return best;
			}
		}

		/// <summary>
		/// A label met for the first time gets an 11-frame block here, where uniSWF takes labels
		/// from the exported timeline. On a fresh clip, "walk" or "walk_end" sets walk to 1 and
		/// walk_end to 11, the next new label gets 12 and 23, and a third label raises totalFrames
		/// from 30 to 35.
		/// </summary>
		public int getFrameLabel(string label)
		{
			int f;
			if (labels.TryGetValue(label, out f))
				return f;
			string baseLabel = label.EndsWith(EndSuffix) ? label.Substring(0, label.Length - EndSuffix.Length) : label;
			int start = nextLabelFrame;
			labels[baseLabel] = start;
			labels[baseLabel + EndSuffix] = start + LabelLength;
			nextLabelFrame = start + LabelLength + 1;
			if (frames < start + LabelLength)
				frames = start + LabelLength;
			return labels[label];
		}

		public void setSymbolName(string symbolName)
		{
			labels.Clear();
			children.Clear();
			nextLabelFrame = 1;
			frames = DefaultFrames;
			frame = 1;
		}

		public void addFrameScript(int frameNumber, EventCallback callback)
		{
			List<EventCallback> list;
			if (!frameScripts.TryGetValue(frameNumber, out list))
			{
				list = new List<EventCallback>();
				frameScripts[frameNumber] = list;
			}
			list.Add(callback);
		}

		public void addFrameScript(string label, EventCallback callback)
		{
			addFrameScript(getFrameLabel(label), callback);
		}

		public void removeFrameScript(int frameNumber, EventCallback callback)
		{
			List<EventCallback> list;
			if (frameScripts.TryGetValue(frameNumber, out list))
				list.Remove(callback);
		}

		public void play()
		{
			playing = true;
		}

		public void stop()
		{
			playing = false;
		}

		public void stopAll()
		{
			playing = false;
			foreach (DisplayObject child in children.Values)
			{
				MovieClip clip = child as MovieClip;
				if (clip != null)
					clip.stopAll();
			}
		}

		public void gotoAndPlay(int frameNumber)
		{
			playing = true;
			enterFrame(frameNumber);
		}

		public void gotoAndStop(int frameNumber)
		{
			playing = false;
			enterFrame(frameNumber);
		}

		public void gotoAndStop(string label)
		{
			gotoAndStop(getFrameLabel(label));
		}

		public void setFrame(int frameNumber)
		{
			enterFrame(frameNumber);
		}

		void enterFrame(int frameNumber)
		{
			if (frameNumber < 1)
				frameNumber = 1;
			if (frameNumber > frames)
				frames = frameNumber;
			frame = frameNumber;
			List<EventCallback> list;
			if (frameScripts.TryGetValue(frame, out list) && list.Count > 0)
			{
				CEvent e = new CEvent(CEvent.ENTER_FRAME);
				foreach (EventCallback callback in list.ToArray())
					callback(e);
			}
		}

		internal void advance()
		{
			if (playing)
				enterFrame(frame >= frames ? 1 : frame + 1);
			dispatchEvent(new CEvent(CEvent.ENTER_FRAME));
			List<DisplayObject> kids = new List<DisplayObject>(children.Values);
			foreach (DisplayObject child in kids)
			{
				MovieClip clip = child as MovieClip;
				if (clip != null)
					clip.advance();
			}
		}
	}
}
