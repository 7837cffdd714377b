using System.Collections.Generic;
using System.Reflection;
using System.Text;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// A stage countdown rebuilt as one framed panel: header strip with the game's
    /// own label, time readout, draining bar.
    ///
    /// Built on the game's own timer rather than beside it: the game's graphics
    /// are disabled, its typewriter and font-size animations are turned off, and
    /// its clock format is swapped for a tighter one. The panel's total is the
    /// owner's duration, raised whenever the clock reads more than it.
    /// </summary>
    internal sealed class CountdownPanel
    {
        public const string HolderName = "SevenUICountdown";

        public const float Width = 300f;
        public const float Height = 112f;
        /// <summary>
        /// Vertical layout from the top: header strip 0–30, time 40–84, bar 94–98, inside the 112
        /// panel.
        /// </summary>
        private const float StripHeight = 30f;

        public const float LabelFontSize = 14f;
        public const float LabelTracking = 14.3f;
        private const float TimeTop = 40f;
        private const float TimeHeight = 44f;
        public const float TimeFontSize = 44f;
        private const float SidePadding = 18f;
        private const float BarTop = 94f;
        private const float BarHeight = 4f;

        // Below this many seconds the bar and the time take the low-health colors.
        public const float LowSeconds = 10f;

        private const string FieldName = "_totalDuration";

        /// <summary>
        /// Reads a private field by reflection. When the field is absent this is null and the doom
        /// timer is skipped.
        /// </summary>
        private static readonly FieldInfo DoomTotal =
            typeof(DoomTimer).GetField(FieldName, BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly RectTransform root;
        private readonly TimerText timer;
        private readonly TrialTimerController trial;
        private readonly StyleRecorder recorder;

        private readonly TMP_Text label;
        private readonly TMP_Text time;
        private readonly RectTransform fill;
        private readonly Image fillImage;
        private readonly List<TMP_Text> gameLabels = new List<TMP_Text>();
        private readonly List<AnimateFontSize> animations = new List<AnimateFontSize>();
        private readonly StringBuilder builder = new StringBuilder();

        private double total;
        /// <summary>
        /// NaN never equals a number, so the first Update always writes the time. shownShare at -1
        /// works the same way for the bar.
        /// </summary>
        private double shownSeconds = double.NaN;
        private TimerStringFormatter shownFormat;
        private string shownLabel;
        private float shownShare = -1f;

        private CountdownPanel(RectTransform root, TimerText timer, StyleRecorder recorder,
            TMP_Text label, TMP_Text time, RectTransform fill, Image fillImage)
        {
            this.root = root;
            this.timer = timer;
            this.recorder = recorder;
            this.label = label;
            this.time = time;
            this.fill = fill;
            this.fillImage = fillImage;
            trial = timer.GetComponent<TrialTimerController>();
        }

        /// <summary>Builds the panel on the game's timer, or returns null and changes nothing when the timer has no label.</summary>
        public static CountdownPanel Style(RectTransform root, TimerText timer, StyleRecorder recorder)
        {
            var sample = timer.targetLabel;
            if (!sample)
            {
                // Returns before anything is recorded, so a declined timer stays exactly as the
                // game built it.
                return null;
            }

            // The game's own frame and text are disabled; its other labels are kept
            // as the source of the panel's header text.
            var graphics = new List<Graphic>();
            root.GetComponentsInChildren(includeInactive: true, graphics);
            var gameLabels = new List<TMP_Text>();
            foreach (var graphic in graphics)
            {
                // Every graphic is disabled, the game's own time text included, because the panel
                // draws its own.
                recorder.Disable(graphic);
                if (graphic is TMP_Text text && text != sample)
                {
                    gameLabels.Add(text);
                }
            }

            recorder.RecordRect(root);
            // Scale one makes Width and Height canvas units.
            recorder.SetLocalScale(root, Vector3.one);
            // Pinned at its top center, so anchoredPosition.y is measured down from the cluster's
            // top edge.
            root.anchorMin = root.anchorMax = root.pivot = new Vector2(0.5f, 1f);
            root.sizeDelta = new Vector2(Width, Height);
            recorder.Add(root.gameObject.AddComponent<LayoutIgnorer>());

            var typewriters = root.GetComponentsInChildren<TypewriteTextController>(includeInactive: true);
            for (var i = 0; i < typewriters.Length; i++)
            {
                recorder.Disable(typewriters[i]);
            }

            // The root's own size fitters and layout groups would fight the panel's fixed size.
            var fitters = root.GetComponents<ContentSizeFitter>();
            for (var i = 0; i < fitters.Length; i++)
            {
                recorder.Disable(fitters[i]);
            }
            var groups = root.GetComponents<LayoutGroup>();
            for (var i = 0; i < groups.Length; i++)
            {
                recorder.Disable(groups[i]);
            }

            // The game's format is captured before the swap so Restore can put it back.
            var format = timer.format;
            recorder.OnRestore(() =>
            {
                if (timer)
                {
                    timer.format = format;
                }
            });
            timer.format = TightTimerFormat.MinutesSeconds();

            var holder = UiFactory.NewObject(HolderName, root);
            UiFactory.Stretch(holder);
            // First sibling, so the panel draws behind everything else under the root.
            holder.SetAsFirstSibling();
            recorder.Add(holder.gameObject);

            var background = UiFactory.NewImage("Background", holder, Palette.CountdownPanel);
            UiFactory.Stretch(background.rectTransform);

            var header = UiFactory.NewImage("HeaderStrip", holder, CanvasBlend.HeaderStrip);
            Row(header.rectTransform, 0f, StripHeight, 0f);

            var label = UiFactory.NewText("Label", holder, sample, LabelFontSize, Palette.HeaderText);
            label.fontSharedMaterial = FontLibrary.SoftShadow(FontLibrary.Plain(label.fontSharedMaterial));
            label.fontStyle = FontStyles.UpperCase;
            label.characterSpacing = LabelTracking;
            label.alignment = TextAlignmentOptions.Center;
            UiFactory.KeepOnOneLine(label);
            // Marked so a later pass does not compress these labels a second time.
            label.gameObject.AddComponent<CondensedText>();
            Row(label.rectTransform, 0f, StripHeight, SidePadding);

            var time = UiFactory.NewText("Time", holder, sample, TimeFontSize, Palette.Text);
            time.fontSharedMaterial = FontLibrary.SoftShadow(FontLibrary.Plain(time.fontSharedMaterial));
            time.alignment = TextAlignmentOptions.Center;
            UiFactory.KeepOnOneLine(time);
            time.gameObject.AddComponent<CondensedText>();
            Row(time.rectTransform, TimeTop, TimeHeight, 0f);

            var trough = UiFactory.NewImage("Track", holder, Palette.Trough);
            Row(trough.rectTransform, BarTop, BarHeight, SidePadding);
            var fillImage = UiFactory.NewImage("Fill", trough.transform, Palette.Accent);
            var fillRect = fillImage.rectTransform;
            // Spans the whole track. Update then sets anchorMax.x to the share left.
            UiFactory.Stretch(fillRect, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            var countdown = new CountdownPanel(root, timer, recorder, label, time, fillRect, fillImage);
            countdown.gameLabels.AddRange(gameLabels);
            root.GetComponentsInChildren(includeInactive: true, countdown.animations);
            // A starting total, which Update raises if the clock reads more.
            countdown.total = OwnerDuration(countdown.trial);
            countdown.Update();
            return countdown;
        }

        /// <summary>Pins a row of the panel: full width, a fixed height from the top edge, inset each side.</summary>
        private static void Row(RectTransform rect, float top, float height, float inset)
        {
            // Example: top 40, height 44, inset 0 gives offsetMin (0, -84) and offsetMax (0, -40).
            UiFactory.Stretch(rect, new Vector2(0f, 1f), Vector2.one,
                new Vector2(inset, -(top + height)), new Vector2(-inset, -top));
        }

        /// <summary>The countdown's full span: the doom timer's duration, the escape sequence's, or the trials' allotted seconds.</summary>
        private static float OwnerDuration(TrialTimerController trial)
        {
            // Checked in order: doom timer, escape sequence, then trials. Zero when none applies.
            var doom = Object.FindObjectOfType<DoomTimer>();
            if (doom && DoomTotal != null && DoomTotal.GetValue(doom) is float held)
            {
                return held;
            }
            var escape = Object.FindObjectOfType<EscapeSequenceController>();
            if (escape)
            {
                return escape.countdownDuration;
            }
            return trial ? DLC4TrialSelector.totalAllotedSecondsForTrials : 0f;
        }

        public bool Alive => root && timer && time;

        public RectTransform Root => root;

        public double Total => total;

        /// <summary>The clock's text as drawn this frame; empty once the text is gone.</summary>
        public string ShownText => time ? time.text : "";

        public TMP_Text Label => label;
        public TMP_Text Time => time;
        public RectTransform Fill => fill;
        public Image FillImage => fillImage;

        public void Update()
        {
            foreach (var animation in animations)
            {
                if (animation && animation.enabled)
                {
                    recorder.Disable(animation); // the game turns these back on, so they are turned off again each frame
                }
            }

            var seconds = timer.seconds;
            // Keeps the share at 1 or below. With a total of 0, the first reading of the clock
            // becomes the total and the bar starts full.
            if (seconds > total)
            {
                total = seconds;
            }

            var format = timer.format;
            var whole = System.Math.Floor(seconds);
            // Rebuilt only when the whole second changes or the format is swapped. For example,
            // 59.9 and 59.1 both show 59.
            if (whole != shownSeconds || format != shownFormat)
            {
                shownSeconds = whole;
                shownFormat = format;
                builder.Clear();
                // A missing format leaves the time empty.
                if (format)
                {
                    format.AppendToStringBuilder(seconds, builder);
                }
                time.text = builder.ToString();
            }

            var gameLabel = GameLabel();
            if (!string.Equals(gameLabel, shownLabel, System.StringComparison.Ordinal))
            {
                shownLabel = gameLabel;
                label.text = gameLabel;
            }

            // Example: 30 s left of 120 gives 0.25. Without a total the bar is empty.
            var share = total > 0d ? Mathf.Clamp01((float)(seconds / total)) : 0f;
            if (!Mathf.Approximately(share, shownShare))
            {
                shownShare = share;
                fill.anchorMax = new Vector2(share, 1f);
            }

            // Low only once a total is known, at 10 s or less.
            var low = total > 0d && seconds <= LowSeconds;
            var barColor = low ? Palette.LowHealth : Palette.Accent;
            if (fillImage.color != barColor)
            {
                fillImage.color = barColor;
            }
            // Past the trial's warning point the time takes the color the game gives its own
            // hidden label.
            var timeColor = trial && seconds <= trial.warningThreshold ? timer.targetLabel.color
                : low ? Palette.LowHealthText : Palette.Text;
            if (time.color != timeColor)
            {
                time.color = timeColor;
            }
        }

        /// <summary>The first of the game's labels in the frame that carries text.</summary>
        private string GameLabel()
        {
            // The game's labels are tried in the order they were gathered.
            foreach (var source in gameLabels)
            {
                if (source && !string.IsNullOrWhiteSpace(source.text))
                {
                    return source.text;
                }
            }
            return "";
        }
    }
}
