/*
 * Restyles the game's item inspect panel inside the scoreboard. Style finds the panel's parts
 * through reflection on InspectPanelController, then lays out the box: a square icon, a flexible
 * text column, coloured strips, hidden flavour text, an appended corruption line and an optional
 * stats column. Every change goes through the StyleRecorder or a registered restore action so that
 * Restore can put the original state back. After Style, each Update call hooks newly created item
 * icons, clears the clicked icon when the panel closes or its stored info changes, and then runs
 * Refresh. Refresh reapplies width, corruption, stats, icon fit, title colour and opacity.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class ScoreboardInspect
    {
        /// <summary>
        /// These names are public so other code can find the added objects. DrawnOver matches
        /// StripName and FootStripName to leave both strips out of its overlap report.
        /// </summary>
        public const string StripName = "SevenUIInspectStrip";
        public const string FootStripName = "SevenUIInspectFootStrip";
        public const string DividerName = "SevenUIInspectDivider";
        public const string StatsName = "SevenUIInspectStats";
        public const string LabelName = "Label";
        public const string ValueName = "Value";

        /// <summary>
        /// These child names are looked up with Transform.Find. When one is absent, Find yields
        /// null and every step guarded by that part is skipped.
        /// </summary>
        private const string BoxName = "HorizontalBox";
        private const string IconContainerName = "InspectIconContainer";
        private const string IconBackgroundName = "InspectVisualBackground";
        private const string TextContainerName = "InspectDescriptionContainer";
        /// <summary>
        /// Reflection reads both public and non-public instance fields of InspectPanelController.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private const float Canvas = 1.0235415f;
        /// <summary>
        /// Extra top padding, in whole pixels because RectOffset takes ints, given only to the
        /// layout group that GapPart finds.
        /// </summary>
        private const int BoardGap = 6;
        private const float StripHeight = 2.047083f;
        private const float FootStripHeight = 3.0706244f;
        /// <summary>
        /// Padding inside the box: PaddingX on the left and right, PaddingY on the top and bottom.
        /// </summary>
        private const int PaddingX = 14;
        private const int PaddingY = 12;
        /// <summary>
        /// Side of the square icon container and its background. It is also the smallest height
        /// SizeDivider gives the divider.
        /// </summary>
        private const float IconSize = 65.50665f;
        private const int IconInset = 4;
        private const float IconGap = 12.282497f;
        private const float ColumnGap = 4.094166f;
        /// <summary>
        /// The box's spacing switches between IconGap while no stats are shown and StatsSpacing
        /// while the stats column is visible.
        /// </summary>
        private const float StatsSpacing = 14.32958f;
        private const float StatsWidth = 266.1208f;
        private const float DividerWidth = 1.0235415f;
        private const float StatsTop = 2.047083f;
        private const float StatsRowGap = 6.1412487f;
        private const float StatsLabelGap = 16.376663f;
        private const float StatsSize = 17.400204f;
        /// <summary>
        /// SizeDivider ignores divider height changes smaller than this, so sub-pixel drift does
        /// not force a layout rebuild on every call.
        /// </summary>
        private const float LineHeightSlack = 0.5f;
        private const float NameSize = 21.49437f;
        private const float DescriptionSize = 17.400204f;
        /// <summary>
        /// StyleDescription turns DescriptionLineHeight, a multiple of the font's point size, into
        /// TMP lineSpacing, which is given in percent of a line.
        /// </summary>
        private const float DescriptionLineHeight = 1.4f;
        private const float PercentPerLine = 100f;
        /// <summary>
        /// The one-off debug dump waits until the panel has been shown for longer than this,
        /// measured in unscaled time.
        /// </summary>
        private const float DumpDelaySeconds = 0.5f;
        public const string CorruptionLineName = "SevenUICorruptionLine";
        /// <summary>
        /// FitWidth makes the inspection part's preferred width this fraction of the board face's
        /// width.
        /// </summary>
        public const float WidthShare = 0.6f;

        /// <summary>
        /// Every change that must be undone is recorded on this recorder or registered with it as a
        /// restore action.
        /// </summary>
        private readonly StyleRecorder recorder;
        private readonly RoR2.UI.HUD hud;
        private TMP_Text title;
        /// <summary>
        /// gameTitleColor is the last colour the game itself gave the title, and shadedTitleColor
        /// is the colour this class last wrote. titleShaded says the second is current, which lets
        /// Refresh and Restore tell a game rewrite from this class's own colour.
        /// </summary>
        private Color gameTitleColor;
        private Color shadedTitleColor;
        private bool titleShaded;
        // The title and the strip behind it.
        private Image strip;
        // The icon's strip on the box's outer edge.
        private Image footStrip;
        // The flavour text is hidden, but still exists and holds its old text.
        private GameObject flavorObject;
        /// <summary>
        /// Null when the controller's description component carries no TMP_Text; UpdateStats then
        /// does nothing.
        /// </summary>
        private TMP_Text description;
        // The line appended to the description: "Corruption" describes this item, and donates to it.
        private TMP_Text corruptionText;
        // The text the applied line was built from, and for: the description as LookingGlass
        // composed it, or the stats alongside it.
        private string corruptsSource;
        /// <summary>
        /// Cache for WithCorrupts. corruptsMergedFor is the corruptsText the merge was built with,
        /// and corruptsMerged is the merged result.
        /// </summary>
        private string corruptsMergedFor;
        private string corruptsMerged;
        /// <summary>
        /// The description's language controller. Its token is how StatsParts and
        /// UpdateCorruptionLine identify the inspected item.
        /// </summary>
        private RoR2.UI.LanguageTextMeshController descriptionToken;
        /// <summary>
        /// UpdateCorruptionLine recomposes the line only when the item or one of these two counts
        /// differs from what was stored.
        /// </summary>
        private ItemIndex corruptionItem = ItemIndex.None;
        private int corruptionInto = -1;
        private int corruptionOriginals = -1;
        // Empty until "Corruption" has fed an item.
        private string corruptsText = "";
        /// <summary>
        /// The box's layout group, whose spacing SetSpacing switches when the stats column appears
        /// or goes away.
        /// </summary>
        private HorizontalOrVerticalLayoutGroup boxGroup;
        private RectTransform box;
        private GameObject divider;
        private RectTransform stats;
        private LayoutElement statsElement;
        /// <summary>
        /// Parallel lists: index i of each one forms a stats row. They only grow, and rows beyond
        /// the current count are deactivated rather than destroyed.
        /// </summary>
        private readonly List<TMP_Text> labels = new List<TMP_Text>();
        private readonly List<TMP_Text> values = new List<TMP_Text>();
        /// <summary>
        /// gameText is the description the game last wrote. handled is the text this class wrote in
        /// its place, or null while the game's text is shown unchanged. If description.text differs
        /// from handled, the game has rewritten it.
        /// </summary>
        private string handled;
        private string gameText;
        private bool statsShown;
        /// <summary>
        /// Key of the last stats lookup. StatsParts returns the cached shownParts while all four
        /// still match.
        /// </summary>
        private string shownToken;
        private CharacterMaster shownMaster;
        private int shownHeld;
        private bool shownOneMore;
        /// <summary>
        /// Static and shared across instances. It is built once from ItemCatalog on the first
        /// lookup, and a token used by more than one item maps to null.
        /// </summary>
        private static Dictionary<string, ItemDef> itemsByDescription;
        // Tracks the icon shown in the inspect box, and its stack.
        private ItemIcon clicked;
        /// <summary>
        /// Master of the scoreboard row whose icon was clicked, read when the click happened.
        /// </summary>
        private CharacterMaster clickedMaster;
        /// <summary>
        /// One handler is kept per icon so Unwatch can remove exactly the delegate that was added.
        /// Its keys also stop an icon from being subscribed twice.
        /// </summary>
        private readonly Dictionary<ItemIcon, Action> clickHandlers = new Dictionary<ItemIcon, Action>();
        /// <summary>
        /// Icon count of each display when it was last connected. WatchClicks rescans a display
        /// only when this count changes.
        /// </summary>
        private readonly Dictionary<ItemInventoryDisplay, int> watchedIcons = new Dictionary<ItemInventoryDisplay, int>();
        /// <summary>
        /// Clicking this button clears the clicked icon through FromWorld.
        /// </summary>
        private UnityEngine.UI.Button sidecarButton;
        private InspectPanelController controller;
        /// <summary>
        /// Last value read from the controller's stored sidecar info. Update clears the clicked
        /// icon whenever it changes.
        /// </summary>
        private object sidecarInfo;
        /// <summary>
        /// shownParts is the result of the last StatsParts lookup. columnParts is what the stats
        /// column currently shows, and ShowStats runs again when they differ.
        /// </summary>
        private ItemStatsText.Parts shownParts;
        private ItemStatsText.Parts columnParts;
        private Transform panel;
        private LayoutElement panelElement;
        /// <summary>
        /// The inspection part whose width FitWidth sets. Its lossy scale converts the board's
        /// width into the part's own units.
        /// </summary>
        private Transform sizedPart;
        private RectTransform boardFace;

        /// <summary>
        /// Each FieldInfo is null if the field is not found, and every use checks for that.
        /// </summary>
        private static readonly FieldInfo PanelField =
            typeof(InspectPanelController).GetField("InspectPanel", Fields);
        private static readonly FieldInfo TitleField =
            typeof(InspectPanelController).GetField("InspectTitleText", Fields);
        private static readonly FieldInfo DescriptionField =
            typeof(InspectPanelController).GetField("InspectDescription", Fields);
        private static readonly FieldInfo FlavorField =
            typeof(InspectPanelController).GetField("InspectFlavor", Fields);
        private static readonly FieldInfo SidecarField =
            typeof(InspectPanelController).GetField("Sidecar", Fields);
        private static readonly FieldInfo SidecarInfoField =
            typeof(InspectPanelController).GetField("SidecarStoredInfo", Fields);
        /// <summary>
        /// Objects whose original settings are already registered for restore. A second Style call
        /// therefore cannot register already-styled values as the originals.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> captured = new HashSet<UnityEngine.Object>();
        /// <summary>
        /// Upper bound for the ancestor walks in KeepOpaque and PathOf.
        /// </summary>
        private Transform boardRoot;
        private Image iconVisual;
        // When the panel was first seen shown, for the dump delay; -1 while it is hidden.
        private float shownSince = -1f;
        /// <summary>
        /// One-off flags that are set here and never cleared, so each debug log happens at most
        /// once per instance.
        /// </summary>
        private bool dumped;
        private bool reportedFade;
        public ScoreboardInspect(StyleRecorder recorder, RoR2.UI.HUD hud)
        {
            this.recorder = recorder;
            this.hud = hud;
        }

        /// <summary>
        /// True once a top strip exists; Restore clears it.
        /// </summary>
        public bool Styled => strip != null;

        /// <summary>
        /// Nothing is changed unless the inspection part, panel and title are all found. Once they
        /// are, references are kept for Refresh and each part is laid out from the outside in.
        /// Style can run again on the same hierarchy: captured, name lookups and the null checks
        /// keep it from registering originals or adding strips twice.
        /// </summary>
        public void Style(Transform board, string inspectionPath, VerticalLayoutGroup container)
        {
            var controller = board.GetComponentInChildren<InspectPanelController>(true);
            var inspection = board.Find(inspectionPath);
            var panel = controller && PanelField != null
                ? PanelField.GetValue(controller) as GameObject
                : null;
            var title = controller && TitleField != null
                ? TitleField.GetValue(controller) as TMP_Text
                : null;
            var descriptionComponent = controller && DescriptionField != null
                ? DescriptionField.GetValue(controller) as Component
                : null;
            var description = descriptionComponent ? descriptionComponent.GetComponent<TMP_Text>() : null;
            if (inspection == null || panel == null || title == null)
            {
                return;
            }

            this.title = title;
            this.description = description;
            this.descriptionToken = descriptionComponent as RoR2.UI.LanguageTextMeshController;
            this.panel = panel.transform;
            boardRoot = board;
            // May be null, in which case FitWidth leaves the width alone.
            boardFace = board.Find(ScoreboardStyler.BoardPath) as RectTransform;

            FullWidth(panel.transform, container);
            var box = inspection.Find(BoxName);
            var gap = GapPart(inspection, panel.transform);
            // Walks the panel, its first child (possibly null, which Control skips) and the
            // inspection part. The one that is the inspection's parent centres its children
            // without stretching their width. Only the part GapPart found gets the extra BoardGap
            // at its top.
            foreach (var part in new[] { panel.transform, panel.transform.childCount > 0 ? panel.transform.GetChild(0) : null, inspection })
            {
                var isParent = part == inspection.parent;
                Control(part, !isParent, false, isParent ? TextAnchor.UpperCenter : TextAnchor.UpperLeft,
                    0, 0, null, part == gap ? BoardGap : 0);
            }

            sizedPart = inspection;
            // With min and flexible width at zero, only the preferredWidth that FitWidth writes
            // decides the part's width.
            panelElement = Element(inspection);
            panelElement.minWidth = 0f;
            panelElement.flexibleWidth = 0f;
            FitWidth();
            // The box sizes its children without forcing them to expand, and starts with IconGap
            // spacing, as if no stats were shown.
            Control(box, false, false, TextAnchor.UpperLeft, PaddingX, PaddingY, IconGap);
            this.box = box as RectTransform;
            if (box)
            {
                // Zero flexible height keeps the box at its content height instead of letting it
                // fill the panel.
                Element(box).flexibleHeight = 0f;
            }
            boxGroup = box ? box.GetComponent<HorizontalOrVerticalLayoutGroup>() : null;
            // On restore, the game's own description text is put back if this class's text is
            // still showing.
            recorder.OnRestore(RestoreText);

            // The icon fixed square, since the box no longer centres it, and its background filling
            // it, since an icon with transparent edges puts the strip behind it on show.
            var iconContainer = box ? box.Find(IconContainerName) : null;
            var iconBackground = iconContainer ? iconContainer.Find(IconBackgroundName) : null;
            Fixed(iconContainer, IconSize);
            Fixed(iconBackground, IconSize);
            Control(iconContainer, true, true, TextAnchor.UpperLeft, 0, 0, null);
            Control(iconBackground, true, true, TextAnchor.MiddleCenter, IconInset, IconInset, null);
            var visual = controller.InspectVisual;
            if (visual && iconBackground)
            {
                // The visual's rect is recorded before any change to it, so restore returns its
                // anchors and offsets.
                recorder.RecordRect(visual.rectTransform);

                // Out of the row's layout: the box sizes to the text, and a row as tall as the icon
                // would centre the title on it.
                if (!visual.GetComponent<LayoutIgnorer>())
                {
                    recorder.Add(visual.gameObject.AddComponent<LayoutIgnorer>());
                }
                // ignoreLayout is set, and a restore to false registered, only when it was off, so
                // a visual that already ignored layout keeps that.
                var layoutElement = visual.GetComponent<LayoutElement>();
                if (layoutElement && !layoutElement.ignoreLayout)
                {
                    layoutElement.ignoreLayout = true;
                    recorder.OnRestore(() => { if (layoutElement) { layoutElement.ignoreLayout = false; } });
                }
                // Content size and aspect ratio fitters drive the RectTransform's size, which
                // would compete with the inset stretch FitIcon applies. They are disabled through
                // the recorder so restore re-enables them.
                foreach (var behaviour in visual.GetComponents<Behaviour>())
                {
                    if (behaviour is ContentSizeFitter || behaviour is AspectRatioFitter)
                    {
                        recorder.Disable(behaviour);
                    }
                }
                if (!visual.preserveAspect)
                {
                    visual.preserveAspect = true;
                    recorder.OnRestore(() => { if (visual) { visual.preserveAspect = false; } });
                }
                // Only a non-unit scale is captured for restore, because FitIcon sets the scale to
                // one.
                if (visual.rectTransform.localScale != Vector3.one)
                {
                    var scale = visual.rectTransform.localScale;
                    recorder.OnRestore(() => { if (visual) { visual.rectTransform.localScale = scale; } });
                }
                iconVisual = visual;
                FitIcon();
            }

            var text = box ? box.Find(TextContainerName) : null;
            // The text column takes whatever width is left beside the icon and the stats.
            Flexible(text);
            Control(text, true, false, TextAnchor.UpperLeft, 0, 0, ColumnGap);
            StyleName(title);
            StyleDescription(description);
            AddCorruptionLine(text, description);
            // The flavour text is hidden last, after name and description are styled, so
            // HideFlavor can check whether they sit inside it.
            HideFlavor(controller, title, description);

            if (!strip)
            {
                // A strip left by an earlier Style call is found by name and reused rather than
                // duplicated.
                var existing = inspection.Find(StripName);
                strip = existing ? existing.GetComponent<Image>() : AddStrip(inspection, StripName, true, StripHeight);
            }
            if (!footStrip && iconBackground)
            {
                var existing = iconBackground.Find(FootStripName);
                footStrip = existing ? existing.GetComponent<Image>()
                    : AddStrip(iconBackground, FootStripName, false, FootStripHeight);
            }

            WatchSidecar(controller);
            // Refresh runs at once so colours, width and stats apply without waiting for the next
            // Update.
            Refresh();
        }

        /// <summary>
        /// The current stored info is taken as the baseline, so the first Update does not read it
        /// as a change. The sidecar button is subscribed only once.
        /// </summary>
        private void WatchSidecar(InspectPanelController controller)
        {
            this.controller = controller;
            sidecarInfo = SidecarInfoField != null ? SidecarInfoField.GetValue(controller) : null;
            if (sidecarButton)
            {
                return;
            }
            var sidecar = SidecarField != null ? SidecarField.GetValue(controller) as GameObject : null;
            sidecarButton = sidecar ? sidecar.GetComponentInChildren<HGButton>(true) : null;
            if (sidecarButton)
            {
                sidecarButton.onClick.AddListener(FromWorld);
            }
        }

        /// <summary>
        /// Order matters: new icons are hooked first. Then the clicked icon is cleared if the
        /// stored info changed or the panel is closed. Refresh runs last, so stats use the right
        /// stack.
        /// </summary>
        public void Update(IReadOnlyList<ScoreboardItemGrid> grids)
        {
            WatchClicks(grids);
            var held = controller && SidecarInfoField != null ? SidecarInfoField.GetValue(controller) : null;
            if (held != sidecarInfo)
            {
                sidecarInfo = held;
                FromWorld();
            }
            // Clearing the click once the panel closes means the next opening, from anywhere else,
            // does not reuse a stale stack count.
            if (clicked && (!panel || !panel.gameObject.activeSelf))
            {
                FromWorld();
            }
            Refresh();
        }

        // The vanilla clicks this panel; reconnects after runs switch and icons recreate.
        private void WatchClicks(IReadOnlyList<ScoreboardItemGrid> grids)
        {
            if (grids == null)
            {
                return;
            }
            foreach (var grid in grids)
            {
                var display = grid.Alive ? grid.Display : null;
                var icons = display ? display.itemIcons : null;
                if (icons == null)
                {
                    continue;
                }
                int connected;
                // Example: a display connected with 5 icons is skipped while it still has 5. When
                // a sixth appears, 6 differs from 5 and it is rescanned; the five in clickHandlers
                // are skipped and only the new icon is subscribed.
                if (watchedIcons.TryGetValue(display, out connected) && connected == icons.Count)
                {
                    continue;
                }
                watchedIcons[display] = icons.Count;
                foreach (var icon in icons)
                {
                    if (!icon || clickHandlers.ContainsKey(icon))
                    {
                        continue;
                    }
                    var row = grid.Strip;
                    // The row is captured for each icon, and its master is read when the click
                    // happens, not when the icon is hooked.
                    Action handler = () => { clicked = icon; clickedMaster = row ? row.master : null; };
                    icon.OnItemClicked += handler;
                    clickHandlers[icon] = handler;
                }
            }
        }

        /// <summary>
        /// With no clicked icon, StatsParts falls back to the target master's permanent count plus
        /// one more.
        /// </summary>
        private void FromWorld()
        {
            clicked = null;
            clickedMaster = null;
        }

        /// <summary>
        /// Removes every click handler and the sidecar listener, then forgets the controller, so a
        /// later Style starts connecting from scratch.
        /// </summary>
        private void Unwatch()
        {
            foreach (var pair in clickHandlers)
            {
                if (pair.Key)
                {
                    pair.Key.OnItemClicked -= pair.Value;
                }
            }
            clickHandlers.Clear();
            watchedIcons.Clear();
            if (sidecarButton)
            {
                sidecarButton.onClick.RemoveListener(FromWorld);
            }
            sidecarButton = null;
            controller = null;
            sidecarInfo = null;
            FromWorld();
        }

        /// <summary>
        /// Width, corruption and stats go first because the stats text is merged with the
        /// corruption text. The title and strip colours follow, then the flavour is re-hidden and
        /// the panel's groups are held opaque.
        /// </summary>
        private void Refresh()
        {
            FitWidth();
            UpdateCorruptionLine();
            UpdateStats();
            FitIcon();
            if (title)
            {
                // The panel fades its parts off black with a group animator. The title's colour on
                // the first sight of it is the rarity; the fade's alpha is folded into its own.
                var gameColor = title.color;
                // A new game colour is taken only when the title's RGB no longer matches what this
                // class wrote. Otherwise the stored game colour is kept, so ToCanvas is not
                // applied to its own output over and over.
                if (!titleShaded || !SameRgb(gameColor, shadedTitleColor))
                {
                    gameTitleColor = gameColor;
                }
                var shaded = GameColors.ToCanvas(gameTitleColor);
                // The shaded RGB keeps the title's current alpha, so the panel's fade still shows
                // through.
                var titleColor = new Color(shaded.r, shaded.g, shaded.b, gameColor.a);
                shadedTitleColor = titleColor;
                titleShaded = true;
                // The colour is written only when it differs, so an unchanged title is not touched
                // on every call.
                if (gameColor != titleColor)
                {
                    title.color = titleColor;
                }
                // Both strips take the shaded colour, alpha included, so they always match the
                // title's hue.
                if (strip && strip.color != shaded)
                {
                    strip.color = shaded;
                }
                if (footStrip && footStrip.color != shaded)
                {
                    footStrip.color = shaded;
                }
            }
            // The flavour object is hidden again whenever it has been turned back on.
            if (flavorObject && flavorObject.activeSelf)
            {
                flavorObject.SetActive(false);
            }
            KeepOpaque();
        }

        /// <summary>
        /// Stretches the visual across its background, inset by IconInset on each side. Example: a
        /// 65.50665 square with 4 on each side leaves a 57.50665 square. Anchors, offsets and scale
        /// are written only when they are off.
        /// </summary>
        private void FitIcon()
        {
            if (!iconVisual)
            {
                return;
            }
            var rect = iconVisual.rectTransform;
            var inset = new Vector2(IconInset, IconInset);
            if (rect.anchorMin != Vector2.zero || rect.anchorMax != Vector2.one
                || rect.offsetMin != inset || rect.offsetMax != -inset)
            {
                UiFactory.Stretch(rect, Vector2.zero, Vector2.one, inset, -inset);
            }
            if (rect.localScale != Vector3.one)
            {
                rect.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Walks from the panel up to boardRoot, not including boardRoot, and holds every
        /// CanvasGroup alpha at 1. shownSince goes back to -1 whenever the panel is hidden, so the
        /// dump delay counts from the panel's latest appearance.
        /// </summary>
        private void KeepOpaque()
        {
            if (!panel || !boardRoot || !panel.gameObject.activeInHierarchy)
            {
                shownSince = -1f;
                return;
            }
            if (shownSince < 0f)
            {
                shownSince = Time.unscaledTime;
            }
            for (var part = panel; part && part != boardRoot; part = part.parent)
            {
                var group = part.GetComponent<CanvasGroup>();
                if (group && group.alpha < 1f)
                {
                    if (!reportedFade && SevenUIPlugin.Settings.DebugLogging.Value)
                    {
                        reportedFade = true;
                        SevenUIPlugin.Log.LogInfo($"Inspect panel: '{part.name}' CanvasGroup alpha {group.alpha:0.##} held at 1");
                    }
                    group.alpha = 1f;
                }
            }
            if (!dumped && Time.unscaledTime - shownSince > DumpDelaySeconds && SevenUIPlugin.Settings.DebugLogging.Value)
            {
                dumped = true;
                Dump();
            }
        }

        // What multiplies a group's alpha once the level above it has been applied.
        public static float EffectiveAlpha(Transform part)
        {
            var alpha = 1f;
            for (; part; part = part.parent)
            {
                var group = part.GetComponent<CanvasGroup>();
                if (!group)
                {
                    continue;
                }
                alpha *= group.alpha;
                if (group.ignoreParentGroups)
                {
                    break;
                }
            }
            return alpha;
        }

        // The graphics the laid-out pass draws after this label and over it, each still visible
        // once its own group is applied. A graphic on another canvas is left to that canvas.
        public static List<Graphic> DrawnOver(Graphic text)
        {
            var over = new List<Graphic>();
            var canvas = text ? text.canvas : null;
            if (!canvas)
            {
                return over;
            }
            var bounds = WorldRect(text.transform as RectTransform);
            var past = false;
            foreach (var graphic in canvas.GetComponentsInChildren<Graphic>(false))
            {
                if (graphic == text)
                {
                    past = true;
                    continue;
                }
                if (!past || graphic.transform.IsChildOf(text.transform))
                {
                    continue;
                }
                if (!graphic.enabled || graphic.canvas != canvas || graphic.color.a <= 0f
                    || graphic.name == StripName || graphic.name == FootStripName)
                {
                    continue;
                }
                if (EffectiveAlpha(graphic.transform) <= 0f || !bounds.Overlaps(WorldRect(graphic.rectTransform)))
                {
                    continue;
                }
                over.Add(graphic);
            }
            return over;
        }

        /// <summary>
        /// Corner 0 is bottom-left and corner 2 is top-right, so the result is an axis-aligned box
        /// that ignores any rotation.
        /// </summary>
        private static Rect WorldRect(RectTransform rect)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        }

        /// <summary>
        /// Example: "Value" under "Stats" under root gives "Stats/Value". If root is not an
        /// ancestor, the path runs to the top of the hierarchy.
        /// </summary>
        private static string PathOf(Transform part, Transform root)
        {
            var path = part.name;
            var above = part.parent;
            while (above && above != root)
            {
                path = above.name + "/" + path;
                above = above.parent;
            }
            return path;
        }

        /// <summary>
        /// Logs every CanvasGroup from the panel to the scene root, then each text's effective
        /// alpha and the graphics drawn over it.
        /// </summary>
        private void Dump()
        {
            var log = new System.Text.StringBuilder("Inspect panel dump: groups up the hierarchy:");
            for (var part = panel; part; part = part.parent)
            {
                var group = part.GetComponent<CanvasGroup>();
                if (group)
                {
                    log.Append($" [{part.name} alpha {group.alpha:0.##}{(group.ignoreParentGroups ? " ignoring parents" : "")}]");
                }
            }
            foreach (var text in new[] { title, description })
            {
                if (!text)
                {
                    continue;
                }
                log.Append($"; '{text.name}' effective alpha {EffectiveAlpha(text.transform) * text.color.a:0.##}, drawn over by:");
                foreach (var graphic in DrawnOver(text))
                {
                    log.Append($" {PathOf(graphic.transform, boardRoot)} ({graphic.GetType().Name} {graphic.color})");
                }
            }
            SevenUIPlugin.Log.LogInfo(log.ToString());
        }

        /// <summary>
        /// Alpha is left out because the panel's fade changes it while the colour stays the same.
        /// </summary>
        private static bool SameRgb(Color a, Color b)
        {
            return Mathf.Approximately(a.r, b.r) && Mathf.Approximately(a.g, b.g) && Mathf.Approximately(a.b, b.b);
        }

        public void Restore(Action restoreRecorded)
        {
            // The title colour is worked out before the recorded state is restored and written
            // after it, so it wins. Only a title still showing this class's shading gets the game
            // colour back; a newer game colour is left as it is.
            var shadedTitle = title;
            var color = shadedTitle ? shadedTitle.color : default(Color);
            // Repaired after the recorded state, and only while still shaded by SevenUI.
            if (titleShaded && SameRgb(color, shadedTitleColor))
            {
                color = new Color(gameTitleColor.r, gameTitleColor.g, gameTitleColor.b, color.a);
            }
            titleShaded = false;
            restoreRecorded();
            Unwatch();
            box = null;
            boxGroup = null;
            description = null;
            descriptionToken = null;
            divider = null;
            stats = null;
            statsElement = null;
            labels.Clear();
            values.Clear();
            if (shadedTitle)
            {
                shadedTitle.color = color;
            }
            title = null;
            description = null;
            panel = null;
            panelElement = null;
            sizedPart = null;
            boardFace = null;
            boardRoot = null;
            shownSince = -1f;
            strip = null;
            footStrip = null;
            flavorObject = null;
            captured.Clear();
        }

        // Shown exactly when an item has stats to show, and given back when it does not.
        private void UpdateStats()
        {
            if (!description || !box)
            {
                return;
            }
            if (statsShown && boxGroup && boxGroup.spacing != StatsSpacing)
            {
                SetSpacing(StatsSpacing);
            }
            if (statsShown)
            {
                SizeDivider();
            }
            var parts = StatsParts();
            if (parts == null && statsShown)
            {
                UndoStats();
            }
            // Example: the game writes X, which differs from handled, so gameText becomes X. If
            // the merged text is Y, handled becomes Y and Y is written. On the next call the text
            // equals handled, so gameText stays X.
            if (description.text != handled)
            {
                gameText = description.text;
                handled = null;
            }
            var relayed = WithCorrupts(parts != null ? parts.Description : gameText);
            if (relayed == gameText)
            {
                if (handled != null)
                {
                    description.text = gameText;
                    handled = null;
                }
            }
            else
            {
                if (handled != relayed)
                {
                    handled = relayed;
                    description.text = handled;
                }
            }
            // The column is rebuilt when the parts differ from what it shows, or when it is
            // hidden.
            if (parts != null && (parts != columnParts || !statsShown))
            {
                ShowStats(parts);
            }
        }

        /// <summary>
        /// A token is used only when full descriptions are on. If the clicked icon is for this
        /// item, its master and stack count are used without one more. Otherwise the HUD's target
        /// master, or the first local user's, supplies the permanent count, and one more is asked
        /// for.
        /// </summary>
        private ItemStatsText.Parts StatsParts()
        {
            var token = PickupDescriptions.Full() && descriptionToken
                ? descriptionToken.token : null;
            var item = ItemByDescription(token);
            var one = clicked && item && clicked.itemIndex == item.itemIndex;
            var master = one ? clickedMaster
                : hud && hud.targetMaster ? hud.targetMaster
                : LocalUserManager.GetFirstLocalUser()?.cachedMaster;
            var held = one ? clicked.itemCount
                : item && master && master.inventory ? master.inventory.GetItemCountPermanent(item)
                : 0;
            var oneMore = !one;
            // The four inputs are the cache key; while they match, no new text is requested.
            if (token == shownToken && master == shownMaster && held == shownHeld && oneMore == shownOneMore)
            {
                return shownParts;
            }
            shownToken = token;
            shownMaster = master;
            shownHeld = held;
            shownOneMore = oneMore;
            var text = item && master ? PickupDescriptions.WithStats(item, held, master, oneMore) : null;
            var parts = text != null ? ItemStatsText.Split(text) : null;
            // Parts without stats count as none, so the column is hidden for items that have no
            // stats.
            shownParts = parts != null && parts.HasStats ? parts : null;
            if (item && SevenUIPlugin.Settings.DebugLogging.Value)
            {
                SevenUIPlugin.Log.LogInfo($"Inspect panel: LookingGlass's stats for {item.name} ({held} held{(oneMore ? ", one more" : "")}): {(shownParts != null ? string.Join(", ", shownParts.Values) : "none")}");
            }
            return shownParts;
        }

        /// <summary>
        /// With no corruption text, the input comes back unchanged. Otherwise the merge is
        /// recomputed only when the source text or the corruption text changes.
        /// </summary>
        private string WithCorrupts(string text)
        {
            if (corruptsText.Length == 0)
            {
                return text;
            }
            if (text != corruptsSource || corruptsText != corruptsMergedFor)
            {
                corruptsSource = text;
                corruptsMergedFor = corruptsText;
                corruptsMerged = Corruption.WithCorrupts(text, corruptsText);
            }
            return corruptsMerged;
        }

        private static ItemDef ItemByDescription(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            if (itemsByDescription == null)
            {
                itemsByDescription = new Dictionary<string, ItemDef>();
                foreach (var item in ItemCatalog.allItemDefs)
                {
                    if (item && !string.IsNullOrEmpty(item.descriptionToken))
                    {
                        // Example: the first item with a token stores itself; a second with the
                        // same token finds the key and stores null, so the ambiguous token
                        // resolves to no item.
                        itemsByDescription[item.descriptionToken] = itemsByDescription.ContainsKey(item.descriptionToken)
                            ? null : item;
                    }
                }
            }
            ItemDef found;
            return itemsByDescription.TryGetValue(token, out found) ? found : null;
        }

        /// <summary>
        /// The divider and the stats container are built once; the divider's heights stay zero
        /// until SizeDivider sets them. Then one label and value pair per row is laid out by hand
        /// from the top, and the container's height is set to the stacked total.
        /// </summary>
        private void ShowStats(ItemStatsText.Parts parts)
        {
            if (!stats)
            {
                divider = UiFactory.NewObject(DividerName, box).gameObject;
                recorder.Add(divider);
                var bar = divider.AddComponent<Image>();
                bar.color = Palette.Divider;
                bar.raycastTarget = false;
                var sized = divider.AddComponent<LayoutElement>();
                sized.minWidth = DividerWidth;
                sized.preferredWidth = DividerWidth;
                sized.flexibleWidth = 0f;
                sized.minHeight = 0f;
                sized.preferredHeight = 0f;
                sized.flexibleHeight = 0f;
                stats = UiFactory.NewObject(StatsName, box);
                recorder.Add(stats.gameObject);
                statsElement = stats.gameObject.AddComponent<LayoutElement>();
                statsElement.minWidth = StatsWidth;
                statsElement.preferredWidth = StatsWidth;
                statsElement.flexibleWidth = 0f;
                statsElement.flexibleHeight = 0f;
            }
            var rows = parts.Labels.Count;
            while (labels.Count < rows)
            {
                labels.Add(NewStatText(LabelName, Palette.HeaderText,
                    TextAlignmentOptions.TopLeft, FontStyles.Normal));
                values.Add(NewStatText(ValueName, Palette.Accent,
                    TextAlignmentOptions.TopRight, FontStyles.Bold));
            }
            var top = StatsTop;
            for (var i = 0; i < labels.Count; i++)
            {
                var inUse = i < rows;
                labels[i].gameObject.SetActive(inUse);
                values[i].gameObject.SetActive(inUse);
                if (!inUse)
                {
                    continue;
                }
                labels[i].text = parts.Labels[i];
                values[i].text = parts.Values[i];
                // The value takes its preferred width, capped at StatsWidth, and the label gets
                // the rest minus StatsLabelGap. Example: a 60-wide value leaves 266.1208 − 60 −
                // 16.376663 = 189.744 for the label. The row is as tall as the taller of the two.
                var width = Mathf.Min(values[i].GetPreferredValues(values[i].text).x, StatsWidth);
                var textWidth = Mathf.Max(0f, StatsWidth - width - StatsLabelGap);
                var height = Mathf.Max(labels[i].GetPreferredValues(labels[i].text, textWidth, 0f).y,
                    values[i].GetPreferredValues(values[i].text, width, 0f).y);
                StatsSection.TopLeft(labels[i].rectTransform, 0f, top, textWidth, height);
                StatsSection.TopLeft(values[i].rectTransform, StatsWidth - width, top, width, height);
                top += height + StatsRowGap;
            }
            // The last row's gap is taken off. Example: two 20-high rows give 2.047083 + 26.141 +
            // 26.141 − 6.141 ≈ 48.19.
            statsElement.minHeight = statsElement.preferredHeight = top - StatsRowGap;
            columnParts = parts;
            divider.SetActive(true);
            stats.gameObject.SetActive(true);
            statsShown = true;
            SetSpacing(StatsSpacing);
            SizeDivider();
        }

        /// <summary>
        /// The divider's height is the largest of the icon size, the stats column and the text
        /// column. A change under LineHeightSlack is skipped; any other change rebuilds the box
        /// layout at once.
        /// </summary>
        private void SizeDivider()
        {
            if (!divider || !box || !statsElement)
            {
                return;
            }
            var textPart = box.Find(TextContainerName);
            var height = Mathf.Max(IconSize, statsElement.preferredHeight);
            if (textPart)
            {
                height = Mathf.Max(height, ((RectTransform)textPart).rect.height);
            }
            var bar = divider.GetComponent<LayoutElement>();
            if (Mathf.Abs(bar.preferredHeight - height) < LineHeightSlack)
            {
                return;
            }
            bar.minHeight = height;
            bar.preferredHeight = height;
            LayoutRebuilder.ForceRebuildLayoutImmediate(box);
        }

        private TMP_Text NewStatText(string name, Color color, TextAlignmentOptions alignment, FontStyles style)
        {
            // Only labels, which are top-left aligned, wrap. Values stay on one line and overflow.
            var text = UiFactory.NewText(name, stats, description, StatsSize, color);
            text.spriteAsset = description.spriteAsset;
            text.fontStyle = style;
            text.alignment = alignment;
            text.enableWordWrapping = alignment == TextAlignmentOptions.TopLeft;
            text.overflowMode = TextOverflowModes.Overflow;
            return text;
        }

        /// <summary>
        /// The game's text goes back only if the description still shows this class's text. The
        /// stats caches are reset so the next lookup recomputes. Restore runs this through the
        /// recorder, and UndoStats calls it too.
        /// </summary>
        private void RestoreText()
        {
            if (description && gameText != null && description.text == handled)
            {
                description.text = gameText;
            }
            handled = null;
            gameText = null;
            statsShown = false;
            columnParts = null;
            shownToken = null;
            shownMaster = null;
            shownHeld = 0;
            shownParts = null;
        }

        private void UndoStats()
        {
            // statsShown is read before RestoreText clears it, so the divider and column are
            // hidden only if they were shown.
            var shown = statsShown;
            RestoreText();
            if (!shown)
            {
                return;
            }
            if (divider)
            {
                divider.SetActive(false);
            }
            if (stats)
            {
                stats.gameObject.SetActive(false);
            }
            SetSpacing(IconGap);
        }

        private void SetSpacing(float spacing)
        {
            if (!boxGroup)
            {
                return;
            }
            boxGroup.spacing = spacing;
            LayoutRebuilder.ForceRebuildLayoutImmediate(box);
        }

        /// <summary>
        /// The container is made to control child widths so the panel's flexible width takes
        /// effect. A horizontal fitter is made unconstrained so it cannot size the panel to its
        /// content. The container's original setting is registered once, through captured.
        /// </summary>
        private void FullWidth(Transform panel, VerticalLayoutGroup container)
        {
            if (container)
            {
                if (captured.Add(container))
                {
                    var controlWidth = container.childControlWidth;
                    recorder.OnRestore(() =>
                    {
                        if (container)
                        {
                            container.childControlWidth = controlWidth;
                        }
                    });
                }
                container.childControlWidth = true;
            }
            var element = Element(panel);
            element.minWidth = 0f;
            element.preferredWidth = 0f;
            element.flexibleWidth = 1f;
            var fitter = panel.GetComponent<ContentSizeFitter>();
            if (fitter && fitter.horizontalFit != ContentSizeFitter.FitMode.Unconstrained)
            {
                var fit = fitter.horizontalFit;
                recorder.OnRestore(() =>
                {
                    if (fitter)
                    {
                        fitter.horizontalFit = fit;
                    }
                });
                fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            }
        }

        private void FitWidth()
        {
            if (!panelElement || !boardFace || !sizedPart)
            {
                return;
            }
            var lossy = sizedPart.lossyScale.x;
            if (lossy <= 0f)
            {
                return;
            }
            // Converts the board's width into the part's units. Example: a 1000-wide face at lossy
            // scale 0.5, with the part also at 0.5, gives 1000 × 0.5 / 0.5 × 0.6 = 600; with the
            // part at scale 1, it gives 300.
            var width = Mathf.Round(boardFace.rect.width * boardFace.lossyScale.x / lossy * WidthShare);
            if (!Mathf.Approximately(panelElement.preferredWidth, width))
            {
                panelElement.preferredWidth = width;
            }
        }

        /// <summary>
        /// Returns the nearest ancestor of the inspection that has a layout group, searching up to
        /// and including the panel, or null if there is none.
        /// </summary>
        private static Transform GapPart(Transform inspection, Transform panel)
        {
            for (var part = inspection.parent; part; part = part.parent)
            {
                if (part.GetComponent<HorizontalOrVerticalLayoutGroup>())
                {
                    return part;
                }
                if (part == panel)
                {
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// The group's original child sizing, expansion and alignment are registered once, then
        /// overwritten. Padding is paddingX on the left and right, paddingY plus extraTop on the
        /// top and paddingY on the bottom. A null spacing leaves the current spacing alone.
        /// </summary>
        private void Control(Transform part, bool expandWidth, bool expandHeight,
            TextAnchor alignment, int paddingX, int paddingY, float? spacing, int extraTop = 0)
        {
            var group = part ? part.GetComponent<HorizontalOrVerticalLayoutGroup>() : null;
            if (!group)
            {
                return;
            }
            recorder.Record(group);
            if (captured.Add(group))
            {
                var controlWidth = group.childControlWidth;
                var controlHeight = group.childControlHeight;
                var expandedWidth = group.childForceExpandWidth;
                var expandedHeight = group.childForceExpandHeight;
                var aligned = group.childAlignment;
                recorder.OnRestore(() =>
                {
                    if (!group)
                    {
                        return;
                    }
                    group.childControlWidth = controlWidth;
                    group.childControlHeight = controlHeight;
                    group.childForceExpandWidth = expandedWidth;
                    group.childForceExpandHeight = expandedHeight;
                    group.childAlignment = aligned;
                });
            }
            group.childControlWidth = true;
            group.childControlHeight = true;
            group.childForceExpandWidth = expandWidth;
            group.childForceExpandHeight = expandHeight;
            group.childAlignment = alignment;
            group.padding = new RectOffset(paddingX, paddingX, paddingY + extraTop, paddingY);
            if (spacing.HasValue)
            {
                group.spacing = spacing.Value;
            }
        }

        /// <summary>
        /// With minimum and preferred sizes equal and no flexibility, the layout can neither grow
        /// nor shrink the part.
        /// </summary>
        private void Fixed(Transform part, float size)
        {
            if (!part)
            {
                return;
            }
            var element = Element(part);
            element.minWidth = size;
            element.preferredWidth = size;
            element.minHeight = size;
            element.preferredHeight = size;
            element.flexibleWidth = 0f;
            element.flexibleHeight = 0f;
        }

        private void Flexible(Transform part)
        {
            if (!part)
            {
                return;
            }
            var element = Element(part);
            element.minWidth = 0f;
            element.preferredWidth = 0f;
            element.flexibleWidth = 1f;
        }

        /// <summary>
        /// A LayoutElement added here is registered with the recorder so restore removes it. An
        /// existing one is recorded before the caller changes it.
        /// </summary>
        private LayoutElement Element(Transform part)
        {
            var element = part.GetComponent<LayoutElement>();
            if (!element)
            {
                element = part.gameObject.AddComponent<LayoutElement>();
                recorder.Add(element);
            }
            recorder.Record(element);
            return element;
        }

        private void StyleName(TMP_Text text)
        {
            recorder.Record(text);
            text.fontSize = NameSize;
            // Bold is added on top of the existing styles, and auto sizing is turned off so
            // NameSize holds.
            text.fontStyle = text.fontStyle | FontStyles.Bold;
            text.alignment = TextAlignmentOptions.TopLeft;
            text.enableAutoSizing = false;
        }

        // The description's size, colour, alignment, wrapping and line spacing.
        private void StyleDescription(TMP_Text text)
        {
            if (!text)
            {
                return;
            }
            recorder.Record(text);
            // Line spacing and rich text are registered for restore separately, and only once per
            // text.
            if (captured.Add(text))
            {
                var spacing = text.lineSpacing;
                var rich = text.richText;
                recorder.OnRestore(() =>
                {
                    if (!text)
                    {
                        return;
                    }
                    text.lineSpacing = spacing;
                    text.richText = rich;
                });
            }
            text.fontSize = DescriptionSize;
            text.color = Palette.TooltipBody;
            text.alignment = TextAlignmentOptions.TopLeft;
            text.enableAutoSizing = false;
            text.enableWordWrapping = true;
            text.richText = true;
            var font = text.font;
            if (font && font.faceInfo.pointSize > 0f)
            {
                // Example: a font whose line height is 1.2 times its point size gets (1.4 − 1.2) ×
                // 100 = 20, so lines end up 1.4 point sizes apart.
                text.lineSpacing = (DescriptionLineHeight - font.faceInfo.lineHeight / font.faceInfo.pointSize)
                    * PercentPerLine;
            }
        }

        // A sibling of the description, placed right after it.
        private void AddCorruptionLine(Transform textContainer, TMP_Text descriptionText)
        {
            // Created at most once and hidden until there is a line to show. Its tracking values
            // are reset so the next UpdateCorruptionLine composes the line afresh.
            if (corruptionText || !textContainer || !descriptionText)
            {
                return;
            }
            corruptionText = UiFactory.NewText(CorruptionLineName, textContainer, descriptionText,
                DescriptionSize, Palette.TooltipBody);
            recorder.Add(corruptionText.gameObject);
            corruptionText.alignment = TextAlignmentOptions.TopLeft;
            corruptionText.enableWordWrapping = true;
            corruptionText.richText = true;
            corruptionText.transform.SetSiblingIndex(descriptionText.transform.GetSiblingIndex() + 1);
            corruptionText.gameObject.SetActive(false);
            // Nothing has been applied to this item yet, whichever one it is for.
            corruptionItem = ItemIndex.None;
            corruptionInto = corruptionOriginals = -1;
            corruptsText = "";
        }

        // Re-composed only when the inspected item or its stack changes.
        private void UpdateCorruptionLine()
        {
            if (!corruptionText)
            {
                return;
            }
            // Unlike the stats, this always uses the HUD's target master, or the first local
            // user's, never the clicked row's master.
            var token = descriptionToken ? descriptionToken.token : null;
            var item = ItemByDescription(token);
            var itemIndex = item ? item.itemIndex : ItemIndex.None;
            var master = hud && hud.targetMaster ? hud.targetMaster
                : LocalUserManager.GetFirstLocalUser()?.cachedMaster;
            var inventory = master ? master.inventory : null;
            int into, originals;
            Corruption.Counts(itemIndex, inventory, out into, out originals);
            if (itemIndex == corruptionItem && into == corruptionInto && originals == corruptionOriginals)
            {
                return;
            }
            corruptionItem = itemIndex;
            corruptionInto = into;
            corruptionOriginals = originals;
            // corruptsText feeds WithCorrupts in UpdateStats. The line is shown only when it is
            // not empty.
            corruptsText = Corruption.Corrupts(itemIndex, inventory);
            var line = Corruption.Line(itemIndex, inventory);
            corruptionText.text = line;
            if (corruptionText.gameObject.activeSelf != (line.Length > 0))
            {
                corruptionText.gameObject.SetActive(line.Length > 0);
            }
        }

        private void HideFlavor(InspectPanelController controller, TMP_Text name, TMP_Text description)
        {
            var flavor = FlavorField != null ? FlavorField.GetValue(controller) as Component : null;
            if (!flavor)
            {
                return;
            }
            var gameObject = flavor.gameObject;
            // If the flavour object holds the title or description, or is the controller's own
            // object, hiding it would hide those too, so it is left alone.
            if ((name && name.transform.IsChildOf(gameObject.transform))
                || (description && description.transform.IsChildOf(gameObject.transform))
                || gameObject == controller.gameObject)
            {
                return;
            }
            flavorObject = gameObject;
            if (gameObject.activeSelf)
            {
                recorder.SetActive(gameObject, false);
            }
        }

        // Full width of its part and a fixed height, at its top edge for the top strip and at
        // its bottom edge for the one under the icon.
        private Image AddStrip(Transform parent, string name, bool top, float height)
        {
            // LayoutIgnorer keeps the strip out of its parent's layout group. The pivot on the
            // chosen edge, with zero anchored position, puts it flush with that edge, and raycasts
            // are off so it does not take clicks.
            var part = UiFactory.NewObject(name, parent).gameObject;
            part.AddComponent<LayoutIgnorer>();
            var rect = (RectTransform)part.transform;
            var edge = top ? 1f : 0f;
            rect.anchorMin = new Vector2(0f, edge);
            rect.anchorMax = new Vector2(1f, edge);
            rect.pivot = new Vector2(0.5f, edge);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = new Vector2(0f, height);
            var image = part.AddComponent<Image>();
            image.raycastTarget = false;
            recorder.Add(part);
            return image;
        }
    }
}
