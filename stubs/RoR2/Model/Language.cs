// Stand-in for the game's (Risk of Rain 2) Language: English strings by token, so SevenUI builds and runs without the game.
using System;
using System.Collections.Generic;

namespace RoR2
{
    public static partial class Language
    {
        // Filled with the interface strings below and every content token when the content is built.
        internal static readonly Dictionary<string, string> english = new Dictionary<string, string>();

        /// <summary>
        /// Always "en" here, unlike the game, where it names the language the player has selected.
        /// </summary>
        public static string currentLanguageName => "en";

        public static string GetString(string token)
        {
            Content.Ensure();
            return token != null && english.TryGetValue(token, out var text) ? text : token;
        }

        public static string GetStringFormatted(string token, params object[] args)
        {
            string text = GetString(token);
            try { return string.Format(text, args); }
            catch (FormatException) { return text; }
        }

        internal static readonly (string token, string text)[] Interface =
        {
            ("UNIDENTIFIED", "???"),
            ("HUD_LEVEL_PREFIX", "Lv:"),
            ("HUD_STAGE_PREFIX", "Stage"),
            ("RULE_HEADER_ARTIFACTS", "Artifacts"),
            ("RULE_HEADER_KARMA", "Karma"),
            ("PAUSE_PAUSED", "Paused"),
            ("PAUSE_RESUME", "Resume"),
            ("PAUSE_SETTINGS", "Settings"),
            ("PAUSE_QUIT_TO_MENU", "Quit to Menu"),
            ("PAUSE_QUIT_TO_DESKTOP", "Quit to Desktop"),
            ("QUIT_RUN_CONFIRM_DIALOG_HEADER", "Quit Run?"),
            ("QUIT_RUN_CONFIRM_DIALOG_BODY_HOST", "Are you sure you want to quit? The run will end for everyone."),
            ("USER_PROFILE_DELETE_HEADER", "Delete Profile?"),
            ("DIALOG_OPTION_YES", "Yes"),
            ("CANCEL", "Cancel"),
            ("EQUIPMENT_DISABLED_NAME", "Disabled"),
            ("DRONE_TIER_SUFFIX", "{0} T{1}"),
            ("DRONETECH_COMMAND", "Command: {0}"),
            ("ELITE_MODIFIER_FIRE", "Blazing {0}"),
            ("OBJECTIVE_FIND_TELEPORTER", "Find and activate the <style=cDeath>Teleporter <sprite name=\"TP\" tint=1></style>"),
            ("OBJECTIVE_CHARGE_TELEPORTER", "Charge the <style=cDeath>Teleporter <sprite name=\"TP\" tint=1></style> ({0}%)"),
            ("OBJECTIVE_CHARGE_TELEPORTER_OOB", "Enter the <style=cDeath>Teleporter zone!</style> ({0}%)"),
            ("OBJECTIVE_DEFEAT_BOSS", "Defeat the <style=cDeath>Boss</style>"),
            ("OBJECTIVE_ESCAPE", "Escape before the countdown ends!"),
            ("PICKUP_CONTEXT", "Pick up {0}"),
            ("PICKUP_PICKER_HEADER", "Choose an item"),
            ("DRONE_SCRAPPER_PICKER_HEADER", "Choose a drone to scrap"),
        };
    }
}
