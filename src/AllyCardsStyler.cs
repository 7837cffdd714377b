/*
 * Restyles the HUD's ally cards with flat panels and keeps them regrouped, compacted and folded so
 * they fit above the chat box. Apply records and flattens each card's panel and health trough. It
 * also finds the card manager's container, the chat rect and a CanvasGroup, and hooks Place onto
 * Canvas.willRenderCanvases. Restore undoes all of it. Each Update sorts the cards into kinds and
 * then into per-player sections, with the viewer's own allies last. From the room above the chat
 * it picks compacting and folding, then records target y positions that Place reapplies before
 * every canvas render. Per-card looks, shared parts and tier names are cached and dropped once a
 * card is destroyed.
 */
namespace SevenUI
{
    using RoR2;
    using RoR2.UI;
    using System.Collections.Generic;
    using System.Text;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Style only: each ally card gets a flat panel and a flat trough behind its health bar.
    ///
    /// Allies sharing a name and tier under the same owner are one kind and share a single card. When the full cards would not fit above the chat box, single allies compact to one row, and when that is still not enough, each block folds what does not fit into a more row. The card container stretches down to hold the cards and is hidden while the scoreboard is open.
    /// </summary>
    internal sealed class AllyCardsStyler : IStyler
    {
        /// <summary>
        /// Bounds the owner walk in OwnerOf, so a long or looping minionOwnership chain stops and
        /// the kind falls to the viewer's section.
        /// </summary>
        private const int MaxLeaderDepth = 8;
        /// <summary>
        /// Child of the health bar whose Image StyleCard flattens into the trough colour.
        /// </summary>
        private const string TroughName = "BackgroundPanel";
        /// <summary>
        /// Space kept between the chat box's top edge and the room the cards may use; Room
        /// subtracts it.
        /// </summary>
        private const float ChatGap = 8.188332f;
        /// <summary>
        /// Slack used in every height and position comparison, so float noise does not flip
        /// compacting, folding or a re-stretch from frame to frame.
        /// </summary>
        private const float SizeTolerance = 0.01f;

        private readonly HUD hud;
        private readonly Transform root;
        private RectTransform container;
        private AllyCardManager cardManager;
        private RectTransform chat;
        /// <summary>
        /// Found or added on the container in Apply; Update zeroes its alpha and turns off raycasts
        /// while the scoreboard is open.
        /// </summary>
        private CanvasGroup hider;
        /// <summary>
        /// How far Stretch has pulled the container's bottom below its own height; Room and Stretch
        /// subtract it to recover the layout's settled height.
        /// </summary>
        private float stretch;
        private readonly StyleRecorder recorder = new StyleRecorder();
        private readonly List<AllyCardController> cards = new List<AllyCardController>();
        /// <summary>
        /// Current kinds in display order, rebuilt each Update; spareKinds recycles Kind objects
        /// and unsorted is scratch space for BuildSections.
        /// </summary>
        private readonly List<Kind> kinds = new List<Kind>();
        private readonly Stack<Kind> spareKinds = new Stack<Kind>();
        private readonly List<Kind> unsorted = new List<Kind>();
        /// <summary>
        /// Sections by Index: pool[0] holds the viewer's own allies, later entries one per player;
        /// kept across frames so their more rows are reused, while active lists those in use this
        /// frame.
        /// </summary>
        private readonly List<Section> pool = new List<Section>();
        private readonly List<Section> active = new List<Section>();
        /// <summary>
        /// Each shown lead card's rect and the anchored y it must sit at, filled by Update and
        /// enforced by Place.
        /// </summary>
        private readonly List<(RectTransform, float)> places = new List<(RectTransform, float)>();
        private readonly Dictionary<AllyCardController, AllyCompactCard> looks = new Dictionary<AllyCardController, AllyCompactCard>();
        /// <summary>
        /// Parts attached to the lead card of a shared kind, removed when the card stops leading or
        /// the kind stops being shared.
        /// </summary>
        private readonly Dictionary<AllyCardController, AllyKindParts> shared = new Dictionary<AllyCardController, AllyKindParts>();
        /// <summary>
        /// Caches body, tier and label text so DroneTier.Name runs again only when a card's body or
        /// tier changes.
        /// </summary>
        private readonly Dictionary<AllyCardController, (CharacterBody body, int tier, string text)> tierNames = new Dictionary<AllyCardController, (CharacterBody body, int tier, string text)>();
        private readonly AllyNames names = new AllyNames();
        /// <summary>
        /// Scratch list, since a dictionary cannot lose keys while its keys are being enumerated.
        /// </summary>
        private readonly List<AllyCardController> goneCards = new List<AllyCardController>();
        /// <summary>
        /// Reused buffer for GetWorldCorners in Room; index 1 is the top-left corner.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];

