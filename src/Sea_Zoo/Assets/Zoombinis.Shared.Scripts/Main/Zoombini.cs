/*
 * Holds a Zoombini's id, name id and four trait choices, each 0 to 4 or -1 while unset. It also
 * gives JSON save and load, readable names and random generation. An appearance packs into one
 * base-5 number, which GenerateRandomSet uses to draw distinct looks that copy no complete
 * Zoombini already passed in.
 */
using System.Collections.Generic;
using SimpleJSON;

public class Zoombini
{
	public const int HAIR_CHOICE_COUNT = 5;
	public const int EYES_CHOICE_COUNT = 5;
	public const int NOSE_CHOICE_COUNT = 5;
	public const int FEET_CHOICE_COUNT = 5;
	/// <summary>
	/// 5^4 = 625 appearances, coded 0 to 624.
	/// </summary>
	private const int APPEARANCE_COUNT = HAIR_CHOICE_COUNT * EYES_CHOICE_COUNT * NOSE_CHOICE_COUNT * FEET_CHOICE_COUNT;

	public static string[,] TRAIT_NAMES =
	{
		{"hat", "joey", "ninja", "tuft", "mop"},
		{"wide", "sleepy", "glasses", "sunglasses", "cyclops"},
		{"orange", "green", "red", "blue", "purple"},
		{"wheels", "propeller", "spring", "shoes", "skates"}
	};

	/// <summary>
	/// -1 means unset in every field. IsComplete needs all four traits at 0 or above.
	/// </summary>
	public int id = -1;
	public int name_id = -1;
	public int hair = -1;
	public int eyes = -1;
	public int nose = -1;
	public int feet = -1;

	public int GetTraitValue(ZoombiniAttributes attribute)
	{
		switch (attribute)
		{
			case ZoombiniAttributes.HAIR: return hair;
			case ZoombiniAttributes.EYES: return eyes;
			case ZoombiniAttributes.NOSE: return nose;
			case ZoombiniAttributes.FEET: return feet;
		}
		return -1;
	}

	public void SetAttributeValue(ZoombiniAttributes attribute, int value)
	{
		switch (attribute)
		{
			case ZoombiniAttributes.HAIR: hair = value; break;
			case ZoombiniAttributes.EYES: eyes = value; break;
			case ZoombiniAttributes.NOSE: nose = value; break;
			case ZoombiniAttributes.FEET: feet = value; break;
		}
	}

	public bool IsAttributeSet(ZoombiniAttributes attribute)
	{
		return GetTraitValue(attribute) != -1;
	}

	public bool IsComplete()
	{
		return hair > -1 && eyes > -1 && nose > -1 && feet > -1;
	}

	public Zoombini Clone()
	{
		// A shallow copy is a full copy here, because every field is an int.
		return (Zoombini)MemberwiseClone();
	}

	public string ToDataArcadeString()
	{
		// Traits are written 1-based: hair 0, eyes 2, nose 4, feet 1 gives
		// HAIR1_EYES3_NOSE5_FEET2.
		return "HAIR" + (hair + 1) + "_EYES" + (eyes + 1) + "_NOSE" + (nose + 1) + "_FEET" + (feet + 1);
	}

	public JSONNode encode()
	{
		JSONClass o = new JSONClass();
		o["id"] = id.ToString();
		o["name"] = name_id.ToString();
		o["hair"] = hair.ToString();
		o["eyes"] = eyes.ToString();
		o["nose"] = nose.ToString();
		o["feet"] = feet.ToString();
		return o;
	}

	public void decode(JSONNode data)
	{
		// A key that is missing or not a number reads as 0, not -1, so it loads as trait 0 rather
		// than unset.
		id = data["id"].AsInt;
		name_id = data["name"].AsInt;
		hair = data["hair"].AsInt;
		eyes = data["eyes"].AsInt;
		nose = data["nose"].AsInt;
		feet = data["feet"].AsInt;
	}

	public static string GetTraitName(ZoombiniAttributes attribute, int trait)
	{
		// An unset -1 trait also gives "none". Rows of TRAIT_NAMES are picked by the attribute's
		// int value, so their order must follow the enum from HAIR to FEET.
		if (attribute < ZoombiniAttributes.HAIR || attribute > ZoombiniAttributes.FEET || trait < 0 || trait > 4)
		{
			return "none";
		}
		return TRAIT_NAMES[(int)attribute, trait];
	}

	public static string GetZoombiniDescription(Zoombini z)
	{
		return "hair: " + GetTraitName(ZoombiniAttributes.HAIR, z.hair) + ", eyes: " + GetTraitName(ZoombiniAttributes.EYES, z.eyes)
			+ ", nose: " + GetTraitName(ZoombiniAttributes.NOSE, z.nose) + ", feet: " + GetTraitName(ZoombiniAttributes.FEET, z.feet);
	}

	public static bool CheckAppearanceEquality(Zoombini a, Zoombini b)
	{
		return a.hair == b.hair && a.eyes == b.eyes && a.nose == b.nose && a.feet == b.feet;
	}

