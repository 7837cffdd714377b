/*
 * Binds each of the mod's settings to a BepInEx config file under a section, a key, a default and
 * the description players see beside it. Construction does all the binding at once, so every entry
 * exists, filled from the file or from its default, before anything reads it. The entries are then
 * read through their Value where the setting is used, so the current value is seen on each read.
 * For example, the player bars styler takes its Enabled from FlatPanels, and the health readout
 * checks ShowHealthRegen every frame.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace SevenUI
{
	/// <summary>
	/// Every field is readonly and assigned only in the constructor, so an instance keeps the same
	/// entry objects for its whole life, and a changed value shows up through the entry rather than
	/// by swapping fields.
	/// </summary>
	sealed class PluginConfig
	{
		public readonly ConfigEntry<bool> BarlowFont;
		public readonly ConfigEntry<bool> MonospaceDamageNumbers;
		public readonly ConfigEntry<bool> FlatPanels;
		public readonly ConfigEntry<bool> TightMargins;
		public readonly ConfigEntry<bool> ScoreboardBesideRunInfo;
		public readonly ConfigEntry<bool> EquipmentDeck;
		public readonly ConfigEntry<bool> RestyleItemPickers;
		public readonly ConfigEntry<bool> CompactAllyCards;
		public readonly ConfigEntry<bool> GroupAllyCards;
		public readonly ConfigEntry<bool> LevelHud;
		public readonly ConfigEntry<bool> ScoreboardDetailPanel;
		public readonly ConfigEntry<bool> ScoreboardTabs;
		public readonly ConfigEntry<bool> ScoreboardAllies;
		public readonly ConfigEntry<bool> RestylePauseMenu;
		public readonly ConfigEntry<bool> RestyleTooltips;
		public readonly ConfigEntry<bool> TimerHundredths;
		public readonly ConfigEntry<bool> ShowHealthRegen;
		public readonly ConfigEntry<bool> DebugLogging;
		public readonly ConfigEntry<KeyboardShortcut> DumpKey;

		/// <summary>
		/// Bind looks the entry up by its section and key. Renaming either one makes the file treat
		/// it as a new entry that starts from the default given here, and the old value is left
		/// unused.
		/// </summary>
		public PluginConfig(ConfigFile config)
		{
			BarlowFont = config.Bind("Text", "BarlowFont", true,
				"Draw HUD text in Barlow instead of the game's font. Languages the game draws in Noto Sans keep it.");
			MonospaceDamageNumbers = config.Bind("Text", "MonospaceDamageNumbers", true,
				"Draw the floating damage numbers in JetBrains Mono, a monospace font, instead of the game's pixel digits.");
			// Many of the "Panels" descriptions say their setting works only with FlatPanels on.
			// The shown code ties only the player bars to it: PlayerBarsStyler.Enabled returns
			// FlatPanels.Value each time it is read.
			FlatPanels = config.Bind("Panels", "FlatPanels", true,
				"Draw the HUD flat: facing the screen squarely instead of leaning in, with flat translucent panels, flat bars and slots, and the health numbers as text. Off brings back the game's look.");
			TightMargins = config.Bind("Panels", "TightMargins", true,
				"Draw the HUD's corners near the screen's edges, as on SevenUI's design: 2.6% of the screen's height in (2.2% at the top), and the ally cards 2.6% in and 28% down. Off keeps the game's margins, 5% of the screen. Only with FlatPanels on.");
			ScoreboardBesideRunInfo = config.Bind("Panels", "ScoreboardBesideRunInfo", true,
				"Place the scoreboard as on SevenUI's design: near the top of the screen, centered between its left edge and the run info. Off centers it on the screen, where the game puts it. Only with FlatPanels on.");
			EquipmentDeck = config.Bind("Panels", "EquipmentDeck", true,
				"Show the next equipment as a deck of icons above the equipment slot with a Functional Coupler. Off shows no deck, only the slot. Only with FlatPanels on.");
			RestyleItemPickers = config.Bind("Panels", "RestyleItemPickers", true,
				"Restyle the panels where you pick an item, such as Command and Void Potentials. Off keeps the game's look for them. Only with FlatPanels on.");
			CompactAllyCards = config.Bind("Panels", "CompactAllyCards", true,
				"Shrink the ally cards to compact rows and fold the ones that don't fit into \"+N more\" above the chat. Off keeps the cards at full size and never folds them. Only with FlatPanels on.");
			GroupAllyCards = config.Bind("Panels", "GroupAllyCards", true,
				"Group allies of one kind into a single card with a count and a health segment each. Off shows one card per ally, as the game has it, with its own name and health bar. Only with FlatPanels on.");
			LevelHud = config.Bind("Panels", "LevelHud", true,
				"Levels the HUD's leaning corners so they face the screen squarely. Off keeps the game's inward lean, with everything else flat. Only with FlatPanels on.");
			ScoreboardDetailPanel = config.Bind("Panels", "ScoreboardDetailPanel", true,
				"Describes the item, equipment or key item you point at in the scoreboard in a panel docked at the board's right, which widens the board. Off shows the game's tooltip over the pointed-at item instead. Only with FlatPanels on.");
			ScoreboardTabs = config.Bind("Panels", "ScoreboardTabs", true,
				"Collapses the scoreboard's rows to tabs when the items would not fit at a readable size. Off keeps every row and shrinks the items to fit. Only with FlatPanels on.");
			ScoreboardAllies = config.Bind("Panels", "ScoreboardAllies", true,
				"Shows each player's drones and other allies on the scoreboard: a summary under the player's name, which opens their allies in a panel under the board when clicked. Off shows none. Only with FlatPanels on.");
			RestylePauseMenu = config.Bind("Panels", "RestylePauseMenu", true,
				"Restyle the pause menu with a title, the run's line and outlined buttons. Off keeps the game's look for it. Only with FlatPanels on.");
			RestyleTooltips = config.Bind("Panels", "RestyleTooltips", true,
				"Restyle the tooltips of items, equipment and skills in the HUD. Off keeps the game's look for them. Only with FlatPanels on.");
			// TimerHundredths and DebugLogging are the only switches here that default to off.
			// Every other bool entry defaults to on.
			TimerHundredths = config.Bind("Panels", "TimerHundredths", false,
				"On shows the run timer's hundredths of a second, which the restyled run info removes. Only with FlatPanels on.");
			// The health readout reads this entry each frame. Turning it off clears the regen text
			// once and resets the cached figure to int.MinValue. Turning it back on then always
			// differs from that cache, so the text is redrawn at once.
			ShowHealthRegen = config.Bind("Panels", "ShowHealthRegen", true,
				"Off hides the health regeneration text, such as +12.4/s, beside the health numbers. The game's HUD has no such text. Only with FlatPanels on.");
			DebugLogging = config.Bind("Debug", "DebugLogging", false,
				"Log extra detail, and enable the dump key.");
			// KeyboardShortcut(KeyCode.F8) is a single key with no modifiers. Its description ties
			// the key to DebugLogging, but no check of that is in this class.
			DumpKey = config.Bind("Debug", "DumpKey", new KeyboardShortcut(KeyCode.F8),
				"With DebugLogging on, press to log each HUD's fonts and what the mod restyled.");
		}
	}
}