        public AllyCardsStyler(HUD hud, Transform root)
        {
            this.hud = hud;
            this.root = root;
        }

        public bool Compact { get; private set; }

        public int HiddenCount { get; private set; }

        public bool Enabled => SevenUIPlugin.Settings.FlatPanels.Value;

        public void Apply()
        {
            // Without the left cluster nothing is styled and Place is not hooked.
            Transform column = root.Find("MainContainer/MainUIArea/SpringCanvas/LeftCluster");
            if (!column)
            {
                return;
            }

            // Includes inactive cards; bagged-card controllers are removed, so they are neither
            // styled nor grouped.
            column.GetComponentsInChildren(true, cards);
            cards.RemoveAll(card => card is BaggedCardController);
            foreach (AllyCardController card in cards)
            {
                StyleCard(card);
            }

            // Registered per Apply to match Restore; placing runs every rendered frame so the layout does not move the cards back.
            Canvas.willRenderCanvases -= Place;
            // The removal just above keeps repeated Apply calls at a single subscription.
            Canvas.willRenderCanvases += Place;
            // The card manager and its container are looked up only when no live container is
            // held; stretch resets because a new container has not been pulled down yet.
            if (!container)
            {
                cardManager = column.GetComponentInChildren<AllyCardManager>(true);
                container = cardManager ? (RectTransform)cardManager.transform : null;
                stretch = 0;
            }

            // Any CanvasGroup already on the container is reused; Restore resets its alpha and
            // raycasts but leaves the component in place.
            if (container && !hider)
            {
                hider = container.GetComponent<CanvasGroup>();
                if (!hider)
                {
                    hider = container.gameObject.AddComponent<CanvasGroup>();
                }
            }

            if (!chat)
            {
                ChatBox box = root.GetComponentInChildren<ChatBox>(true);
                // Prefers the chat box's standard rect and falls back to the ChatBox's own
                // transform; null without a chat box, and Room then uses the settled height alone.
                chat = !box ? null : box.standardChatboxRect ? box.standardChatboxRect : (RectTransform)box.transform;
            }
        }

        public void Restore()
        {
            // Unhooked first so Place stops moving cards during teardown.
            Canvas.willRenderCanvases -= Place;
            places.Clear();
            // Tier-renamed labels get the body's best name back; a card whose master has no body
            // keeps its current text.
            foreach (AllyCardController card in tierNames.Keys)
            {
                CharacterBody body = card && card.sourceMaster ? card.sourceMaster.GetBody() : null;
                if (body && card.nameLabel)
                {
                    card.nameLabel.text = Util.GetBestBodyName(body.gameObject);
                }
            }

            tierNames.Clear();
            foreach (KeyValuePair<AllyCardController, AllyKindParts> entry in shared)
            {
                entry.Value.Remove(entry.Key);
            }

            shared.Clear();
            foreach (AllyCompactCard look in looks.Values)
            {
                look.Revert();
            }

            looks.Clear();
            // Every pooled section's row is destroyed, not only active ones, since rows of unused
            // sections are hidden but still alive.
            foreach (Section section in pool)
            {
                section.Row?.Destroy();
            }

            pool.Clear();
            active.Clear();
            kinds.Clear();
            // With needed 0, wanted is 0 and offsetMin moves back up by the current stretch,
            // returning the container to its own size.
            Stretch(0);
            if (hider)
            {
                hider.alpha = 1;
                hider.blocksRaycasts = true;
            }

            cards.Clear();
            names.Clear();
            Compact = false;
            HiddenCount = 0;
            recorder.Restore();
        }

