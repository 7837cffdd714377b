using System.Globalization;
using RoR2;
using TMPro;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// The drone tier model.
    ///
    /// The tier is the upgrade count + 1: a drone with no upgrades is T1, one with a single upgrade
    /// is T2. Only drones that can combine and whose body carries the upgrade flag have a tier.
    ///
    /// Tier 1 is in the text color, tiers 2 and 3 in the uncommon and legendary colors, and above
    /// that the boss color.
    ///
    /// The tier is drawn as a small badge after the drone's name.
    /// </summary>
    internal static class DroneTier
    {
        /// <summary>The game's format for a name with its tier suffix</summary>
        private const string TierSuffixToken = "DRONE_TIER_SUFFIX";

        /// <summary>Marks the tier badge's link so its color can be read back out of the text</summary>
        private const string BadgeLinkPrefix = "SevenUITier:";

        // The badge is set at 72% of the name's size and raised a tenth of an em.
        private const string BadgeSize = "72%";
        private const string BadgeRaise = "<voffset=0.1em>";

        // The room either side of the badge is a space tag, sized in ems so it scales with the badge.
        private static readonly string BadgeRoom =
            "<space=" + 0.38f.ToString(CultureInfo.InvariantCulture) + "em>";

        /// <summary>The tier for an upgrade count - never 0</summary>
        public static int Of(int upgrades) => upgrades + 1;

        /// <summary>
        /// T1 in the text color, T2 and T3 in the uncommon and legendary colors, and above that the
        /// boss color.
        /// </summary>
        public static Color ColorOf(int tier)
        {
            // Tier 1 and below take the text color; that covers negative upgrade counts too.
            if (tier <= 1) return Palette.Text;
            switch (tier)
            {
                case 2: return Palette.CountUncommon;
                case 3: return Palette.CountLegendary;
                default: return Palette.CountBoss;
            }
        }

        /// <summary>Whether this drone has a tier at all</summary>
        public static bool HasTier(DroneDef drone)
        {
            if (!drone || !drone.canCombine || !drone.bodyPrefab) return false;
            CharacterBody body = drone.bodyPrefab.GetComponent<CharacterBody>();
            return !(body is null) && (body.bodyFlags & CharacterBody.BodyFlags.HasEmergencyDroneUpgrade) != 0;
        }

        /// <summary>Whether a held ally has a tier at all</summary>
        public static bool HasTier(CharacterBody body)
        {
            return body && HasTier(DroneCatalog.GetDroneDef(DroneCatalog.GetDroneIndexFromBodyIndex(body.bodyIndex)));
        }

        // The name the game shows is compared against the game's own tier-suffixed format for the
        // base name. When it matches, the base name is returned; otherwise the name stays whole.
        /// <returns>The card's name with any tier suffix taken off, so it can be drawn as a badge</returns>
        public static string BaseName(string gameName, string baseNameToken, int upgrades)
        {
            if (upgrades > 0 && !string.IsNullOrEmpty(baseNameToken))
            {
                string name = Language.GetString(baseNameToken);
                // With one upgrade, the base name goes into the game's suffix format with tier 2.
                // Only an exact match with the shown name strips the suffix.
                if (Language.GetStringFormatted(TierSuffixToken, name, Of(upgrades)) == gameName) return name;
            }
            // A null name becomes empty.
            return gameName ?? "";
        }

        /// <returns>The badge for a tiered drone, and nothing for a T1</returns>
        public static string Badge(int upgrades)
        {
            int tier = Of(upgrades);
            if (tier <= 1) return "";
            string hex = ColorUtility.ToHtmlStringRGB(ColorOf(tier));
            // Tags close in the reverse order they open. The room spaces sit inside the size tag,
            // so they scale with the badge. The link id carries the color's hex, which lets
            // IsBadgeLink read it back.
            return BadgeRaise + "<size=" + BadgeSize + ">" +
                   BadgeRoom + "<color=#" + hex + ">" +
                   "<b><link=\"" + BadgeLinkPrefix + hex + "\">" + Tag(tier) + "</link></b>" +
                   "</color>" + BadgeRoom + "</size></voffset>";
        }

        /// <summary>The tier's short tag</summary>
        /// <returns>The badge's text</returns>
        public static string Tag(int tier)
        {
            return "T" + tier;
        }

        /// <summary>Whether the text carries a tier badge</summary>
        /// <returns>Whether the badge's link is in the text</returns>
        public static bool HasBadge(string text)
        {
            return text != null && text.Contains(BadgeLinkPrefix);
        }

        /// <summary>Reads the color back out of a badge link's id</summary>
        /// <returns>Whether the link was a badge's</returns>
        public static bool IsBadgeLink(string id, out Color color)
        {
            color = Color.clear;
            // The part after the prefix must parse as an HTML color once "#" is put back; if it
            // doesn't, this returns false.
            return id != null && id.StartsWith(BadgeLinkPrefix) &&
                   ColorUtility.TryParseHtmlString("#" + id.Substring(BadgeLinkPrefix.Length), out color);
        }

        /// <summary>The whole name: tier-colored and, above T1, carrying its badge</summary>
        /// <returns>The styled name</returns>
        public static string Name(string gameName, string baseNameToken, int upgrades)
        {
            string hex = ColorUtility.ToHtmlStringRGB(ColorOf(Of(upgrades)));
            // The name's color tag closes before the badge, which carries its own color.
            return WithBadge("<color=#" + hex + ">" + BaseName(gameName, baseNameToken, upgrades) + "</color>", upgrades);
        }

        /// <summary>Appends the tier's own badge, and leaves a T1's name as it is</summary>
        /// <returns>The name, with its badge</returns>
        public static string WithBadge(string name, int upgrades)
        {
            // A plain space separates the name from the badge; a T1 name gets nothing added.
            return Of(upgrades) > 1 ? name + " " + Badge(upgrades) : name;
        }
    }
}
