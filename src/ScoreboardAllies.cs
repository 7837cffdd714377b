/*
 * Builds and maintains a scoreboard panel that lists the minions one player owns, grouped into
 * kinds with live health bars. Update walks each living row's minion tree, pools the Kind objects,
 * computes a shape hash per player and decides whether the rows' ALLIES line and each row's
 * summary are visible. Place reads what Update last gathered for the opened player, builds the
 * area on first need, and rebuilds header, tiles and layout only when the shape, width, font or
 * tooltip style changed. Health fills are refreshed on every Place. Toggle and Close pick which
 * player is open.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    // The scoreboard's ALLIES area: a panel under the rows that shows one player's allies.
    // Every tile is an ally kind, with a bar that fills by the health of its members:
    // one piece per ally while there are at most twelve, a single bar at their average once there are more.
    internal sealed class ScoreboardAllies
    {
        /// <summary>
        /// Names given to the created objects; the tile name is shared by every tile.
        /// </summary>
        public const string AreaName = "SevenUIAlliesArea";
        public const string PanelName = "SevenUIAlliesPanel";
        public const string TileName = "SevenUIAllyTile";

        /// <summary>
        /// Scale applied to every size below, so all spacing and text sizes change together.
        /// </summary>
        private const float Canvas = 1.0235415f;
        private const float BoardGap = 6f * Canvas;
        private const float StripHeight = 2f * Canvas;
        private const float HeaderHeight = 30f * Canvas;
        private const float HeaderPortrait = 20f * Canvas;
        private const float HeaderGap = 10f * Canvas;
        private const float HeaderNoteSize = 12f * Canvas;
        private const float PaddingX = 14f * Canvas;
        private const float PaddingY = 10f * Canvas;
        private const float TileMinWidth = 170f * Canvas;
        private const float TileHeight = 48f * Canvas;
        private const float TileGap = 6f * Canvas;
        private const float TilePortrait = 36f * Canvas;
        private const float TileInset = 6f * Canvas;
        private const float TileTextGap = 8f * Canvas;
        private const float TileNameSize = 13f * Canvas;
        private const float TileNameTop = 7f * Canvas;
        private const float BarTop = 30f * Canvas;
        private const float BarHeight = 5f * Canvas;
        private const float SegmentGap = 2f * Canvas;
        /// <summary>
        /// Above this many members a tile shows one averaged bar instead of one piece per member.
        /// </summary>
        private const int MaxSegments = 12;
        // A minion can own minions of its own; the walk stops this deep.
        private const int MaxDepth = 8;
        private const string Times = "×";

        private const string CommandSkillName = "Command: Activate";
        private const string CommandToken = "DRONETECH_COMMAND";
        private const string CommandSeparator = "\n\n";

        private static readonly Color NotificationDescription = new Color(0.824f, 0.949f, 1f);
        private static readonly Color NotificationCommand = new Color(0f, 0.991f, 0.698f);
        private static readonly Color TooltipBodyColor = Color.gray;
        private static readonly Color TileFace = new Color(1f, 1f, 1f, 0.04f);

        /// <summary>
        /// Resolves a minion to its display name and tier, or null when it should not be listed.
        /// </summary>
        private readonly AllyNames names = new AllyNames();
        private readonly StyleRecorder recorder;
        /// <summary>
        /// One entry per player master seen on a live row; removed in ForgetGone once no row shows
        /// that master.
        /// </summary>
        private readonly Dictionary<CharacterMaster, PlayerAllies> players = new Dictionary<CharacterMaster, PlayerAllies>();
        /// <summary>
        /// One summary per scoreboard row, created lazily by Summary and dropped once the row or
        /// summary is destroyed.
        /// </summary>
        private readonly Dictionary<ScoreboardStrip, ScoreboardAlliesSummary> summaries = new Dictionary<ScoreboardStrip, ScoreboardAlliesSummary>();
        // Minion -> master, resolved lazily. Cleared when it outgrows the count.
        private readonly Dictionary<MinionOwnership, CharacterMaster> minionMasters = new Dictionary<MinionOwnership, CharacterMaster>();
        /// <summary>
        /// Pool of emptied kinds: Release pushes them here and Add pops them before allocating new
        /// ones.
        /// </summary>
        private readonly Stack<Kind> spareKinds = new Stack<Kind>();
        /// <summary>
        /// Scratch lists kept as fields and cleared after each use, so removing entries never
        /// happens while enumerating a dictionary.
        /// </summary>
        private readonly List<CharacterMaster> gone = new List<CharacterMaster>();
        private readonly List<ScoreboardStrip> goneRows = new List<ScoreboardStrip>();
        private readonly List<Tile> tiles = new List<Tile>();
        // The command skill's index, found on first ask. -1 until then.
        private static int commandSkill = -1;

        private readonly RectTransform strips;
        private readonly TMP_Text style;
        private RectTransform area;
        private LayoutElement areaElement;
        private RectTransform face;
        private RawImage headerPortrait;
        private TMP_Text headerLabel;
        private TMP_Text headerNote;
        /// <summary>
        /// The width, shape, font and tooltip style of the last layout; Place compares against
        /// these to decide whether to rebuild.
        /// </summary>
        private float laidOutWidth = -1f;
        private int tileCount;
        /// <summary>
        /// Zero forces a relayout through Toggle; Place stores the player-mixed shape here.
        /// </summary>
        private int laidOutShape;
        private TMP_FontAsset laidOutFont;
        private float faceHeight;
        /// <summary>
        /// Named minions found during the current Update; it also bounds the minion cache in
        /// ForgetGone.
        /// </summary>
        private int counted;
        private bool laidOutRestyled;

        public ScoreboardAllies(StyleRecorder recorder, RectTransform strips, TMP_Text style)
        {
            this.recorder = recorder;
            this.strips = strips;
            this.style = style;
        }

        // Whether the rows show their ALLIES line, and the master whose allies are shown, or null.
        public bool LineShown { get; private set; }
        public CharacterMaster Open { get; private set; }
        // The face the ALLIES line points at, or null when there is no area.
        public RectTransform Panel { get { return face; } }

        public PlayerAllies AlliesOf(CharacterMaster player)
        {
            PlayerAllies allies;
            // The implicit Unity bool check also treats a destroyed master as absent.
            return player && players.TryGetValue(player, out allies) ? allies : null;
        }

        public ScoreboardAlliesSummary SummaryOf(ScoreboardStrip strip)
        {
            ScoreboardAlliesSummary summary;
            return strip && summaries.TryGetValue(strip, out summary) ? summary : null;
        }

        public int TileCount { get { return tileCount; } }
        /// <summary>
        /// These index tiles directly, so an index must be below the tiles list length; only the
        /// first TileCount are active.
        /// </summary>
        public string TileText(int index) { return tiles[index].Label.text; }
        public TMP_Text TileLabel(int index) { return tiles[index].Label; }
        // Each piece's fill fraction is its anchorMax.x.
        public float SegmentFill(int tile, int segment) { return tiles[tile].Fills[segment].anchorMax.x; }
        public TooltipProvider TileTooltip(int index) { return tiles[index].Tooltip; }
        public string HeaderText { get { return headerLabel ? headerLabel.text : ""; } }

        public void Toggle(CharacterMaster player)
        {
            // Opening the same player again closes it. Clearing the remembered shape makes the
            // next Place compare against zero and normally lay out again.
            Open = Open == player ? null : player;
            laidOutShape = 0;
        }

        public void Close()
        {
            Open = null;
        }

        // Gathers every row's allies, closes a section whose master left or has no allies, and
        // shows each row's line. Returns true when the ALLIES line appeared or vanished.
        public bool Update(IReadOnlyList<ScoreboardItemGrid> grids)
        {
            // With the setting off, every player's kinds are released, so totals are zero and
            // nothing is visible.
            bool show = SevenUIPlugin.Settings.ScoreboardAllies.Value;
            var any = false;
            counted = 0;
            foreach (ScoreboardItemGrid grid in grids)
            {
                // Dead rows are skipped here but still count as present in ForgetGone, since that
                // only checks the strip's master.
                CharacterMaster master = grid.Alive ? grid.Strip.master : null;
                if (!master) continue;

                PlayerAllies allies;
                if (!players.TryGetValue(master, out allies))
                {
                    allies = new PlayerAllies { Player = master };
                    players[master] = allies;
                }
                // Gathering releases first, so allies are rebuilt from scratch on every Update.
                if (show) Gather(allies); else Release(allies);
                any |= allies.Total > 0;
            }

            // Runs after gathering so players no longer on any row are released and dropped before
            // Open is checked.
            ForgetGone(grids);
            var visible = show && any;
            // Closes the open section when the line is hidden, the master left, or the master now
            // has no allies.
            if (Open && (!visible || !players.ContainsKey(Open) || players[Open].Total == 0)) Open = null;

            foreach (ScoreboardItemGrid grid in grids)
            {
                if (!grid.Alive) continue;
                // Rows whose text container or name label is missing get no summary and are
                // skipped.
                ScoreboardAlliesSummary row = Summary(grid.Strip);
                if (!row) continue;
                PlayerAllies allies = AlliesOf(grid.Strip.master);
                // A hidden line passes null allies; the last argument marks the row whose section
                // is open.
                row.Show(visible ? allies : null, visible, allies != null && Open == allies.Player);
            }

            var changed = visible != LineShown;
            LineShown = visible;
            return changed;
        }

        // The area's size, then the face's. The area is built on first need.
        public void Place()
        {
            PlayerAllies allies = AlliesOf(Open);
            var shown = allies != null && allies.Total > 0;
            if (shown && !area) Build();
            if (!area) return;

            if (area.gameObject.activeSelf != shown) area.gameObject.SetActive(shown);
            if (!shown) return;

            // The face takes 60% of the rows' width, rounded to whole units so small fluctuations
            // do not force a relayout.
            var width = Mathf.Round(strips.rect.width * 0.6f);
            // Mixing in the player's instance id makes switching to another player with identical
            // allies still count as a change.
            var shape = allies.Shape ^ allies.Player.GetInstanceID();
            var restyled = Restyled();
            if (shape != laidOutShape || !Mathf.Approximately(width, laidOutWidth) || headerLabel.font != laidOutFont || restyled != laidOutRestyled)
            {
                laidOutShape = shape;
                laidOutRestyled = restyled;
                laidOutWidth = width;
                laidOutFont = headerLabel.font;
                // Fill must run before Layout: it sets tileCount, creates the tiles and activates
                // the segments that Layout then measures.
                Fill(allies);
                faceHeight = Layout(allies, width);

                // Y grows upward here (pivot 0.5,1), so the area sits BoardGap under the rows and
                // the face is pinned just under the top edge.
                var total = BoardGap + faceHeight;
                areaElement.minHeight = total;
                areaElement.preferredHeight = total;
                area.sizeDelta = new Vector2(area.sizeDelta.x, total);
                face.anchorMin = face.anchorMax = face.pivot = new Vector2(0.5f, 1f);
                face.anchoredPosition = new Vector2(0f, -BoardGap);
                face.sizeDelta = new Vector2(width, faceHeight);
            }

            // Outside the relayout branch, so bar fills track health on every call while the
            // layout stays cached.
            for (var i = 0; i < tileCount && i < allies.Kinds.Count; i++) ShowHealth(tiles[i], allies.Kinds[i]);
        }

        private void Gather(PlayerAllies allies)
        {
            // Returns the previous kinds to the pool before Walk pops them back out.
            Release(allies);
            Walk(allies, allies.Player, 0);
            CharacterBody body = allies.Player.GetBody();
            // Commands is not reset by Release, so it keeps its last value while the player has no
            // body.
            if (body) allies.Commands = Commands(body);

            // What draws the tiles and the name lines, and so what decides whether to rebuild.
            var shape = allies.Commands ? 19 : 17;
            foreach (Kind kind in allies.Kinds)
            {
                allies.Total += kind.Members.Count;
                shape = shape * 31 + kind.Name.GetHashCode();
                shape = shape * 31 + kind.Tier;
                shape = shape * 31 + (kind.Leader ? kind.Leader.GetInstanceID() : 0);
                shape = shape * 31 + kind.Members.Count;
                shape = shape * 31 + (kind.Portrait ? kind.Portrait.GetInstanceID() : 0);
                shape = shape * 31 + (kind.Drone ? (int)kind.Drone.droneIndex : -1);
            }
            allies.Shape = shape;
        }

        // Whether the body is a drone tech whose secondary is the command skill.
        private static bool Commands(CharacterBody body)
        {
            // Any body other than the drone tech body returns false before the skill is looked at.
            if (body.bodyIndex != RoR2.DLC3Content.BodyPrefabs.DroneTechBody.bodyIndex) return false;
            GenericSkill secondary = body.skillLocator ? body.skillLocator.secondary : null;
            if (!secondary || !secondary.baseSkill) return false;
            if (commandSkill < 0) commandSkill = SkillCatalog.FindSkillIndexByName(CommandSkillName);
            return commandSkill >= 0 && secondary.baseSkill.skillIndex == commandSkill;
        }

        private void Walk(PlayerAllies allies, CharacterMaster leader, int depth)
        {
            // The depth limit also ends the recursion if ownership ever loops back through
            // minions.
            if (depth >= MaxDepth) return;
            // Looks up the group owned by this leader's network id; masters with no minions have
            // no group.
            MinionOwnership.MinionGroup group = MinionOwnership.MinionGroup.FindGroup(leader.netId);
            if (group == null) return;
            MinionOwnership[] members = group.members;

            // Only the first memberCount slots are filled; the Length check keeps the index inside
            // the array.
            for (int i = 0; i < group.memberCount && i < members.Length; i++)
            {
                CharacterMaster minion = MasterOf(members[i]);
                // Skips the player itself, so the player is never listed as its own ally.
                if (!minion || minion == allies.Player) continue;

                if (IsAlive(minion))
                {
                    int tier;
                    // A null name means the minion is not listed, and then it does not add to
                    // counted.
                    string name = names.NameOf(minion, counted + 8, out tier);
                    if (name != null) { counted++; Add(allies, minion, leader, name, tier); }
                }
                // Recurses even for dead or unnamed minions, so a living minion owned by a dead
                // one is still found.
                Walk(allies, minion, depth + 1);
            }
        }

        private CharacterMaster MasterOf(MinionOwnership minion)
        {
            if (!minion) return null;
            CharacterMaster master;
            // Caches the lookup, including a null result, so each minion's GetComponent runs once
            // until the cache is cleared.
            if (!minionMasters.TryGetValue(minion, out master))
            {
                master = minion.GetComponent<CharacterMaster>();
                minionMasters[minion] = master;
            }
            return master;
        }

        private void Add(PlayerAllies allies, CharacterMaster master, CharacterMaster leader, string name, int tier)
        {
            // A kind is keyed by name, tier and direct leader, so the same minion type under two
            // different owners forms two tiles. The search is linear over this player's kinds.
            Kind kind = null;
            foreach (Kind k in allies.Kinds)
            {
                if (k.Name == name && k.Tier == tier && k.Leader == leader) { kind = k; break; }
            }
            if (kind == null)
            {
                // A pooled kind's Tier is not cleared by Release; it is always overwritten here.
                kind = spareKinds.Count > 0 ? spareKinds.Pop() : new Kind();
                kind.Name = name;
                kind.Tier = tier;
                kind.Leader = leader;
                CharacterBody body = master.GetBody();
                // Portrait and base name token come from the first member's body only; later
                // members do not change them.
                kind.Portrait = body ? body.portraitIcon : null;
                kind.BaseNameToken = body ? body.baseNameToken : null;
                allies.Kinds.Add(kind);
            }
            // The first body found gives the kind its drone.
            if (!kind.Drone)
            {
                CharacterBody body = master.GetBody();
                // Retried for each later member while still null, for example when the first
                // member had no body.
                kind.Drone = body ? DroneCatalog.GetDroneDef(DroneCatalog.GetDroneIndexFromBodyIndex(body.bodyIndex)) : null;
            }
            kind.Members.Add(master);
        }

        // Back to the pool, emptied.
        private void Release(PlayerAllies allies)
        {
            foreach (Kind kind in allies.Kinds)
            {
                kind.Members.Clear();
                // Every reference is cleared so pooled kinds hold no masters, textures or drone
                // definitions.
                kind.Leader = null;
                kind.Portrait = null;
                kind.Drone = null;
                kind.BaseNameToken = null;
                kind.Name = null;
                spareKinds.Push(kind);
            }
            allies.Kinds.Clear();
            // Shape zero is also what Toggle writes, so an emptied player's shape matches a
            // freshly toggled state.
            allies.Total = 0;
            allies.Shape = 0;
        }

        private void ForgetGone(IReadOnlyList<ScoreboardItemGrid> grids)
        {
            foreach (CharacterMaster master in players.Keys)
            {
                var anywhere = false;
                // A master stays remembered while any strip, living or not, still shows it.
                foreach (ScoreboardItemGrid grid in grids) anywhere |= grid.Strip && grid.Strip.master == master;
                if (!anywhere) gone.Add(master);
            }
            // Removal happens after enumeration, since changing the dictionary while enumerating
            // its keys would throw.
            foreach (CharacterMaster master in gone) { Release(players[master]); players.Remove(master); }
            gone.Clear();

            foreach (ScoreboardStrip strip in summaries.Keys)
            {
                // The Unity bool check catches a strip or summary that was destroyed.
                if (!strip || !summaries[strip]) goneRows.Add(strip);
            }
            foreach (ScoreboardStrip strip in goneRows) summaries.Remove(strip);
            goneRows.Clear();
            // With 10 named allies the cache is cleared once it holds more than 36 entries (10 × 2
            // + 16); entries for gone minions would otherwise accumulate.
            if (minionMasters.Count > counted * 2 + 16) minionMasters.Clear();
        }

        private static bool IsAlive(CharacterMaster master)
        {
            CharacterBody body = master.GetBody();
            // False when the master has no body, the body has no health component, or that
            // component reports not alive.
            return body && body.healthComponent && body.healthComponent.alive;
        }

        private ScoreboardAlliesSummary Summary(ScoreboardStrip strip)
        {
            ScoreboardAlliesSummary summary;
            // A destroyed summary fails the bool check, so a new one is built and replaces the
            // stale entry.
            if (summaries.TryGetValue(strip, out summary) && summary) return summary;

            Transform rows = strip.transform.Find(ScoreboardStyler.RowTextsPath);
            if (!rows || !strip.nameLabel) return null;
            // The click handler reads strip.master when clicked, so it toggles whichever master
            // the row shows at that time.
            summary = ScoreboardAlliesSummary.Add(rows, strip.nameLabel, delegate { Toggle(strip.master); });
            // Registered with the recorder like the area, so the created object is tracked with
            // the other restyled objects.
            recorder.Add(summary.gameObject);
            summaries[strip] = summary;
            return summary;
        }

        private void Build()
        {
            Transform parent = strips.parent;
            area = UiFactory.NewObject(AreaName, parent);
            // Placed right after the rows, so a vertical layout on the parent stacks the area
            // beneath them.
            area.SetSiblingIndex(strips.GetSiblingIndex() + 1);
            recorder.Add(area.gameObject);

            // The vertical layout sizes the area's height; it takes the width it is given.
            areaElement = area.gameObject.AddComponent<LayoutElement>();
            areaElement.minWidth = 0f;
            areaElement.preferredWidth = 0f;
            areaElement.flexibleWidth = 1f;
            area.anchorMin = area.anchorMax = area.pivot = new Vector2(0.5f, 1f);
            area.sizeDelta = new Vector2(strips.rect.width, 0f);

            face = UiFactory.NewImage(PanelName, area, Palette.ScoreboardPanel).rectTransform;
            // A strip of light, then the label strip.
            TopRow(UiFactory.NewImage("Strip", face, Palette.Accent).rectTransform, 0f, StripHeight, 0f);
            Image header = UiFactory.NewImage("Header", face, Palette.HeaderStrip);
            TopRow(header.rectTransform, StripHeight, HeaderHeight, 0f);
            // The header portrait is an item slot holding the player's class icon.
            RectTransform slot = UiFactory.NewImage("PortraitSlot", header.transform, Palette.ItemSlot).rectTransform;
            StatsSection.TopLeft(slot, PaddingX, BarHeight, HeaderPortrait, HeaderPortrait);
            headerPortrait = NewPortrait(slot);
            headerLabel = NewText("Label", header.transform, HeaderStyle.FontSize, Palette.HeaderText);
            HeaderStyle.Apply(headerLabel);
            headerLabel.alignment = TextAlignmentOptions.MidlineLeft;
            UiFactory.Stretch(headerLabel.rectTransform, Vector2.zero, Vector2.one,
                new Vector2(PaddingX + HeaderPortrait + HeaderGap, 0f), new Vector2(-PaddingX, 0f));

            // The count of allies and kinds, on the right.
            headerNote = NewText("Note", header.transform, HeaderNoteSize, Palette.HeaderSubtle);
            headerNote.alignment = TextAlignmentOptions.MidlineRight;
            UiFactory.Stretch(headerNote.rectTransform, Vector2.zero, Vector2.one,
                new Vector2(PaddingX, 0f), new Vector2(-PaddingX, 0f));
            // Starts hidden; Place activates it only while an open player has allies.
            area.gameObject.SetActive(false);
        }

        private void Fill(PlayerAllies allies)
        {
            CharacterMaster player = allies.Player;
            ScoreboardStrip row = RowOf(player);
            // The class icon and name come from the player's scoreboard row; without a row the
            // icon is cleared and the master's object name is used.
            headerPortrait.texture = row && row.classIcon ? row.classIcon.texture : null;
            var name = row && row.nameLabel ? row.nameLabel.text : player.name;
            headerLabel.text = "Allies · " + name;
            // For 1 ally of 1 kind this reads "1 ally · 1 kind"; for 5 allies of 2 kinds, "5
            // allies · 2 kinds".
            headerNote.text = allies.Total + (allies.Total == 1 ? " ally" : " allies")
                + " · " + allies.Kinds.Count + (allies.Kinds.Count == 1 ? " kind" : " kinds");

            tileCount = allies.Kinds.Count;
            while (tiles.Count < tileCount) tiles.Add(NewTile());
            for (var i = 0; i < tiles.Count; i++)
            {
                Tile tile = tiles[i];
                var shown = i < tileCount;
                tile.Rect.gameObject.SetActive(shown);
                if (!shown) continue;
                Kind kind = allies.Kinds[i];
                tile.Portrait.texture = kind.Portrait;
                TierBadge.Attach(tile.Label);
                // The count is appended in the accent color after the shown name, using the Times
                // sign.
                tile.Label.text = ShownName(kind) + " <color=#" + ColorUtility.ToHtmlStringRGB(Palette.Accent) + ">" + Times + kind.Members.Count + "</color>";
                // With 15 members the tile gets one segment for the averaged bar; with 4, four
                // segments.
                Segments(tile, kind.Members.Count > MaxSegments ? 1 : kind.Members.Count);
                // Uses laidOutRestyled, which Place sets just before calling Fill.
                Tooltip(tile.Tooltip, kind, allies.Commands, laidOutRestyled);
            }
        }

        // A tiered drone is named with its tier; anything else keeps its own name.
        private static string ShownName(Kind kind)
        {
            return DroneTier.HasTier(kind.Drone) ? DroneTier.Name(kind.Name, kind.BaseNameToken, kind.Tier) : kind.Name;
        }

        // What hovering the tile shows: the drone's color, its name, its description, and the
        // command line when the player can command drones.
        private static void Tooltip(TooltipProvider tooltip, Kind kind, bool commands, bool restyled)
        {
            DroneDef drone = kind.Drone;
            if (!drone)
            {
                // Tiles without a drone definition get an empty title and body.
                tooltip.titleColor = UnityEngine.Color.clear;
                tooltip.overrideTitleText = "";
                tooltip.overrideBodyText = "";
                return;
            }

            string ability = Description(drone);
            // Restyled tooltips take the header text color for the description; otherwise the
            // notification blue is used.
            string detail = ability.Length > 0 ? Colored(ability, restyled ? Palette.HeaderText : NotificationDescription) : "";
            // The command line is added only for a player whose body has the command skill and a
            // drone that has a command token.
            if (commands && !string.IsNullOrWhiteSpace(drone.droneTechCommandToken))
            {
                detail += (detail.Length > 0 ? CommandSeparator : "")
                    + Colored(Language.GetStringFormatted(CommandToken, Language.GetString(drone.droneTechCommandToken)), NotificationCommand);
            }

            tooltip.titleColor = ColorCatalog.GetColor(drone.color);
            // Tiered drones show their base name with a tier badge in the title; others show the
            // kind's name.
            tooltip.overrideTitleText = DroneTier.HasTier(drone)
                ? DroneTier.WithBadge(DroneTier.BaseName(kind.Name, kind.BaseNameToken, kind.Tier), kind.Tier)
                : kind.Name;
            tooltip.bodyColor = TooltipBodyColor;
            tooltip.overrideBodyText = detail;
        }

        // With LookingGlass, the drone's skill description; otherwise its pickup line, or else
        // its full description.
        private static string Description(DroneDef drone)
        {
            // A token with no translation yields an empty string, so each fallback is tried in
            // turn.
            string looking = PickupDescriptions.LookingGlass() ? Text(drone.skillDescriptionToken) : "";
            if (looking.Length > 0) return looking;
            string token = Text(drone.pickupToken);
            return token.Length > 0 ? token : Text(drone.descriptionToken);
        }

        // The token itself when the game has no line for it, which is how Language says a key was
        // never found; that is not text and is left out.
        private static string Text(string token)
        {
            if (string.IsNullOrEmpty(token)) return "";
            string text = Language.GetString(token);
            // Comparing to the token tells a found translation from a missing one.
            return text != token ? text : "";
        }

        private static string Colored(string text, Color color)
        {
            return "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>";
        }

        private static bool Restyled()
        {
            // Both settings must be on for tooltips to use the restyled colors.
            return SevenUIPlugin.Settings.FlatPanels.Value && SevenUIPlugin.Settings.RestyleTooltips.Value;
        }

        private ScoreboardStrip RowOf(CharacterMaster player)
        {
            // Only rows that already have a summary are searched, so a row without one is not
            // found.
            foreach (ScoreboardStrip strip in summaries.Keys)
            {
                if (strip && strip.master == player) return strip;
            }
            return null;
        }

        // Lays the tiles out in as many columns as fit, and returns the face's height.
        private float Layout(PlayerAllies allies, float width)
        {
            var inner = Mathf.Max(0f, width - 2f * PaddingX);
            // At width 600, inner is about 571.3 and (571.3 + 6.1) / (174.0 + 6.1) ≈ 3.2, so 3
            // columns; at least one column is always used.
            var columns = Mathf.Max(1, Mathf.FloorToInt((inner + TileGap) / (TileMinWidth + TileGap)));
            // The tiles share the full width.
            var tileWidth = (inner - (columns - 1) * TileGap) / columns;

            // Tiles start below the light strip, the header and the top padding.
            var yDown = StripHeight + HeaderHeight + PaddingY;
            for (var i = 0; i < tileCount; i++)
            {
                // Tiles fill rows left to right: with 3 columns, tile 4 is in column 1 of row 1.
                var col = i % columns;
                var row = i / columns;
                Tile box = tiles[i];
                StatsSection.TopLeft(box.Rect, PaddingX + col * (tileWidth + TileGap), yDown + row * (TileHeight + TileGap), tileWidth, TileHeight);

                var textLeft = TileInset + TilePortrait + TileTextGap;
                // Clamped at zero so a very narrow tile never gets a negative text width.
                var textWidth = Mathf.Max(0f, tileWidth - textLeft - TileInset);
                StatsSection.TopLeft(box.Label.rectTransform, textLeft, TileNameTop, textWidth, 1.25f * TileNameSize);
                StatsSection.TopLeft(box.Bar, textLeft, BarTop, textWidth, BarHeight);
                LayOutSegments(box, textWidth);
            }

            // Ceiling division: 7 tiles in 3 columns give 3 rows.
            var rows = (tileCount + columns - 1) / columns;
            // The height adds gaps only between rows plus bottom padding, matching the top offsets
            // used above.
            return yDown + rows * TileHeight + Mathf.Max(0, rows - 1) * TileGap + PaddingY;
        }

        private Tile NewTile()
        {
            Image image = UiFactory.NewImage(TileName, face, TileFace);
            // The tile image receives pointer events so its tooltip can show; portrait and text
            // turn raycasts off.
            image.raycastTarget = true;
            var tile = new Tile { Rect = image.rectTransform };
            tile.Tooltip = image.gameObject.AddComponent<TooltipProvider>();
            tile.Tooltip.titleColor = UnityEngine.Color.clear;

            RectTransform slot = UiFactory.NewImage("PortraitSlot", tile.Rect, Palette.ItemSlot).rectTransform;
            StatsSection.TopLeft(slot, TileInset, TileInset, TilePortrait, TilePortrait);
            tile.Portrait = NewPortrait(slot);

            tile.Label = NewText("Label", tile.Rect, TileNameSize, Palette.Text);
            tile.Label.fontStyle = FontStyles.Bold;
            tile.Label.enableWordWrapping = false;
            tile.Label.overflowMode = TextOverflowModes.Ellipsis;

            // The health bar; its segments are added as they are needed.
            tile.Bar = UiFactory.NewObject("Health", tile.Rect);
            return tile;
        }

        private static void Segments(Tile tile, int count)
        {
            // Segments are created on demand and never removed; extras are hidden instead.
            while (tile.Segments.Count < count)
            {
                RectTransform slot = UiFactory.NewImage("Segment", tile.Bar, Palette.Trough).rectTransform;
                // Each fill stretches over its trough; SetFill later narrows it by moving
                // anchorMax.x.
                RectTransform piece = UiFactory.NewImage("Fill", slot, Palette.Health).rectTransform;
                piece.anchorMin = Vector2.zero;
                piece.anchorMax = Vector2.one;
                piece.offsetMin = piece.offsetMax = Vector2.zero;
                tile.Segments.Add(slot);
                tile.Fills.Add(piece);
            }

            for (var i = 0; i < tile.Segments.Count; i++)
            {
                var shown = i < count;
                // Toggled only when the state differs, avoiding redundant activation calls.
                if (tile.Segments[i].gameObject.activeSelf != shown) tile.Segments[i].gameObject.SetActive(shown);
            }
        }

        private static void LayOutSegments(Tile tile, float width)
        {
            var count = 0;
            // Counts active segments, which Segments left as a prefix of the list, so indices 0 to
            // count−1 are the visible ones.
            foreach (RectTransform segment in tile.Segments)
            {
                if (segment.gameObject.activeSelf) count++;
            }
            if (count == 0) return;

            // Gaps go only between pieces: with 4 pieces, three gaps are taken from the width
            // before dividing by four.
            var each = (width - (count - 1) * SegmentGap) / count;
            for (var i = 0; i < count; i++)
                StatsSection.TopLeft(tile.Segments[i], i * (each + SegmentGap), 0f, each, BarHeight);
        }

        // Up to twelve members: one segment each, at that member's fraction. More: the lone
        // fill, at the average over all of them.
        private static void ShowHealth(Tile tile, Kind kind)
        {
            var count = kind.Members.Count;
            if (count > MaxSegments)
            {
                // With 15 members at full, half, or no health the fill is the mean of their
                // fractions.
                var total = 0f;
                foreach (CharacterMaster member in kind.Members) total += HealthOf(member);
                SetFill(tile.Fills[0], total / count);
                return;
            }

            // Fills beyond count keep old values but belong to segments hidden by Segments.
            for (var i = 0; i < count && i < tile.Fills.Count; i++) SetFill(tile.Fills[i], HealthOf(kind.Members[i]));
        }

        private static float HealthOf(CharacterMaster member)
        {
            CharacterBody body = member ? member.GetBody() : null;
            // A destroyed member, or one without a body or health component, reads as empty; the
            // fraction is clamped to 0..1.
            return body && body.healthComponent ? Mathf.Clamp01(body.healthComponent.combinedHealthFraction) : 0f;
        }

        // Written only when it changed.
        private static void SetFill(RectTransform fill, float fraction)
        {
            // Since anchorMin is zero and offsets are zero, a fraction of 0.4 makes the fill cover
            // the left 40% of its trough.
            if (!Mathf.Approximately(fill.anchorMax.x, fraction)) fill.anchorMax = new Vector2(fraction, 1f);
        }

        private static RawImage NewPortrait(RectTransform slot)
        {
            RawImage image = UiFactory.NewObject("Portrait", slot).gameObject.AddComponent<RawImage>();
            image.raycastTarget = false;
            UiFactory.Stretch(image.rectTransform);
            return image;
        }

        private static void TopRow(RectTransform rect, float top, float height, float inset)
        {
            // Anchored across the top edge; offsets place the row from top down to top + height,
            // inset on both sides.
            UiFactory.Stretch(rect, new Vector2(0f, 1f), Vector2.one, new Vector2(inset, -(top + height)), new Vector2(-inset, -top));
        }

        private TMP_Text NewText(string name, Transform parent, float size, Color color)
        {
            TextMeshProUGUI text = UiFactory.NewObject(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            // Without a style source the default TextMeshPro font is kept.
            if (style)
            {
                text.font = style.font;
                text.fontSharedMaterial = style.fontSharedMaterial;
                HudFontSwapper.StartInGameFont(text);
            }
            text.fontSize = size;
            text.color = color;
            text.alignment = TextAlignmentOptions.TopLeft;
            text.enableWordWrapping = false;
            text.raycastTarget = false;
            return text;
        }

        /// <summary>
        /// One tile's worth of allies: minions sharing name, tier and direct leader.
        /// </summary>
        public sealed class Kind
        {
            public string Name;
            public int Tier;
            public string BaseNameToken;
            public CharacterMaster Leader;
            public Texture Portrait;
            public DroneDef Drone;
            public readonly List<CharacterMaster> Members = new List<CharacterMaster>();
        }

        /// <summary>
        /// A player's gathered allies; Total counts members over all kinds and Shape hashes what
        /// the tiles draw.
        /// </summary>
        public sealed class PlayerAllies
        {
            public CharacterMaster Player;
            public int Total;
            public int Shape;
            public bool Commands;
            public readonly List<Kind> Kinds = new List<Kind>();
        }

        /// <summary>
        /// Built once by NewTile and reused; Segments and Fills are parallel lists, the fill at
        /// each index sitting inside the segment at the same index.
        /// </summary>
        private sealed class Tile
        {
            public RectTransform Rect;
            public RawImage Portrait;
            public TMP_Text Label;
            public TooltipProvider Tooltip;
            public RectTransform Bar;
            public readonly List<RectTransform> Fills = new List<RectTransform>();
            public readonly List<RectTransform> Segments = new List<RectTransform>();
        }
    }
}