        public void Update()
        {
            // The scoreboard counts as open only while its panel object is active.
            bool scoreboard = hud && hud.scoreboardPanel && hud.scoreboardPanel.activeSelf;
            if (hider)
            {
                float alpha = scoreboard ? 0 : 1;
                // Alpha is written only on a change, and raycast blocking follows it so hidden
                // cards take no clicks.
                if (hider.alpha != alpha)
                {
                    hider.alpha = alpha;
                    hider.blocksRaycasts = !scoreboard;
                }
            }

            // Destroyed cards drop out through Unity's null check, and ForgetGoneCards then clears
            // their cached state.
            cards.RemoveAll(card => !card);
            ForgetGoneCards();
            // With no container or no cards, every pooled more row is hidden and layout is
            // skipped; Compact and HiddenCount keep their last values.
            if (!container || cards.Count == 0)
            {
                foreach (Section idle in pool)
                {
                    idle.Row?.Hide();
                }

                return;
            }

            SortIntoKinds();
            foreach (AllyCardController card in cards)
            {
                ShowTier(card);
            }

            // full adds every kind's lead full height, whether or not it could compact.
            float room = Room();
            float full = 0;
            foreach (Kind kind in kinds)
            {
                full += LookOf(kind.Lead).FullHeight;
            }

            // Single allies compact only when the full cards would not fit above the chat.
            bool compactable = SevenUIPlugin.Settings.CompactAllyCards.Value;
            // Example: room 300 and full 320 turn compacting on, so single non-player allies
            // shrink to one row each.
            bool compacting = compactable && full > room + SizeTolerance;
            float needed = 0;
            foreach (Kind kind in kinds)
            {
                needed += Height(kind, compacting);
            }

            // Folding is asked for only when compacting is allowed and even the compacted layout
            // still overruns the room.
            FitSections(compacting, room, compactable && needed > room + SizeTolerance);
            float height = 0;
            int hidden = 0;
            float viewed = 0;
            places.Clear();
            // Stacks downward from y 0: each shown lead card goes at -viewed and viewed grows by
            // its height. A section's more row sits below its shown allies and adds RowHeight.
            foreach (Section section in active)
            {
                if (section.Player != null)
                {
                    ShowKind(section.Player, compacting, true);
                    // height tracks the tallest shown kind and later sizes the container.
                    height = Mathf.Max(height, Height(section.Player, compacting));
                    places.Add((section.Player.Lead.rectTransform, -viewed));
                    viewed += Height(section.Player, compacting);
                }

                section.Overflow.Clear();
                int folded = 0;
                bool indent = true;
                for (int index = 0; index < section.Allies.Count; index++)
                {
                    Kind kind = section.Allies[index];
                    bool shown = index < section.Shown;
                    // Allies below Shown stay visible; the rest go to ShowKind with fits false and
                    // are counted as folded.
                    ShowKind(kind, compacting, shown);
                    if (shown)
                    {
                        height = Mathf.Max(height, Height(kind, compacting));
                        places.Add((kind.Lead.rectTransform, -viewed));
                        viewed += Height(kind, compacting);
                    }
                    else
                    {
                        // Counts living members, at least one, so a kind whose members are all
                        // dead still counts once.
                        folded += Mathf.Max(1, kind.Members.Count);
                        // The row is indented only when every folded kind is: with one indented
                        // and one plain folded kind, indent ends false.
                        indent &= kind.Indent;
                        section.Overflow.Add(kind.Lead);
                    }
                }

                section.HiddenAllies = folded;
                hidden += folded;
                if (folded > 0)
                {
                    // The padding comes from the first kind in display order and is used for every
                    // section's row.
                    int padding = PaddingLeft(kinds[0].Lead);
                    // A row is built on first need and rebuilt when the previous one is no longer
                    // alive, taking the first card's name label and the section's pool index.
                    if (section.Row == null || !section.Row.Alive)
                    {
                        section.Row = new AllyMoreRow(container, cards[0].nameLabel, padding, section.Index);
                    }

                    float indentWidth = indent ? GameIndent() : 0;
                    section.Row.Show(viewed, section.Overflow, folded, padding, indentWidth);
                    viewed += AllyCompactCard.RowHeight;
                }
                else
                {
                    section.Row?.Hide();
                }
            }

            // Pooled sections not active this frame hide their rows.
            foreach (Section unused in pool)
            {
                if (!active.Contains(unused))
                {
                    unused.Row?.Hide();
                }
            }

            Compact = compacting;
            HiddenCount = hidden;
            // Asks for the card count times the tallest shown kind: 5 cards with a tallest height
            // of 40 want 200. Stretch only extends past the settled height.
            Stretch(cards.Count * height);
            // Applies positions now instead of waiting for the next render.
            Place();
        }

