/// <summary>
/// Extension methods on StoneType, each a switch table: short codes, asset names keyed by color
/// index, sprite names keyed by color name, rich-text icon tags, and category tests for blocks,
/// special stones, boosters, coloring, mods and explosions. A type missing from a table falls to
/// that method's final return, so a new StoneType needs a case in every switch where that default
/// does not fit.
/// </summary>
public static class StoneTypeExt
{
	public static string ToShortString(this StoneType type)
	{
		switch(type)
		{
			case StoneType.VerticalBomb: return "VB";
			case StoneType.HorizontalBomb: return "HB";
			case StoneType.Converter: return "C";
			case StoneType.ColorStone: return "CS";
			case StoneType.FallingBlock: return "FBlock";
			case StoneType.Block: return "Block1";
			case StoneType.DoubleBlock: return "Block2";
			case StoneType.TripleBlock: return "Block3";
			case StoneType.NonDestroyableBlock: return "BlockN";
			case StoneType.SpreadingBlock: return "SBlock";
			case StoneType.AuraStone: return "Aura";
			case StoneType.SplashStone: return "Splash";
			case StoneType.LeachStone: return "Leach";
			case StoneType.ImmuneStone: return "Immune";
			case StoneType.StunStone: return "Stun";
			case StoneType.AroundBomb: return "Around";
			case StoneType.AllBomb: return "All";
			case StoneType.HealthPotion: return "HP";
			case StoneType.ArmorStone: return "Armor";
			case StoneType.DotStone: return "Dot";
			case StoneType.HealthPotionSpecial: return "HS";
			case StoneType.BoosterMegaGem: return "MegaGem";
			case StoneType.BoosterEarthquakeGem: return "EarthquakeGem";
			case StoneType.BoosterDoubleRocket: return "DoubleRocket";
		}

		// Empty and Normal have no case, so they get an empty string.
		return string.Empty;
	}

	public static string ToAssetString(this StoneType type, StoneColor color)
	{
		switch (type)
		{
			case StoneType.Empty: return "EmptyTile";
			// The color goes in as a two-digit index from ToInt: index 3 gives Stone03, and Null
			// gives Stone00.
			case StoneType.Normal: return $"Stone{color.ToInt():D2}";
			case StoneType.VerticalBomb: return $"VerticalBomb{color.ToInt():D2}";
			case StoneType.HorizontalBomb: return $"HorizontalBomb{color.ToInt():D2}";
			case StoneType.Converter: return $"Converter{color.ToInt():D2}";
			// From here on, only effect stones and bombs carry the color index; ColorStone,
			// AllBomb, potions and blocks use fixed names.
			case StoneType.ColorStone: return "ColorStone";
			case StoneType.FallingBlock: return "FallingBlock";
			case StoneType.Block: return "Block1";
			case StoneType.DoubleBlock: return "Block2";
			case StoneType.TripleBlock: return "Block3";
			case StoneType.NonDestroyableBlock: return "BlockUnlimited";
			case StoneType.SpreadingBlock: return "SpreadingBlock";
			case StoneType.AuraStone: return $"AuraStone{color.ToInt():D2}";
			case StoneType.SplashStone: return $"SplashStone{color.ToInt():D2}";
			case StoneType.LeachStone: return $"LeachStone{color.ToInt():D2}";
			case StoneType.ImmuneStone: return $"ImmuneStone{color.ToInt():D2}";
			case StoneType.StunStone: return $"StunStone{color.ToInt():D2}";
			case StoneType.AroundBomb: return $"AroundBomb{color.ToInt():D2}";
			case StoneType.AllBomb: return "AllBomb";
			case StoneType.HealthPotion: return "HealthPotion";
			case StoneType.ArmorStone: return $"ArmorStone{color.ToInt():D2}";
			case StoneType.DotStone: return $"DotStone{color.ToInt():D2}";
			// The suffix is always 03, whatever the color.
			case StoneType.HealthPotionSpecial: return "HealthPotionSpecial03";
			case StoneType.BoosterMegaGem:
			case StoneType.BoosterEarthquakeGem:
			case StoneType.BoosterDoubleRocket:
				// Booster asset names come from BoosterManager, and the color is not passed on.
				return GameManager.BoosterManager.GetBoosterStoneAssetName(type);
		}

		return string.Empty;
	}

	public static string ToSpriteString(this StoneType type, StoneColor color)
	{
		switch (type)
		{
			case StoneType.Empty: return "EmptyTile";
			// Unlike ToAssetString, the color goes in by its enum name, so Red gives StoneRed.
			case StoneType.Normal: return $"Stone{color.ToString()}";
			case StoneType.VerticalBomb: return $"VerticalBomb{color.ToString()}";
			case StoneType.HorizontalBomb: return $"HorizontalBomb{color.ToString()}";
			case StoneType.Converter: return $"Converter{color.ToString()}";
			case StoneType.ColorStone: return "ColorStone";
			case StoneType.FallingBlock: return "FallingBlock";
			case StoneType.Block: return "Block1";
			case StoneType.DoubleBlock: return "Block2";
			case StoneType.TripleBlock: return "Block3";
			case StoneType.NonDestroyableBlock: return "BlockUnlimited";
			case StoneType.SpreadingBlock: return "SpreadingBlock";
			case StoneType.AuraStone:
			case StoneType.SplashStone:
			case StoneType.LeachStone:
			case StoneType.ImmuneStone:
			case StoneType.StunStone:
			case StoneType.ArmorStone:
			case StoneType.DotStone:
			case StoneType.BoosterMegaGem:
			case StoneType.BoosterEarthquakeGem:
			case StoneType.BoosterDoubleRocket:
				// All effect stones and boosters share one sprite per color.
				return $"SpecialStone{color.ToString()}";
			case StoneType.AroundBomb: return $"AroundBomb{color.ToString()}";
			case StoneType.AllBomb: return "AllBomb";
			case StoneType.HealthPotion: return "HealthPotion";
			// The special potion reuses the plain potion sprite.
			case StoneType.HealthPotionSpecial: return "HealthPotion";
		}

		return string.Empty;
	}

