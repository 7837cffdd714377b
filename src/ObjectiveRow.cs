using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// One objective row of the right info bar, drawn flat: the label in the HUD's text colours and
    /// a mark for its state. A holdout zone's row also gets its charge as a percentage and a fill.
    /// The styler has no Update, so the row follows its objective from here.
    /// </summary>
    internal sealed class ObjectiveRow : MonoBehaviour
    {
        public const string MarkName = "SevenUIObjectiveMark";
        public const string ChargeLabelName = "SevenUIChargeLabel";
        public const string PercentName = "SevenUIChargePercent";
        public const string TrackName = "SevenUIChargeTrack";
        public const string FillName = "SevenUIChargeFill";

        private const float Canvas = 0.64705884f;
        private const float TrackHeight = 2f * Canvas;

        private const int Open = 0, Done = 1, Failed = 2;

        public ObjectivePanelController.ObjectiveTracker Tracker;
        public TMP_Text Label;
        public Image Mark;

        /// <summary>
        /// A charging row's label colour belongs to ChargeRow, which moves it onto its own label.
        /// </summary>
        public bool Charging;

        /// <summary>
        /// Starts outside the states, so the first frame always writes.
        /// </summary>
        private int shownState = -1;

        /// <summary>
        /// Null when the controller tracks no objective for this row; the row is then left as the
        /// game draws it.
        /// </summary>
        public static ObjectiveRow Style(Transform row, ObjectivePanelController controller, StyleRecorder recorder)
        {
            var tracker = controller && controller.objectiveTrackers != null
                ? controller.objectiveTrackers.Find(entry => entry.stripObject && entry.stripObject.transform == row)
                : null;
            if (tracker == null || !tracker.label)
            {
                return null;
            }

            // The panel behind the rows is already flat, so the row's own strip goes.
            recorder.Disable(row.GetComponent<Image>());
            var label = tracker.label;
            recorder.Record(label);
            label.color = Palette.Text;

            var self = row.gameObject.AddComponent<ObjectiveRow>();
            self.Tracker = tracker;
            self.Label = label;
            recorder.Add(self);
            // A destroyed component still runs until the frame ends, after the label got its look
            // back, so it is stopped at once.
            recorder.OnRestore(() => { if (self) self.enabled = false; });

            if (tracker.checkbox)
            {
                // The game's box is switched off rather than reskinned, since it swaps its own
                // sprite as the objective completes.
                recorder.Disable(tracker.checkbox);
                self.Mark = UiFactory.NewImage(MarkName, tracker.checkbox.transform, Palette.HeaderSubtle);
                self.Mark.preserveAspect = true;
                UiFactory.Stretch(self.Mark.rectTransform);
                recorder.Add(self.Mark.gameObject);
            }

            if (tracker.holdoutZone)
            {
                AddCharge(row, tracker, recorder);
                self.Charging = true;
            }
            return self;
        }

        /// <summary>
        /// The charge texts lie over the game's label, which ChargeRow turns transparent, and the
        /// fill runs along the row's bottom edge across its full width.
        /// </summary>
        private static void AddCharge(Transform row, ObjectivePanelController.ObjectiveTracker tracker, StyleRecorder recorder)
        {
            var label = tracker.label;
            var track = UiFactory.NewImage(TrackName, row, Palette.Trough);
            // On the track, which Restore switches off at once, so it cannot hide the game's label
            // again in the frame its look comes back.
            var charge = track.gameObject.AddComponent<ChargeRow>();
            charge.Zone = tracker.holdoutZone;
            charge.GameLabel = label;
            charge.Label = ChargeText(ChargeLabelName, label, label.alignment, recorder);
            charge.Label.enableWordWrapping = label.enableWordWrapping;
            // The game's text can carry sprites, such as the teleporter's.
            charge.Label.spriteAsset = label.spriteAsset;
            charge.Percent = ChargeText(PercentName, label, TextAlignmentOptions.Right, recorder);
            charge.Percent.fontStyle = FontStyles.Bold;
            UiFactory.KeepOnOneLine(charge.Percent);

            // The row may lay out its children; the track keeps its own place.
            track.gameObject.AddComponent<LayoutIgnorer>();
            UiFactory.Stretch(track.rectTransform, Vector2.zero, new Vector2(1f, 0f), Vector2.zero, new Vector2(0f, TrackHeight));
            var fill = UiFactory.NewImage(FillName, track.transform, Palette.Accent);
            // Empty until ChargeRow writes the first percentage.
            UiFactory.Stretch(fill.rectTransform, Vector2.zero, new Vector2(0f, 1f), Vector2.zero, Vector2.zero);
            charge.Fill = fill.rectTransform;

            recorder.Add(track.gameObject);
        }

        private static TMP_Text ChargeText(string name, TMP_Text label, TextAlignmentOptions alignment, StyleRecorder recorder)
        {
            var text = UiFactory.NewText(name, label.transform, label, label.fontSize, Palette.Text);
            UiFactory.Stretch(text.rectTransform);
            text.alignment = alignment;
            text.margin = label.margin;
            recorder.Add(text.gameObject);
            return text;
        }

        private void LateUpdate()
        {
            if (Tracker == null)
            {
                return;
            }

            // A failed objective counts as failed even when it is also marked complete.
            var state = Tracker.isFailed ? Failed : Tracker.isComplete ? Done : Open;
            if (state == shownState)
            {
                return;
            }
            shownState = state;

            if (Mark)
            {
                // An open objective shows an empty box, as the game's checkbox does.
                Mark.sprite = state == Failed ? FlatIcons.Cross : state == Done ? FlatIcons.Check : FlatSprite.Outline;
                Mark.type = state == Open ? Image.Type.Sliced : Image.Type.Simple;
                Mark.color = state == Failed ? Palette.ObjectiveFailed : state == Done ? Palette.ObjectiveDone : Palette.HeaderSubtle;
            }
            // Finished objectives step back to the muted text colour.
            if (!Charging && Label)
            {
                Label.color = state == Open ? Palette.Text : Palette.HeaderText;
            }
        }
    }
}
