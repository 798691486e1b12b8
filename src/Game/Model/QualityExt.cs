/*
 * Converts between Quality values and their English names.
 */
namespace Game.Model
{
    public static class QualityExt
    {
        public static Quality FromString(string raw)
        {
            // Matching is exact and case-sensitive, so "rare" or null yields Quality.Invalid.
            switch (raw)
            {
                case "Common": return Quality.Common;
                case "Rare": return Quality.Rare;
                case "Epic": return Quality.Epic;
                case "Legendary": return Quality.Legendary;
                default: return Quality.Invalid;
            }
        }

        /// <summary>
        /// A call written as quality.ToString() binds to the enum's own method; this one runs only
        /// as QualityExt.ToString(quality), and gives null for unlisted values.
        /// </summary>
        public static string ToString(this Quality quality)
        {
            switch(quality)
            {
                case Quality.Common: return "Common";
                case Quality.Rare: return "Rare";
                case Quality.Epic: return "Epic";
                case Quality.Legendary: return "Legendary";
                default: return null;
            }
        }
    }
}
