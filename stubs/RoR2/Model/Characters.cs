// Stand-in for the game's (Risk of Rain 2) characters: bodies, their health and skills, masters and minions,
// so SevenUI builds and runs without the game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags : uint { None = 0, Mechanical = 1, HasEmergencyDroneUpgrade = 2 }

        public BodyIndex bodyIndex = BodyIndex.None;
        public BodyFlags bodyFlags;
        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen;
        public BuffIndex[] activeBuffsList = new BuffIndex[0];
        public int activeBuffsListCount;
        int[] buffs = new int[0];
        // Seconds left of each timed buff.
        readonly Dictionary<BuffIndex, float> buffTimers = new Dictionary<BuffIndex, float>();
        float _level = 1f;

        public CharacterMaster master { get; internal set; }
        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent { get; internal set; }
        public SkillLocator skillLocator { get; internal set; }
        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float regen { get; private set; }
        public float cursePenalty { get; private set; } = 1f;
        public float executeEliteHealthFraction { get; private set; }
        // A player's first tenth of combined health is protected from a single blow.
        public float oneShotProtectionFraction => master && master.GetComponent<PlayerCharacterMasterController>() ? 0.1f : 0f;
        public bool isElite
        {
            get
            {
                for (int i = 0; i < activeBuffsListCount; i++)
                    if (BuffCatalog.GetBuffDef(activeBuffsList[i]).isElite) return true;
                return false;
            }
        }

        // The team's level for players; monsters and allies take the run's level when they spawn.
        public float level
        {
            get => _level;
            set { _level = Mathf.Max(1f, value); RecalculateStats(); }
        }

        public string GetDisplayName() => Language.GetString(baseNameToken);
        public string GetSubtitle() => string.IsNullOrEmpty(subtitleNameToken) ? "" : Language.GetString(subtitleNameToken);
        public string GetUserName() => master && master.playerCharacterMasterController ? master.playerCharacterMasterController.GetDisplayName() : GetDisplayName();

        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public int GetBuffCount(BuffIndex buffIndex) => (int)buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;

        public void SetBuffCount(BuffIndex buffIndex, int count)
        {
            var def = BuffCatalog.GetBuffDef(buffIndex);
            if (!def) return;
            if (buffs.Length != BuffCatalog.buffDefs.Length) Array.Resize(ref buffs, BuffCatalog.buffDefs.Length);
            buffs[(int)buffIndex] = Mathf.Clamp(count, 0, def.canStack ? int.MaxValue : 1);
            var active = new List<BuffIndex>();
            for (int i = 0; i < buffs.Length; i++)
                if (buffs[i] > 0) active.Add((BuffIndex)i);
            activeBuffsList = active.ToArray();
            activeBuffsListCount = active.Count;
            RecalculateStats();
        }

        internal float GetBuffTimer(BuffIndex buffIndex) => buffTimers.TryGetValue(buffIndex, out var left) ? left : 0f;

        // No seconds (or no buff) makes the buff untimed.
        internal void SetBuffTimer(BuffIndex buffIndex, float seconds)
        {
            if (seconds > 0f && GetBuffCount(buffIndex) > 0) buffTimers[buffIndex] = seconds;
            else buffTimers.Remove(buffIndex);
        }

        // Timed buffs run down with the frames and go when their time is up.
        void Update()
        {
            foreach (var buffIndex in new List<BuffIndex>(buffTimers.Keys))
            {
                buffTimers[buffIndex] -= Time.deltaTime;
                if (buffTimers[buffIndex] > 0f) continue;
                buffTimers.Remove(buffIndex);
                SetBuffCount(buffIndex, 0);
            }
        }

        int Count(string item) => inventory ? inventory.GetItemCountEffective(ItemCatalog.FindItemIndex(item)) : 0;

        public void RecalculateStats()
        {
            float levels = _level - 1f;
            float oldHealth = maxHealth, oldShield = maxShield;
            cursePenalty = Mathf.Pow(2f, Count("LunarDagger"));
            // Only these few items count here. The game's RecalculateStats also works out damage,
            // armor, speed and crit from all items, buffs and the body's base stats.
            maxHealth = (baseMaxHealth + levelMaxHealth * levels + 40f * Count("Knurl")) * (1f + 0.1f * Count("BoostHp")) / cursePenalty;
            maxShield = maxHealth * (0.08f * Count("PersonalShield") + (Count("MissileVoid") > 0 ? 0.1f : 0f));
            regen = baseRegen + levelRegen * levels + 1.6f * Count("Knurl") * (1f + 0.2f * levels);
            executeEliteHealthFraction = 1f - 1f / (1f + 0.13f * Count("ExecuteLowHealthElite"));
            if (healthComponent) healthComponent.OnMaximaChanged(maxHealth - oldHealth, maxShield - oldShield);
        }

        // Dio's Best Friend brings the body back at full health and is spent; otherwise the body is gone.
        internal void OnDeath()
        {
            var inv = inventory;
            var extraLife = ItemCatalog.FindItemIndex("ExtraLife");
            // The body is restored on the spot here. In the game the master spends the item and
            // spawns a new body after a short delay, and ExtraLifeVoid saves it as well.
            if (inv && inv.GetItemCountPermanent(extraLife) > 0)
            {
                var consumed = ItemCatalog.FindItemIndex("ExtraLifeConsumed");
                inv.RemoveItem(extraLife);
                inv.GiveItem(consumed);
                CharacterMasterNotificationQueue.PushItemTransformNotification(master, extraLife, consumed);
                healthComponent.health = maxHealth;
                healthComponent.shield = maxShield;
                return;
            }
            if (master) master.lostBodyToDeath = true;
            Destroy(gameObject);
        }
    }

    public partial class HealthComponent : MonoBehaviour
    {
        public struct HealthBarValues
        {
            public bool hasVoidShields, hasLunarRuin, isElite;
            public float cullFraction, healthFraction, shieldFraction, barrierFraction, curseFraction, ospFraction;
        }

        const float ShieldRechargeDelay = 7f, BarrierDecayTime = 30f, LowHealthFraction = 0.25f;
        public float health, shield, barrier;
        float outOfDanger = ShieldRechargeDelay;

        public CharacterBody body { get; internal set; }
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullBarrier => fullCombinedHealth;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;
        public bool alive => health > 0f;
        public bool isHealthLow => fullCombinedHealth > 0f && combinedHealth / fullCombinedHealth <= LowHealthFraction;

        public HealthBarValues GetHealthBarValues()
        {
            float curse = 1f - 1f / body.cursePenalty, share = fullCombinedHealth > 0f ? (1f - curse) / fullCombinedHealth : 0f;
            var inventory = body.inventory;
            return new HealthBarValues
            {
                hasVoidShields = fullShield > 0f && inventory && inventory.GetItemCountEffective(ItemCatalog.FindItemIndex("MissileVoid")) > 0,
                hasLunarRuin = body.GetBuffCount(BuffCatalog.FindBuffIndex("LunarRuin")) > 0,
                isElite = body.isElite,
                cullFraction = 0f, // nothing in the stand-in freezes or culls
                healthFraction = health * share,
                shieldFraction = shield * share,
                barrierFraction = fullBarrier > 0f ? barrier / fullBarrier : 0f,
                curseFraction = curse,
                ospFraction = (body.oneShotProtectionFraction * fullCombinedHealth - (fullCombinedHealth - combinedHealth)) * share,
            };
        }

        // Barrier soaks damage first, then shield, then health.
        public void TakeDamage(float damage)
        {
            // Damage lands unreduced here. The game's TakeDamage takes a DamageInfo and applies
            // armor and one-shot protection first.
            if (!alive || damage <= 0f) return;
            outOfDanger = 0f;
            float taken = Mathf.Min(barrier, damage);
            barrier -= taken; damage -= taken;
            taken = Mathf.Min(shield, damage);
            shield -= taken; damage -= taken;
            health = Mathf.Max(0f, health - damage);
            if (!alive) body.OnDeath();
        }

        // Returns the health restored; Aegis turns healing past full into barrier.
        public float Heal(float amount)
        {
            if (!alive || amount <= 0f) return 0f;
            float healed = Mathf.Min(amount, fullHealth - health);
            health += healed;
            var inventory = body.inventory;
            int aegis = inventory ? inventory.GetItemCountEffective(ItemCatalog.FindItemIndex("BarrierOnOverHeal")) : 0;
            if (aegis > 0) barrier = Mathf.Min(fullBarrier, barrier + (amount - healed) * 0.5f * aegis);
            return healed;
        }

        internal void OnMaximaChanged(float healthGain, float shieldGain)
        {
            health = Mathf.Clamp(health + Mathf.Max(0f, healthGain), alive ? 0.01f : 0f, fullHealth);
            shield = Mathf.Clamp(shield + Mathf.Max(0f, shieldGain), 0f, fullShield);
        }

        void Update()
        {
            if (!alive || !body) return;
            float dt = Time.deltaTime;
            outOfDanger += dt;
            health = Mathf.Min(fullHealth, health + body.regen * dt);
            if (outOfDanger >= ShieldRechargeDelay) shield = Mathf.Min(fullShield, shield + fullShield * 0.5f * dt);
            barrier = Mathf.Max(0f, barrier - fullBarrier / BarrierDecayTime * dt);
        }
    }

    public partial class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;

        public GenericSkill GetSkill(SkillSlot slot) => slot switch
        {
            SkillSlot.Primary => primary, SkillSlot.Secondary => secondary, SkillSlot.Utility => utility, SkillSlot.Special => special, _ => null,
        };
    }

    public partial class GenericSkill : MonoBehaviour
    {
        public int stock;
        public float rechargeStopwatch;
        public SkillDef skillDef { get; private set; }
        public SkillDef baseSkill { get; private set; }
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        /// <summary>
        /// This is the base interval only; the game's finalRechargeInterval is scaled by the body's
        /// cooldown reductions.
        /// </summary>
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public float cooldownRemaining => stock >= maxStock || finalRechargeInterval <= 0f ? 0f : finalRechargeInterval - rechargeStopwatch;
        public Sprite icon => skillDef ? skillDef.icon : null;

        internal void Init(SkillDef def)
        {
            skillDef = baseSkill = def;
            stock = def.baseMaxStock;
        }

        public bool IsReady() => stock >= (skillDef ? skillDef.stockToConsume : 1);

        public bool ExecuteIfReady()
        {
            if (!IsReady()) return false;
            // Only stock is spent here. In the game, ExecuteIfReady also sets the skill's state on
            // the body's state machine.
            stock -= skillDef.stockToConsume;
            return true;
        }

        void Update()
        {
            if (!skillDef || stock >= maxStock) { rechargeStopwatch = 0f; return; }
            // Recharge runs on frame time in Update here, whereas the game recharges skills in
            // FixedUpdate.
            rechargeStopwatch += Time.deltaTime;
            if (rechargeStopwatch < finalRechargeInterval) return;
            rechargeStopwatch = 0f;
            stock = Mathf.Min(maxStock, stock + skillDef.rechargeStock);
        }
    }

    public partial class CharacterMaster : MonoBehaviour
    {
        internal static uint nextNetId = 1;

        public GameObject bodyPrefab;
        public bool lostBodyToDeath;
        public uint money;
        CharacterBody body;
        PlayerCharacterMasterController player;

        public Inventory inventory { get; private set; }
        public MinionOwnership minionOwnership { get; private set; }
        public NetworkInstanceId netId { get; private set; }
        public PlayerCharacterMasterController playerCharacterMasterController => player ? player : player = GetComponent<PlayerCharacterMasterController>();

        public CharacterBody GetBody() => body ? body : null;
        public GameObject GetBodyObject() => body ? body.gameObject : null;

        public bool TryGetBody(out CharacterBody body)
        {
            body = GetBody();
            return body;
        }

        internal void Init(GameObject prefab)
        {
            bodyPrefab = prefab;
            inventory = GetComponent<Inventory>();
            minionOwnership = GetComponent<MinionOwnership>();
            netId = new NetworkInstanceId(nextNetId++);
            inventory.onInventoryChanged += () => { if (body) body.RecalculateStats(); };
        }

        // A fresh body from the prefab, at the run's level for non-players, with full health.
        public CharacterBody SpawnBody()
        {
            if (body) Destroy(body.gameObject);
            body = BodySpawner.Build(bodyPrefab.GetComponent<CharacterBody>().spec, this);
            lostBodyToDeath = false;
            return body;
        }

        void OnDestroy()
        {
            if (body) Destroy(body.gameObject);
        }
    }

    public partial class MinionOwnership : MonoBehaviour
    {
        public partial class MinionGroup
        {
            internal static readonly List<MinionGroup> groups = new List<MinionGroup>();
            public readonly NetworkInstanceId ownerId;
            public MinionOwnership[] members = new MinionOwnership[4];
            public int memberCount;

            MinionGroup(NetworkInstanceId ownerId) => this.ownerId = ownerId;

            public static MinionGroup FindGroup(NetworkInstanceId ownerId) => groups.Find(g => g.ownerId.Equals(ownerId));

            internal static MinionGroup Join(MinionOwnership minion, NetworkInstanceId ownerId)
            {
                var group = FindGroup(ownerId);
                if (group == null) groups.Add(group = new MinionGroup(ownerId));
                if (group.memberCount == group.members.Length) Array.Resize(ref group.members, group.memberCount * 2);
                group.members[group.memberCount++] = minion;
                return group;
            }

            internal void Leave(MinionOwnership minion)
            {
                int at = Array.IndexOf(members, minion, 0, memberCount);
                if (at < 0) return;
                Array.Copy(members, at + 1, members, at, memberCount - at - 1);
                members[--memberCount] = null;
                if (memberCount == 0) groups.Remove(this);
            }
        }

        public CharacterMaster ownerMaster { get; private set; }
        public MinionGroup group { get; private set; }

        public void SetOwner(CharacterMaster newOwner)
        {
            group?.Leave(this);
            ownerMaster = newOwner;
            group = newOwner ? MinionGroup.Join(this, newOwner.netId) : null;
        }

        void OnDestroy() => group?.Leave(this);
    }

    public partial class PlayerCharacterMasterController : MonoBehaviour
    {
        internal static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = list.AsReadOnly();
        public string userName = "Player";
        public uint lunarCoins;

        public CharacterMaster master => GetComponent<CharacterMaster>();
        public string GetDisplayName() => userName;

        void OnEnable() => list.Add(this);
        void OnDisable() => list.Remove(this);
    }

    public partial class DroneTechController : MonoBehaviour { }

    public partial class VoidSurvivorController : MonoBehaviour
    {
        // The HUD's corruption overlay sets this when it is built for the body.
        public TMPro.TMP_Text uiCorruptionText;
    }

    public static partial class Util
    {
        // The body's name as the game shows it: elite prefix, then the drone's tier suffix.
        public static string GetBestBodyName(GameObject bodyObject)
        {
            var body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            if (!body) return Language.GetString("UNIDENTIFIED");
            string name = body.GetDisplayName();
            // Only the fire affix gets a prefix here; the game checks every elite buff on the body
            // for its modifier name.
            if (body.GetBuffCount(BuffCatalog.FindBuffIndex("AffixRed")) > 0) name = Language.GetStringFormatted("ELITE_MODIFIER_FIRE", name);
            int upgrades = body.inventory ? body.inventory.GetItemCountEffective(DLC3Content.Items.DroneUpgradeHidden) : 0;
            return upgrades > 0 ? Language.GetStringFormatted("DRONE_TIER_SUFFIX", name, upgrades + 1) : name;
        }
    }

    // Builds body objects from the content's body rows: inactive prefabs, and live bodies for masters.
    internal static class BodySpawner
    {
        internal sealed class Spec
        {
            public string name, nameToken, subtitleToken;
            public BodyIndex index;
            public float health, levelHealth, regen;
            public bool upgrade;
            public SkillDef[] skills;
            public Texture portrait;
        }

        internal static CharacterBody Build(Spec spec, CharacterMaster master)
        {
            var gameObject = new GameObject(master ? spec.name + "(Clone)" : spec.name);
            if (!master) gameObject.SetActive(false);
            var body = gameObject.AddComponent<CharacterBody>();
            body.spec = spec;
            body.bodyIndex = spec.index;
            body.baseNameToken = spec.nameToken;
            body.subtitleNameToken = spec.subtitleToken;
            body.portraitIcon = spec.portrait;
            body.bodyFlags = spec.upgrade ? CharacterBody.BodyFlags.Mechanical | CharacterBody.BodyFlags.HasEmergencyDroneUpgrade
                : spec.name.Contains("Drone") || spec.name.Contains("Turret") ? CharacterBody.BodyFlags.Mechanical : 0;
            body.baseMaxHealth = spec.health;
            body.levelMaxHealth = spec.levelHealth;
            body.baseRegen = spec.regen;
            body.levelRegen = spec.regen * 0.2f;
            body.healthComponent = gameObject.AddComponent<HealthComponent>();
            body.healthComponent.body = body;
            body.skillLocator = gameObject.AddComponent<SkillLocator>();
            var slots = new GenericSkill[4];
            for (int i = 0; i < spec.skills.Length; i++)
            {
                slots[i] = gameObject.AddComponent<GenericSkill>();
                slots[i].Init(spec.skills[i]);
            }
            body.skillLocator.primary = slots[0];
            body.skillLocator.secondary = slots[1];
            body.skillLocator.utility = slots[2];
            body.skillLocator.special = slots[3];
            if (spec.skills.Length > 0) gameObject.AddComponent<InteractionDriver>();
            if (spec.name == "DroneTechBody") gameObject.AddComponent<DroneTechController>();
            if (spec.name == "VoidSurvivorBody") gameObject.AddComponent<VoidSurvivorController>();
            body.master = master;
            body.level = !master || master.playerCharacterMasterController || !Run.instance ? 1f : Run.instance.ambientLevelFloor;
            body.healthComponent.health = body.maxHealth;
            body.healthComponent.shield = body.maxShield;
            return body;
        }
    }

    public partial class CharacterBody
    {
        internal BodySpawner.Spec spec;
    }
}
