/*
 * Holds the shared colors as static read-only Unity Color values, with each RGBA component in the
 * 0–1 range, so stylers take their tints from one place instead of writing their own literals.
 * PauseScreenStyler, for instance, takes its button faces, hover wash, outlines, caption and
 * run-line colors from here. A few entries are aliases that copy another entry's value while the
 * class initializes, so each alias has to stay declared below the entry it copies.
 */
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// Static initializers run once, in the order they are written, the first time any member is
    /// read; a field of a static readonly struct can't be reassigned or have its components changed
    /// anywhere else.
    /// </summary>
    internal static class Palette
    {
        /// <summary>
        /// Black at 45% alpha. PauseScreenStyler paints it on each resting button face and switches
        /// the face to HoverFace while the pointer is over the button.
        /// </summary>
        public static readonly Color Panel = new(0f, 0f, 0f, 0.45f);
        // ~6% white wash across the full bar width, both stat panels
        public static readonly Color HeaderStrip = new(1f, 1f, 1f, 0.06f);
        // countdown slot behind the Simulacrum wave count (75% opacity)
        public static readonly Color CountdownPanel = new(0f, 0f, 0f, 0.75f);
        public static readonly Color TextShadow = new(0.02f, 0.03f, 0.05f, 0.85f);
        public static readonly Color HeaderText = new(0.663f, 0.682f, 0.733f, 1f);
        public static readonly Color HeaderSubtle = new(0.545f, 0.565f, 0.627f, 1f);
        public static readonly Color Text = new(0.906f, 0.914f, 0.941f, 1f);

        /// <summary>
        /// HoverFace, ScoreboardOwnRow and ScoreboardTab repeat this RGB at 8%, 6% and 20% alpha as
        /// their own literals, so editing Accent does not carry over to them. The pause screen also
        /// draws its hover outline and the difficulty text of its run line in this color.
        /// </summary>
        public static readonly Color Accent = new(0.722f, 0.769f, 1f, 1f);

        // equipment orange — shared by the normal and elite equipment bars
        public static readonly Color Equipment = new(0.910f, 0.635f, 0.353f, 1f);
        /// <summary>
        /// Near-black at 72% alpha, so the element behind it stays partly visible.
        /// </summary>
        public static readonly Color CooldownCover = new(0.039f, 0.047f, 0.063f, 0.72f);
        public static readonly Color BossHealth = new(0.851f, 0.392f, 0.353f, 1f);
        public static readonly Color BossHealthLost = new(0.416f, 0.227f, 0.227f, 1f);
        public static readonly Color BossHealthHealing = new(0.937f, 0.659f, 0.635f, 1f);

        // scoreboard (F9)
        public static readonly Color ScoreboardPanel = new(0f, 0f, 0f, 0.62f);
        public static readonly Color GhostButton = new(0f, 0f, 0f, 0.35f);
        public static readonly Color HoverFace = new(0.722f, 0.769f, 1f, 0.08f);
        public static readonly Color ScoreboardOwnRow = new(0.722f, 0.769f, 1f, 0.06f);
        public static readonly Color RowDivider = new(0.231f, 0.255f, 0.314f, 1f);
        // most-damage tab: accent wash with a richer edge
        public static readonly Color ScoreboardTab = new(0.722f, 0.769f, 1f, 0.20f);
        public static readonly Color ScoreboardTabLine = new(0.604f, 0.651f, 0.878f, 1f);

        // item-rarity colors for the expanded stat counts
        public static readonly Color CountUncommon = new(0.498f, 0.816f, 0.498f, 1f);
        public static readonly Color CountLegendary = new(0.878f, 0.416f, 0.373f, 1f);
        public static readonly Color CountBoss = new(0.89f, 0.827f, 0.353f, 1f);
        public static readonly Color CountLunar = new(0.478f, 0.659f, 1f, 1f);
        public static readonly Color CountVoid = new(0.753f, 0.478f, 0.847f, 1f);
        public static readonly Color CountHallowed = new(0.639f, 0.541f, 0.941f, 1f);
        // off-palette greens reserved for special mechanics
        public static readonly Color CountHex = new(0.769f, 0.886f, 0.361f, 1f);
        public static readonly Color CountKey = new(0.384f, 0.667f, 0.925f, 1f);
        public static readonly Color Trial = new(0.537f, 0.890f, 0.192f, 1f);
        /// <summary>
        /// This copies CountLunar's value at initialization, and it only works because CountLunar
        /// is declared above. Moved above it, Karma would read the default Color, which is
        /// transparent black.
        /// </summary>
        public static readonly Color Karma = CountLunar;

        // objective tints — gold done / red failed, borrow the rarity hues
        public static readonly Color ObjectiveDone = CountBoss;
        /// <summary>
        /// Both objective tints are value copies of the rarity entries above, taken once at
        /// startup; later edits go through the source literals, not through these names.
        /// </summary>
        public static readonly Color ObjectiveFailed = CountLegendary;

        // notifications
        public static readonly Color NotificationPanel = new(0f, 0f, 0f, 0.55f);

        // item inventory grid (TAB)
        public static readonly Color ItemSlot = new(0.173f, 0.188f, 0.227f, 1f);
        public static readonly Color KeyLip = new(0.102f, 0.110f, 0.133f, 1f);
        public static readonly Color KeyHighlight = new(1f, 1f, 1f, 0.08f);
        public static readonly Color Trough = new(0.227f, 0.247f, 0.298f, 1f);

        // resources and status counts
        public static readonly Color Money = new(0.914f, 0.824f, 0.478f, 1f);
        public static readonly Color LunarCoin = new(0.561f, 0.816f, 0.910f, 1f);
        /// <summary>
        /// Buff and Debuff repeat the literals of CountUncommon and CountLegendary rather than
        /// aliasing them, so the pairs match only while both sides are edited together.
        /// </summary>
        public static readonly Color Buff = new(0.498f, 0.816f, 0.498f, 1f);
        public static readonly Color Debuff = new(0.878f, 0.416f, 0.373f, 1f);
        // arming gold for buff cooldowns
        public static readonly Color BuffCooldown = new(0.914f, 0.824f, 0.478f, 1f);

        // resource bar tints — the old HUD's readouts, recolored
        public static readonly Color Health = new(0.435f, 0.749f, 0.451f, 1f);
        public static readonly Color Shield = new(0.373f, 0.639f, 0.878f, 1f);
        public static readonly Color VoidShield = new(1f, 0.224f, 0.780f, 1f);
        /// <summary>
        /// LowHealthText has higher components than LowHealth in every channel, which gives a
        /// lighter tint for text.
        /// </summary>
        public static readonly Color LowHealth = new(0.878f, 0.376f, 0.353f, 1f);
        public static readonly Color LowHealthText = new(0.941f, 0.635f, 0.612f, 1f);

        // status indicators
        public static readonly Color CurseStripe = new(0.165f, 0.176f, 0.212f, 1f);
        public static readonly Color CurseGap = new(0.110f, 0.118f, 0.145f, 1f);
        /// <summary>
        /// The stripe has the same literal values as Health; ProtectionGap is a darker green.
        /// </summary>
        public static readonly Color ProtectionStripe = new(0.435f, 0.749f, 0.451f, 1f);
        public static readonly Color ProtectionGap = new(0.341f, 0.627f, 0.357f, 1f);

        // temporary buffs
        public static readonly Color Regen = new(0.561f, 0.820f, 0.561f, 1f);
        public static readonly Color BuffTimer = new(0.765f, 0.780f, 0.827f, 1f);

        /// <summary>
        /// The pause screen draws each button's resting one-pixel outline in this color.
        /// </summary>
        public static readonly Color Divider = new(0.204f, 0.220f, 0.275f, 1f);
        public static readonly Color Barrier = new(0.914f, 0.824f, 0.478f, 1f);
        /// <summary>
        /// Value copy of Text, which is valid only because Text is declared earlier in the class.
        /// </summary>
        public static readonly Color ExecuteMark = Text;

        // tooltips + scrapper recycle dialog
        public static readonly Color TooltipPanel = new(0.031f, 0.035f, 0.047f, 0.92f);
        public static readonly Color TooltipHeader = new(0.906f, 0.914f, 0.941f, 0.08f);
        public static readonly Color TooltipBody = new(0.765f, 0.780f, 0.827f, 1f);
        public static readonly Color ExchangeStrip = new(0f, 0f, 0f, 0.45f);
        public static readonly Color DialogBand = new(0.020f, 0.024f, 0.031f, 0.88f);
    }
}
