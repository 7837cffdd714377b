// Stand-in for the Music Display mod, so SevenUI's path for it runs without the mod: the playing track as "title\nauthor"
// in a text named MusicNameDisplay on the first local user's canvas.
using BepInEx;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace MusicDisplay;

[BepInPlugin("com.DestroyedClone.MusicDisplay", "MusicDisplay", "1.2.0")]
public class MusicDisplayPlugin : BaseUnityPlugin
{
    private static string track = "";
    private TextMeshProUGUI text;

    static MusicDisplayPlugin() => Host.Resetting += Stop;

    /// <summary>The host's part: a track starts playing.</summary>
    public static void Play(string title, string author) => track = title + "\n" + author;

    /// <summary>The host's part: nothing plays any more.</summary>
    public static void Stop() => track = "";

    private void Update()
    {
        if (!text)
        {
            var user = LocalUserManager.GetFirstLocalUser();
            var canvas = user == null ? null : AchievementNotificationPanel.GetUserCanvas(user);
            if (!canvas && RoR2Application.instance) canvas = RoR2Application.instance.mainCanvas;
            if (!canvas) return;
            var node = new GameObject("MusicNameDisplay", typeof(RectTransform));
            node.transform.SetParent(canvas.transform, false);
            var rect = (RectTransform)node.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
            rect.sizeDelta = new Vector2(600f, 60f);
            rect.anchoredPosition = new Vector2(0f, -40f);
            text = node.AddComponent<TextMeshProUGUI>();
            text.fontSize = 20f;
            text.alignment = TextAlignmentOptions.Center;
        }
        if (text.text != track) text.text = track;
    }
}