        /// <summary>
        /// The viewer's own allies fill first, leaving a more row's room for every player block with allies; then each player's allies fill in order, keeping room for the more rows of the blocks after it. When the players and their more rows alone do not fit, every ally stays folded.
        /// </summary>
        private void FitSections(bool compact, float room, bool fold)
        {
            // starting sums the player cards. sections counts sections with allies, each possibly
            // needing a more row. blocksWithAllies counts player sections with allies, and
            // leftover is the viewer's section.
            float starting = 0;
            int sections = 0;
            int blocksWithAllies = 0;
            Section leftover = null;
            foreach (Section section in active)
            {
                if (section.Player != null)
                {
                    starting += Height(section.Player, compact);
                    blocksWithAllies += section.Allies.Count > 0 ? 1 : 0;
                }
                else
                {
                    leftover = section;
                }

                sections += section.Allies.Count > 0 ? 1 : 0;
                // Shown resets on each call: all allies when not folding, otherwise zero, and Fill
                // adds from there.
                section.Shown = fold ? 0 : section.Allies.Count;
            }

            if (!fold)
            {
                return;
            }

            // Even with no allies shown, players plus a row per section with allies must fit. Say
            // RowHeight is 30: players at 150 plus two rows is 210, over a room of 200, so every
            // ally stays folded.
            if (starting + AllyCompactCard.RowHeight * sections > room + SizeTolerance)
            {
                return;
            }

            float own = 0;
            if (leftover != null)
            {
                // The viewer's block is filled first, against the room left after the players and
                // a more row for each player block with allies.
                float limit = room - starting - AllyCompactCard.RowHeight * blocksWithAllies;
                own = Fill(leftover, compact, 0, limit, 0);
            }

            // Player blocks are then filled in display order against the full room, with used
            // carrying all height taken so far.
            float used = starting + own;
            int later = blocksWithAllies;
            foreach (Section section in active)
            {
                if (section.Player != null)
                {
                    // later is decremented before Fill, so it counts only the blocks after this
                    // one whose rows Fill must reserve.
                    later -= section.Allies.Count > 0 ? 1 : 0;
                    used += Fill(section, compact, used, room, later);
                }
            }
        }

        /// <summary>
        /// Takes kinds in order while the kind, a more row for any kinds after it, and the more rows of the later blocks still fit.
        /// </summary>
        private float Fill(Section section, bool compact, float used, float limit, int laterRows)
        {
            float starting = used;
            float allowance = AllyCompactCard.RowHeight * laterRows;
            while (section.Shown < section.Allies.Count)
            {
                // A kind fits only if a more row still fits below it when kinds remain after it.
                float height = Height(section.Allies[section.Shown], compact);
                float more = section.Shown < section.Allies.Count - 1 ? AllyCompactCard.RowHeight : 0;
                // Example: used 100, kind 40, more row 30, allowance 30 sum to 200, which fits a
                // limit of 200.
                if (used + height + more + allowance > limit + SizeTolerance)
                {
                    break;
                }

                used += height;
                section.Shown++;
            }

            // A row is charged whenever anything stays folded, including when no kind fit at all.
            if (section.Shown < section.Allies.Count)
            {
                used += AllyCompactCard.RowHeight;
            }

            // Returns only the height this block added, so callers can add it to their running
            // total.
            return used - starting;
        }