	public static string ToIconString(this StoneType type, StoneColor color)
	{
		// Wraps the sprite name in a rich-text sprite tag; an unlisted type yields a tag with an
		// empty name.
		return "<sprite name=\"" + type.ToSpriteString(color) + "\">";
	}

	public static bool IsBlock(this StoneType type)
	{
		switch(type)
		{
			case StoneType.Empty:
			case StoneType.Normal:
			case StoneType.VerticalBomb:
			case StoneType.HorizontalBomb:
			case StoneType.Converter:
			case StoneType.ColorStone:
				return false;
			case StoneType.FallingBlock:
			case StoneType.Block:
			case StoneType.DoubleBlock:
			case StoneType.NonDestroyableBlock:
			case StoneType.SpreadingBlock:
			case StoneType.TripleBlock:
				return true;
			case StoneType.AuraStone:
			case StoneType.SplashStone:
			case StoneType.LeachStone:
			case StoneType.ImmuneStone:
			case StoneType.StunStone:
			case StoneType.AroundBomb:
			case StoneType.AllBomb:
			case StoneType.ArmorStone:
			case StoneType.DotStone:
			case StoneType.BoosterMegaGem:
			case StoneType.BoosterEarthquakeGem:
			case StoneType.BoosterDoubleRocket:
				return false;
			// Both health potions count as blocks here, and also as special stones in IsSpecial.
			case StoneType.HealthPotion:
			case StoneType.HealthPotionSpecial:
				return true;
		}

		return false;
	}

	public static bool IsSpecial(this StoneType type)
	{
		switch(type)
		{
			case StoneType.VerticalBomb:
			case StoneType.HorizontalBomb:
			case StoneType.Converter:
			case StoneType.ColorStone:
			case StoneType.AuraStone:
			case StoneType.SplashStone:
			case StoneType.LeachStone:
			case StoneType.ImmuneStone:
			case StoneType.StunStone:
			case StoneType.AroundBomb:
			case StoneType.AllBomb:
			case StoneType.HealthPotion:
			case StoneType.ArmorStone:
			case StoneType.DotStone:
			case StoneType.HealthPotionSpecial:
			case StoneType.BoosterMegaGem:
			case StoneType.BoosterEarthquakeGem:
			case StoneType.BoosterDoubleRocket:
				return true;
			// Empty, Normal, the block types and any unlisted type are not special.
			default:
				return false;
		}
	}

	public static bool IsBooster(this StoneType type)
	{
		switch(type)
		{
			case StoneType.BoosterMegaGem:
			case StoneType.BoosterEarthquakeGem:
			case StoneType.BoosterDoubleRocket:
				// Only the three booster gems; these are the same types that ToAssetString sends
				// to BoosterManager.
				return true;
		}

		return false;
	}

	/// <summary>
	/// Defaults to true, so Empty, Normal, HealthPotionSpecial and any unlisted type count as
	/// colorable.
	/// </summary>
	public static bool CanBeColored(this StoneType type)
	{
		switch(type)
		{
			case StoneType.ColorStone:
			case StoneType.FallingBlock:
			case StoneType.Block:
			case StoneType.DoubleBlock:
			case StoneType.TripleBlock:
			case StoneType.NonDestroyableBlock:
			case StoneType.SpreadingBlock:
			case StoneType.AllBomb:
			case StoneType.HealthPotion:
				return false;
		}
		return true;
	}
	/// <summary>
	/// Same list as CanBeColored minus AllBomb and HealthPotion, which can therefore be modded.
	/// </summary>
	public static bool CanBeModded(this StoneType type)
	{
		switch(type)
		{
			case StoneType.ColorStone:
			case StoneType.FallingBlock:
			case StoneType.Block:
			case StoneType.DoubleBlock:
			case StoneType.TripleBlock:
			case StoneType.NonDestroyableBlock:
			case StoneType.SpreadingBlock:
				return false;
		}
		return true;
	}

	public static bool DoesExplode(this StoneType type)
	{
		switch(type)
		{
			case StoneType.AuraStone:
			case StoneType.SplashStone:
			case StoneType.LeachStone:
			case StoneType.ImmuneStone:
			case StoneType.StunStone:
			case StoneType.ArmorStone:
			case StoneType.DotStone:
				// Only these seven effect stones do not explode; every other type, Empty and
				// blocks included, returns true.
				return false;
		}
		return true;
	}

	public static string ToMixedString(this StoneType type)
	{
		var l = GameManager.Localization;
		// When Localization tests false, the untranslated short code is returned.
		if(!l)
			return type.ToShortString();

		// The short code is the localization key, for example VB for a vertical bomb; Empty and
		// Normal look up an empty key.
		return l[type.ToShortString()];
	}
}
