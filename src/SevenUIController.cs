/*
 * Restyles one HUD by driving a fixed set of stylers. Awake builds the stylers and three orderings
 * of them, and subscribes to the watched settings. Each LateUpdate runs the per-frame updates for
 * stylers that are currently applied. It then calls Restyle, but only when the root's hierarchy
 * count has changed or a restore happened in the last pass. Restyle applies enabled stylers,
 * undoes applied ones that were disabled, and applies the font swap last. The applied set is what
 * keeps Update and Restore limited to stylers whose Apply has actually run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace SevenUI
{
    // One controller per live HUD instance; it restyles everything under the HUD's root.
    internal sealed class SevenUIController : MonoBehaviour
    {
        private HUD hud;
        private Transform root;
        private ConfigEntry<bool>[] watched;
        /// <summary>
        /// Stylers whose Apply has run and which have not been restored since. Per-frame updates
        /// and restores only touch members of this set.
        /// </summary>
        private readonly HashSet<IStyler> applied = new HashSet<IStyler>();
        /// <summary>
        /// Stylers restored during the pass in restoredFrame. Apply skips them in that frame, so
        /// the re-apply waits for a later pass.
        /// </summary>
        private readonly HashSet<IStyler> restoredNow = new HashSet<IStyler>();
        /// <summary>
        /// Starts at -1 so that no real frame count matches it before the first restore.
        /// </summary>
        private int restoredFrame = -1;
        /// <summary>
        /// Starts at -1, which a real hierarchy count can never equal, so the first LateUpdate
        /// always restyles.
        /// </summary>
        private int lastHierarchyCount = -1;
        private IStyler[] stylers;         // apply order
        private IStyler[] restoreOrder;    // undo order
        /// <summary>
        /// Per-frame updates go only to these stylers. Tilt, rightInfo, icons and the font swapper
        /// are left out, and tooltips are updated separately in LateUpdate.
        /// </summary>
        private IStyler[] updateOrder;

        private HudFontSwapper fontSwapper;
        private PauseScreenStyler pause;
        private TiltFlattener tilt;
        private SkillSlotsStyler skillSlots;
        private PickerStyler pickers;
        private DroneScrapperStyler droneScrapper;
        private CountdownStyler countdowns;
        private MusicDisplayStyler music;
        private TooltipStyler tooltips;
        public PickerStyler Pickers => pickers;
        public DroneScrapperStyler DroneScrapper => droneScrapper;
        public CountdownStyler Countdowns => countdowns;

        private void Awake()
        {
            // Expects a HUD on the same GameObject; the plugin adds this component to the HUD's
            // own GameObject.
            hud = GetComponent<HUD>();
            root = hud.transform.root;
            fontSwapper = new HudFontSwapper(hud, root);
            RunInfoStyler runInfo = new RunInfoStyler(root);
            RightInfoBarStyler rightInfo = new RightInfoBarStyler(root);
            PlayerBarsStyler bars = new PlayerBarsStyler(root);
            skillSlots = new SkillSlotsStyler(hud, root);
            TopStyler top = new TopStyler(hud, root);
            countdowns = new CountdownStyler(root);
            ItemIconsStyler icons = new ItemIconsStyler(root);
            AllyCardsStyler allies = new AllyCardsStyler(hud, root);
            PromptsStyler promptCards = new PromptsStyler(hud, root);
            pickers = new PickerStyler(hud, root);
            droneScrapper = new DroneScrapperStyler(hud, root);
            // One track instance is shared, so the music styler and the panel see the same
            // now-playing state.
            var track = new NowPlaying();
            ScoreboardStyler scoreboard = new ScoreboardStyler(hud, root);
            ChatStyler chat = new ChatStyler(root);
            tilt = new TiltFlattener(root);
            tooltips = new TooltipStyler(hud, root);
            pause = new PauseScreenStyler(hud, root);
            music = new MusicDisplayStyler(track);
            var panel = new NowPlayingPanel(root, track);

            var barsWidth = new TopBarsWidth(root);
            var margins = new HudMargins(hud, root, skillSlots);

            stylers = new IStyler[]
            {
                tilt,
                runInfo, rightInfo, bars, skillSlots, top, countdowns, icons, allies, promptCards, pickers, droneScrapper, scoreboard, chat,
                barsWidth, margins,
                fontSwapper, pause, music, panel
            };
            // Tilt comes after the content stylers here, so their restores run while the root is
            // still flattened and match the geometry they were applied against.
            restoreOrder = new IStyler[]
            {
                runInfo, rightInfo, bars, skillSlots, top, countdowns, icons, allies, promptCards, pickers, droneScrapper, scoreboard, chat,
                tilt,
                barsWidth, margins,
                fontSwapper, pause, music, panel
            };
            updateOrder = new IStyler[] { runInfo, promptCards, pickers, droneScrapper, bars, top, countdowns, skillSlots, scoreboard, chat, allies, pause, music, panel, margins, barsWidth };

            watched = new[]
            {
                SevenUIPlugin.Settings.BarlowFont, SevenUIPlugin.Settings.FlatPanels, SevenUIPlugin.Settings.TightMargins,
                SevenUIPlugin.Settings.EquipmentDeck, SevenUIPlugin.Settings.RestyleItemPickers,
                SevenUIPlugin.Settings.CompactAllyCards, SevenUIPlugin.Settings.GroupAllyCards, SevenUIPlugin.Settings.LevelHud,
                SevenUIPlugin.Settings.ScoreboardDetailPanel, SevenUIPlugin.Settings.ScoreboardTabs,
                SevenUIPlugin.Settings.RestylePauseMenu, SevenUIPlugin.Settings.RestyleTooltips,
                SevenUIPlugin.Settings.TimerHundredths, SevenUIPlugin.Settings.ShowHealthRegen
            };
            // Unsubscribed in OnDestroy, so a rebuilt HUD does not leave a dead controller
            // listening to settings.
            foreach (var setting in watched) setting.SettingChanged += OnSettingChanged;
        }

        private void LateUpdate()
        {
            // Every frame rather than on hierarchyCount changes: a tooltip builds its stats text
            // before its object tree comes alive, so the count settles one pass late.
            tooltips.Update();

            // Passes the current setting each frame; the plugin also calls this when the setting
            // changes.
            DamageNumberFont.Update(SevenUIPlugin.Settings.MonospaceDamageNumbers.Value);
            foreach (var styler in updateOrder)
                if (applied.Contains(styler)) styler.Update();

            int currentCount = root.hierarchyCount;
            // A restore leaves restoredNow non-empty, which forces one more pass on a later frame
            // even if the hierarchy count has not changed. That pass clears the set and re-applies
            // the styler.
            if (currentCount == lastHierarchyCount && restoredNow.Count == 0) return;
            lastHierarchyCount = currentCount;
            Restyle();
        }

        private void Restore(IStyler styler)
        {
            styler.Restore();
            restoredNow.Add(styler);
            // Recording the frame lets the next Restyle tell whether restoredNow belongs to an
            // earlier frame.
            restoredFrame = Time.frameCount;
        }

        private void Restyle()
        {
            // A restore during the previous pass marks its styler as restored-now; the next pass runs
            // in a later frame and starts over.
            if (restoredFrame != Time.frameCount) restoredNow.Clear();

            // Tilt first so the other stylers see the flattened-root geometry. A mode switch
            // rebuilds the skill bar, so it goes with it.
            if (tilt.Enabled != applied.Contains(tilt))
            {
                // Remove returns true only when the skill slots were applied, so their restore
                // never runs twice. When tilt is being enabled, skillSlots lands in restoredNow
                // and is skipped below, then re-applied on the next frame over the flattened root.
                if (applied.Remove(skillSlots)) Restore(skillSlots);
                if (!tilt.Enabled)
                {
                    applied.Remove(tilt);
                    Restore(tilt);
                }
            }

            foreach (var styler in stylers)
            {
                // Font waits for the rest of the pass, so labels settle after the layout changes.
                if (ReferenceEquals(styler, fontSwapper) || !styler.Enabled) continue;
                // Keeps a styler that was undone this frame from being re-applied in the same
                // pass.
                if (restoredNow.Contains(styler)) continue;
                styler.Apply();
                applied.Add(styler);
            }
            foreach (var styler in restoreOrder)
            {
                // Only stylers that are disabled and were applied get restored. Remove takes them
                // out of the set before Restore runs.
                if (styler.Enabled || !applied.Remove(styler)) continue;
                Restore(styler);
            }
            // Runs after both loops, so the font swap sees the final layout and any restores.
            if (fontSwapper.Enabled && !restoredNow.Contains(fontSwapper))
            {
                fontSwapper.Apply();
                applied.Add(fontSwapper);
            }
        }

        /// <summary>
        /// Runs right away on a settings change, even if LateUpdate has already run this frame.
        /// </summary>
        private void OnSettingChanged(object sender, EventArgs e) => Restyle();

        public void Describe(StringBuilder output)
        {
            output.AppendLine($"HUD {hud.name} (target {(hud.targetBodyObject ? hud.targetBodyObject.name : "none")})");
            output.AppendLine($"  hierarchy objects: {root.hierarchyCount}");
            fontSwapper.Describe(output);
            foreach (var styler in restoreOrder)
            {
                // These two are written separately: the font swapper first, and pause after the
                // tooltip count.
                if (ReferenceEquals(styler, fontSwapper) || ReferenceEquals(styler, pause)) continue;
                styler.Describe(output);
            }
            output.AppendLine($"  tooltips restyled: {tooltips.StyledCount}");
            pause.Describe(output);
            output.AppendLine($"  monospace damage numbers: {DamageNumberFont.Applied}");
        }

        private void OnDestroy()
        {
            foreach (var setting in watched) setting.SettingChanged -= OnSettingChanged;
            music?.Restore();
        }
    }
}
