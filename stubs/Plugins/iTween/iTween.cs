// Stand-in for the iTween plug-in (global namespace): one component per tween that moves, fades or counts a value over (scaled) time with iTween's easing curves and sends onupdate/oncomplete by SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInCubic,
		easeInExpo,
		easeOutExpo,
		easeInCirc,
		easeInOutSine
	}

	/// <summary>
	/// Only two loop types exist here, while iTween also has loop.
	/// </summary>
	public enum LoopType
	{
		none,
		pingPong
	}

	enum Kind
	{
		Move,
		Value,
		Fade
	}

	Kind kind;
	Dictionary<string, object> args;
	string tweenName;
	float time = 1f;
	float delay;
	float elapsed;
	EaseType easeType = EaseType.easeOutExpo;
	LoopType loopType = LoopType.none;
	bool ignoreTimeScale;
	bool isLocal;
	bool started;
	bool done;
	bool reverse;
	Vector3[] points;
	float from;
	float to;
	List<SpriteRenderer> sprites;
	List<Graphic> graphics;
	List<float> startAlphas;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2)
			table.Add(args[i], args[i + 1]);
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Move);
	}

	/// <summary>
	/// ValueTo only takes numbers for from and to here, read with Convert.ToSingle. iTween also
	/// tweens Vector2, Vector3, Color and Rect values.
	/// </summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Value);
	}

	public static void FadeTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Fade);
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
			tween.Kill();
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (tween.tweenName == name)
				tween.Kill();
		}
	}

	static void Launch(GameObject target, Hashtable table, Kind kind)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		foreach (DictionaryEntry entry in table)
			args[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
		if (kind != Kind.Value)
		{
			foreach (iTween other in target.GetComponents<iTween>())
			{
				if (other.kind == kind && other.started)
					other.Kill();
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		tween.tweenName = Get(args, "name") as string;
		tween.time = GetFloat(args, "time", 1f);
		tween.delay = GetFloat(args, "delay", 0f);
		if (args.ContainsKey("easetype"))
			tween.easeType = (EaseType)args["easetype"];
		if (args.ContainsKey("looptype"))
			tween.loopType = (LoopType)args["looptype"];
		tween.ignoreTimeScale = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
		tween.isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		tween.from = GetFloat(args, "from", 0f);
		tween.to = GetFloat(args, "to", 0f);
	}

	static object Get(Dictionary<string, object> args, string key)
	{
		object value;
		return args.TryGetValue(key, out value) ? value : null;
	}

	static float GetFloat(Dictionary<string, object> args, string key, float fallback)
	{
		object value = Get(args, key);
		return value == null ? fallback : Convert.ToSingle(value);
	}

	void Kill()
	{
		done = true;
		Destroy(this);
	}

	void Update()
	{
		if (done)
			return;
		if (args == null)
		{
			Kill();
			return;
		}
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (delay > 0f)
		{
			delay -= dt;
			return;
		}
		if (!started)
		{
			// No onstart message is ever sent here, though iTween sends one when a tween begins.
			Begin();
			started = true;
		}
		elapsed += dt;
		float p = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		float value = Apply(reverse ? 1f - p : p);
		SendCallback("onupdate", kind == Kind.Value ? (object)value : Get(args, "onupdateparams"));
		if (p < 1f)
			return;
		if (loopType == LoopType.none)
			Kill();
		else
		{
			elapsed = 0f;
			if (loopType == LoopType.pingPong)
				reverse = !reverse;
		}
		SendCallback("oncomplete", Get(args, "oncompleteparams"));
	}

	void Begin()
	{
		// This stub ignores orienttopath, looktarget and the other rotation options that iTween's
		// MoveTo honours.
		if (kind == Kind.Move)
		{
			Vector3 current = isLocal ? transform.localPosition : transform.position;
			Vector3[] path = Get(args, "path") as Vector3[];
			if (path != null)
			{
				bool moveToPath = !args.ContainsKey("movetopath") || (bool)args["movetopath"];
				List<Vector3> list = new List<Vector3>(path);
				if (path.Length == 0 || (moveToPath && current != path[0]))
					list.Insert(0, current);
				points = list.ToArray();
			}
			else
			{
				Vector3 end = args.ContainsKey("position") ? (Vector3)args["position"] : current;
				end.x = GetFloat(args, "x", end.x);
				end.y = GetFloat(args, "y", end.y);
				end.z = GetFloat(args, "z", end.z);
				points = new Vector3[] { current, end };
			}
			if (args.ContainsKey("speed"))
			{
				float length = 0f;
				for (int i = 1; i < points.Length; i++)
					length += Vector3.Distance(points[i - 1], points[i]);
				time = length / GetFloat(args, "speed", 1f);
			}
		}
		else if (kind == Kind.Fade)
		{
			// Fades SpriteRenderer and UI Graphic colours on this object and all its children,
			// ignoring includechildren. iTween fades renderer material, GUI and light colours
			// instead.
			sprites = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>());
			graphics = new List<Graphic>(GetComponentsInChildren<Graphic>());
			startAlphas = new List<float>();
			foreach (SpriteRenderer s in sprites)
				startAlphas.Add(s.color.a);
			foreach (Graphic g in graphics)
				startAlphas.Add(g.color.a);
			from = 0f;
			to = GetFloat(args, "alpha", 0f);
		}
	}

	float Apply(float p)
	{
		float e = Ease(easeType, p);
		if (kind == Kind.Move)
		{
			Vector3 pos = PointAlong(e);
			if (isLocal)
				transform.localPosition = pos;
			else
				transform.position = pos;
		}
		else if (kind == Kind.Fade)
		{
			int i = 0;
			foreach (SpriteRenderer s in sprites)
			{
				Color c = s.color;
				c.a = startAlphas[i] + (to - startAlphas[i]) * e;
				s.color = c;
				i++;
			}
			foreach (Graphic g in graphics)
			{
				Color c = g.color;
				c.a = startAlphas[i] + (to - startAlphas[i]) * e;
				g.color = c;
				i++;
			}
		}
		return from + (to - from) * e;
	}

	/// <summary>
	/// Moves along straight segments at even speed, whereas iTween follows a Catmull-Rom curve
	/// through the path points.
	/// </summary>
	Vector3 PointAlong(float e)
	{
		float total = 0f;
		for (int i = 1; i < points.Length; i++)
			total += Vector3.Distance(points[i - 1], points[i]);
		if (total <= 0f)
			return points[points.Length - 1];
		float d = e * total;
		for (int i = 1; i < points.Length; i++)
		{
			float seg = Vector3.Distance(points[i - 1], points[i]);
			if (d <= seg || i == points.Length - 1)
				return Vector3.LerpUnclamped(points[i - 1], points[i], seg > 0f ? d / seg : 1f);
			d -= seg;
		}
		return points[points.Length - 1];
	}

	static float Ease(EaseType type, float t)
	{
		if (t >= 1f)
			return 1f;
		if (t <= 0f)
			return 0f;
		switch (type)
		{
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeInExpo: return Mathf.Pow(2f, 10f * (t - 1f));
			case EaseType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
			case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			default: return t;
		}
	}

	void SendCallback(string key, object value)
	{
		string method = Get(args, key) as string;
		if (method == null)
			return;
		GameObject target = Get(args, key + "target") as GameObject;
		if (target == null)
			target = gameObject;
		target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
	}
}
