/*
 * Extension helpers that map a StoneColor to display colors, a numeric index, localized text and a
 * background sprite name. ToInt and FromInt convert between a single color flag and its 1-based
 * bit position, with 0 for Null.
 */
using Game.Utils;
using UnityEngine;

public static class StoneColorExt
{
	/// <summary>
	/// Counts every name the enum declares, Null included.
	/// </summary>
	public static int Num = System.Enum.GetNames(typeof(StoneColor)).Length;

	public static StoneColor RandomColor()
	{
		return RandomUtils.GenerateColor();
	}

	public static Color ToColor(this StoneColor color)
	{
		// Channels are 0-255 values divided by 255; any unlisted value, including combined flags,
		// gives white.
		switch(color)
		{
			case StoneColor.Blue: return new Color(124F / 255F, 188F / 255F, 1);
			case StoneColor.Green: return new Color(99F / 255F, 237F / 255F, 134F / 255F);
			case StoneColor.Orange: return new Color(1, 129F / 255F, 0);
			case StoneColor.Purple: return new Color(163.0F / 255.0F, 87.0F / 255.0F, 186.0F / 255.0F);
			case StoneColor.Red: return new Color(254F / 255F, 80F / 255F, 58F / 255F);
			case StoneColor.Yellow: return new Color(232F / 255F, 220F / 255F, 0);
			default: return new Color(1, 1, 1);
		}
	}

	public static Color ToHeroColor(this StoneColor color)
	{
		// There is no Orange case here, so Orange gets white.
		switch(color)
		{
			case StoneColor.Blue: return new Color(34F / 255F, 130F / 255F, 202F / 255F);
			case StoneColor.Green: return new Color(50F / 255F, 200F / 255F, 44F / 255F);
			case StoneColor.Purple: return new Color(157F / 255F, 42F / 255F, 231F / 255F);
			case StoneColor.Red: return new Color(218F / 255F, 65F / 255F, 35F / 255F);
			case StoneColor.Yellow: return new Color(0.98723406F, 191F / 255F, 48F / 255F);
			default: return new Color(1, 1, 1);
		}
	}

	public static Color ToLabelColor(this StoneColor color)
	{
		switch(color)
		{
			case StoneColor.Blue: return new Color(33F / 255F, 151F / 255F, 222F / 255F);
			case StoneColor.Yellow: return new Color(249F / 255F, 191F / 255F, 59F / 255F);
			case StoneColor.Green: return new Color(142F / 255F, 193F / 255F, 57F / 255F);
			case StoneColor.Red: return new Color(236F / 255F, 87F / 255F, 46F / 255F);
			case StoneColor.Purple: return new Color(217F / 255F, 95F / 255F, 219F / 255F);
			default: return new Color(1, 1, 1);
		}
	}

	public static int ToInt(this StoneColor color)
	{
		int i = (int)color;
		int counter = 0;
		// Counts shifts until zero, giving the highest set bit's position plus one: raw value 1
		// gives 1, 4 gives 3, 6 gives 3, 0 gives 0.
		while(i > 0)
		{
			i >>= 1;
			counter++;
		}

		return counter;
	}

	public static StoneColor FromInt(int color)
	{
		// Inverse of ToInt for single flags: 3 gives 1 << 2, raw value 4.
		return color == 0 ? StoneColor.Null : (StoneColor)(1 << (color - 1));
	}

	public static string ToMixedString(this StoneColor color)
	{
		var l = GameManager.Localization;
		if(!l)
			return color.ToString();

		// The key is built from the raw flag value, so raw value 4 looks up StoneColor4; combined
		// or unknown values return null after the lookup.
		string s = l["StoneColor" + ((int)color)];
		switch(color)
		{
			case StoneColor.Blue:
			case StoneColor.Green:
			case StoneColor.Red:
			case StoneColor.Yellow:
			case StoneColor.Purple:
			case StoneColor.Orange:
				return s;
			case StoneColor.Null:
				return "(null)";
		}

		return null;
	}
	
	public static string ToBackgroundSprite(this StoneColor stoneColor)
	{
		string format = "card-d-bg-{0}";
		switch(stoneColor)
		{
			case StoneColor.Blue: return string.Format(format, "blue");
			case StoneColor.Green: return string.Format(format, "green");
			case StoneColor.Purple: return string.Format(format, "purple");
			case StoneColor.Red: return string.Format(format, "red");
			case StoneColor.Yellow: return string.Format(format, "yellow");
			// Unmatched colors get the format string with its placeholder unfilled.
			default: return format;
		}
	}
}