        private static bool IsPlayer(Kind kind)
        {
            // A kind is a player when its lead's master has a PlayerCharacterMasterController.
            CharacterMaster master = kind.Lead.sourceMaster;
            return master && master.playerCharacterMasterController;
        }

        /// <summary>
        /// A compact kind takes one row; any other kind takes its lead card's full height.
        /// </summary>
        private float Height(Kind kind, bool compact)
        {
            return Compacts(kind, compact) ? AllyCompactCard.RowHeight : LookOf(kind.Lead).FullHeight;
        }

        /// <summary>
        /// Only single allies compact: a shared kind and a player keep the full card.
        /// </summary>
        private static bool Compacts(Kind kind, bool compact)
        {
            return compact && !kind.Shared && !IsPlayer(kind);
        }

        private void Place()
        {
            // Unhooks itself once the HUD root is destroyed, so the static event stops calling
            // into a dead HUD.
            if (!root)
            {
                Canvas.willRenderCanvases -= Place;
                return;
            }

            foreach ((RectTransform rect, float top) in places)
            {
                if (!rect)
                {
                    continue;
                }

                Vector2 position = rect.anchoredPosition;
                // Only y is corrected, and only beyond the tolerance, so a card already in place
                // is left untouched.
                if (Mathf.Abs(position.y - top) > SizeTolerance)
                {
                    rect.anchoredPosition = new Vector2(position.x, top);
                }
            }
        }

        private static int PaddingLeft(AllyCardController card)
        {
            HorizontalLayoutGroup layout = card ? card.GetComponent<HorizontalLayoutGroup>() : null;
            // Zero when there is no card or no HorizontalLayoutGroup on it.
            return layout ? layout.padding.left : 0;
        }

        /// <summary>
        /// The game's own indent, so a more row lines up with the indented cards it folds.
        /// </summary>
        private float GameIndent()
        {
            return cardManager ? cardManager.indentWidth : 0;
        }

        private void SetIndent(AllyCardController card, bool indent)
        {
            // Only a real change marks the container for a layout rebuild.
            if (card.shouldIndent == indent)
            {
                return;
            }

            card.shouldIndent = indent;
            if (container)
            {
                LayoutRebuilder.MarkLayoutForRebuild(container);
            }
        }

        private void ShowTier(AllyCardController card)
        {
            CharacterMaster master = card.sourceMaster;
            // Players and cards without a label or master are left alone, as are bodies
            // DroneTier.HasTier rejects and masters NameOf cannot name.
            if (!card.nameLabel || !master || master.playerCharacterMasterController)
            {
                return;
            }

            CharacterBody body = master.GetBody();
            if (!DroneTier.HasTier(body))
            {
                return;
            }

            string plain = NameOf(master, out int tier);
            if (plain == null)
            {
                return;
            }

            // The cached text is rebuilt when the card has none or its body or tier changed.
            if (!tierNames.TryGetValue(card, out (CharacterBody body, int tier, string text) stored) || stored.body != body || stored.tier != tier)
            {
                stored = (body, tier, DroneTier.Name(plain, body.baseNameToken, tier));
                tierNames[card] = stored;
            }

            // The label is rewritten only when it differs, which also restores the tier text if
            // something reset it; TierBadge.Attach runs before each rewrite.
            if (card.nameLabel.text != stored.text)
            {
                TierBadge.Attach(card.nameLabel);
                card.nameLabel.text = stored.text;
            }
        }

        private void ShowKind(Kind kind, bool compact, bool fits)
        {
            foreach (AllyCardController card in kind.Cards)
            {
                // Every card in the kind takes the kind's indent.
                SetIndent(card, kind.Indent);
                AllyCompactCard look = LookOf(card);
                // Non-lead cards lose any shared parts and get the same second Set argument a
                // folded lead gets.
                if (card != kind.Lead)
                {
                    if (shared.TryGetValue(card, out AllyKindParts parts))
                    {
                        parts.Remove(card);
                        shared.Remove(card);
                    }

                    look.Set(false, true);
                    continue;
                }

                // A lead whose kind is no longer shared drops its parts.
                bool leftover = shared.TryGetValue(card, out AllyKindParts stale);
                if (!kind.Shared && leftover)
                {
                    stale.Remove(card);
                    shared.Remove(card);
                }

                look.Set(Compacts(kind, compact), !fits);
                // Single and folded kinds stop here, so parts already on a folded shared lead stay
                // attached but are not updated.
                if (!kind.Shared || !fits)
                {
                    continue;
                }

                if (!leftover)
                {
                    // Parts are added once per lead; a null result leaves the card without them
                    // and it is tried again next frame.
                    stale = AllyKindParts.Add(card);
                    if (stale == null)
                    {
                        continue;
                    }

                    shared.Add(card, stale);
                }

                stale.Update(card, kind.Members);
            }
        }

