/*
 * Adds overlay segments to the boss health bar and repositions them each frame from the current
 * boss group's combat squad. Style creates the segments as disabled children of the fill's parent,
 * stacks them just above the fill, disables the game's delay image and registers everything on the
 * StyleRecorder. It returns null when the fill or its parent is missing. Update sums health,
 * shields, barrier, Lunar Ruin, curse and execute amounts over the squad members at the group's
 * current priority. It turns these into fractions of the group's observed max health, smooths a
 * damage trail and passes the result to Show. Show moves each segment by its anchors and skips
 * segments whose edges have not moved beyond a small tolerance.
 */
using RoR2;
using RoR2.UI;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    // Draws the parts of the boss bar the plain fill does not show: shield
    // blue, void shield, barrier white with its strip, the red trail left by
    // a hit, green healing in flight, purple Lunar Ruin under the health, a
    // grey wash over the missing-health curse, and the yellow edge of the
    // execute threshold.
    //
    // Sections are read from the boss group's own combat squad.
    internal sealed class BossBarEffects
    {
        public const string ShieldName = "SevenUIBossShield";
        public const string VoidShieldName = "SevenUIBossVoidShield";
        public const string BarrierName = "SevenUIBossBarrier";
        public const string BarrierCoverName = "SevenUIBossBarrierCover";
        public const string TrailName = "SevenUIBossTrail";
        public const string HealName = "SevenUIBossHeal";
        public const string LunarRuinName = "SevenUIBossLunarRuin";
        public const string CurseName = "SevenUIBossCurse";
        public const string ExecuteName = "SevenUIBossExecute";

        // SmoothDamp settling time of the damage trail.
        public const float TrailSmoothTime = 0.2f;

        // The margin the healing segment keeps in front of the trail.
        public const float HealLead = 0.01f;

        /// <summary>
        /// Width of the execute mark in bar units; the mark is centred on the threshold.
        /// </summary>
        private const float ExecuteMarkWidth = 2f;

        /// <summary>
        /// The smallest change in a fraction that causes re-placement, and the smallest span Place
        /// will draw.
        /// </summary>
        private const float ChangeTolerance = 0.0001f;

        /// <summary>
        /// All fields are bar fractions from 0 at the left edge to 1 at the right. The End fields
        /// are right edges of segments stacked after health. Barrier and LunarRuin are lengths from
        /// the left edge, and Execute is a single position.
        /// </summary>
        private struct Shares
        {
            public float HealthEnd;
            public float ShieldEnd;
            public float VoidEnd;
            public float FillEnd;
            public float Barrier;
            public float TrailEnd;
            public float HealStart;
            public float LunarRuin;
            public float CurseStart;
            public float Execute;

            /// <summary>
            /// Everything is zero except CurseStart at 1, so Show turns every segment off,
            /// including the execute mark at 0.
            /// </summary>
            public static readonly Shares None = new Shares { CurseStart = 1f };
        }

        private readonly HUDBossHealthBarController boss;
        private readonly HUD? hud;
        private readonly UnityEngine.UI.Image shield;
        private readonly UnityEngine.UI.Image voidShield;
        private readonly UnityEngine.UI.Image barrier;
        private readonly UnityEngine.UI.Image barrierCover;
        private readonly UnityEngine.UI.Image trail;
        private readonly UnityEngine.UI.Image heal;
        private readonly UnityEngine.UI.Image lunarRuin;
        /// <summary>
        /// Size padding taken from the game's Lunar Ruin style, which Place adds around that
        /// segment.
        /// </summary>
        private readonly float lunarRuinSize;
        private readonly UnityEngine.UI.Image curse;
        private readonly UnityEngine.UI.Image execute;

        /// <summary>
        /// viewerObject caches the followed object so Viewer only calls GetComponent when the
        /// target changes.
        /// </summary>
        private GameObject? viewerObject;
        private CharacterBody? viewer;

        /// <summary>
        /// Each of these holds the last from/to a segment was placed at. Unset differs from any
        /// real fraction, so the first Show places every segment.
        /// </summary>
        private Vector2 shownShield = Unset, shownVoidShield = Unset;
        private Vector2 shownCover = Unset, shownBarrier = Unset, shownTrail = Unset;
        private Vector2 shownHeal = Unset, shownLunarRuin = Unset, shownCurse = Unset;
        private float shownExecute = -1f;
        private static readonly Vector2 Unset = new Vector2(-1f, -1f);

        private BossBarEffects(HUDBossHealthBarController boss, HUD? hud,
            UnityEngine.UI.Image shield, UnityEngine.UI.Image voidShield, UnityEngine.UI.Image barrier,
            UnityEngine.UI.Image barrierCover, UnityEngine.UI.Image trail, UnityEngine.UI.Image heal,
            UnityEngine.UI.Image lunarRuin, float lunarRuinSize, UnityEngine.UI.Image curse, UnityEngine.UI.Image execute)
        {
            this.boss = boss;
            this.hud = hud;
            this.shield = shield;
            this.voidShield = voidShield;
            this.barrier = barrier;
            this.barrierCover = barrierCover;
            this.trail = trail;
            this.heal = heal;
            this.lunarRuin = lunarRuin;
            this.lunarRuinSize = lunarRuinSize;
            this.curse = curse;
            this.execute = execute;
        }

        // Null when the segments cannot be built.
        public static BossBarEffects? Style(HUDBossHealthBarController boss, StyleRecorder recorder)
        {
            // Both checks run before anything is changed, so a null result leaves the bar
            // untouched.
            if (!boss.fillRectImage) return null;
            RectTransform? bar = boss.fillRectImage.transform.parent as RectTransform;
            if (!bar) return null;

            // Without a HUD there is no Lunar Ruin style and no viewer for the elite execute
            // threshold.
            HUD? hud = boss.GetComponentInParent<HUD>();

            // The delay layer is the game's soft white flash and belongs to
            // the replaced fill.
            recorder.Disable(boss.delayRectImage);

            // The cover paints trough colour over the part of the game's fill that lies past
            // health and shields, from VoidEnd to FillEnd.
            Image cover = Segment(BarrierCoverName, bar, Palette.Trough, FlatSprite.White, Image.Type.Simple, recorder);
            Image trail = Segment(TrailName, bar, Palette.BossHealthLost, FlatSprite.White, Image.Type.Simple, recorder);
            Image heal = Segment(HealName, bar, Palette.BossHealthHealing, FlatSprite.White, Image.Type.Simple, recorder);
            Image shield = Segment(ShieldName, bar, Palette.Shield, FlatSprite.White, Image.Type.Simple, recorder);
            Image voidShield = Segment(VoidShieldName, bar, Palette.VoidShield, FlatSprite.White, Image.Type.Simple, recorder);
            // Barrier uses a sliced top-strip sprite and is drawn from the left edge over the
            // other segments.
            Image barrier = Segment(BarrierName, bar, Palette.Barrier, FlatSprite.TopStrip, Image.Type.Sliced, recorder);

            // The Lunar Ruin look is copied from the player health bar's style. A freshly made
            // style has no sprite, so no Lunar Ruin segment is built then.
            HealthBarStyle.BarStyle lunarStyle = hud && hud.healthBar && hud.healthBar._style
                ? hud.healthBar._style.lunarRuinStyle
                : new HealthBarStyle.BarStyle();
            Image? lunarRuin = lunarStyle.enabled && lunarStyle.sprite
                ? Segment(LunarRuinName, bar, lunarStyle.baseColor, lunarStyle.sprite, lunarStyle.imageType, recorder)
                : null;
            Image curse = Segment(CurseName, bar, Color.white, FlatSprite.Hatch, Image.Type.Tiled, recorder);
            Image execute = Segment(ExecuteName, bar, Palette.ExecuteMark, FlatSprite.White, Image.Type.Simple, recorder);

            // Right above the fill, in this order.
            int anchor = boss.fillRectImage.transform.GetSiblingIndex();
            // Each segment goes directly after the one placed before it, so array order is draw
            // order and later segments paint over earlier ones. The index is re-read after each
            // move, and a missing Lunar Ruin segment is skipped.
            foreach (Image? segment in new[] { cover, trail, heal, shield, voidShield, barrier, lunarRuin, curse, execute })
            {
                if (!segment) continue;
                segment.transform.SetSiblingIndex(anchor + 1);
                anchor = segment.transform.GetSiblingIndex();
            }

            // lunarStyle.sizeDelta becomes the padding Place applies to the Lunar Ruin segment.
            return new BossBarEffects(boss, hud, shield, voidShield, barrier, cover, trail, heal, lunarRuin, lunarStyle.sizeDelta, curse, execute);
        }

        /// <summary>
        /// Lunar Ruin is left out of this check because it is optional.
        /// </summary>
        public bool Alive => boss && shield && voidShield && barrier && barrierCover && trail && heal
            && curse && execute;

        public void Update()
        {
            // Hidden bars skip the combat squad work entirely.
            if (!boss.container.activeInHierarchy) return;

            BossGroup? group = boss.currentBossGroup;
            float total = group ? group.totalMaxObservedMaxHealth : 0f;
            // Clearing trailGroup makes the next valid group start its trail fresh, and
            // Shares.None hides every segment.
            if (!group || !group.combatSquad || total <= 0f) { trailGroup = null; Show(Shares.None); return; }

            // The viewer only matters for elite members, whose execute threshold can be raised by
            // the viewer's own fraction.
            CharacterBody? viewerBody = Viewer();
            float health = 0f, shieldSum = 0f, voidSum = 0f, barrierSum = 0f;
            float lunarSum = 0f, curseLeft = 0f, maxHealthSum = 0f, executeSum = 0f;

            ReadOnlyCollection<CharacterMaster> members = group.combatSquad.readOnlyMembersList;
            for (int i = 0; i < members.Count; i++)
            {
                CharacterMaster? master = members[i];
                if (!master) continue;
                if (!master.TryGetBody(out CharacterBody body)) continue;
                HealthComponent? component = body.healthComponent;
                if (!component) continue;
                // Only members of the group's current priority count.
                float memberPriority = master.TryGetComponent(out BossNamePriority priority) ? priority.priority : 0f;
                // A member without BossNamePriority counts as priority 0.
                if (memberPriority != group.currentPriority) continue;

                HealthComponent.HealthBarValues values = component.GetHealthBarValues();
                health += component.health;
                // A member that has void shields adds its whole shield to the void sum instead of
                // the normal shield sum.
                if (values.hasVoidShields) voidSum += component.shield;
                else shieldSum += component.shield;
                barrierSum += component.barrier;
                if (values.hasLunarRuin) lunarSum += component.health;

                maxHealthSum += component.fullCombinedHealth;
                // Example: a fullHealth of 1000 with a cursePenalty of 1.5 adds 500 to curseLeft.
                curseLeft += component.fullHealth * (body.cursePenalty - 1f);

                // Example: a cullFraction of 0.1 with a penalty of 1.5 gives 0.15. For an elite, a
                // viewer fraction of 0.2 raises it to 0.2, which is then scaled by
                // fullCombinedHealth.
                float fraction = values.cullFraction * body.cursePenalty;
                if (values.isElite && viewerBody)
                    fraction = Mathf.Max(fraction, viewerBody.executeEliteHealthFraction);
                executeSum += fraction * component.fullCombinedHealth;
            }

            // Everything is divided by the group's max observed health. Example for CurseStart:
            // with a total of 2000, curseLeft 500 and maxHealthSum 1500, the smaller of 0.25 and
            // 0.25 gives a start of 0.75. A maxHealthSum of 1800 gives a smaller of 0.1 and a
            // start of 0.9.
            Shares wanted = new Shares
            {
                FillEnd = Mathf.Clamp01(group.totalObservedHealth / total),
                HealthEnd = Mathf.Clamp01(health / total),
                Barrier = Mathf.Clamp01(barrierSum / total),
                CurseStart = 1f - Mathf.Clamp01(Mathf.Min(curseLeft / total, 1f - maxHealthSum / total)),
                Execute = Mathf.Clamp01(executeSum / total),
            };
            // Shield starts where health ends and void shield starts where shield ends, each
            // capped at 1.
            wanted.ShieldEnd = Mathf.Clamp01(wanted.HealthEnd + shieldSum / total);
            wanted.VoidEnd = Mathf.Clamp01(wanted.ShieldEnd + voidSum / total);
            // Lunar Ruin is never drawn longer than health.
            wanted.LunarRuin = Mathf.Min(wanted.HealthEnd, lunarSum / total);

            // A new boss group resets the trail.
            if (group != trailGroup || trailShare < 0f)
            {
                trailGroup = group;
                // Starting the trail at the current health means a new group shows no trail. A
                // negative trailShare also marks first use.
                trailShare = wanted.HealthEnd;
                trailVelocity = 0f;
            }
            // The trail eases toward health over roughly TrailSmoothTime, with no speed limit,
            // using this frame's delta.
            trailShare = Mathf.SmoothDamp(trailShare, wanted.HealthEnd, ref trailVelocity, TrailSmoothTime, float.PositiveInfinity, Time.deltaTime);

            // Example: when the trail is at 0.6 and health drops to 0.5, the trail segment spans
            // 0.5 to 0.6. When health rises past the trail, TrailEnd equals HealthEnd and that
            // segment is empty.
            wanted.TrailEnd = Mathf.Max(trailShare, wanted.HealthEnd);
            // Example: with the trail at 0.5 and health at 0.6, healing spans 0.51 to 0.6. When
            // health is falling, HealStart is capped at HealthEnd, so the heal segment is empty.
            wanted.HealStart = Mathf.Min(trailShare + HealLead, wanted.HealthEnd);
            Show(wanted);
        }

        // The body this hud is following, looked up again only when it changes.
        private CharacterBody? Viewer()
        {
            GameObject? target = hud ? hud.targetBodyObject : null;
            if (target != viewerObject)
            {
                viewerObject = target;
                viewer = target ? target.GetComponent<CharacterBody>() : null;
            }
            return viewer;
        }

        private static bool Moved(float shown, float wanted) => Mathf.Abs(shown - wanted) > ChangeTolerance;

        private BossGroup? trailGroup;
        /// <summary>
        /// The -1 start forces a trail reset on the first Update that has a valid group.
        /// </summary>
        private float trailShare = -1f;
        private float trailVelocity;

        private void Show(Shares wanted)
        {
            Place(shield, ref shownShield, wanted.HealthEnd, wanted.ShieldEnd);
            Place(voidShield, ref shownVoidShield, wanted.ShieldEnd, wanted.VoidEnd);
            Place(barrierCover, ref shownCover, wanted.VoidEnd, wanted.FillEnd);
            // Barrier and Lunar Ruin run from the bar's left edge, and curse runs to the right
            // edge.
            Place(barrier, ref shownBarrier, 0f, wanted.Barrier);
            Place(trail, ref shownTrail, wanted.HealthEnd, wanted.TrailEnd);
            Place(heal, ref shownHeal, wanted.HealStart, wanted.HealthEnd);
            if (lunarRuin) Place(lunarRuin, ref shownLunarRuin, 0f, wanted.LunarRuin, lunarRuinSize);
            Place(curse, ref shownCurse, wanted.CurseStart, 1f);

            // A thin mark at the execute threshold.
            if (Moved(shownExecute, wanted.Execute))
            {
                shownExecute = wanted.Execute;
                // A threshold of 0 hides the mark.
                execute.enabled = wanted.Execute > 0f;
                RectTransform rect = execute.rectTransform;
                rect.anchorMin = new Vector2(wanted.Execute, 0f);
                rect.anchorMax = new Vector2(wanted.Execute, 1f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.anchoredPosition = Vector2.zero;
                // Both anchors sit at the threshold, so the mark is a full-height line
                // ExecuteMarkWidth wide.
                rect.sizeDelta = new Vector2(ExecuteMarkWidth, 0f);
            }
        }

        // A segment that draws nothing turns itself off.
        private static void Place(Image segment, ref Vector2 shown, float from, float to,
            float sizeDelta = 0f)
        {
            // An empty or inverted span turns the segment off and is stored, so a later non-empty
            // span always gets placed.
            if (to - from <= ChangeTolerance)
            {
                segment.enabled = false;
                shown = new Vector2(from, to);
                return;
            }
            // A visible segment whose edges have not moved beyond the tolerance is left as it is.
            if (!Moved(shown.x, from) && !Moved(shown.y, to) && segment.enabled) return;
            shown = new Vector2(from, to);
            segment.enabled = true;
            RectTransform rect = segment.rectTransform;
            rect.anchorMin = new Vector2(from, 0f);
            rect.anchorMax = new Vector2(to, 1f);
            rect.anchoredPosition = Vector2.zero;
            // With no padding the segment fills its anchors exactly. Otherwise it grows by half
            // the padding plus 1 in width and the full padding plus 1 in height, so a padding of 4
            // gives (3, 5).
            rect.sizeDelta = sizeDelta == 0f ? Vector2.zero : new Vector2(sizeDelta * 0.5f + 1f, sizeDelta + 1f);
        }

        private static Image Segment(string name, RectTransform bar, Color color, Sprite sprite,
            Image.Type type, StyleRecorder recorder)
        {
            Image image = UiFactory.NewImage(name, bar, color);
            image.sprite = sprite;
            image.type = type;
            // Segments start disabled, and Place enables one only when its span is wide enough.
            image.enabled = false;
            // The whole object is registered on the recorder, not just the Image component.
            recorder.Add(image.gameObject);
            return image;
        }
    }
}
