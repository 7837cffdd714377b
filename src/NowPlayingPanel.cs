using System.Collections.Generic;
using System.Text;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// A card at the foot of the right info bar naming the track Music Display reads out, in place
    /// of the strip MusicDisplayStyler hides. It shows only while a track is playing.
    /// </summary>
    internal sealed class NowPlayingPanel : IStyler
    {
        /// <summary>
        /// RightInfoBarStyler skips a child of this name, so the card keeps its own look.
        /// </summary>
        public const string PanelName = "SevenUINowPlayingPanel";
        private const string RightInfoBarName = "RightInfoBar";
        private const string Caption = "Now playing";

        private const float Canvas = 0.64705884f;
        private const float NameFontSize = 14f * Canvas;
        private const float AuthorFontSize = 12f * Canvas;
        private const float Top = 8f * Canvas;
        private const float LineGap = 2f * Canvas;
        private const float Bottom = 10f * Canvas;

        private readonly Transform root;
        private readonly NowPlaying track;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private readonly List<Transform> scratch = new List<Transform>();
        private readonly List<Card> cards = new List<Card>();

        public NowPlayingPanel(Transform root, NowPlaying track)
        {
            this.root = root;
            this.track = track;
        }

        /// <summary>
        /// As MusicDisplayStyler's: with Music Display loaded, and only over the flat panels.
        /// </summary>
        public bool Enabled => Chainloader.PluginInfos.ContainsKey(MusicDisplayStyler.PluginGuid) && SevenUIPlugin.Settings.FlatPanels.Value;

        public void Apply()
        {
            var cluster = root.Find("MainContainer/MainUIArea/SpringCanvas/UpperRightCluster");
            if (!cluster)
            {
                return;
            }

            cluster.GetComponentsInChildren(true, scratch);
            foreach (var bar in scratch)
            {
                // A bar that already holds the card keeps it.
                if (bar.name != RightInfoBarName || bar.Find(PanelName))
                {
                    continue;
                }
                // The card's texts take the bar's font, so the font swap treats them as the game's.
                var like = bar.GetComponentInChildren<TMP_Text>(true);
                if (like)
                {
                    cards.Add(Build(bar, like));
                }
            }
            scratch.Clear();
        }

        private Card Build(Transform bar, TMP_Text like)
        {
            var panel = UiFactory.NewImage(PanelName, bar, Palette.Panel);
            panel.sprite = FlatSprite.White;
            recorder.Add(panel.gameObject);
            var card = new Card { Root = panel.gameObject, Height = panel.gameObject.AddComponent<LayoutElement>() };

            var strip = UiFactory.NewImage("Header", panel.transform, Palette.HeaderStrip);
            UiFactory.Stretch(strip.rectTransform, new Vector2(0f, 1f), Vector2.one,
                new Vector2(0f, -RightInfoBarStyler.HeaderHeight), Vector2.zero);
            var caption = UiFactory.NewText("Caption", strip.transform, like, RightInfoBarStyler.HeaderFontSize, Palette.HeaderText);
            UiFactory.Stretch(caption.rectTransform);
            HeaderStyle.Apply(caption);
            caption.fontSize = RightInfoBarStyler.HeaderFontSize;
            caption.alignment = TextAlignmentOptions.BottomLeft;
            caption.margin = new Vector4(RightInfoBarStyler.HeaderInset, 0f, RightInfoBarStyler.HeaderInset, 0f);
            UiFactory.KeepOnOneLine(caption);
            caption.text = Caption;

            card.Name = Line("Name", panel.transform, like, NameFontSize, Palette.Text);
            card.Name.fontStyle = FontStyles.Bold;
            card.Author = Line("Author", panel.transform, like, AuthorFontSize, Palette.HeaderText);
            // Hidden until Update has a track to show.
            card.Root.SetActive(false);
            return card;
        }

        private static TMP_Text Line(string name, Transform panel, TMP_Text like, float size, Color color)
        {
            var text = UiFactory.NewText(name, panel, like, size, color);
            text.alignment = TextAlignmentOptions.TopLeft;
            text.enableWordWrapping = false;
            // A long title ends in an ellipsis instead of running out of the card.
            text.overflowMode = TextOverflowModes.Ellipsis;
            return text;
        }

        public void Restore()
        {
            recorder.Restore();
            cards.Clear();
        }

        public void Update()
        {
            cards.RemoveAll(card => !card.Root || !card.Name || !card.Author);
            foreach (var card in cards)
            {
                if (card.Root.activeSelf != track.Present)
                {
                    card.Root.SetActive(track.Present);
                }
                // A font swap changes the line heights, so it lays the card out again too.
                if (!track.Present || (card.Name.text == track.Name && card.Author.text == track.Author
                    && card.Name.font == card.ShownFont))
                {
                    continue;
                }
                card.Name.text = track.Name;
                card.Author.text = track.Author;
                card.ShownFont = card.Name.font;
                Layout(card);
            }
        }

        /// <summary>
        /// The lines stack under the header, each as tall as its text, and the card's height in the
        /// bar's layout is their sum. An empty author takes no line.
        /// </summary>
        private static void Layout(Card card)
        {
            var y = RightInfoBarStyler.HeaderHeight + Top;
            y = Place(card.Name, y);
            if (card.Author.text.Length > 0)
            {
                y = Place(card.Author, y + LineGap);
            }
            card.Author.gameObject.SetActive(card.Author.text.Length > 0);
            card.Height.minHeight = card.Height.preferredHeight = y + Bottom;
        }

        private static float Place(TMP_Text text, float top)
        {
            var height = text.GetPreferredValues("A").y;
            UiFactory.Stretch(text.rectTransform, new Vector2(0f, 1f), Vector2.one,
                new Vector2(RightInfoBarStyler.HeaderInset, -top - height), new Vector2(-RightInfoBarStyler.HeaderInset, -top));
            return top + height;
        }

        public void Describe(StringBuilder output)
        {
            output.AppendLine($"  now playing panels: {cards.Count}, shown {track.Present}: '{track.Name}' by '{track.Author}'");
        }

        private sealed class Card
        {
            public GameObject Root;
            public LayoutElement Height;
            public TMP_Text Name;
            public TMP_Text Author;
            public TMP_FontAsset ShownFont;
        }
    }
}
