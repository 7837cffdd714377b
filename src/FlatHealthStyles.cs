using System.Collections.Generic;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI;

/// <summary>
/// Copies the health bar's styles onto flat art.
/// </summary>
/// <remarks>
/// The stock styles are ScriptableObjects of pixel sprites, so they are left untouched and a
/// per-style flat copy is made instead.
/// </remarks>
internal static class FlatHealthStyles
{
    /// <summary>Appended to a derived style's name, so copies are recognisable in inspectors and logs.</summary>
    private const string NameSuffix = " (SevenUI)";

    /// <summary>The in-combat variant of a flat style, alongside the full <see cref="NameSuffix"/> one.</summary>
    private const string CompactNameSuffix = " (compact)";

    /// <summary>The failing-state variant: the trailing bar turns red once the health is gone.</summary>
    private const string LowNameSuffix = " (SevenUI, low health)";

    /// <summary>The flat copy of each stock style, so equality checks still match on later passes.</summary>
    private static readonly Dictionary<HealthBarStyle, HealthBarStyle> Copies = new();

    /// <summary>The failing-state twin of each flat style - full-height unlike <see cref="CompactCopies"/>, so not derived from it.</summary>
    private static readonly Dictionary<HealthBarStyle, HealthBarStyle> LowCopies = new();

    /// <summary>Slimmer in-combat twins of flat full-height styles; the slimmer option.</summary>
    private static readonly Dictionary<HealthBarStyle, HealthBarStyle> CompactCopies = new();

    /// <summary>
    /// The compact twin back to the full style it was cut from, so switching out of compact finds it again.
    /// </summary>
    private static readonly Dictionary<HealthBarStyle, HealthBarStyle> FullOfCompact = new();

    /// <summary>Which styles are already flat, so a second pass changes nothing.</summary>
    private static readonly HashSet<HealthBarStyle> Flat = new();

    /// <summary>Makes <paramref name="bar"/> draw flat; safe to repeat, and to re-run after the game updates the bar.</summary>
    public static void Apply(HealthBar bar, StyleRecorder recorder)
    {
        // Already-flat styles return at once, which makes a repeat call a no-op until the game
        // assigns a stock style again.
        if (!bar || !bar._style || Flat.Contains(bar._style)) return;
        // The originals are captured for the restore callback below.
        HealthBarStyle original = bar._style;
        HealthBarStyle allyOriginal = bar._allyStyle;
        bar._style = Of(original);
        // A missing ally style stays null instead of being copied.
        bar._allyStyle = allyOriginal ? Of(allyOriginal) : null;
        // A bar made flat before keeps its one stripes overlay when the game hands it a stock
        // style again.
        if (!bar.GetComponent<ProtectionStripes>())
        {
            ProtectionStripes stripes = bar.gameObject.AddComponent<ProtectionStripes>();
            stripes.Bar = bar;
            recorder.Add(stripes);
        }
        recorder.OnRestore(() =>
        {
            if (!bar) return;
            bar._style = original;
            bar._allyStyle = allyOriginal;
        });
    }

    /// <summary>Shifts <paramref name="bar"/> to the in-combat (slimmer) or back out-of-combat bar style.</summary>
    public static void SetCompact(HealthBar bar, bool compact)
    {
        if (!bar) return;
        bar._style = Switch(bar._style, compact);
        bar._allyStyle = Switch(bar._allyStyle, compact);
    }

    /// <summary>The full/in-combat variant of a flat style, creating the twin once and reusing it after.</summary>
    private static HealthBarStyle Switch(HealthBarStyle style, bool compact)
    {
        // Non-flat styles, including stock ones, pass through untouched.
        if (!style || !Flat.Contains(style)) return style;
        if (!compact)
        {
            // Only a compact twin maps back. A full style is already out of compact and is
            // returned as is.
            return FullOfCompact.TryGetValue(style, out HealthBarStyle full) && full ? full : style;
        }
        // Compact twins and low-health twins are never twinned again.
        if (FullOfCompact.ContainsKey(style) || LowCopies.ContainsValue(style)) return style;
        if (CompactCopies.TryGetValue(style, out HealthBarStyle cached) && cached) return cached;
        // The compact twin differs from its full style only in the barrier, which becomes a simple
        // fill.
        cached = Object.Instantiate(style);
        cached.name = style.name + CompactNameSuffix;
        cached.barrierBarStyle.sprite = FlatSprite.BarrierFill;
        cached.barrierBarStyle.imageType = Image.Type.Simple;
        CompactCopies[style] = cached;
        // Both directions are recorded, so SetCompact(false) can find the full style again.
        FullOfCompact[cached] = style;
        Flat.Add(cached);
        return cached;
    }