        private void SortIntoKinds()
        {
            // Last frame's kinds are reset and pushed to the spare stack before any card is
            // sorted.
            foreach (Kind kind in kinds)
            {
                kind.Lead = null;
                kind.Leader = null;
                kind.Indent = false;
                kind.Tier = 0;
                kind.Name = null;
                kind.Members.Clear();
                kind.Cards.Clear();
                spareKinds.Push(kind);
            }

            kinds.Clear();
            bool groups = SevenUIPlugin.Settings.GroupAllyCards.Value;
            foreach (AllyCardController card in cards)
            {
                CharacterMaster master = card.sourceMaster;
                int tier = 0;
                // A name is looked up only with grouping on and for non-player masters; a null
                // name makes each card its own kind.
                string name = groups && master && !master.playerCharacterMasterController ? NameOf(master, out tier) : null;
                CharacterMaster owner = master && master.minionOwnership ? master.minionOwnership.ownerMaster : null;
                Kind kind = null;
                if (name != null)
                {
                    // Linear search on name, tier and owner; the first card of a new kind becomes
                    // its lead.
                    foreach (Kind existing in kinds)
                    {
                        if (existing.Name == name && existing.Tier == tier && existing.Leader == owner)
                        {
                            kind = existing;
                            break;
                        }
                    }
                }

                if (kind == null)
                {
                    kind = spareKinds.Count > 0 ? spareKinds.Pop() : new Kind();
                    kind.Lead = card;
                    kind.Leader = owner;
                    kind.Tier = tier;
                    kind.Name = name;
                    kinds.Add(kind);
                }

                kind.Cards.Add(card);
                // Only living masters count as members, and the lead moves to a living card.
                // Example: cards A dead, B and C alive make B the lead with two members, so the
                // kind is shared.
                if (IsAlive(master))
                {
                    kind.Members.Add(master);
                    if (!IsAlive(kind.Lead.sourceMaster))
                    {
                        kind.Lead = card;
                    }
                }
            }

            foreach (Kind kind in kinds)
            {
                // Indent is set after every kind exists, from whether the owner has a card of its
                // own.
                kind.Indent = HasCard(kind.Leader);
            }

            BuildSections();
        }

