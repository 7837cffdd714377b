using System.Collections.Generic;
using System.Text;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// The top of the HUD: each boss bar gets its title row, its effect segments and a flat fill
    /// in place of the game's, and the gold and lunar coins sit in a row of their own panels.
    /// </summary>
    internal sealed class TopStyler : IStyler
    {
        public const string FillName = "SevenUIBossFill";

        private readonly HUD hud;
        private readonly Transform root;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private readonly List<HUDBossHealthBarController> found = new List<HUDBossHealthBarController>();
        private readonly List<Boss> bosses = new List<Boss>();
        private CurrencyRow currency;

        public TopStyler(HUD hud, Transform root)
        {
            this.hud = hud;
            this.root = root;
        }

        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

        public void Apply()
        {
            // Inactive bars are included: a boss bar stays hidden until a boss shows.
            root.GetComponentsInChildren(true, found);
            foreach (HUDBossHealthBarController controller in found)
            {
                // Neither part checks for its own earlier work, so each bar is styled once.
                if (bosses.Exists(boss => boss.Controller == controller))
                {
                    continue;
                }

                var title = BossTitleRow.Style(controller, recorder);
                var effects = BossBarEffects.Style(controller, recorder);
                // Both refuse before changing anything, so a bar neither takes is tried again on
                // the next pass.
                if (title == null && effects == null)
                {
                    continue;
                }

                if (effects != null)
                {
                    ReplaceFill(controller);
                }
                bosses.Add(new Boss { Controller = controller, Title = title, Effects = effects });
            }
            found.Clear();

            // The cluster is the one holding the gold, a direct parent as CurrencyRow expects.
            var cluster = hud.moneyText ? hud.moneyText.transform.parent as RectTransform : null;
            if ((currency == null || !currency.Alive) && cluster)
            {
                currency = new CurrencyRow(hud, cluster, recorder);
            }
        }

        /// <summary>
        /// The game's fill gives way to a flat one that follows its fill amount, drawn right above
        /// it and so under the effect segments BossBarEffects placed after it.
        /// </summary>
        private void ReplaceFill(HUDBossHealthBarController controller)
        {
            var gameFill = controller.fillRectImage;
            var fill = UiFactory.NewImage(FillName, gameFill.transform.parent, Palette.BossHealth);
            fill.sprite = FlatSprite.White;
            fill.transform.SetSiblingIndex(gameFill.transform.GetSiblingIndex() + 1);
            // Starts at the current share, so the first frame does not flash a full bar.
            UiFactory.Stretch(fill.rectTransform, Vector2.zero, new Vector2(Mathf.Clamp01(gameFill.fillAmount), 1f),
                Vector2.zero, Vector2.zero);
            var progress = fill.gameObject.AddComponent<ProgressRow>();
            progress.GameBar = gameFill;
            progress.Fill = fill.rectTransform;
            // Disabled, not hidden: the game keeps writing its fill amount, which the row reads.
            recorder.Disable(gameFill);
            recorder.Add(fill.gameObject);
        }

        public void Restore()
        {
            recorder.Restore();
            // Forgotten, so the next Apply builds every part again.
            bosses.Clear();
            currency = null;
        }

        public void Update()
        {
            // A destroyed controller drops its parts; a part whose own objects are gone is dropped
            // alone.
            bosses.RemoveAll(boss => !boss.Controller);
            foreach (var boss in bosses)
            {
                if (boss.Title != null && !boss.Title.Alive) boss.Title = null;
                if (boss.Effects != null && !boss.Effects.Alive) boss.Effects = null;
                boss.Title?.Update();
                // The effects read the container's state without checking it.
                if (boss.Controller.container) boss.Effects?.Update();
            }

            if (currency != null && !currency.Alive) currency = null;
            currency?.Update();
        }

        public void Describe(StringBuilder output)
        {
            var health = new List<string>();
            foreach (var boss in bosses)
            {
                if (boss.Title != null && boss.Title.Alive) health.Add($"'{boss.Title.ShownHealth}'");
            }
            output.AppendLine($"  restyled top values: {recorder.Count}, boss bars {bosses.Count} " +
                $"(health {string.Join(", ", health)}), currency row {currency != null}");
        }

        private sealed class Boss
        {
            public HUDBossHealthBarController Controller;
            public BossTitleRow Title;
            public BossBarEffects Effects;
        }
    }
}
