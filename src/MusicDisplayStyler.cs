using System.Text;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// Keeps Music Display's track strip off the HUD when our panels are drawing, and reads the track it
    /// names.
    /// </summary>
    internal sealed class MusicDisplayStyler : IStyler
    {
        public const string PluginGuid = "com.DestroyedClone.MusicDisplay";

        /// <summary>Its strip, under the achievement panel's canvas.</summary>
        public const string TextName = "MusicNameDisplay";

        private readonly NowPlaying nowPlaying;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private TMP_Text text;

        public MusicDisplayStyler(NowPlaying nowPlaying)
        {
            this.nowPlaying = nowPlaying;
        }

        /// <summary>
        /// Only while that plugin is loaded.
        /// </summary>
        public bool Enabled => Chainloader.PluginInfos.ContainsKey(PluginGuid) && SevenUIPlugin.Settings.FlatPanels.Value;

        /// <summary>Nothing to change up front: the text is off once it exists, and <see cref="Update"/> finds it then.</summary>
        public void Apply()
        {
        }

        public void Restore()
        {
            recorder.Restore();
            // Dropped so the next Update looks it up again, and the last track is not shown after
            // restoring.
            text = null;
            nowPlaying.Clear();
        }

        public void Update()
        {
            // Unity's null check also catches a text whose object was destroyed.
            if (!text)
            {
                text = Find();
                if (!text)
                {
                    // Gone along with whatever was showing it.
                    nowPlaying.Clear();
                    return;
                }
            }

            // Disabling only stops it drawing; its text is still read below.
            recorder.Disable(text);
            nowPlaying.Read(text.text);
        }

        /// <summary>
        /// Its text, on the first local user's achievement canvas or else on the main canvas.
        /// </summary>
        internal static TMP_Text Find()
        {
            var user = LocalUserManager.GetFirstLocalUser();
            var userCanvas = user is null ? null : AchievementNotificationPanel.GetUserCanvas(user);
            var transform = userCanvas ? userCanvas.transform.Find(TextName) : null;
            if (!transform)
            {
                // Used only when no user canvas holds the text.
                var main = RoR2Application.instance ? RoR2Application.instance.mainCanvas : null;
                transform = main ? main.transform.Find(TextName) : null;
            }

            // Null when neither canvas has it.
            return transform ? transform.GetComponent<TMP_Text>() : null;
        }

        public void Describe(StringBuilder output)
        {
            output.AppendLine($"  music display: text {(text ? text.name : "not found")}, " +
                $"track '{nowPlaying.Name}' by '{nowPlaying.Author}'");
        }
    }
}
