/*
 * Holds shared UnityEngine.Color values for UI and gameplay styling. Each field is a static
 * readonly instance created once, with channels in the 0–1 range.
 */
using UnityEngine;


namespace Game.Style
{
	public class Colors
	{
		
		public static readonly Color RedHealth = new Color(0.82f, 0.145f, 0.153f, 1f);
		
		/// <summary>
		/// Channels here are written as 0–255 byte values divided by 255, so 237f/255f is about
		/// 0.929.
		/// </summary>
		public static readonly Color DragonColor = new Color(237f/255f, 93f/255f, 49f/255f, 1f);
		public static readonly Color BlueEnergy = new Color(0.255f, 0.757f, 0.937f, 1f);
		public static readonly Color YellowAttackPower = new Color(0.839f, 0.561f, 0.176f, 1f);
		public static readonly Color VioletHealingPower = new Color(0.722f, 0.400f, 0.659f, 1f);
		
		public static readonly Color LineYellow = new Color(1f, 0.95f, 0.5f, 1f);

		public static readonly Color UpgradeGreen = new Color(100f/255f, 194f/255f, 57f/255f, 1f);

		public static readonly Color Green = new Color(0.416f, 0.776f, 0.141f, 1f);
		public static readonly Color Yellow = new Color(0.965f, 0.651f, 0.141f, 1f);
		public static readonly Color Red = new Color(0.965f, 0.137f, 0.192f, 1f);

		public static readonly Color DisabledGrey = new Color(0.3f, 0.3f, 0.3f, 0.5f);

		/// <summary>
		/// The three-argument constructor leaves alpha at 1.
		/// </summary>
		public static readonly Color AmountRed = new Color(1f, 0.6784314f , 0.5921569f);

		public static readonly Color AmountSpecialOffer = new Color(0.9490196f, 0.8862745f , 0.19607843f , 1);
	}
}
