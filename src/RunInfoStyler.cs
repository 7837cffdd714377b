/*
 * Restyles the upper-right run info panels: each difficulty bar found under the cluster is treated
 * as one panel. For each panel it hides the stock images, moves the timer, stage/level and info
 * column rows into a new layout, and puts a flat background behind them. It also swaps the stage
 * and level text for generated labels and replaces the scrolling difficulty bar with a readout
 * plus karma and artifact rows. Every change goes through a StyleRecorder so Restore can revert
 * it. Update drops entries whose objects are gone, re-lays out the column and background only when
 * karma or artifact visibility changes, and refreshes row contents.
 */
using RoR2;
using RoR2.UI;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
	internal sealed class RunInfoStyler : IStyler
	{
		private const string TimerPanelPath = "TimerPanel";

		private const string TimerGearPath = "TimerPanel/Wormgear";

		private const string TimerTextPath = "TimerPanel/TimerText";

		private const string StageTextPath = "StageAndLevelRoot/StageCountRoot/Stage Text";

		private const string LevelTextPath = "StageAndLevelRoot/AmbientLevelRoot/Level Text";

		private const string SetDifficultyPanelPath = "SetDifficultyPanel";

		private const string DifficultyIconPath = "SetDifficultyPanel/DifficultyIcon";

		private const string StageAndLevelPath = "StageAndLevelRoot";

		private const string OutlinePath = "OutlineImage";

		private const string RightInfoBarPath = "RightInfoBar";

		private const string BarGearPath = "Wormgear";

		private const string ScrollViewPath = "Scroll View";

		private const string ScrollBackdropPath = "Scroll View/Backdrop";

		private const string ViewportPath = "Scroll View/Viewport";

		private const string MarkerBackdropPath = "Marker, Backdrop";

		private const string MarkerPath = "Marker, Backdrop/Marker";

		public const string BackgroundName = "SevenUIRunInfoPanel";

		private const string ReadoutName = "SevenUIDifficulty";

		private const string RunTextName = "SevenUIRunText";

		private const float Canvas = 0.64705884f;

		private const float ColumnWidth = 194.11766f;

		private const float TimerFontSize = 22f;

		private const float DifficultyFontSize = 9.705883f;

		private const float StageFontSize = 8.411765f;

		private const float RowInset = 9.058824f;

		private const float TopPadding = 5.1764708f;

		private const float TimerRowHeight = 22f;

		private const float RowGap = 5.1764708f;

		private const float BarRowHeight = 9.317647f;

		private const float BottomPadding = 6.4705887f;

		private const float StageHeight = 24.07059f;

		private const float ColumnGap = 5.1764708f;

		private const float BarHeight = 3.882353f;

		private const float BarNameGap = 6.4705887f;

		private const float BarNameFontSize = 7.764706f;

		private const float KarmaRowSpace = 14.494118f;

		private const float ArtifactRowSpace = 19.411766f;

		private const float PanelPadding = 6f;

		private const float MaxNameShare = 0.6f;

		private const float NameMinFontSize = 4f;

		/// <summary>
		/// Children whose bounds FitBackground adds to the background box, but only while they are
		/// active.
		/// </summary>
		private static readonly string[] CoveredPaths = new string[3] { TimerPanelPath, SetDifficultyPanelPath, StageAndLevelPath };

		private readonly Transform root;

		/// <summary>
		/// Records the original state of every touched component and rect, and every added object,
		/// so Restore can revert them; HasRect also serves as the "already laid out" guard in
		/// PlaceRows.
		/// </summary>
		private readonly StyleRecorder recorder = new StyleRecorder();

		/// <summary>
		/// Keeps each timer's formatter from before tightening, so the tight format is always built
		/// from the original and never from an already tightened one.
		/// </summary>
		private readonly Dictionary<TimerText, TimerStringFormatter> originals = new Dictionary<TimerText, TimerStringFormatter>();

		/// <summary>
		/// Scratch list refilled by Apply and cleared afterwards.
		/// </summary>
		private readonly List<DifficultyBarController> bars = new List<DifficultyBarController>();

		/// <summary>
		/// Scratch list for the karma holder's images, cleared after each use.
		/// </summary>
		private readonly List<Image> karmaImages = new List<Image>();

		/// <summary>
		/// One entry per bar that received karma and artifact rows; ArtifactRow is null when the
		/// panel has no artifact display.
		/// </summary>
		private readonly List<(Transform Panel, DifficultyBarController Bar, KarmaRow KarmaRow, ArtifactRow ArtifactRow)> styled = new List<(Transform, DifficultyBarController, KarmaRow, ArtifactRow)>();

		/// <summary>
		/// Shared buffer for GetWorldCorners, filled bottom-left, top-left, top-right,
		/// bottom-right; so YRange reads corners 0 and 1 and XRange reads 0 and 2.
		/// </summary>
		private readonly Vector3[] corners = new Vector3[4];

		/// <summary>
		/// Last visibility applied to the rows; Update compares against it, and RowsBottom and
		/// ArtifactRowOffset read it to size the layout.
		/// </summary>
		private bool karmaShown;

		private bool artifactsShown;

		public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

		public RunInfoStyler(Transform root)
		{
			this.root = root;
		}

		/// <summary>
		/// If the cluster is missing, nothing happens. Repeat calls stay idempotent because every
		/// creation step first looks for its named child and PlaceRows skips columns already
		/// recorded.
		/// </summary>
		public void Apply()
		{
			Transform cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/UpperRightCluster");
			if (!cluster)
			{
				return;
			}
			cluster.GetComponentsInChildren(includeInactive: true, bars);
			foreach (DifficultyBarController bar in bars)
			{
				StylePanel(bar.transform.parent, bar);
			}
			bars.Clear();
		}

		/// <summary>
		/// Clearing the tracking after reverting lets a later Apply start over from the stock
		/// layout.
		/// </summary>
		public void Restore()
		{
			recorder.Restore();
			styled.Clear();
			originals.Clear();
			karmaShown = false;
			artifactsShown = false;
		}

		public void Update()
		{
			// Removes entries whose panel or bar was destroyed or whose rows report they are no
			// longer alive; a null artifact row is kept.
			styled.RemoveAll(((Transform Panel, DifficultyBarController Bar, KarmaRow KarmaRow, ArtifactRow ArtifactRow) entry) => !entry.Panel || !entry.Bar || !entry.KarmaRow.Alive || (entry.ArtifactRow != null && !entry.ArtifactRow.Alive));
			KarmaManager karmaManager = KarmaManager.instance;
			// Karma is shown only when a manager exists and reports karma enabled.
			bool showKarma = karmaManager && karmaManager.IsKarmaEnabled();
			bool showArtifacts = false;
			foreach (var entry in styled)
			{
				ArtifactRow artifactRow = entry.ArtifactRow;
				// One shared flag for all panels: artifacts show if any panel's row holds at least
				// one entry.
				showArtifacts |= artifactRow != null && artifactRow.Count > 0;
			}
			// Relayout happens only on a change. For example, karma turning on lowers RowsBottom
			// by KarmaRowSpace times the timer's y scale, which moves the column down and grows
			// the background.
			if (showKarma != karmaShown || showArtifacts != artifactsShown)
			{
				// The flags are stored before the loop because ArtifactRowOffset and
				// PlaceBelowRows read them.
				karmaShown = showKarma;
				artifactsShown = showArtifacts;
				foreach (var entry in styled)
				{
					Transform panel = entry.Panel;
					DifficultyBarController bar = entry.Bar;
					KarmaRow karmaRow = entry.KarmaRow;
					ArtifactRow artifactRow = entry.ArtifactRow;
					karmaRow.Root.gameObject.SetActive(showKarma);
					if (artifactRow != null)
					{
						artifactRow.Root.gameObject.SetActive(showArtifacts);
						artifactRow.Place(ArtifactRowOffset());
					}
					PlaceBelowRows(panel, bar);
				}
			}
			foreach (var entry in styled)
			{
				entry.ArtifactRow?.Update();
			}
			if (showKarma)
			{
				// The karma value is truncated to int before each row displays it.
				int karma = (int)karmaManager.NetworkactualKarma;
				foreach (var entry in styled)
				{
					entry.KarmaRow.Set(karma);
				}
			}
		}

		/// <summary>
		/// Vertical offset of the artifact row within the bar; it grows by KarmaRowSpace only while
		/// the karma row is shown, so the artifact row sits below it.
		/// </summary>
		private float ArtifactRowOffset()
		{
			return 4.6588235f + (karmaShown ? KarmaRowSpace : 0f) + 5.1764708f + 7.117647f;
		}

		/// <summary>
		/// Order matters: rows are moved before the background is fitted, because FitBackground
		/// measures the moved rects.
		/// </summary>
		private void StylePanel(Transform panel, DifficultyBarController bar)
		{
			Disable<Image>(panel, TimerPanelPath);
			Disable<RawImage>(panel, TimerGearPath);
			Disable<Image>(panel, SetDifficultyPanelPath);
			Disable<Image>(panel, DifficultyIconPath);
			Disable<Image>(panel, OutlinePath);
			// The stock karma icon and every image under its holder are hidden; KarmaRow shows
			// karma instead.
			KarmaIcon karmaIcon = panel.GetComponentInChildren<KarmaIcon>(true);
			if (karmaIcon)
			{
				recorder.Disable(karmaIcon.image);
				if (karmaIcon.holder)
				{
					karmaIcon.holder.GetComponentsInChildren(includeInactive: true, karmaImages);
					foreach (Image karmaImage in karmaImages)
					{
						recorder.Disable(karmaImage);
					}
					karmaImages.Clear();
				}
			}
			PlaceRows(panel, (RectTransform)bar.transform);
			// An existing background is reused when the panel was styled before.
			Transform background = panel.Find(BackgroundName);
			if (!background)
			{
				background = AddBackground(panel);
			}
			FitBackground(panel, (RectTransform)background, (RectTransform)bar.transform);
			TMP_Text timerText = Find<TMP_Text>(panel, TimerTextPath);
			if (timerText)
			{
				recorder.Record(timerText);
				timerText.fontSize = TimerFontSize;
				timerText.characterSpacing = 0f;
				timerText.color = Palette.Text;
				timerText.alignment = TextAlignmentOptions.Left;
				TightenTimer(timerText.GetComponent<TimerText>());
			}
			StyleRunText(panel);
			StyleDifficultyBar(bar);
		}

		/// <summary>
		/// Skips if any of the three rows is missing or the column was already recorded, so repeat
		/// calls don't shift it twice. The column keeps its right edge and widens to at least
		/// ColumnWidth scaled; for example, a span of 100..250 at scale 1 gives left = min(100, 250
		/// − 194.12) = 55.88. The timer keeps its width and is moved to RowInset from the left. The
		/// stage takes the right half minus the inset, and the bar spans the full width.
		/// </summary>
		private void PlaceRows(Transform panel, RectTransform difficultyBar)
		{
			RectTransform column = panel.Find(RightInfoBarPath) as RectTransform;
			RectTransform timer = panel.Find(TimerPanelPath) as RectTransform;
			RectTransform stage = panel.Find(StageAndLevelPath) as RectTransform;
			if (!column || !timer || !stage || recorder.HasRect(column))
			{
				return;
			}
			Vector2 columnRange = XRange(panel, column);
			float right = columnRange.y;
			float left = Mathf.Min(columnRange.x, right - ColumnWidth * column.localScale.x);
			SetXRange(panel, column, left, right);
			Vector2 timerRange = XRange(panel, timer);
			float timerLeft = left + RowInset * timer.localScale.x;
			SetXRange(panel, timer, timerLeft, timerLeft + (timerRange.y - timerRange.x));
			SetXRange(panel, stage, (left + right) / 2f, right - RowInset * stage.localScale.x);
			SetXRange(panel, difficultyBar, left, right);
			PlaceRowsDown(panel, column, timer, stage, difficultyBar);
		}

		/// <summary>
		/// On the first call the untouched format is stored, plus a restore action. If the format
		/// is already tight with nothing stored, the timer is left alone, since its original is
		/// unknown. Each call then picks the original or its tight version by setting, and assigns
		/// only on change.
		/// </summary>
		private void TightenTimer(TimerText timer)
		{
			if (!timer || !timer.format)
			{
				return;
			}
			if (!originals.TryGetValue(timer, out var original))
			{
				if (TightTimerFormat.IsTight(timer.format))
				{
					return;
				}
				original = timer.format;
				originals[timer] = original;
				recorder.OnRestore(delegate
				{
					if (timer)
					{
						timer.format = original;
					}
				});
			}
			TimerStringFormatter format = (SevenUIPlugin.Settings.TimerHundredths.Value ? original : TightTimerFormat.Of(original));
			if (timer.format != format)
			{
				timer.format = format;
			}
		}

		/// <summary>
		/// The stage is centred on the timer's middle at StageHeight scaled. The bar keeps its
		/// height and is centred on BarMiddle. The column's pivot moves to the top, with
		/// anchoredPosition compensated so nothing moves visibly: pivot 0.5 and height 100 shift it
		/// up by 50. Then the column is placed below the rows.
		/// </summary>
		private void PlaceRowsDown(Transform panel, RectTransform column, RectTransform timer, RectTransform stage, RectTransform difficultyBar)
		{
			float timerMiddle = Middle(panel, timer);
			float barMiddle = BarMiddle(panel, timer);
			SetYRange(panel, stage, timerMiddle - StageHeight / 2f * stage.localScale.y, timerMiddle + StageHeight / 2f * stage.localScale.y);
			Vector2 barRange = YRange(panel, difficultyBar);
			float halfHeight = (barRange.y - barRange.x) / 2f;
			SetYRange(panel, difficultyBar, barMiddle - halfHeight, barMiddle + halfHeight);
			recorder.RecordRect(column);
			float height = column.rect.height;
			column.anchoredPosition += new Vector2(0f, (1f - column.pivot.y) * height);
			column.pivot = new Vector2(column.pivot.x, 1f);
			PlaceColumn(panel, column, RowsBottom(panel, timer));
		}

		/// <summary>
		/// The bar's centre sits a fixed distance below the timer's middle, scaled by the timer's y
		/// scale.
		/// </summary>
		private float BarMiddle(Transform panel, RectTransform timer)
		{
			return Middle(panel, timer) - 20.835295f * timer.localScale.y;
		}

		/// <summary>
		/// The bottom of the rows is the bar's centre minus the bar's lower space, the optional
		/// karma and artifact spaces, and BottomPadding, all scaled by the timer's y scale.
		/// </summary>
		private float RowsBottom(Transform panel, RectTransform timer)
		{
			return BarMiddle(panel, timer) - (4.6588235f + (karmaShown ? KarmaRowSpace : 0f) + (artifactsShown ? ArtifactRowSpace : 0f) + BottomPadding) * timer.localScale.y;
		}

		/// <summary>
		/// The column's top lands ColumnGap below the rows, and its current scaled height is kept.
		/// </summary>
		private void PlaceColumn(Transform panel, RectTransform column, float bottom)
		{
			float top = bottom - ColumnGap * column.localScale.y;
			SetYRange(panel, column, top - column.rect.height * column.localScale.y, top);
		}

		/// <summary>
		/// The column is moved only if PlaceRows already recorded it; the background is refitted
		/// either way.
		/// </summary>
		private void PlaceBelowRows(Transform panel, DifficultyBarController bar)
		{
			RectTransform column = panel.Find(RightInfoBarPath) as RectTransform;
			RectTransform timer = panel.Find(TimerPanelPath) as RectTransform;
			if (column && timer && recorder.HasRect(column))
			{
				PlaceColumn(panel, column, RowsBottom(panel, timer));
			}
			if (panel.Find(BackgroundName) is RectTransform background)
			{
				FitBackground(panel, background, (RectTransform)bar.transform);
			}
		}

		/// <summary>
		/// Returns null when the timer is missing or inactive itself, so FitBackground falls back
		/// to padded bounds. Otherwise the range spans from RowsBottom up to a fixed scaled offset
		/// above the timer's middle.
		/// </summary>
		private Vector2? PanelYRange(Transform panel)
		{
			RectTransform timer = panel.Find(TimerPanelPath) as RectTransform;
			if (!timer || !timer.gameObject.activeSelf)
			{
				return null;
			}
			float middle = Middle(panel, timer);
			return new Vector2(RowsBottom(panel, timer), middle + 16.176472f * timer.localScale.y);
		}

		private float Middle(Transform panel, RectTransform rect)
		{
			Vector2 range = YRange(panel, rect);
			return (range.x + range.y) / 2f;
		}

		/// <summary>
		/// Returns the rect's bottom and top in the panel's local space.
		/// </summary>
		private Vector2 YRange(Transform panel, RectTransform rect)
		{
			rect.GetWorldCorners(corners);
			return new Vector2(panel.InverseTransformPoint(corners[0]).y, panel.InverseTransformPoint(corners[1]).y);
		}

		/// <summary>
		/// A non-positive y scale is skipped because the size change divides by it. A
		/// ContentSizeFitter-driven rect is only moved; others are first resized. For example,
		/// current 10..30 and target 0..40 at scale 1 add 20 to sizeDelta.y. The rect is then
		/// re-measured, since growth depends on the pivot, and shifted so its top hits the target.
		/// </summary>
		private void SetYRange(Transform panel, RectTransform rect, float bottom, float top)
		{
			if (!(rect.localScale.y <= 0f))
			{
				recorder.RecordRect(rect);
				Vector2 range = YRange(panel, rect);
				if (!rect.GetComponent<ContentSizeFitter>())
				{
					rect.sizeDelta += new Vector2(0f, (top - bottom - (range.y - range.x)) / rect.localScale.y);
					range = YRange(panel, rect);
				}
				rect.anchoredPosition += new Vector2(0f, top - range.y);
			}
		}

		/// <summary>
		/// Returns the rect's left and right edges in the panel's local space.
		/// </summary>
		private Vector2 XRange(Transform panel, RectTransform rect)
		{
			rect.GetWorldCorners(corners);
			return new Vector2(panel.InverseTransformPoint(corners[0]).x, panel.InverseTransformPoint(corners[2]).x);
		}

		/// <summary>
		/// Same approach as SetYRange, but it always resizes, then aligns the left edge.
		/// </summary>
		private void SetXRange(Transform panel, RectTransform rect, float left, float right)
		{
			if (!(rect.localScale.x <= 0f))
			{
				recorder.RecordRect(rect);
				Vector2 range = XRange(panel, rect);
				rect.sizeDelta += new Vector2((right - left - (range.y - range.x)) / rect.localScale.x, 0f);
				range = XRange(panel, rect);
				rect.anchoredPosition += new Vector2(left - range.x, 0f);
			}
		}

		/// <summary>
		/// The stock stage and level texts are disabled but passed to RunInfoText as sources. The
		/// replacement object is built only once per stage root, with the difficulty label on the
		/// top half and stage and level on the bottom half, both using the stage text's font.
		/// </summary>
		private void StyleRunText(Transform panel)
		{
			Transform stageAndLevel = panel.Find(StageAndLevelPath);
			TMP_Text stageText = Find<TMP_Text>(panel, StageTextPath);
			TMP_Text levelText = Find<TMP_Text>(panel, LevelTextPath);
			if (!stageAndLevel || !stageText || !levelText)
			{
				return;
			}
			recorder.Disable(stageText);
			recorder.Disable(levelText);
			if (!stageAndLevel.Find(RunTextName))
			{
				GameObject runTextObject = UiFactory.NewObject(RunTextName, stageAndLevel).gameObject;
				UiFactory.Stretch((RectTransform)runTextObject.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
				RunInfoText runInfoText = runTextObject.AddComponent<RunInfoText>();
				runInfoText.GameStage = stageText;
				runInfoText.GameLevel = levelText;
				runInfoText.Difficulty = AddLabel(runTextObject.transform, "Difficulty", new Vector2(0f, 0.5f), Vector2.one, stageText);
				runInfoText.Difficulty.fontSize = DifficultyFontSize;
				runInfoText.Difficulty.fontStyle = FontStyles.Bold;
				runInfoText.Difficulty.color = Palette.Accent;
				runInfoText.StageAndLevel = AddLabel(runTextObject.transform, "StageAndLevel", Vector2.zero, new Vector2(1f, 0.5f), stageText);
				runInfoText.StageAndLevel.fontSize = StageFontSize;
				runInfoText.StageAndLevel.fontStyle = FontStyles.Normal;
				runInfoText.StageAndLevel.color = Palette.HeaderText;
				recorder.Add(runTextObject);
			}
		}

		/// <summary>
		/// Copies the font and material from fontFrom, so callers must pass a non-null text. The
		/// label is right-aligned, unwrapped, allowed to overflow, and ignores raycasts.
		/// </summary>
		private static TMP_Text AddLabel(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax, TMP_Text fontFrom)
		{
			GameObject labelObject = UiFactory.NewObject(name, parent).gameObject;
			UiFactory.Stretch((RectTransform)labelObject.transform, anchorMin, anchorMax, Vector2.zero, Vector2.zero);
			TextMeshProUGUI label = labelObject.AddComponent<TextMeshProUGUI>();
			label.font = fontFrom.font;
			label.fontSharedMaterial = fontFrom.fontSharedMaterial;
			HudFontSwapper.StartInGameFont(label);
			label.alignment = TextAlignmentOptions.Right;
			label.enableWordWrapping = false;
			label.overflowMode = TextOverflowModes.Overflow;
			label.raycastTarget = false;
			return label;
		}

		/// <summary>
		/// The stock bar decorations are hidden. The viewport is faded out with a CanvasGroup
		/// rather than deactivated. The readout is added once. Creating the karma row also adds the
		/// styled entry, so each bar gets one entry. Resetting the flags makes the next Update
		/// re-apply visibility and layout whenever karma or artifacts are showing.
		/// </summary>
		private void StyleDifficultyBar(DifficultyBarController bar)
		{
			Transform barTransform = bar.transform;
			Disable<RawImage>(barTransform, BarGearPath);
			Disable<Image>(barTransform, ScrollViewPath);
			Disable<Image>(barTransform, ScrollBackdropPath);
			Disable<Image>(barTransform, MarkerBackdropPath);
			Disable<Image>(barTransform, MarkerPath);
			Transform viewport = barTransform.Find(ViewportPath);
			if (viewport && !viewport.GetComponent<CanvasGroup>())
			{
				CanvasGroup canvasGroup = viewport.gameObject.AddComponent<CanvasGroup>();
				canvasGroup.alpha = 0f;
				canvasGroup.interactable = false;
				canvasGroup.blocksRaycasts = false;
				recorder.Add(canvasGroup);
			}
			if (!barTransform.Find(ReadoutName))
			{
				AddReadout(bar);
			}
			if (!barTransform.Find(KarmaRow.RowName))
			{
				// The font source is the bar's first label, or null when it has none.
				TMP_Text font = ((bar.labels != null && bar.labels.Length != 0) ? bar.labels[0] : null);
				KarmaRow karmaRow = new KarmaRow((RectTransform)barTransform, font, BarRowHeight, KarmaRowSpace, RowInset, BarNameFontSize);
				recorder.Add(karmaRow.Root.gameObject);
				ArtifactRow artifactRow = AddArtifactRow(bar, font);
				styled.Add((bar.transform.parent, bar, karmaRow, artifactRow));
				karmaShown = false;
				artifactsShown = false;
			}
		}

		/// <summary>
		/// Returns null when the panel has no info column or no artifact panel under it. The row's
		/// root is recorded even when the row reports it is not alive, and in that case null is
		/// returned so no entry holds a dead row.
		/// </summary>
		private ArtifactRow AddArtifactRow(DifficultyBarController bar, TMP_Text fontFrom)
		{
			Transform column = (bar.transform.parent ? bar.transform.parent.Find(RightInfoBarPath) : null);
			ArtifactDisplayPanelController artifactPanel = (column ? column.GetComponentInChildren<ArtifactDisplayPanelController>(true) : null);
			if (!artifactPanel)
			{
				return null;
			}
			ArtifactRow artifactRow = new ArtifactRow((RectTransform)bar.transform, artifactPanel, fontFrom, RowInset, BarNameFontSize, recorder);
			recorder.Add(artifactRow.Root.gameObject);
			if (!artifactRow.Alive)
			{
				return null;
			}
			return artifactRow;
		}

		private Transform AddBackground(Transform panel)
		{
			GameObject backgroundObject = UiFactory.NewObject(BackgroundName, panel).gameObject;
			// First sibling so it renders behind the panel's other children.
			backgroundObject.transform.SetAsFirstSibling();
			Graphic image = backgroundObject.AddComponent<Image>();
			image.color = Palette.Panel;
			image.raycastTarget = false;
			recorder.Add(backgroundObject);
			return backgroundObject.transform;
		}

		/// <summary>
		/// Starts from the union of the bar and the active covered children. The x span is replaced
		/// by the column's span when a column exists, otherwise padded by PanelPadding. The y span
		/// is replaced by PanelYRange when available, otherwise padded. Centred anchors and pivot
		/// make localPosition the box centre and sizeDelta its full size.
		/// </summary>
		private void FitBackground(Transform panel, RectTransform background, RectTransform difficultyBar)
		{
			// Extreme starting values let the first corner set both bounds.
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 max = new Vector2(float.MinValue, float.MinValue);
			Cover(panel, difficultyBar, ref min, ref max);
			foreach (string name in CoveredPaths)
			{
				if (panel.Find(name) is RectTransform covered && covered.gameObject.activeSelf)
				{
					Cover(panel, covered, ref min, ref max);
				}
			}
			RectTransform column = panel.Find(RightInfoBarPath) as RectTransform;
			if (column)
			{
				Vector2 columnRange = XRange(panel, column);
				min.x = columnRange.x;
				max.x = columnRange.y;
			}
			else
			{
				min.x -= PanelPadding;
				max.x += PanelPadding;
			}
			Vector2? yRange = PanelYRange(panel);
			if (yRange.HasValue)
			{
				min.y = yRange.Value.x;
				max.y = yRange.Value.y;
			}
			else
			{
				min.y -= PanelPadding;
				max.y += PanelPadding;
			}
			background.anchorMin = (background.anchorMax = (background.pivot = new Vector2(0.5f, 0.5f)));
			background.localPosition = (min + max) / 2f;
			background.sizeDelta = max - min;
		}

		/// <summary>
		/// Widens min and max to include all four corners of rect, converted into the panel's local
		/// space.
		/// </summary>
		private void Cover(Transform panel, RectTransform rect, ref Vector2 min, ref Vector2 max)
		{
			rect.GetWorldCorners(corners);
			foreach (Vector3 corner in corners)
			{
				Vector2 point = panel.InverseTransformPoint(corner);
				min = Vector2.Min(min, point);
				max = Vector2.Max(max, point);
			}
		}

		/// <summary>
		/// The readout spans the bar, inset by RowInset on each side. The trough holds a fill that
		/// starts at zero width. The name label auto-sizes between NameMinFontSize and
		/// BarNameFontSize, and copies a font only if the bar has a label. DifficultyReadout gets
		/// the parts and sizes, and the whole tree is recorded as one object.
		/// </summary>
		private void AddReadout(DifficultyBarController bar)
		{
			GameObject readoutObject = UiFactory.NewObject(ReadoutName, bar.transform).gameObject;
			UiFactory.Stretch((RectTransform)readoutObject.transform, Vector2.zero, Vector2.one, new Vector2(RowInset, 0f), new Vector2(-RowInset, 0f));
			GameObject troughObject = UiFactory.NewObject("Trough", readoutObject.transform).gameObject;
			Graphic troughImage = troughObject.AddComponent<Image>();
			troughImage.color = Palette.Trough;
			troughImage.raycastTarget = false;
			GameObject fillObject = UiFactory.NewObject("Fill", troughObject.transform).gameObject;
			RectTransform fill = (RectTransform)fillObject.transform;
			// Anchors (0,0) to (0,1) give the fill zero width at the trough's left edge.
			UiFactory.Stretch(fill, Vector2.zero, new Vector2(0f, 1f), Vector2.zero, Vector2.zero);
			Graphic fillImage = fillObject.AddComponent<Image>();
			fillImage.color = Palette.Accent;
			fillImage.raycastTarget = false;
			GameObject nameObject = UiFactory.NewObject("Name", readoutObject.transform).gameObject;
			TextMeshProUGUI nameLabel = nameObject.AddComponent<TextMeshProUGUI>();
			TMP_Text fontFrom = ((bar.labels != null && bar.labels.Length != 0) ? bar.labels[0] : null);
			if (fontFrom)
			{
				nameLabel.font = fontFrom.font;
				nameLabel.fontSharedMaterial = fontFrom.fontSharedMaterial;
				HudFontSwapper.StartInGameFont(nameLabel);
			}
			HeaderStyle.Apply(nameLabel);
			nameLabel.fontSize = BarNameFontSize;
			nameLabel.alignment = TextAlignmentOptions.MidlineRight;
			nameLabel.enableWordWrapping = false;
			nameLabel.overflowMode = TextOverflowModes.Overflow;
			nameLabel.fontSizeMin = NameMinFontSize;
			nameLabel.fontSizeMax = BarNameFontSize;
			nameLabel.raycastTarget = false;
			DifficultyReadout difficultyReadout = readoutObject.AddComponent<DifficultyReadout>();
			difficultyReadout.Bar = bar;
			difficultyReadout.Trough = (RectTransform)troughObject.transform;
			difficultyReadout.Fill = fill;
			difficultyReadout.Label = nameLabel;
			difficultyReadout.BarHeight = BarHeight;
			difficultyReadout.NameGap = BarNameGap;
			difficultyReadout.MaxNameShare = MaxNameShare;
			recorder.Add(readoutObject);
		}

		private void Disable<T>(Transform parent, string path) where T : Behaviour
		{
			recorder.Disable(Find<T>(parent, path));
		}

		/// <summary>
		/// Returns null when the path doesn't resolve; otherwise whatever GetComponent finds on
		/// that child.
		/// </summary>
		private static T Find<T>(Transform parent, string path) where T : Component
		{
			Transform child = parent.Find(path);
			if (!child)
			{
				return null;
			}
			return child.GetComponent<T>();
		}

		/// <summary>
		/// Writes the recorded count, then each readout's name and progress as a whole percent,
		/// each run text, and each live artifact row's count, visibility and icon size; inactive
		/// objects are included.
		/// </summary>
		public void Describe(StringBuilder output)
		{
			output.AppendLine($"  restyled run info values: {recorder.Count}");
			Transform cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/UpperRightCluster");
			if (!cluster)
			{
				return;
			}
			foreach (DifficultyReadout difficultyReadout in cluster.GetComponentsInChildren<DifficultyReadout>(true))
			{
				output.AppendLine($"  difficulty readout: '{difficultyReadout.ShownName}' at {difficultyReadout.ShownProgress:P0}");
			}
			foreach (RunInfoText runInfoText in cluster.GetComponentsInChildren<RunInfoText>(true))
			{
				output.AppendLine("  run text: '" + runInfoText.ShownDifficulty + "', '" + (runInfoText.StageAndLevel ? runInfoText.StageAndLevel.text : "") + "'");
			}
			foreach (var entry in styled)
			{
				ArtifactRow artifactRow = entry.ArtifactRow;
				if (artifactRow != null && artifactRow.Alive)
				{
					output.AppendLine($"  artifacts row: {artifactRow.Count} shown={artifactRow.Root.gameObject.activeSelf} " + $"icons {artifactRow.IconSize:0.#} units");
				}
			}
		}
	}
}