    /// <summary>
    /// The failing-state twin of a flat style, whose trailing bar is drawn in the low-health red.
    /// </summary>
    public static HealthBarStyle LowHealth(HealthBarStyle flat)
    {
        // Non-flat styles and existing low twins are returned unchanged, so the lookup never
        // builds a twin of a twin.
        if (!flat || !Flat.Contains(flat) || LowCopies.ContainsValue(flat)) return flat;
        HealthBarStyle low;
        if (!LowCopies.TryGetValue(flat, out low) || !low)
        {
            low = Object.Instantiate(flat);
            // Example: "X (SevenUI)" becomes "X (SevenUI, low health)", and a compact "X (SevenUI)
            // (compact)" becomes "X (SevenUI, low health) (compact)".
            low.name = flat.name.Replace(NameSuffix, LowNameSuffix);
            low.flashOnHealthCritical = false;
            low.trailingOverHealthBarStyle.baseColor = Palette.LowHealth;
            LowCopies[flat] = low;
            Flat.Add(low);
        }
        return low;
    }

    /// <summary>The flat copy of <paramref name="original"/>, created the first time it is asked for.</summary>
    private static HealthBarStyle Of(HealthBarStyle original)
    {
        // A destroyed copy is rebuilt instead of being reused.
        if (Copies.TryGetValue(original, out HealthBarStyle copy) && copy) return copy;
        copy = Object.Instantiate(original);
        copy.name = original.name + NameSuffix;

        FlattenBar(ref copy.trailingUnderHealthBarStyle);
        FlattenBar(ref copy.instantHealthBarStyle);
        FlattenBar(ref copy.trailingOverHealthBarStyle);
        FlattenBar(ref copy.regainableHealthStyle);
        FlattenBar(ref copy.shieldBarStyle);
        StripBar(ref copy.barrierBarStyle);

        // These overrides must follow FlattenBar, which multiplies baseColor by the sprite
        // average. Setting them first would tint the palette colours.
        copy.trailingOverHealthBarStyle.baseColor = Palette.Health;
        copy.shieldBarStyle.baseColor = Palette.Shield;
        HatchBar(ref copy.curseBarStyle, FlatSprite.Hatch);
        MarkBar(ref copy.ospStyle);

        // The map is keyed by the stock style, so every bar sharing that style gets the same copy.
        Copies[original] = copy;
        Flat.Add(copy);
        return copy;
    }

    /// <summary>The one-shot protection mark: made transparent, with its sprite swapped for the protection hatch.</summary>
    private static void MarkBar(ref HealthBarStyle.BarStyle bar)
    {
        // A segment with no sprite is left as it is.
        if (!bar.sprite) return;
        bar.baseColor = Color.clear;
        bar.sprite = FlatSprite.ProtectionHatch;
        bar.imageType = Image.Type.Simple;
        bar.sizeDelta = 0f;
    }

    /// <summary>The curse segment: the given stripes, tiled in white.</summary>
    private static void HatchBar(ref HealthBarStyle.BarStyle bar, Sprite stripes)
    {
        if (!bar.sprite) return;
        bar.baseColor = Color.white;
        bar.sprite = stripes;
        bar.imageType = Image.Type.Tiled;
        bar.sizeDelta = 0f;
    }

    /// <summary>A plain white fill, scaled by the colour the sprite drew the fill in.</summary>
    private static void FlattenBar(ref HealthBarStyle.BarStyle bar)
    {
        if (!bar.sprite) return;
        // Example: a white base over a sprite averaging (0.8, 0.2, 0.2) becomes a (0.8, 0.2, 0.2)
        // tint on plain white, keeping the drawn colour.
        Color averaged = SpriteColors.Average(bar.sprite);
        bar.baseColor *= averaged;
        bar.sprite = FlatSprite.White;
    }

    /// <summary>The barrier: the top strip sprite, sliced, in the barrier colour.</summary>
    private static void StripBar(ref HealthBarStyle.BarStyle bar)
    {
        if (!bar.sprite) return;
        bar.baseColor = Palette.Barrier;
        bar.sprite = FlatSprite.TopStrip;
        bar.imageType = Image.Type.Sliced;
        bar.sizeDelta = 0f;
    }
}
