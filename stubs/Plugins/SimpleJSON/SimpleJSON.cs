// Stand-in for the SimpleJSON plug-in (Bunny83's old JSONClass flavour): node tree, lazy missing keys, JSON text and a Base64 binary save format of our own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SimpleJSON
{
	public class JSONNode
	{
		const byte TagArray = 1;
		const byte TagClass = 2;
		const byte TagValue = 3;

		public virtual JSONNode this[int aIndex] { get { return null; } set { } }

		public virtual JSONNode this[string aKey] { get { return null; } set { } }

		public virtual string Value { get { return ""; } }

		public virtual void Add(JSONNode aItem)
		{
		}

		/// <summary>
		/// AsInt is read-only in this stub, while SimpleJSON's AsInt can also be assigned and
		/// stores the number as the node's value.
		/// </summary>
		public virtual int AsInt
		{
			get
			{
				int v;
				return int.TryParse(Value, out v) ? v : 0;
			}
		}

		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public static implicit operator JSONNode(string s)
		{
			return new JSONData(s);
		}

		public static implicit operator string(JSONNode d)
		{
			return (d == null) ? null : d.Value;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && a is JSONLazyCreator)
				return true;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal static string Escape(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		public string SaveToBase64()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
					Serialize(writer);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		public static JSONNode LoadFromBase64(string aBase64)
		{
			using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(aBase64)))
			using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
				return Deserialize(reader);
		}

		void Serialize(BinaryWriter w)
		{
			JSONArray arr = this as JSONArray;
			JSONClass obj = this as JSONClass;
			if (arr != null)
			{
				w.Write(TagArray);
				w.Write(arr.list.Count);
				foreach (JSONNode n in arr.list)
					n.Serialize(w);
			}
			else if (obj != null)
			{
				w.Write(TagClass);
				w.Write(obj.dict.Count);
				foreach (KeyValuePair<string, JSONNode> kv in obj.dict)
				{
					w.Write(kv.Key);
					kv.Value.Serialize(w);
				}
			}
			else
			{
				w.Write(TagValue);
				w.Write(Value ?? "");
			}
		}

		static JSONNode Deserialize(BinaryReader r)
		{
			byte tag = r.ReadByte();
			if (tag == TagArray)
			{
				JSONArray arr = new JSONArray();
				int count = r.ReadInt32();
				for (int i = 0; i < count; i++)
					arr.Add(Deserialize(r));
				return arr;
			}
			if (tag == TagClass)
			{
				JSONClass obj = new JSONClass();
				int count = r.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string key = r.ReadString();
					obj[key] = Deserialize(r);
				}
				return obj;
			}
			if (tag == TagValue)
				return new JSONData(r.ReadString());
			throw new InvalidDataException("SimpleJSON: unknown binary tag " + tag);
		}
	}

	public class JSONArray : JSONNode, IEnumerable
	{
		internal List<JSONNode> list = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= list.Count)
					return new JSONLazyCreator();
				return list[aIndex];
			}
			set
			{
				if (aIndex < 0 || aIndex >= list.Count)
					list.Add(value);
				else
					list[aIndex] = value;
			}
		}

		public override void Add(JSONNode aItem)
		{
			list.Add(aItem);
		}

		public IEnumerator GetEnumerator()
		{
			foreach (JSONNode n in list)
				yield return n;
		}

		public override string ToString()
		{
			List<string> parts = new List<string>();
			foreach (JSONNode n in list)
				parts.Add(n.ToString());
			return "[" + string.Join(",", parts) + "]";
		}
	}

	/// <summary>
	/// This stub's JSONClass has no Count, Remove or keyed Add, all of which SimpleJSON's JSONClass
	/// offers.
	/// </summary>
	public class JSONClass : JSONNode, IEnumerable
	{
		internal Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode n;
				if (dict.TryGetValue(aKey, out n))
					return n;
				return new JSONLazyCreator();
			}
			set
			{
				dict[aKey] = value;
			}
		}

		public IEnumerator GetEnumerator()
		{
			foreach (KeyValuePair<string, JSONNode> kv in dict)
				yield return kv;
		}

		public override string ToString()
		{
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, JSONNode> kv in dict)
				parts.Add("\"" + Escape(kv.Key) + "\":" + kv.Value.ToString());
			return "{" + string.Join(",", parts) + "}";
		}
	}

	public class JSONData : JSONNode
	{
		string data;

		public JSONData(string aData)
		{
			data = aData;
		}

		public override string Value { get { return data; } }

		public override string ToString()
		{
			return "\"" + Escape(data ?? "") + "\"";
		}
	}

	/// <summary>
	/// Writes through a missing key or index are dropped in this stub, because the class keeps no
	/// parent and inherits the empty setters. SimpleJSON's lazy creator adds the new node to its
	/// parent on assignment, so node["a"]["b"] = "x" creates "a".
	/// </summary>
	internal class JSONLazyCreator : JSONNode
	{
		public override JSONNode this[int aIndex] { get { return new JSONLazyCreator(); } }

		public override JSONNode this[string aKey] { get { return new JSONLazyCreator(); } }

		public override string ToString()
		{
			return "null";
		}
	}
}