	public static int EncodeAppearance(Zoombini z)
	{
		// Packs the traits as base-5 digits: hair 1, eyes 2, nose 3, feet 4 gives
		// ((1*5+2)*5+3)*5+4 = 194. Only complete Zoombinis give a valid code.
		return ((z.hair * EYES_CHOICE_COUNT + z.eyes) * NOSE_CHOICE_COUNT + z.nose) * FEET_CHOICE_COUNT + z.feet;
	}

	public static Zoombini DecodeAppearance(int code)
	{
		Zoombini z = new Zoombini();
		// Takes the digits from the lowest: 194 gives feet 4, nose 3, eyes 2 and hair 1. Id and
		// name id stay -1.
		z.feet = code % FEET_CHOICE_COUNT;
		code /= FEET_CHOICE_COUNT;
		z.nose = code % NOSE_CHOICE_COUNT;
		code /= NOSE_CHOICE_COUNT;
		z.eyes = code % EYES_CHOICE_COUNT;
		z.hair = code / EYES_CHOICE_COUNT;
		return z;
	}

	public static List<Zoombini> GenerateRandomSet(int count)
	{
		return GenerateRandomSet(count, null);
	}

	public static List<Zoombini> GenerateRandomSet(int count, List<Zoombini> existing)
	{
		List<int> free = new List<int>();
		// Every code starts free. Each complete Zoombini in existing removes its own code, and a
		// repeated look only removes it once.
		for (int code = 0; code < APPEARANCE_COUNT; code++)
		{
			free.Add(code);
		}
		if (existing != null)
		{
			foreach (Zoombini z in existing)
			{
				if (z != null && z.IsComplete())
				{
					free.Remove(EncodeAppearance(z));
				}
			}
		}

		List<Zoombini> set = new List<Zoombini>();
		// Draws without replacement, so no look repeats. Fewer than count come back once all free
		// codes are used, and a count of zero or less gives an empty list.
		while (set.Count < count && free.Count > 0)
		{
			int pick = UnityEngine.Random.Range(0, free.Count);
			set.Add(DecodeAppearance(free[pick]));
			free.RemoveAt(pick);
		}
		return set;
	}

	public static List<Zoombini> GenerateRandomSetFreeplay(int count)
	{
		List<Zoombini> set = GenerateRandomSet(count);
		for (int i = 0; i < set.Count; i++)
		{
			// Ids follow list order, from 0 to count-1.
			set[i].id = i;
		}
		return set;
	}

	public static ZoombiniAttributes GetRandomZoombiniAttribute()
	{
		// The upper bound is exclusive, so the result is any attribute from HAIR up to the one
		// before NUM_ATTRIBUTES.
		return (ZoombiniAttributes)UnityEngine.Random.Range((int)ZoombiniAttributes.HAIR, (int)ZoombiniAttributes.NUM_ATTRIBUTES);
	}

	public static ZoombiniAttributes GetRandomZoombiniAttribute(List<ZoombiniAttributes> disallowed)
	{
		List<ZoombiniAttributes> allowed = new List<ZoombiniAttributes>();
		for (ZoombiniAttributes a = ZoombiniAttributes.HAIR; a < ZoombiniAttributes.NUM_ATTRIBUTES; a++)
		{
			if (disallowed == null || !disallowed.Contains(a))
			{
				allowed.Add(a);
			}
		}
		// Gives NONE when every attribute is disallowed.
		return allowed.Count == 0 ? ZoombiniAttributes.NONE : allowed[UnityEngine.Random.Range(0, allowed.Count)];
	}

	public static ZoombiniAttributes ChooseRandomZoombiniAttribute()
	{
		return GetRandomZoombiniAttribute();
	}

	public static int GetRandomZoombiniTrait()
	{
		// All four choice counts are 5, so the hair count serves every attribute.
		return UnityEngine.Random.Range(0, HAIR_CHOICE_COUNT);
	}

	public static int GetRandomZoombiniTrait(int exclude)
	{
		if (exclude < 0 || exclude >= HAIR_CHOICE_COUNT)
		{
			return GetRandomZoombiniTrait();
		}
		// Draws from four values and moves those at or above exclude up by one: with exclude 2,
		// the draws 0, 1, 2, 3 become 0, 1, 3, 4. An exclude outside 0 to 4 allows all five.
		int trait = UnityEngine.Random.Range(0, HAIR_CHOICE_COUNT - 1);
		return trait >= exclude ? trait + 1 : trait;
	}

	public static int GetIncrementedTraitValue(int value)
	{
		// Wraps forward: 4 gives 0, and an unset -1 gives 0.
		return value < 0 ? 0 : (value + 1) % HAIR_CHOICE_COUNT;
	}

	public static int GetDecrementedTraitValue(int value)
	{
		// Wraps back: 0 or -1 gives 4.
		return value <= 0 ? HAIR_CHOICE_COUNT - 1 : value - 1;
	}
}