        /// <summary>
        /// Whether the owner has a card of its own to indent under.
        /// </summary>
        private bool HasCard(CharacterMaster master)
        {
            if (!master)
            {
                return false;
            }

            foreach (AllyCardController card in cards)
            {
                if (card.sourceMaster == master)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sections: each player's block in card order, then the viewer's own allies last. An ally belongs to the first player found walking up its owners, a few steps at most; otherwise it counts as the viewer's.
        /// </summary>
        private void BuildSections()
        {
            unsorted.Clear();
            unsorted.AddRange(kinds);
            kinds.Clear();
            active.Clear();
            foreach (Section section in pool)
            {
                section.Player = null;
                section.Allies.Clear();
            }

            // pool[0] is kept for the viewer's own allies, so players take indices from 1 and
            // sections ends one past the last player.
            int sections = 1;
            // Each player kind opens its own section in card order, reusing pooled sections.
            foreach (Kind kind in unsorted)
            {
                if (IsPlayer(kind))
                {
                    SectionAt(sections++).Player = kind;
                }
            }

            // Ensures pool[0] exists even without players, since OwnerOf and the visiting loop
            // read it.
            SectionAt(0);
            foreach (Kind kind in unsorted)
            {
                if (!IsPlayer(kind))
                {
                    // OwnerOf checks only indices below sections, so pooled sections left over
                    // from earlier frames are ignored.
                    OwnerOf(kind, sections).Allies.Add(kind);
                }
            }

            // Visits players' sections first and the viewer's last: offset % sections reaches 0
            // only at offset == sections. With two players, sections is 3 and the order is pool[1],
            // pool[2], pool[0].
            for (int offset = 1; offset <= sections; offset++)
            {
                Section section = pool[offset % sections];
                // Empty sections are skipped; kinds is rebuilt here in display order.
                if (section.Player == null && section.Allies.Count == 0)
                {
                    continue;
                }

                active.Add(section);
                if (section.Player != null)
                {
                    kinds.Add(section.Player);
                }

                kinds.AddRange(section.Allies);
            }
        }

        private Section OwnerOf(Kind kind, int playerSections)
        {
            // The walk starts at the kind's owner, not its own master. A turret owned by a drone
            // owned by a player matches that player's section on the second step.
            CharacterMaster master = kind.Leader;
            for (int steps = 0; master && steps < MaxLeaderDepth; steps++)
            {
                for (int index = 1; index < playerSections; index++)
                {
                    if (pool[index].Player.Lead.sourceMaster == master)
                    {
                        return pool[index];
                    }
                }

                // A master without minionOwnership ends the walk, and the kind goes to pool[0].
                master = master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            }

            return pool[0];
        }

        private Section SectionAt(int index)
        {
            // Grows the pool until the index exists; each new section's Index is its position.
            while (pool.Count <= index)
            {
                pool.Add(new Section {Index = pool.Count});
            }

            return pool[index];
        }

        private static bool IsAlive(CharacterMaster master)
        {
            if (!master)
            {
                return false;
            }

            CharacterBody body = master.GetBody();
            // False for a missing master, body or health component, or a dead one.
            return body && body.healthComponent && body.healthComponent.alive;
        }

        /// <summary>
        /// The listing's name for a minion, with its tier.
        /// </summary>
        private string NameOf(CharacterMaster master, out int tier)
        {
            return names.NameOf(master, cards.Count, out tier);
        }

        /// <summary>
        /// The height the cards may take: the container's settled height, capped at the space above the chat box.
        /// </summary>
        private float Room()
        {
            // The container's own height, with the stretch this class added taken back out.
            float settled = container.rect.height - stretch;
            if (!chat)
            {
                return settled;
            }

            chat.GetWorldCorners(corners);
            // The chat's top-left corner in the container's space; with yMax 0, chat top -500 and
            // settled 450, the result is min(450, 500 - ChatGap) = 450.
            float chatTop = container.InverseTransformPoint(corners[1]).y;
            return Mathf.Min(settled, container.rect.yMax - chatTop - ChatGap);
        }

        private void Stretch(float needed)
        {
            if (!container)
            {
                return;
            }

            // wanted is how far needed exceeds the settled height, never negative.
            float settled = container.rect.height - stretch;
            float wanted = Mathf.Max(0, needed - settled);
            if (Mathf.Abs(wanted - stretch) < SizeTolerance)
            {
                return;
            }

            // Example: settled 300, needed 360, stretch 20 give wanted 60, so the bottom drops 40
            // more and stretch becomes 60.
            container.offsetMin -= new Vector2(0, wanted - stretch);
            stretch = wanted;
        }

        private AllyCompactCard LookOf(AllyCardController card)
        {
            // Each card's look is created lazily and kept until the card is destroyed or Restore
            // runs.
            if (!looks.TryGetValue(card, out AllyCompactCard found))
            {
                found = new AllyCompactCard(card);
                looks.Add(card, found);
            }

            return found;
        }

        private void ForgetGoneCards()
        {
            foreach (AllyCardController card in looks.Keys)
            {
                if (!card)
                {
                    goneCards.Add(card);
                }
            }

            foreach (AllyCardController card in shared.Keys)
            {
                if (!card)
                {
                    goneCards.Add(card);
                }
            }

            foreach (AllyCardController card in tierNames.Keys)
            {
                if (!card)
                {
                    goneCards.Add(card);
                }
            }

            // A card can be gathered from several dictionaries, and removing a key that is already
            // gone does nothing.
            foreach (AllyCardController card in goneCards)
            {
                looks.Remove(card);
                shared.Remove(card);
                tierNames.Remove(card);
            }

            goneCards.Clear();
        }

        private void StyleCard(AllyCardController card)
        {
            Image panel = card.GetComponent<Image>();
            if (panel)
            {
                // Values are recorded before being overwritten so Restore can put them back; a
                // null sprite with the Simple type gives a flat colour fill.
                recorder.Record(panel);
                panel.sprite = null;
                panel.type = Image.Type.Simple;
                panel.color = Palette.Panel;
            }

            // A card without a health bar gets only its panel restyled.
            if (!card.healthBar)
            {
                return;
            }

            // FlatHealthStyles gets the same recorder, so Restore undoes its changes too.
            FlatHealthStyles.Apply(card.healthBar, recorder);
            Transform depletion = card.healthBar.transform.Find(TroughName);
            Image trough = depletion ? depletion.GetComponent<Image>() : null;
            if (trough)
            {
                recorder.Record(trough);
                trough.sprite = null;
                trough.type = Image.Type.Simple;
                trough.color = Palette.Trough;
            }
        }

        public void Describe(StringBuilder output)
        {
            output.AppendLine("  restyled ally card values: " + recorder.Count);
            StringBuilder folded = new StringBuilder();
            foreach (Section section in active)
            {
                if (section.HiddenAllies != 0)
                {
                    // Names the player of each section with folded allies, or the viewer's own for
                    // pool[0].
                    CharacterBody body = section.Player != null && section.Player.Lead.sourceMaster ? section.Player.Lead.sourceMaster.GetBody() : null;
                    folded.Append(" [" + (body ? body.GetUserName() : "viewer's own") + ": " + section.HiddenAllies + " allies in " +
                                    (section.Allies.Count - section.Shown) + " of " + section.Allies.Count + " kinds folded]");
                }
            }

            output.AppendLine("  ally cards: " + cards.Count + " in " + kinds.Count + " kinds, " + shared.Count +
                            " shared, " + (Compact ? "single allies compact" : "full size") + ", allies under the more row: " + HiddenCount +
                            ", room above the chat: " + (container ? Room().ToString("0.#") : "none") + ", container stretched " +
                            stretch.ToString("0.#"));
            output.AppendLine("  ally sections: " + active.Count + " (players, then the viewer's own allies), folded:" +
                            (folded.Length > 0 ? folded.ToString() : " none"));
        }

        /// <summary>
        /// One group of cards: allies sharing a name and tier under the same owner.
        /// </summary>
        private sealed class Kind
        {
            /// <summary>
            /// The card that shows the kind; a card with a living master is preferred.
            /// </summary>
            public AllyCardController Lead;
            /// <summary>
            /// The kind's owner master, not its own; HasCard and OwnerOf use it.
            /// </summary>
            public CharacterMaster Leader;
            public int Tier;
            public string Name;
            public bool Indent;
            /// <summary>
            /// Counts living members only, so several cards with one alive do not make a shared
            /// kind.
            /// </summary>
            public bool Shared => Members.Count > 1;
            public readonly List<CharacterMaster> Members = new List<CharacterMaster>();
            public readonly List<AllyCardController> Cards = new List<AllyCardController>();
        }

        /// <summary>
        /// One owner's block: its player's kind, the allies under it, and the more row that folds the allies the room does not fit.
        /// </summary>
        private sealed class Section
        {
            /// <summary>
            /// Fixed position in the pool, also handed to the section's more row.
            /// </summary>
            public int Index;
            public Kind Player;
            public readonly List<Kind> Allies = new List<Kind>();
            /// <summary>
            /// Lead cards of this frame's folded kinds, passed to the more row.
            /// </summary>
            public readonly List<AllyCardController> Overflow = new List<AllyCardController>();
            /// <summary>
            /// How many leading allies stay visible, set by FitSections and Fill.
            /// </summary>
            public int Shown;
            /// <summary>
            /// Folded member count, shown by Describe.
            /// </summary>
            public int HiddenAllies;
            public AllyMoreRow Row;
        }
    }
}
