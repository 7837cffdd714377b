// Stand-in for the game's (Risk of Rain 2) stage objects: boss groups, holdout zones, objectives, countdowns,
// so SevenUI builds and runs without the game.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public partial class CombatSquad : MonoBehaviour
    {
        readonly List<CharacterMaster> membersList = new List<CharacterMaster>();
        ReadOnlyCollection<CharacterMaster> members;
        public ReadOnlyCollection<CharacterMaster> readOnlyMembersList => members ??= membersList.AsReadOnly();
        public int memberCount => membersList.Count;

        public void AddMember(CharacterMaster memberMaster)
        {
            if (!membersList.Contains(memberMaster)) membersList.Add(memberMaster);
        }
    }

    public partial class BossNamePriority : MonoBehaviour
    {
        public float priority;
    }

    // Sums its squad's living bodies every frame; the name shown is the highest-priority member's. It ends when all are dead.
    public partial class BossGroup : MonoBehaviour
    {
        internal static readonly List<BossGroup> list = new List<BossGroup>();
        public static readonly ReadOnlyCollection<BossGroup> instancesList = list.AsReadOnly();
        public string bestObservedName = "", bestObservedSubtitle = "";

        public CombatSquad combatSquad => GetComponent<CombatSquad>();
        public float totalObservedHealth { get; private set; }
        public float totalMaxObservedMaxHealth { get; private set; }
        public float currentPriority { get; private set; }

        void OnEnable() => list.Add(this);
        void OnDisable() => list.Remove(this);

        internal void Observe()
        {
            float health = 0f, max = 0f, best = float.MinValue;
            bool alive = false;
            foreach (var master in combatSquad.readOnlyMembersList)
            {
                if (!master || !master.TryGetBody(out var body) || !body.healthComponent.alive) continue;
                alive = true;
                var healthComponent = body.healthComponent;
                health += healthComponent.combinedHealth;
                max += healthComponent.fullCombinedHealth + healthComponent.fullHealth * (body.cursePenalty - 1f);
                float priority = master.TryGetComponent(out BossNamePriority named) ? named.priority : 0f;
                if (priority <= best) continue;
                best = priority;
                bestObservedName = Util.GetBestBodyName(body.gameObject);
                bestObservedSubtitle = body.GetSubtitle();
            }
            totalObservedHealth = health;
            totalMaxObservedMaxHealth = Mathf.Max(totalMaxObservedMaxHealth, max);
            currentPriority = alive ? best : 0f;
            if (!alive && combatSquad.memberCount > 0) Destroy(gameObject);
        }

        void Update() => Observe();
    }

    public partial class HoldoutZoneController : MonoBehaviour
    {
        internal static readonly List<HoldoutZoneController> list = new List<HoldoutZoneController>();
        public static readonly ReadOnlyCollection<HoldoutZoneController> instancesList = list.AsReadOnly();
        public string inBoundsObjectiveToken = "OBJECTIVE_CHARGE_TELEPORTER";
        /// <summary>
        /// Nothing in this stub charges the zone, so charge changes only when something sets it; in
        /// the game, charge rises while players stand in the zone.
        /// </summary>
        public float charge;

        public int displayChargePercent => Mathf.Clamp(Mathf.FloorToInt(charge * 100f), 0, 100);
        public bool isCharged => charge >= 1f;

        void OnEnable() => list.Add(this);
        void OnDisable() => list.Remove(this);
    }

    // An objective shown in the objective panel, in the order they were made.
    public partial class GenericObjectiveProvider : MonoBehaviour
    {
        internal static readonly List<GenericObjectiveProvider> list = new List<GenericObjectiveProvider>();
        public static readonly ReadOnlyCollection<GenericObjectiveProvider> instancesList = list.AsReadOnly();
        public string objectiveToken;
        public bool isComplete, isFailed;

        void OnEnable() => list.Add(this);
        void OnDisable() => list.Remove(this);
    }

    // The countdowns tick down with the frames; remaining is what their timer shows.
    public partial class DoomTimer : MonoBehaviour
    {
        float _totalDuration;
        public float remaining;

        internal void Begin(float seconds) => _totalDuration = remaining = seconds;
        void Update() => remaining = Mathf.Max(0f, remaining - Time.deltaTime);
    }

    public partial class EscapeSequenceController : MonoBehaviour
    {
        public float countdownDuration, remaining;

        void Update() => remaining = Mathf.Max(0f, remaining - Time.deltaTime);
    }

    public partial class TrialTimerController : MonoBehaviour
    {
        public float warningThreshold = 10f, remaining;

        void Update() => remaining = Mathf.Max(0f, remaining - Time.deltaTime);
    }

    public static partial class DLC4TrialSelector
    {
        public static float totalAllotedSecondsForTrials;
    }

    public partial class InteractionDriver : MonoBehaviour
    {
        public GameObject currentInteractable;
    }

    public partial class GenericPickupController : MonoBehaviour
    {
        public UniquePickup pickup;

        public string GetContextString()
        {
            var def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            return Language.GetStringFormatted("PICKUP_CONTEXT", def != null ? Language.GetString(def.nameToken) : "");
        }
    }

    public enum CostTypeIndex { None, Money, LunarCoin }

    public partial class PurchaseInteraction : MonoBehaviour
    {
        public string contextToken;
        public int cost;
        public CostTypeIndex costType;

        // The action, then the cost in brackets as the game writes it: "($25)" or "(1 <lunar coin>)".
        public string GetContextString()
        {
            string action = Language.GetString(contextToken);
            return costType switch
            {
                CostTypeIndex.Money => action + " <nobr>($" + cost + ")</nobr>",
                CostTypeIndex.LunarCoin => action + " <nobr>(" + cost + " <sprite name=\"LunarCoin\" tint=1>)</nobr>",
                _ => action,
            };
        }
    }

    public partial class PickupPickerController : MonoBehaviour
    {
        public struct Option
        {
            public UniquePickup pickup;
            public bool available;
        }

        public Option[] options = new Option[0];
        public bool isDelusionChoice;
        public UnityEngine.Events.UnityEvent onServerInteractionBegin = new UnityEngine.Events.UnityEvent();

        public void SetOptionsInternal(Option[] newOptions) => options = newOptions;

        // A scrapper's choice: every visible, tiered item the player holds.
        public void SetOptionsFromInteractor()
        {
            var master = LocalUserManager.GetFirstLocalUser()?.cachedMaster;
            var list = new List<Option>();
            if (master)
                foreach (var index in master.inventory.itemAcquisitionOrder)
                {
                    var def = ItemCatalog.GetItemDef(index);
                    if (!def.hidden && def.tier != ItemTier.NoTier)
                        list.Add(new Option { pickup = new UniquePickup(PickupCatalog.FindPickupIndex(index)), available = true });
                }
            options = list.ToArray();
        }
    }

    public partial class AcolyteUnlockPickerController : PickupPickerController { }

    public partial class SolusVendorShrineController : MonoBehaviour { }

    // Grows its object to baseScale over timeMax seconds each time it is enabled.
    public partial class ObjectScaleCurve : MonoBehaviour
    {
        public Vector3 baseScale = Vector3.one;
        public float timeMax = 0.2f;
        float time;

        void OnEnable() => time = 0f;

        void Update()
        {
            time += Time.deltaTime;
            transform.localScale = baseScale * Mathf.Clamp01(timeMax > 0f ? time / timeMax : 1f);
        }
    }

    // Writes the key bound to its action into the text on its object.
    public partial class InputBindingDisplayController : MonoBehaviour
    {
        /// <summary>
        /// Fixed default keyboard keys, so the text never follows a rebinding or a controller,
        /// unlike the game, which shows the player's own binding.
        /// </summary>
        static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
        {
            ["PrimarySkill"] = "M1", ["SecondarySkill"] = "M2", ["UtilitySkill"] = "Shift", ["SpecialSkill"] = "R",
            ["Equipment"] = "Q", ["Interact"] = "E", ["Sprint"] = "Ctrl", ["Info"] = "Tab", ["Ping"] = "M3", ["Jump"] = "Space",
        };
        public string actionName;

        void OnEnable() => Refresh();
        void Update() => Refresh();

        void Refresh()
        {
            var label = GetComponent<TMPro.TMP_Text>();
            string key = actionName != null && Keys.TryGetValue(actionName, out var bound) ? bound : "";
            if (label && label.text != key) label.text = key;
        }
    }

    public partial class CharacterMasterNotificationQueue : MonoBehaviour
    {
        public partial class TransformationInfo
        {
            public object previousData;
        }

        public partial class NotificationInfo
        {
            public object data;
            public TransformationInfo transformation;
            public float duration = 6f;
        }

        readonly List<NotificationInfo> queue = new List<NotificationInfo>();
        float shown;

        public NotificationInfo GetCurrentNotification() => queue.Count > 0 ? queue[0] : null;

        public void PushNotification(NotificationInfo info)
        {
            queue.Add(info);
            if (queue.Count == 1) shown = 0f;
        }

        public static void PushItemNotification(CharacterMaster master, ItemIndex itemIndex)
            => For(master).PushNotification(new NotificationInfo { data = ItemCatalog.GetItemDef(itemIndex) });

        public static void PushEquipmentNotification(CharacterMaster master, EquipmentIndex equipmentIndex)
            => For(master).PushNotification(new NotificationInfo { data = EquipmentCatalog.GetEquipmentDef(equipmentIndex) });

        public static void PushItemTransformNotification(CharacterMaster master, ItemIndex oldIndex, ItemIndex newIndex)
            => For(master).PushNotification(new NotificationInfo
            {
                data = ItemCatalog.GetItemDef(newIndex),
                transformation = new TransformationInfo { previousData = ItemCatalog.GetItemDef(oldIndex) },
            });

        static CharacterMasterNotificationQueue For(CharacterMaster master)
        {
            var queue = master.GetComponent<CharacterMasterNotificationQueue>();
            return queue ? queue : master.gameObject.AddComponent<CharacterMasterNotificationQueue>();
        }

        void Update()
        {
            if (queue.Count == 0) return;
            shown += Time.deltaTime;
            if (shown < queue[0].duration) return;
            queue.RemoveAt(0);
            shown = 0f;
        }
    }
}
