/*
 * Restyles the game's pause screen on the frame a new PauseScreenController appears. It hides the
 * panel images, flattens each HGButton in the options panel into a plain face with pixel outlines,
 * and adds a caption and a run line above the buttons. Update runs every frame: it notices a new
 * screen, lays the buttons out again whenever the number of active ones changes, applies hover and
 * interactable state, and rebuilds the run line only when its source texts change. Every change is
 * routed through a StyleRecorder so that Restore can undo it, and ForgetMenu clears the cached
 * references between screens.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using RoR2.UI.SkinControllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    // Pause menu presentation: plain paused caption, shared run line,
    // and the interactive buttons presented as plainly as the rest of the surface.
    internal sealed class PauseScreenStyler : IStyler
    {
        /// <summary>
        /// Update treats a child with this name under the options panel as proof that the screen is
        /// already styled, and leaves it alone.
        /// </summary>
        public const string TitleName = "SevenUIPauseTitle";
        public const string RunLineName = "SevenUIPauseRun";
        /// <summary>
        /// This must be the exact child name under mainPanel. If the child is missing, Style
        /// returns before setting styled, and the retry guard in Update decides when to try again.
        /// </summary>
        public const string OptionsName = "OptionsPanel (JUICED)";

        private const string LabelName = "ButtonText";
        private const string BaseOutlineName = "BaseOutline";
        private const string HoverOutlineName = "HoverOutline";
        /// <summary>
        /// Looked up relative to the grandparent of the HUD's RunInfoText, not from the HUD root.
        /// </summary>
        private const string TimerPath = "TimerPanel/TimerText";

        /// <summary>
        /// Goes only between run-line parts that are present, never at either end.
        /// </summary>
        private const string Separator = "   ";

        private const float TitleSize = 84f;
        private const float TitleTracking = 4f;
        private const float RunLineGap = 10f;
        private const float RunLineSize = 20f;
        private const float ButtonsGap = 44f;
        /// <summary>
        /// Primary buttons use this width. The title and run line get twice this width, and all
        /// quit buttons share it as one row.
        /// </summary>
        public const float ButtonWidth = 360f;
        private const float ButtonHeight = 50f;
        private const float ButtonGap = 10f;
        private const float ButtonTextSize = 21f;
        private const float QuitsGap = 18f;
        private const float QuitHeight = 42f;
        private const float QuitTextSize = 17f;
        private const float OutlineEdge = 1f;
        private const float UnavailableAlpha = 0.4f;

        /// <summary>
        /// A button whose LanguageTextMeshController token is in this list goes into the smaller
        /// quit row below the primary buttons.
        /// </summary>
        public static readonly string[] QuitTokens = { "PAUSE_QUIT_TO_MENU", "PAUSE_QUIT_TO_DESKTOP" };

        /// <summary>
        /// Captured in Style before the images are disabled, and null when the panel has no Image.
        /// These are static, so they outlive a single styler and are only used for logging and
        /// Describe.
        /// </summary>
        internal static bool? OriginalMainPanelEnabled { get; private set; }
        internal static bool? OriginalOptionsEnabled { get; private set; }

        private readonly HUD hud;
        private readonly Transform hudRoot;
        private readonly List<Entry> buttons = new();

        /// <summary>
        /// Replaced by a fresh recorder after Restore and when the screen changes, so the undo
        /// actions of one screen never mix with those of another.
        /// </summary>
        private StyleRecorder recorder = new();
        private PauseScreenController styled;
        private HudFontSwapper fonts;
        private RectTransform options;
        private TMP_Text title;
        private TMP_Text runLine;
        private RunInfoText run;
        private TMP_Text timer;
        private string shownRun;
        /// <summary>
        /// These hold the inputs that shownRun was last built from; UpdateRunLine compares them
        /// ordinally to decide whether to rebuild.
        /// </summary>
        private string builtTime;
        private string builtStage;
        private string builtDifficulty;
        private bool builtRun;
        /// <summary>
        /// CountActive never returns a negative number, so -1 forces Layout on the first Update
        /// after styling.
        /// </summary>
        private int shownActive = -1;
        /// <summary>
        /// Together with attemptedCount, this remembers the last screen tried and its hierarchy
        /// size, so a screen that can't be styled is not retried every frame.
        /// </summary>
        private PauseScreenController attempted;
        private int attemptedCount;

        public PauseScreenStyler(HUD hud, Transform hudRoot)
        {
            this.hud = hud;
            this.hudRoot = hudRoot;
        }

        /// <summary>
        /// This uses Unity's bool conversion, so it reads false once the styled screen has been
        /// destroyed.
        /// </summary>
        public bool Styled => styled;
        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value && SevenUIPlugin.Settings.RestylePauseMenu.Value;

        /// <summary>
        /// Does no work; all styling starts from Update once a pause screen exists.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Undoes the recorded changes and fonts, then starts a new recorder. Clearing attempted
        /// stops the retry guard from blocking a later restyle of the same screen.
        /// </summary>
        public void Restore()
        {
            recorder.Restore();
            RestoreFonts();
            recorder = new StyleRecorder();
            ForgetMenu();
            attempted = null;
        }

        /// <summary>
        /// With BarlowFont still on, this only switches the button labels back to the language
        /// default font and skips fonts.Restore. With BarlowFont off, the swapper undoes its own
        /// changes.
        /// </summary>
        private void RestoreFonts()
        {
            if (fonts == null)
            {
                return;
            }

            if (SevenUIPlugin.Settings.BarlowFont.Value)
            {
                foreach (Entry entry in buttons)
                {
                    if (entry.Label is HGTextMeshProUGUI text && text)
                    {
                        text.useLanguageDefaultFont = true;
                    }
                }

                return;
            }

            fonts.Restore();
        }

        /// <summary>
        /// Leaves attempted and attemptedCount in place, so the failed-attempt guard lasts across
        /// screens.
        /// </summary>
        private void ForgetMenu()
        {
            fonts = null;
            buttons.Clear();
            styled = null;
            options = null;
            title = null;
            runLine = null;
            run = null;
            timer = null;
            shownRun = null;
            builtTime = null;
            builtStage = null;
            builtDifficulty = null;
            builtRun = false;
            shownActive = -1;
        }

        public void Update()
        {
            bool barlow = SevenUIPlugin.Settings.BarlowFont.Value;
            // Only the first listed controller is styled; any others are ignored.
            PauseScreenController menu = PauseScreenController.instancesList.Count > 0
                ? PauseScreenController.instancesList[0]
                : null;
            if (menu != styled)
            {
                if (menu && menu.mainPanel)
                {
                    // a screen that fails to style retries only when the source UI
                    // changes underneath it, not once a frame
                    int count = menu.mainPanel.hierarchyCount;
                    // For example, a screen with hierarchyCount 12 that has no options panel fails
                    // once. Later frames at 12 return here, and once a child is added and the
                    // count reaches 13, styling is tried again.
                    if (menu == attempted && count == attemptedCount)
                    {
                        return;
                    }

                    attempted = menu;
                    attemptedCount = count;
                }
                else
                {
                    attempted = null;
                }

                // The previous screen's recorder is replaced, not restored, so its changes are not
                // undone here. A destroyed screen reads false, so the reference itself is checked.
                if ((object)styled != null)
                {
                    recorder = new StyleRecorder();
                }

                // Runs even when no menu is open, so closing the pause screen clears styled and
                // Update stops at the check below.
                ForgetMenu();
                if (menu && menu.mainPanel && !menu.mainPanel.Find(OptionsName + "/" + TitleName))
                {
                    Style(menu, barlow);
                }
            }

            if (!styled || !options)
            {
                return;
            }

            // Hiding or showing a button changes the count, and the visible ones are then repacked
            // with no gaps.
            int active = CountActive();
            if (active != shownActive)
            {
                shownActive = active;
                Layout();
            }

            foreach (Entry entry in buttons)
            {
                UpdateButton(entry);
            }

            UpdateRunLine();
        }

        /// <summary>
        /// The options panel is found before styled is set, so a screen without one stays unstyled.
        /// The original image states are read before DisableImage changes them.
        /// </summary>
        private void Style(PauseScreenController menu, bool barlowFont)
        {
            options = menu.mainPanel.Find(OptionsName) as RectTransform;
            if (!options)
            {
                return;
            }

            styled = menu;
            Image mainImage = menu.mainPanel.GetComponent<Image>();
            Image optionsImage = options.GetComponent<Image>();
            OriginalMainPanelEnabled = mainImage ? mainImage.enabled : null;
            OriginalOptionsEnabled = optionsImage ? optionsImage.enabled : null;
            if (SevenUIPlugin.Settings.DebugLogging.Value)
            {
                SevenUIPlugin.Log.LogInfo("Pause menu styled; original image enabled: mainPanel=" +
                    (OriginalMainPanelEnabled?.ToString() ?? "none") + ", options=" +
                    (OriginalOptionsEnabled?.ToString() ?? "none"));
            }

            DisableImage(menu.mainPanel);
            DisableImage(options);

            // The layout group is turned off so it does not override the positions that Layout
            // sets by hand.
            VerticalLayoutGroup group = options.GetComponent<VerticalLayoutGroup>();
            recorder.Disable(group);

            TMP_Text labelFont = null;
            foreach (Transform child in options)
            {
                HGButton button = child.GetComponent<HGButton>();
                if (!button)
                {
                    continue;
                }

                Entry entry = StyleButton(button);
                buttons.Add(entry);
                // The first label found supplies the font for the title and run line; if there are
                // no labels, those texts keep the TextMeshPro default.
                labelFont = labelFont ? labelFont : entry.Label;
            }

            title = AddText(TitleName, labelFont, TitleSize, Palette.Text);
            title.gameObject.AddComponent<CondensedText>();
            title.fontStyle = FontStyles.UpperCase;
            title.characterSpacing = TitleTracking;
            title.text = Language.GetString("PAUSE_PAUSED");

            runLine = AddText(RunLineName, labelFont, RunLineSize, Palette.HeaderText);
            runLine.richText = true;
            // These locals keep the exact texts added here for the restore callback, because
            // ForgetMenu later sets the fields to null.
            TMP_Text addedTitle = title;
            TMP_Text addedRunLine = runLine;
            // Detaching also removes the texts from under the options panel, so the TitleName
            // check in Update no longer finds them after a restore.
            recorder.OnRestore(() =>
            {
                Detach(addedTitle);
                Detach(addedRunLine);
            });
            run = hudRoot ? hudRoot.GetComponentInChildren<RunInfoText>() : null;
            Transform runPanel = run && run.transform.parent ? run.transform.parent.parent : null;
            Transform timerObject = runPanel ? runPanel.Find(TimerPath) : null;
            timer = timerObject ? timerObject.GetComponent<TMP_Text>() : null;

            // fonts stays null without Barlow, and RestoreFonts then returns at once.
            if (barlowFont)
            {
                fonts = new HudFontSwapper(hud, menu.transform);
                fonts.Apply();
            }
        }

        private Entry StyleButton(HGButton button)
        {
            Entry entry = new() { Button = button };
            LanguageTextMeshController token = button.GetComponent<LanguageTextMeshController>();
            entry.Quit = token && System.Array.IndexOf(QuitTokens, token.token) >= 0;

            // the skin controller repaints colours every frame, so it is turned off
            // with the rest of the style pass.
            ButtonSkinController skin = button.GetComponent<ButtonSkinController>();
            recorder.Disable(skin);

            // Unity's color-tint transition multiplies the graphic's color by these tints. Setting
            // them to white lets the Palette colors assigned below show unchanged; the disabled
            // tint is kept as it was.
            ColorBlock originalColors = button.colors;
            recorder.OnRestore(() =>
            {
                if (button)
                {
                    button.colors = originalColors;
                }
            });
            ColorBlock colours = originalColors;
            colours.normalColor = colours.highlightedColor =
                colours.pressedColor = colours.selectedColor = Color.white;
            button.colors = colours;

            // Falls back to an Image on the button itself when the button has no target graphic.
            entry.Face = button.image ? button.image : button.GetComponent<Image>();
            if (entry.Face)
            {
                Image face = entry.Face;
                // The material is put back by its own callback, registered next to the face
                // record.
                Material originalMaterial = face.material;
                recorder.Record(face);
                recorder.OnRestore(() =>
                {
                    if (face)
                    {
                        face.material = originalMaterial;
                    }
                });
                // With no sprite and the Simple type, the face draws as a flat rectangle in its
                // color.
                entry.Face.sprite = null;
                entry.Face.type = Image.Type.Simple;
                entry.Face.material = null;
                entry.Face.color = Palette.Panel;
            }

            DisableImage(button.transform.Find(BaseOutlineName));
            DisableImage(button.transform.Find(HoverOutlineName));

            Image originalInteractable = button.imageOnInteractable;
            recorder.OnRestore(() =>
            {
                if (button)
                {
                    button.imageOnInteractable = originalInteractable;
                }
            });
            button.imageOnInteractable = null;

            Transform labelRect = button.transform.Find(LabelName);
            // If the child named ButtonText is missing, the first TMP_Text below the button is
            // used instead, including an inactive one.
            entry.Label = labelRect ? labelRect.GetComponent<TMP_Text>() : button.GetComponentInChildren<TMP_Text>(true);
            if (entry.Label)
            {
                TMP_Text text = entry.Label;
                recorder.Record(text);
                recorder.RecordRect(text.rectTransform);

                entry.Label.enableAutoSizing = false;
                entry.Label.enableWordWrapping = false;
                entry.Label.fontSize = entry.Quit ? QuitTextSize : ButtonTextSize;
                entry.Label.fontStyle = FontStyles.Normal;
                entry.Label.characterSpacing = 0f;
                entry.Label.margin = Vector4.zero;
                entry.Label.alignment = TextAlignmentOptions.Center;
                entry.Label.color = entry.Quit ? Palette.HeaderText : Palette.Text;
                RectTransform rect = entry.Label.rectTransform;
                // The label is stretched over the whole button, so centered alignment centers it
                // on the face.
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = rect.offsetMax = Vector2.zero;
            }
            // The button rect is recorded before Layout moves and resizes it.
            recorder.RecordRect((RectTransform)button.transform);

            entry.Rest = AddOutline(button.transform, Palette.Divider);
            entry.Rest.enabled = true;
            entry.Hover = AddOutline(button.transform, Palette.Accent);
            return entry;
        }

        /// <summary>
        /// The block is centered on the options panel. For example, with 3 primary buttons and 2
        /// quit buttons: primaryHeight = 3·50 + 2·10 = 170, and each quit width is (360 − 10) / 2 =
        /// 175. The quit centers then sit at x = −92.5 and +92.5, 18 below the last primary button.
        /// </summary>
        private void Layout()
        {
            int primary = 0;
            int quits = 0;
            foreach (Entry entry in buttons)
            {
                if (entry.Button && entry.Button.gameObject.activeSelf)
                {
                    if (entry.Quit)
                    {
                        quits++;
                    }
                    else
                    {
                        primary++;
                    }
                }
            }

            // Line height is measured from a single glyph, so it does not depend on the current
            // text.
            float titleHeight = title.GetPreferredValues("A").y;
            float runLineHeight = runLine.GetPreferredValues("A").y;
            float primaryHeight = primary > 0 ? primary * ButtonHeight + (primary - 1) * ButtonGap : 0f;
            float blockHeight = titleHeight + RunLineGap + runLineHeight + ButtonsGap +
                                primaryHeight + (quits > 0 ? QuitHeight + QuitsGap : 0f);
            float top = blockHeight / 2f;

            Place(title.rectTransform, 0f, top, ButtonWidth * 2f, titleHeight);
            top -= titleHeight + RunLineGap;
            Place(runLine.rectTransform, 0f, top, ButtonWidth * 2f, runLineHeight);
            top -= runLineHeight + ButtonsGap;

            float quitWidth = quits > 0 ? (ButtonWidth - (quits - 1) * ButtonGap) / quits : 0f;
            float quitX = -ButtonWidth / 2f + quitWidth / 2f;
            // Computed before the loop because top moves down as each primary button is placed.
            float quitTop = top - primaryHeight - QuitsGap;
            foreach (Entry entry in buttons)
            {
                if (!entry.Button || !entry.Button.gameObject.activeSelf)
                {
                    continue;
                }

                RectTransform rect = (RectTransform)entry.Button.transform;
                if (entry.Quit)
                {
                    Place(rect, quitX, quitTop, quitWidth, QuitHeight);
                    quitX += quitWidth + ButtonGap;
                }
                else
                {
                    Place(rect, 0f, top, ButtonWidth, ButtonHeight);
                    top -= ButtonHeight + ButtonGap;
                }
            }
        }

        private int CountActive()
        {
            int active = 0;
            foreach (Entry entry in buttons)
            {
                if (entry.Button && entry.Button.gameObject.activeSelf)
                {
                    active++;
                }
            }

            return active;
        }

        /// <summary>
        /// State is only written when it differs from the last applied value, not every frame.
        /// </summary>
        private static void UpdateButton(Entry entry)
        {
            if (!entry.Button)
            {
                return;
            }

            bool hover = entry.Button.hovering;
            if (hover != entry.ShownHover)
            {
                entry.ShownHover = hover;
                entry.Hover.enabled = hover;
                entry.Rest.enabled = !hover;
                if (entry.Face)
                {
                    entry.Face.color = hover ? Palette.HoverFace : Palette.Panel;
                }

                // Quit labels brighten on hover; primary labels stay at Text.
                if (entry.Label && entry.Quit)
                {
                    entry.Label.color = hover ? Palette.Text : Palette.HeaderText;
                }
            }

            bool available = entry.Button.interactable;
            // ShownAvailable starts true, so labels begin fully opaque and dim only once their
            // button stops being interactable.
            if (available != entry.ShownAvailable && entry.Label)
            {
                entry.ShownAvailable = available;
                entry.Label.alpha = available ? 1f : UnavailableAlpha;
            }
        }

        private void UpdateRunLine()
        {
            bool hasRun = run;
            string time = hasRun && timer ? timer.text : null;
            string stage = hasRun && run.StageAndLevel ? run.StageAndLevel.text : null;
            string difficulty = hasRun ? run.ShownDifficulty : null;

            // shownRun is null right after styling, which forces the first build. If all three
            // parts are empty, the result is an empty string rather than null, so the line is not
            // rebuilt every frame.
            if (hasRun == builtRun && shownRun != null &&
                Same(time, builtTime) && Same(stage, builtStage) && Same(difficulty, builtDifficulty))
            {
                return;
            }

            builtRun = hasRun;
            builtTime = time;
            builtStage = stage;
            builtDifficulty = difficulty;
            shownRun = RunText(time, stage, difficulty);
            runLine.text = shownRun;
        }

        private static bool Same(string a, string b) => string.Equals(a, b, System.StringComparison.Ordinal);

        /// <summary>
        /// Missing parts are skipped. For example, time "12:34" and stage "Stage 2" with no
        /// difficulty give the bold colored time, three spaces, then "Stage 2".
        /// </summary>
        private static string RunText(string time, string stage, string difficulty)
        {
            var text = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(time))
            {
                text.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(Palette.Text))
                    .Append("><b>").Append(time).Append("</b></color>");
            }

            if (!string.IsNullOrEmpty(stage))
            {
                text.Append(text.Length > 0 ? Separator : "").Append(stage);
            }

            if (!string.IsNullOrEmpty(difficulty))
            {
                text.Append(text.Length > 0 ? Separator : "")
                    .Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(Palette.Accent))
                    .Append("><b>").Append(difficulty).Append("</b></color>");
            }

            return text.ToString();
        }

        /// <summary>
        /// The new text is created under the options panel and copies the label's font asset and
        /// shared material when one is given. It ignores raycasts, so it never blocks button
        /// clicks.
        /// </summary>
        private TMP_Text AddText(string name, TMP_Text font, float size, UnityEngine.Color color)
        {
            TextMeshProUGUI text = UiFactory.NewObject(name, options).gameObject.AddComponent<TextMeshProUGUI>();
            if (font)
            {
                text.font = font.font;
                text.fontSharedMaterial = font.fontSharedMaterial;
                HudFontSwapper.StartInGameFont(text);
            }

            text.fontSize = size;
            text.color = color;
            text.alignment = TextAlignmentOptions.Top;
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            recorder.Add(text.gameObject);
            return text;
        }

        private PixelOutline AddOutline(Transform button, UnityEngine.Color color)
        {
            PixelOutline outline = PixelOutline.Add(button, "SevenUIPauseOutline", color, OutlineEdge);
            recorder.Add(outline.gameObject);
            return outline;
        }

        private void DisableImage(Transform holder) => recorder.Disable(holder ? holder.GetComponent<Image>() : null);

        private static void Detach(TMP_Text text)
        {
            if (!text)
            {
                return;
            }

            text.transform.SetParent(null, false);
            text.gameObject.SetActive(false);
        }

        /// <summary>
        /// The anchors sit at the parent's center and the pivot at the top center, so top is the y
        /// of the element's top edge measured from the panel's center.
        /// </summary>
        private static void Place(RectTransform rect, float x, float top, float width, float height)
        {
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(x, top);
            rect.sizeDelta = new Vector2(width, height);
        }

        public void Describe(System.Text.StringBuilder output)
        {
            // The cast uses Unity's bool conversion, so a destroyed screen prints false.
            output.AppendLine($"  pause menu styled: {(bool)styled} ({buttons.Count} buttons); original image enabled: mainPanel={OriginalMainPanelEnabled?.ToString() ?? "none"}, options={OriginalOptionsEnabled?.ToString() ?? "none"}");
        }

        /// <summary>
        /// Per-button cache. ShownHover and ShownAvailable hold the last state applied, so
        /// UpdateButton can skip unchanged frames.
        /// </summary>
        private sealed class Entry
        {
            public HGButton Button;
            public Image Face;
            public TMP_Text Label;
            public PixelOutline Rest;
            public PixelOutline Hover;
            public bool Quit;
            public bool ShownHover;
            public bool ShownAvailable = true;
        }
    }
}
