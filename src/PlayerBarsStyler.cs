using System.Text;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
	// The local player's corner of the HUD at the screen's lower left: the health bar and its
	// numbers, the level with its experience bar, and the buff icons.
	sealed class PlayerBarsStyler : IStyler
	{
		/// <summary>
		/// These paths are relative to BarRoots.
		/// </summary>
		const string HealthBarPath = "HealthbarRoot";
		const string SpriteNumbersPath = "HealthbarRoot/Managed_Sprite_HP";
		const string SlashPath = "HealthbarRoot/Slash";
		const string LevelClusterPath = "LevelDisplayCluster";
		const string LevelRootPath = "LevelDisplayCluster/LevelDisplayRoot";
		const string LevelPrefixPath = "LevelDisplayCluster/LevelDisplayRoot/PrefixText";
		const string ExpBarPath = "LevelDisplayCluster/ExpBarRoot";
		const string ExpTroughPath = "LevelDisplayCluster/ExpBarRoot/ShrunkenRoot";
		const string ExpFillPath = "LevelDisplayCluster/ExpBarRoot/ShrunkenRoot/FillPanel";
		const string BuffsPath = "LevelDisplayCluster/BuffDisplayRoot";

		/// <summary>
		/// Apply looks this name up to tell whether the readout is already there, so a second pass
		/// adds no duplicate.
		/// </summary>
		public const string ReadoutName = "SevenUIHealthReadout";

		const float Canvas = 1.0235415f;

		// The bars' heights and the gap between them, the text baseline over the health bar and
		// the height of the whole bars root.
		const float ExpHeight = 4.094166f;
		const float BarGap = 4.094166f;
		const float HealthHeight = 22.517912f;
		const float TextBaseline = 7.778915f;
		const float BarsHeight = 57.31832f;

		// The level number's track at the root's left edge.
		const float LevelWidth = 53.224155f;
		const float LevelGap = 12.282497f;

		// The level number's line midline above the root's bottom.
		const float LevelBaseline = 1.7400205f;

		// The level header's line midline above the root's bottom.
		const float LevelHeaderBaseline = 37.666325f;

		const float LevelFontSize = 34.800407f;
		const float LevelHeaderFontSize = 11.258956f;

		// The health numbers and the regen label beside them, in line boxes taller than the text.
		const float HealthFontSize = 18.423746f;
		const float RegenFontSize = 14.32958f;

		// The buffs row's gap above the root, and the height of each text line's box.
		const float BuffsGap = 24.564995f;
		const float LineBox = 60f;

		readonly Transform root;
		BuffRows buffRows;
		readonly StyleRecorder recorder = new StyleRecorder();

		public PlayerBarsStyler(Transform root)
		{
			this.root = root;
		}

		public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

		public void Apply()
		{
			// Without BarRoots, Apply changes nothing.
			var bars = root.Find("MainContainer/MainUIArea/SpringCanvas/BottomLeftCluster/BarRoots");
			if (!bars)
				return;

			StyleHealthBar(bars);
			StyleLevel(bars);
			StyleExpBar(bars);
			StyleBuffs(bars);
			// Placement runs after the styling steps.
			Place(bars);
		}

		public void Restore()
		{
			recorder.Restore();
			// Dropped so the next Apply builds new rows instead of reusing the old ones.
			buffRows = null;
		}

		public void Update()
		{
			// Rows whose display has gone are skipped until StyleBuffs builds new ones.
			if (buffRows != null && buffRows.Alive)
				buffRows.Update();
		}

		// The bar's trough goes flat and the bar takes the flat health styles. The sprite numbers
		// and the slash are hidden and the health shows as text in the mod's own colors instead.
		void StyleHealthBar(Transform bars)
		{
			var healthBar = Find<HealthBar>(bars, HealthBarPath);
			if (!healthBar)
				return;

			var trough = healthBar.GetComponent<Image>();
			if (trough)
			{
				// Recorded before Flatten, so a restore brings back the original look.
				recorder.Record(trough);
				UiFactory.Flatten(trough, Palette.Trough);
			}

			FlatHealthStyles.Apply(healthBar, recorder);

			var slash = bars.Find(SlashPath);
			if (healthBar.spriteAsNumberManager && slash)
			{
				// The bar stops drawing its numbers through the sprite manager; the manager is
				// handed back on restore, and the cached numbers are reset both ways so the bar
				// redraws them.
				var spriteNumbers = healthBar.spriteAsNumberManager;
				// Cleared before the cached numbers are reset, so the refresh that follows skips
				// the sprite manager.
				healthBar.spriteAsNumberManager = null;
				ForceNumberRefresh(healthBar);
				recorder.OnRestore(() =>
				{
					if (!healthBar)
						return;
					healthBar.spriteAsNumberManager = spriteNumbers;
					ForceNumberRefresh(healthBar);
				});
				recorder.SetActive(bars.Find(SpriteNumbersPath)?.gameObject, false);
			}

			if (!slash)
				return;

			recorder.SetActive(slash.gameObject, false);
			// Apply can run again while the readout from an earlier pass is still in place.
			if (!healthBar.transform.Find(ReadoutName))
				AddReadout(healthBar, slash.GetComponent<TMP_Text>());
		}

		// The bar caches the numbers it displays and skips a refresh that names the same ones.
		static void ForceNumberRefresh(HealthBar healthBar)
		{
			// All four cached values are set to -1, so the bar's next comparison sees a change and
			// rewrites its numbers.
			healthBar.displayStringCurrentHealth = -1;
			healthBar.displayStringFullHealth = -1;
			healthBar.oldHealth = -1;
			healthBar.oldFullHealth = -1;
		}

		// A line over the top of the health bar: the health numbers at its left and the
		// regeneration at its right, in the slash's font.
		void AddReadout(HealthBar healthBar, TMP_Text fontFrom)
		{
			var rect = UiFactory.NewObject(ReadoutName, healthBar.transform);
			var obj = rect.gameObject;
			rect.anchorMin = new Vector2(0f, 1f);
			rect.anchorMax = Vector2.one;
			rect.pivot = new Vector2(0.5f, 0.5f);
			// A line box taller than the text, pivoted at its middle, so anchoredPosition sets its
			// midline TextBaseline above the bar's top.
			rect.sizeDelta = new Vector2(0f, LineBox);
			rect.anchoredPosition = new Vector2(0f, TextBaseline);
			var readout = obj.AddComponent<PlayerHealthReadout>();
			readout.Bar = healthBar;
			readout.Health = AddLabel(obj.transform, "Health", TextAlignmentOptions.BaselineLeft, HealthFontSize, fontFrom);
			readout.Regen = AddLabel(obj.transform, "Regen", TextAlignmentOptions.BaselineRight, RegenFontSize, fontFrom);
			// Passed to the recorder, so Restore covers the readout along with the recorded
			// values.
			recorder.Add(obj);
		}

		static TMP_Text AddLabel(Transform parent, string name, TextAlignmentOptions alignment,
			float size, TMP_Text fontFrom)
		{
			var rect = UiFactory.NewObject(name, parent);
			var obj = rect.gameObject;
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.offsetMin = rect.offsetMax = Vector2.zero;
			var label = obj.AddComponent<TextMeshProUGUI>();
			if (fontFrom)
			{
				// Without the slash's text, the labels keep the default TextMesh Pro font.
				label.font = fontFrom.font;
				label.fontSharedMaterial = fontFrom.fontSharedMaterial;
				HudFontSwapper.StartInGameFont(label);
			}

			label.fontSize = size;
			label.alignment = alignment;
			// No wrapping and no clipping, so the numbers always stay on one line in full.
			label.enableWordWrapping = false;
			label.overflowMode = TextOverflowModes.Overflow;
			label.raycastTarget = false;
			return label;
		}

		// The level number in the accent color, and the header in the header style without its
		// trailing colon.
		void StyleLevel(Transform bars)
		{
			var levelRoot = bars.Find(LevelRootPath);
			var levelText = levelRoot ? levelRoot.GetComponent<LevelText>() : null;
			if (levelText && levelText.targetText)
			{
				recorder.Record(levelText.targetText);
				levelText.targetText.color = Palette.Accent;
				levelText.targetText.fontSize = LevelFontSize;
				levelText.targetText.alignment = TextAlignmentOptions.Baseline;
			}

			var header = Find<TMP_Text>(bars, LevelPrefixPath);
			if (!header)
				return;

			recorder.Record(header);
			// The text is recorded before the colon is removed, so a restore brings the colon
			// back.
			recorder.RecordText(header);
			HeaderStyle.Apply(header);
			header.fontSize = LevelHeaderFontSize;
			header.alignment = TextAlignmentOptions.Baseline;
			var prefix = header.text;
			// Both the ASCII and the full-width colon are removed. Only the one final character
			// goes.
			if (prefix.EndsWith(":") || prefix.EndsWith("："))
				header.text = prefix.Substring(0, prefix.Length - 1);
		}

		// The experience bar's own image goes, its trough turns flat and the fill is a flat
		// accent color.
		void StyleExpBar(Transform bars)
		{
			recorder.Disable(Find<Image>(bars, ExpBarPath));
			var trough = Find<Image>(bars, ExpTroughPath);
			if (trough)
			{
				recorder.Record(trough);
				// The trough is switched on explicitly, since it is needed as the backdrop once
				// the bar's own image is disabled.
				recorder.SetEnabled(trough, true);
				UiFactory.Flatten(trough, Palette.Trough);
			}

			var fill = Find<Image>(bars, ExpFillPath);
			if (fill)
			{
				recorder.Record(fill);
				fill.sprite = FlatSprite.White;
				fill.type = Image.Type.Simple;
				fill.color = Palette.Accent;
			}
		}

		void StyleBuffs(Transform bars)
		{
			var buffDisplay = Find<BuffDisplay>(bars, BuffsPath);
			// A further Apply reuses live rows and builds new ones only when there are none or the
			// old ones are gone.
			if (buffDisplay && (buffRows is null || !buffRows.Alive))
				buffRows = new BuffRows(buffDisplay, (RectTransform)bars, recorder);
		}

		// The bars root loses its vertical layout and takes a fixed height; the level number sits
		// at its left, the experience bar along its bottom and the health bar above it, both to
		// the right of the level number, and the buffs row above the root. The level number and
		// header are placed on fixed baselines across the root.
		void Place(Transform bars)
		{
			// Placed once; a restore clears the recorded rect before the next pass.
			var self = (RectTransform)bars;
			// An already recorded rect marks the bars as placed, so later passes do not record the
			// moved values as the originals.
			if (recorder.HasRect(self))
				return;

			recorder.Disable(bars.GetComponent<VerticalLayoutGroup>());
			recorder.RecordRect(self);
			// The root's height becomes BarsHeight, measured up from its bottom edge.
			self.offsetMax = new Vector2(self.offsetMax.x, self.offsetMin.y + BarsHeight);
			// healthWidth is LevelWidth plus LevelGap: 53.224155 + 12.282497 = 65.50665.
			const float healthWidth = LevelWidth + LevelGap;
			// healthBottom is the experience bar plus the gap above it: 4.094166 + 4.094166 =
			// 8.188332.
			const float healthBottom = ExpHeight + BarGap;
			// The cluster is stretched over the root, so its children anchor against the root's
			// rect.
			Anchor(bars.Find(LevelClusterPath), Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
			Anchor(bars.Find(LevelRootPath), Vector2.zero, new Vector2(0f, 1f), Vector2.zero,
				new Vector2(LevelWidth, 0f));
			Anchor(bars.Find(ExpBarPath), Vector2.zero, new Vector2(1f, 0f), new Vector2(healthWidth, 0f),
				new Vector2(0f, ExpHeight));
			Anchor(bars.Find(ExpTroughPath), Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
			Anchor(bars.Find(HealthBarPath), Vector2.zero, new Vector2(1f, 0f),
				new Vector2(healthWidth, healthBottom), new Vector2(0f, healthBottom + HealthHeight));
			// A zero-height line BuffsGap above the root's top edge.
			Anchor(bars.Find(BuffsPath), new Vector2(0f, 1f), Vector2.one,
				new Vector2(0f, BuffsGap), new Vector2(0f, BuffsGap));

			var levelRoot = bars.Find(LevelRootPath);
			var levelText = levelRoot ? levelRoot.GetComponent<LevelText>() : null;
			if (levelText && levelText.targetText)
				AnchorLine(levelText.targetText.transform, LevelBaseline);

			AnchorLine(bars.Find(LevelPrefixPath), LevelHeaderBaseline);
		}

		void Anchor(Transform transform, Vector2 anchorMin, Vector2 anchorMax,
			Vector2 offsetMin, Vector2 offsetMax)
		{
			// A missing or plain transform is left as it is.
			if (transform is not RectTransform rect)
				return;

			recorder.RecordRect(rect);
			rect.anchorMin = anchorMin;
			rect.anchorMax = anchorMax;
			rect.offsetMin = offsetMin;
			rect.offsetMax = offsetMax;
		}

		// A row across the root, its line box centered at a fixed height above the root's bottom.
		void AnchorLine(Transform transform, float baseline)
		{
			if (transform is not RectTransform rect)
				return;

			recorder.RecordRect(rect);
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = new Vector2(1f, 0f);
			rect.pivot = new Vector2(0.5f, 0.5f);
			rect.sizeDelta = new Vector2(0f, LineBox);
			rect.anchoredPosition = new Vector2(0f, baseline);
		}

		static T Find<T>(Transform parent, string path) where T : Component
		{
			var child = parent.Find(path);
			return child ? child.GetComponent<T>() : null;
		}

		public void Describe(StringBuilder output)
		{
			output.AppendLine($"  restyled player bar values: {recorder.Count}");
			var bars = root.Find("MainContainer/MainUIArea/SpringCanvas/BottomLeftCluster/BarRoots");
			var healthBar = bars ? Find<HealthBar>(bars, HealthBarPath) : null;
			if (!healthBar)
				return;

			var readout = healthBar.GetComponentInChildren<PlayerHealthReadout>(true);
			output.AppendLine(
				$"  health bar style={(healthBar._style ? healthBar._style.name : "none")}" +
				$" ally style={(healthBar._allyStyle ? healthBar._allyStyle.name : "none")} " +
				$"sprite digits={(bool)healthBar.spriteAsNumberManager} " +
				$"readout={(readout ? $"'{readout.Health.text}' '{readout.Regen.text}' low={readout.ShownLow}" : "none")}");
		}
	}
}
