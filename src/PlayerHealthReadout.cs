using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace SevenUI
{
	// The text readout for the player's health bar: current health in bold and the maximum in
	// the header grey, tinted while health is low, and the health regeneration per second with
	// one decimal, green when gaining and red when draining, unless the setting hides it. It also
	// keeps the bar's styles switched between their normal and low-health flat versions.
	sealed class PlayerHealthReadout : MonoBehaviour
	{
		public HealthBar Bar;
		public TMP_Text Health;
		public TMP_Text Regen;
		string secondaryColor;

		// One decimal, always signed.
		const string RegenFormat = "+0.0;-0.0;+0.0";
		const string RegenSuffix = "/s";

		/// <summary>
		/// Regen is kept in tenths as a whole number, so the text changes only when the shown
		/// decimal does. For example, 12.44 per second gives 124, shown as "+12.4/s".
		/// </summary>
		const float RegenSteps = 10f;

		public bool ShownLow => shownLow;

		void Awake()
		{
			secondaryColor = "#" + ColorUtility.ToHtmlStringRGB(Palette.HeaderText);
		}

		/// <summary>
		/// These start values are never shown, so the first frame with a source writes every field.
		/// </summary>
		long shownCurrent = -1;
		long shownFull = -1;
		int shownRegen = int.MinValue;
		bool shownLow;
		bool shownEmpty;
		bool regenHidden;
		HealthBarStyle normal, low, normalAlly, lowAlly;

		void Update()
		{
			if (!Bar)
				return;

			var source = Bar.source;
			if (!source)
			{
				// The text is cleared once when the source is lost, not on every frame without
				// one.
				if (!shownEmpty)
				{
					shownEmpty = true;
					Health.text = "";
					Regen.text = "";
					shownCurrent = shownFull = -1;
					shownRegen = int.MinValue;
				}

				return;
			}

			shownEmpty = false;

			// A dead source never counts as low.
			var isLow = source.alive && source.isHealthLow;
			// Rounded up, so a fraction of health left shows as 1, not 0. For example, 0.3 shows
			// as 1.
			var current = (long)Mathf.Ceil(source.combinedHealth);
			var full = (long)Mathf.Ceil(source.fullHealth);
			if (current != shownCurrent || full != shownFull || isLow != shownLow)
			{
				shownCurrent = current;
				shownFull = full;
				shownLow = isLow;
				Health.text = $"<b>{current:N0}</b> <color={secondaryColor}>/ {full:N0}</color>";
				Health.color = isLow ? Palette.LowHealthText : Palette.Text;
			}

			if (!SevenUIPlugin.Settings.ShowHealthRegen.Value)
			{
				if (!regenHidden)
				{
					regenHidden = true;
					Regen.text = "";
					// Reset so that when regen is shown again, the current value is written even
					// if it has not changed.
					shownRegen = int.MinValue;
				}
			}
			else
			{
				regenHidden = false;
				var body = source.body;
				var regen = body ? Mathf.RoundToInt(body.regen * RegenSteps) : 0;
				if (regen != shownRegen)
				{
					shownRegen = regen;
					Regen.text = (regen / RegenSteps).ToString(RegenFormat) + RegenSuffix;
					Regen.color = regen < 0 ? Palette.LowHealth : Palette.Regen;
				}
			}

			// This runs every frame, because the bar's style can be swapped for one that is
			// neither of the pair.
			KeepStyle(ref Bar._style, ref normal, ref low, isLow);
			KeepStyle(ref Bar._allyStyle, ref normalAlly, ref lowAlly, isLow);
		}

		// A style that is neither of the pair becomes the new normal one with its low-health
		// version beside it; the bar then gets whichever of the pair fits its health.
		static void KeepStyle(ref HealthBarStyle style, ref HealthBarStyle normalStyle,
			ref HealthBarStyle lowStyle, bool isLow)
		{
			if (!style)
				return;

			// A style outside the pair is treated as new: it becomes the normal style and gets its
			// own low-health version.
			if (style != normalStyle && style != lowStyle)
			{
				normalStyle = style;
				lowStyle = FlatHealthStyles.LowHealth(style);
			}

			var wanted = isLow ? lowStyle : normalStyle;
			if (style != wanted)
				style = wanted;
		}
	}
}
