/*
 * Records one item being fused with a sacrifice item for analytics. FuseItem snapshots an item's
 * file name, level and quality. FuseEvent keeps two such snapshots, and Ready copies them into
 * flat fields, so Item and Sacrifice must be set before Ready is called.
 */
using System;
using Game.Model;
using Newtonsoft.Json;

namespace Game.Events
{
	[Serializable]
	public class FuseItem
	{
		public string Identifier;
		public int Level;
		public int Quality;

		public FuseItem(Item item)
		{
			Identifier = item.Definition.fileName;
			Level = item.Level;
			// Quality is stored as the integer cast of the definition's quality.
			Quality = (int)item.Definition.quality;
		}
	}

	[Serializable]
	public class FuseEvent: CommonEvent
	{
		/// <summary>
		/// Excluded from serialization; only the flat copies that Ready makes from these objects go
		/// out.
		/// </summary>
		[NonSerialized]
		public FuseItem Item;
		[NonSerialized]
		public FuseItem Sacrifice;

		public string ItemIdentifier;
		public int ItemLevel;
		public int ItemQuality;

		public string SacrificeIdentifier;
		public int SacrificeLevel;
		public int SacrificeQuality;

		public int CoinsBefore;
		public int FuseCost;

		public override void Init()
		{
			base.Init();
		}

		public void Ready()
		{
			ItemIdentifier = Item.Identifier;
			ItemLevel = Item.Level;
			ItemQuality = Item.Quality;

			SacrificeIdentifier = Sacrifice.Identifier;
			SacrificeLevel = Sacrifice.Level;
			SacrificeQuality = Sacrifice.Quality;
		}
	}
}
