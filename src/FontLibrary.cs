using System.Collections.Generic;
using System.Text.RegularExpressions;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// Bakes the Barlow fonts that ship inside the DLL into <c>TMP_FontAsset</c>s, once per run.
    /// </summary>
    internal static class FontLibrary
    {
        private const string MediumResource = "SevenUI.fonts.Barlow-Medium.ttf";
        private const string SemiBoldResource = "SevenUI.fonts.Barlow-SemiBold.ttf";
        private const string ItalicResource = "SevenUI.fonts.Barlow-MediumItalic.ttf";
        private const string CondensedResource = "SevenUI.fonts.BarlowCondensed-SemiBold.ttf";
        private const string CondensedBoldResource = "SevenUI.fonts.BarlowCondensed-Bold.ttf";

        /// <summary>TMP weight 400, the tier a roman body text sits on.</summary>
        private const int RegularWeightIndex = 4;

        /// <summary>TMP weight 700, reached by TMP-shaded emphasis or by a Unity FontStyle.Bold.</summary>
        private const int BoldWeightIndex = 7;

        private static bool baked;
        private static TMP_FontAsset body;

        private static bool condensedBaked;
        private static TMP_FontAsset condensed;

        private const float ShadowDilate = 0.5f;
        private const float ShadowSoftness = 0.6f;

        /// <summary>The body family: Barlow Medium, with Barlow SemiBold as its weight-700 face and
        /// Barlow Medium Italic as its regular italic.</summary>
        public static TMP_FontAsset Body(Material template)
        {
            if (!baked)
            {
                // The flag is set before baking, so a failed bake is never retried: Body keeps
                // returning null for the rest of the run and callers must test the result.
                baked = true;
                body = BakeEmbedded(MediumResource, "Barlow Medium", template);
                TMP_FontAsset semiBold = BakeEmbedded(SemiBoldResource, "Barlow SemiBold", template);
                // Each extra cut is linked only when both bakes succeeded. A missing SemiBold or
                // Italic leaves that slot as TMP had it.
                if (body && semiBold)
                {
                    body.fontWeightTable[BoldWeightIndex].regularTypeface = semiBold;
                }

                TMP_FontAsset italic = BakeEmbedded(ItalicResource, "Barlow Medium Italic", template);
                if (body && italic)
                {
                    body.fontWeightTable[RegularWeightIndex].italicTypeface = italic;
                }
            }

            return body;
        }

        /// <summary>Barlow Condensed SemiBold, with the condensed Bold cut as its weight-700 face.</summary>
        public static TMP_FontAsset Condensed(Material template)
        {
            if (!condensedBaked)
            {
                condensedBaked = true;
                condensed = BakeEmbedded(CondensedResource, "Barlow Condensed SemiBold", template);
                TMP_FontAsset bold = BakeEmbedded(CondensedBoldResource, "Barlow Condensed Bold", template);
                if (condensed && bold)
                {
                    condensed.fontWeightTable[BoldWeightIndex].regularTypeface = bold;
                }
            }

            return condensed;
        }

        private static readonly Dictionary<(Material Source, TMP_FontAsset Font), Material> RetargetedMaterials = new();

        /// <summary>The game's material for that shading, pointed at the right glyph atlas.</summary>
        public static Material Retarget(Material source, TMP_FontAsset font)
        {
            // The second test catches a cached material that Unity has since destroyed. It
            // rebuilds it rather than handing back a dead reference. The key pairs the game
            // material with the font, so each atlas gets its own copy.
            if (!RetargetedMaterials.TryGetValue((source, font), out Material material) || !material)
            {
                material = FontBaker.RetargetMaterial(source, font);
                RetargetedMaterials[(source, font)] = material;
            }

            return material;
        }

        private static readonly Dictionary<Material, Material> ShadowlessMaterials = new();

        /// <summary>The game's material for that shading with the shadow off, cached per source.</summary>
        public static Material WithoutShadow(Material source)
        {
            if (!ShadowlessMaterials.TryGetValue(source, out Material material) || !material)
            {
                // A copy is made, so the game's shared material keeps its underlay.
                material = new Material(source) { name = source.name + " (no shadow)" };
                material.DisableKeyword(ShaderUtilities.Keyword_Underlay);
                // Not every TMP shader has the underlay color property, so it is set only where
                // present.
                if (material.HasProperty(ShaderUtilities.ID_UnderlayColor))
                {
                    material.SetColor(ShaderUtilities.ID_UnderlayColor, Color.clear);
                }

                ShadowlessMaterials[source] = material;
            }

            return material;
        }

        private static readonly Dictionary<Material, Material> PlainMaterials = new();

        /// <summary>Flat, shadowless glyphs: the shadowless material with outline, glow and face
        /// dilate turned off as well.</summary>
        public static Material Plain(Material source)
        {
            if (!PlainMaterials.TryGetValue(source, out Material material) || !material)
            {
                // Starting from the shadowless copy carries its underlay settings over. The name
                // uses the game material's name, not the copy's.
                material = new Material(WithoutShadow(source)) { name = source.name + " (plain)" };
                material.DisableKeyword(ShaderUtilities.Keyword_Outline);
                material.DisableKeyword(ShaderUtilities.Keyword_Glow);
                SetIfPresent(material, ShaderUtilities.ID_OutlineWidth, 0f);
                SetIfPresent(material, ShaderUtilities.ID_OutlineSoftness, 0f);
                SetIfPresent(material, ShaderUtilities.ID_FaceDilate, 0f);
                PlainMaterials[source] = material;
            }

            return material;
        }

        private static readonly Dictionary<Material, Material> ShadowedMaterials = new();

        /// <summary>The game's shading with a soft, centered TMP underlay in the palette's text-shadow
        /// color turned on.</summary>
        public static Material SoftShadow(Material source)
        {
            if (!ShadowedMaterials.TryGetValue(source, out Material material) || !material)
            {
                material = new Material(source) { name = source.name + " (soft shadow)" };
                material.EnableKeyword(ShaderUtilities.Keyword_Underlay);
                if (material.HasProperty(ShaderUtilities.ID_UnderlayColor))
                {
                    material.SetColor(ShaderUtilities.ID_UnderlayColor, Palette.TextShadow);
                }

                SetIfPresent(material, ShaderUtilities.ID_UnderlayOffsetX, 0f);
                SetIfPresent(material, ShaderUtilities.ID_UnderlayOffsetY, 0f);
                SetIfPresent(material, ShaderUtilities.ID_UnderlayDilate, ShadowDilate);
                SetIfPresent(material, ShaderUtilities.ID_UnderlaySoftness, ShadowSoftness);
                ShadowedMaterials[source] = material;
            }

            return material;
        }

        private static void SetIfPresent(Material material, int property, float value)
        {
            if (material.HasProperty(property))
            {
                material.SetFloat(property, value);
            }
        }

        /// <summary>Routes missing glyphs from a font to another, its bold and italic typefaces
        /// included.</summary>
        public static void AddFallback(TMP_FontAsset font, TMP_FontAsset fallback)
        {
            // A freshly baked asset may have no fallback table yet.
            font.fallbackFontAssetTable ??= new List<TMP_FontAsset>();

            // Skipping fallbacks that are already listed keeps repeated Apply passes from adding
            // the same entry again.
            if (!font.fallbackFontAssetTable.Contains(fallback))
            {
                font.fallbackFontAssetTable.Add(fallback);
            }

            TMP_FontAsset bold = font.fontWeightTable[BoldWeightIndex].regularTypeface;
            // A weight slot may point back at the font itself, and this check stops the recursion
            // from looping on it.
            if (bold && bold != font)
            {
                AddFallback(bold, fallback);
            }

            TMP_FontAsset italic = font.fontWeightTable[RegularWeightIndex].italicTypeface;
            if (italic && italic != font)
            {
                AddFallback(italic, fallback);
            }
        }

        private static TMP_FontAsset BakeEmbedded(string resource, string name, Material template)
        {
            byte[] bytes = UiFactory.ReadResource(resource);
            // A null result means the resource was not embedded. Callers get null and fall back to
            // the game's font.
            if (bytes == null)
            {
                SevenUIPlugin.Log.LogError($"The font resource {resource} is missing from the DLL");
                return null;
            }

            return FontBaker.Bake(bytes, name, template);
        }
    }

    internal static class GameColors
    {
        private static readonly (ColorCatalog.ColorIndex Index, Color Target)[] Pairs =
        {
            (ColorCatalog.ColorIndex.Money, Palette.Money),
            (ColorCatalog.ColorIndex.Blood, Palette.Debuff),
            (ColorCatalog.ColorIndex.LunarCoin, Palette.LunarCoin),
            (ColorCatalog.ColorIndex.VoidCoin, Palette.CountVoid),
            (ColorCatalog.ColorIndex.Tier1Item, Palette.Text),
            (ColorCatalog.ColorIndex.Tier2Item, Palette.CountUncommon),
            (ColorCatalog.ColorIndex.Tier3Item, Palette.CountLegendary),
            (ColorCatalog.ColorIndex.BossItem, Palette.CountBoss),
            (ColorCatalog.ColorIndex.LunarItem, Palette.CountLunar),
            (ColorCatalog.ColorIndex.VoidItem, Palette.CountVoid),
            (ColorCatalog.ColorIndex.LunarCloud, Palette.CountHallowed),
            (ColorCatalog.ColorIndex.LunarKeyword, Palette.CountHex),
            (ColorCatalog.ColorIndex.Loot, Palette.CountKey),
            (ColorCatalog.ColorIndex.Equipment, Palette.Equipment),
            (ColorCatalog.ColorIndex.Blight, Palette.Debuff),
            (ColorCatalog.ColorIndex.Healing, Palette.Health),
            (ColorCatalog.ColorIndex.VoidKeyword, Palette.CountVoid),
            (ColorCatalog.ColorIndex.Trial, Palette.Trial)
        };

        private static Dictionary<Color32, Color> canvasColors;

        /// <summary>
        /// Only the six-digit form matches. A tag with alpha or a three-digit shorthand is not
        /// rewritten and is not found by FirstTag.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex ColorTag = new("<color=#(?<hex>[0-9A-Fa-f]{6})>");

        /// <summary>
        /// The canvas counterpart of a game color: the palette's value where one is mapped for that
        /// color, else the color itself. Always returned opaque.
        /// </summary>
        public static Color ToCanvas(Color32 game)
        {
            // Alpha is forced opaque so any alpha of the same color hits the table, whose keys are
            // stored opaque as well.
            game.a = 255;
            return Lookup().TryGetValue(game, out Color canvas) ? canvas : game;
        }

        public static Color OfTier(ItemTier tier, Color fallback)
        {
            ItemTierDef def = ItemTierCatalog.GetItemTierDef(tier);
            return def ? ToCanvas(ColorCatalog.GetColor(def.colorIndex)) : fallback;
        }

        public static bool FirstTag(string text, out Color color)
        {
            // Null text counts as empty. The result is then false with a default color.
            Match match = ColorTag.Match(text ?? "");
            color = match.Success ? ToCanvas(Parse(match.Groups["hex"].Value)) : default;
            return match.Success;
        }

        /// <summary>
        /// Rewrites the game's color tags to their canvas counterparts. A tag with no counterpart
        /// passes through.
        /// </summary>
        public static string Retag(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return ColorTag.Replace(text, match =>
            {
                Color32 game = Parse(match.Groups["hex"].Value);
                // The replacement carries RGB only, so a mapped tag always comes out opaque.
                return Lookup().TryGetValue(game, out Color canvas)
                    ? "<color=#" + ColorUtility.ToHtmlStringRGB(canvas) + ">"
                    : match.Value;
            });
        }

        private static Color32 Parse(string hex)
        {
            int packed = int.Parse(hex, System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture);
            // Worked example: "FF8000" parses to 0xFF8000. The shifts and byte casts give (255,
            // 128, 0), and alpha is always 255.
            return new Color32((byte)(packed >> 16), (byte)(packed >> 8), (byte)packed, 255);
        }

        private static Dictionary<Color32, Color> Lookup()
        {
            // The table is built once, on first use. Catalog colors that change after that are not
            // picked up.
            if (canvasColors != null)
            {
                return canvasColors;
            }

            canvasColors = new Dictionary<Color32, Color>(new Color32Comparer());
            foreach ((ColorCatalog.ColorIndex index, Color target) in Pairs)
            {
                Color32 game = ColorCatalog.GetColor(index);
                game.a = 255;
                // If two catalog indices resolve to the same game color, the later pair in the
                // list wins.
                canvasColors[game] = target;
            }

            return canvasColors;
        }
    }

    /// <summary>
    /// The capitalized treatment tooltip headers share.
    /// </summary>
    internal static class HeaderStyle
    {
        public const float FontSize = 11f;
        public const float Tracking = 12.5f;

        /// <summary>
        /// Makes <paramref name="label"/> render the way every tooltip header renders: upper-case, bold,
        /// upright, muted rather than white, at a fixed size and tracking. The style bits OR in on top
        /// of the label's own, with italic taken off.
        /// </summary>
        public static void Apply(TMP_Text label)
        {
            label.fontSize = FontSize;
            // Example: a label styled Italic|Underline comes out UpperCase|Bold|Underline.
            label.fontStyle = (label.fontStyle | FontStyles.UpperCase | FontStyles.Bold) & ~FontStyles.Italic;
            label.characterSpacing = Tracking;
            label.color = Palette.HeaderText;
        }
    }

    /// <summary>
    /// Moves the HUD's texts that use the game's own font onto Barlow, with the game's font kept as
    /// their fallback, and puts the original faces back on <see cref="Restore"/>. Texts that follow
    /// the language's default font are only swapped while that default is still the game's font.
    /// </summary>
    internal sealed class HudFontSwapper : IStyler
    {
        private const string GameFontPrefix = "tmpBomb";
        private const string KeptGameFontPrefix = "VoidSurvivorCorruptionUI";

        public static TMP_FontAsset GameFont { get; private set; }
        public static Material GameMaterial { get; private set; }

        /// <summary>Texts under the Void Fiend's corruption UI, which keep the game's font.</summary>
        public static bool KeepsGameFont(TMP_Text text)
        {
            // Walks from the text up through every ancestor. A null text yields false.
            for (Transform at = text ? text.transform : null; at; at = at.parent)
            {
                if (at.name.StartsWith(KeptGameFontPrefix))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Puts a text on the game's own font and material, once that font has been seen on
        /// the HUD.</summary>
        public static void StartInGameFont(TMP_Text text)
        {
            // Does nothing until Apply has captured the game's font from the HUD.
            if (!GameFont || text.font == GameFont)
            {
                return;
            }

            text.font = GameFont;
            // Falls back to the font's default material when no game material was captured.
            text.fontSharedMaterial = GameMaterial ? GameMaterial : GameFont.material;
        }
        private readonly HUD hud;
        private readonly Transform root;

        /// <summary>Every swapped text with the face it started on.</summary>
        private readonly Dictionary<TMP_Text, (TMP_FontAsset font, Material material)> originals = new();
        private readonly HashSet<HGTextMeshProUGUI> languageFontTexts = new();
        private readonly List<TMP_Text> scratch = new();
        private bool warnedBakeFailed;

        public HudFontSwapper(HUD hud, Transform root)
        {
            this.hud = hud;
            this.root = root;
        }

        public int SwappedCount => originals.Count;
        public bool Enabled => SevenUIPlugin.Settings.BarlowFont.Value;

        public void Update()
        {
        }

        public void Apply()
        {
            TMP_FontAsset current = HGTextMeshProUGUI.defaultLanguageFont;
            // The gate is open when there is no language default font, or when that default is
            // still the game's font.
            bool gateOpen = !current || current.name.StartsWith(GameFontPrefix);

            TMP_Text corruption = GameFontText();
            // Inactive texts are included, so hidden HUD parts are swapped before they appear.
            root.GetComponentsInChildren(true, scratch);
            foreach (TMP_Text text in scratch)
            {
                // The corruption readout is put back on every pass, because the HUD's target body
                // can change between passes.
                if (corruption && text == corruption)
                {
                    RestoreOne(text);
                    continue;
                }

                TMP_FontAsset source = text.font;
                // Texts already on Barlow no longer carry the game's prefix and are skipped here.
                // This keeps repeated passes from swapping a text twice.
                if (!source || !source.name.StartsWith(GameFontPrefix) || KeepsGameFont(text))
                {
                    continue;
                }

                // The first game-font text found fixes GameFont and GameMaterial for the rest of
                // the run. Nothing else assigns them.
                if (!GameFont)
                {
                    GameFont = source;
                    GameMaterial = text.fontSharedMaterial;
                }

                // Only HGTextMeshProUGUI can follow the language default font.
                bool languageFont = text is HGTextMeshProUGUI hgText && hgText.useLanguageDefaultFont;
                // A text that follows the language's default font is left alone once that default
                // is no longer the game's own font.
                if (languageFont && !gateOpen)
                {
                    continue;
                }

                // Baked on first need, once per run.
                Material sharedMaterial = text.fontSharedMaterial;
                // A text with no shared material takes the game font's default material as its
                // template.
                Material template = sharedMaterial ? sharedMaterial : source.material;
                TMP_FontAsset face = UsesCondensed(text) ? FontLibrary.Condensed(template) : FontLibrary.Body(template);
                if (!face)
                {
                    if (!warnedBakeFailed)
                    {
                        warnedBakeFailed = true;
                        SevenUIPlugin.Log.LogWarning("Barlow couldn't be baked, so the HUD keeps the game's font");
                    }

                    // A failed bake ends the whole pass, and the warning is logged only once per
                    // swapper.
                    return;
                }

                if (!originals.ContainsKey(text))
                {
                    // Only the first face a text is seen on is recorded. A later pass cannot
                    // overwrite the game's face with Barlow. The material may be null, and both
                    // restore paths then leave the material as it is.
                    originals[text] = (source, sharedMaterial);
                }

                if (languageFont)
                {
                    // Keeps the language font from taking the text back; Restore turns it on again.
                    ((HGTextMeshProUGUI)text).useLanguageDefaultFont = false;
                    languageFontTexts.Add((HGTextMeshProUGUI)text);
                }

                // The fallback is added before the swap, so glyphs Barlow lacks are drawn from the
                // game's font. Its bold and italic faces get the same fallback.
                FontLibrary.AddFallback(face, source);
                text.font = face;
                // The game's shading is kept, but pointed at Barlow's atlas. Using the game
                // material as it is would sample the wrong glyph texture.
                text.fontSharedMaterial = FontLibrary.Retarget(template, face);
            }

            scratch.Clear();
        }

        /// <summary>Timers, the level number, skill and equipment cooldowns and stocks, item and buff
        /// stacks, the money labels other than the amount itself, the boss name, and any text marked
        /// as condensed.</summary>
        private static bool UsesCondensed(TMP_Text text)
        {
            if (text.GetComponent<RoR2.UI.TimerText>() || text.GetComponent<CondensedText>())
            {
                return true;
            }

            RoR2.UI.LevelText level = text.GetComponentInParent<RoR2.UI.LevelText>();
            // GetComponentInParent can return an ancestor's LevelText, so only its own target text
            // counts.
            if (level && level.targetText == text)
            {
                return true;
            }

            RoR2.UI.SkillIcon skill = text.GetComponentInParent<RoR2.UI.SkillIcon>();
            if (skill && (skill.cooldownText == text || skill.stockText == text))
            {
                return true;
            }

            RoR2.UI.EquipmentIcon equipment = text.GetComponentInParent<RoR2.UI.EquipmentIcon>();
            if (equipment && (equipment.cooldownText == text || equipment.stockText == text))
            {
                return true;
            }

            RoR2.UI.ItemIcon item = text.GetComponentInParent<RoR2.UI.ItemIcon>();
            if (item && item.stackText == text)
            {
                return true;
            }

            RoR2.UI.BuffIcon buff = text.GetComponentInParent<RoR2.UI.BuffIcon>();
            if (buff && buff.stackCount == text)
            {
                return true;
            }

            RoR2.UI.MoneyText money = text.GetComponentInParent<RoR2.UI.MoneyText>();
            // Every text under the money display except the amount itself uses the condensed face.
            if (money && money.targetText != text)
            {
                return true;
            }

            RoR2.UI.HUDBossHealthBarController boss = text.GetComponentInParent<RoR2.UI.HUDBossHealthBarController>();
            return boss && boss.bossNameLabel == text;
        }

        /// <summary>The Void Fiend's corruption readout, when the HUD's body has one: it is put back on
        /// its original face and never swapped.</summary>
        private TMP_Text GameFontText()
        {
            if (!hud || !hud.targetBodyObject)
            {
                return null;
            }

            VoidSurvivorController corruption = hud.targetBodyObject.GetComponent<VoidSurvivorController>();
            return corruption ? corruption.uiCorruptionText : null;
        }

        private void RestoreOne(TMP_Text text)
        {
            if (!originals.TryGetValue(text, out var face))
            {
                return;
            }

            text.font = face.font;
            if (face.material)
            {
                text.fontSharedMaterial = face.material;
            }

            // Dropping the entry lets a later pass record this text again.
            originals.Remove(text);
        }

        public void Restore()
        {
            foreach (KeyValuePair<TMP_Text, (TMP_FontAsset font, Material material)> entry in originals)
            {
                if (entry.Key)
                {
                    entry.Key.font = entry.Value.font;
                    if (entry.Value.material)
                    {
                        entry.Key.fontSharedMaterial = entry.Value.material;
                    }
                }
            }

            // Cleared so a second Restore does nothing and a later Apply starts fresh.
            originals.Clear();
            foreach (HGTextMeshProUGUI text in languageFontTexts)
            {
                if (text)
                {
                    // Hands the text back to the language default font that Apply took it off.
                    text.useLanguageDefaultFont = true;
                }
            }

            languageFontTexts.Clear();
        }

        public void Describe(System.Text.StringBuilder output)
        {
            var faces = new Dictionary<string, int>();
            root.GetComponentsInChildren(true, scratch);
            foreach (TMP_Text text in scratch)
            {
                string key = (text.font ? text.font.name : "(none)") +
                             " / " + (text.fontSharedMaterial ? text.fontSharedMaterial.name : "(none)");
                // A missing key leaves count at 0.
                faces.TryGetValue(key, out int count);
                faces[key] = count + 1;
            }

            scratch.Clear();
            output.AppendLine(string.Format("  swapped texts: {0}", originals.Count));
            foreach (KeyValuePair<string, int> face in faces)
            {
                // The count is right-aligned in four characters.
                output.AppendLine(string.Format("  {0,4} x {1}", face.Value, face.Key));
            }
        }
    }
}
