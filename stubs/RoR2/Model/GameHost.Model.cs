// Stand-in only: the host's hand on the game's (Risk of Rain 2) model, so SevenUI's example and tests can play a run.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public static partial class GameHost
    {
        // A run on the difficulty named (DifficultyIndex name), with the local user's player master and body.
        public static Run StartRun(string survivor = "CommandoBody", string difficulty = "Normal")
        {
            Content.Ensure();
            if (!Enum.TryParse(difficulty, true, out DifficultyIndex index) || DifficultyCatalog.GetDifficultyDef(index) == null)
                throw new ArgumentException("unknown difficulty " + difficulty);
            var prefab = BodyPrefab(survivor);
            if (!RoR2Application.instance) Application();
            if (!DamageNumberManager.instance) DamageNumbers();
            var run = new GameObject("Run").AddComponent<Run>();
            run.selectedDifficulty = index;
            var master = Master(prefab, true);
            LocalUserManager.users.Clear();
            LocalUserManager.users.Add(new LocalUser { cachedMaster = master });
            master.SpawnBody();
            return run;
        }

        public static CharacterMaster Player => LocalUserManager.GetFirstLocalUser()?.cachedMaster;

        // Item or key item by internal name; a negative count removes (a key item is dropped by any count below 1).
        public static void GiveItem(string item, int count = 1, string target = null)
        {
            var inventory = Target(target).inventory;
            var index = ItemCatalog.FindItemIndex(item);
            if (index != ItemIndex.None) { inventory.GiveItem(index, count); return; }
            var key = KeyItemCatalog.GetKeyItemDef(KeyItemCatalog.FindKeyItemIndex(item));
            if (!key) throw new ArgumentException("unknown item " + item);
            inventory.SetKeyItem(count > 0 ? key : null);
        }

        // "None" empties the active slot.
        public static void Equip(string equipment)
        {
            var index = string.Equals(equipment, "None", StringComparison.OrdinalIgnoreCase) ? EquipmentIndex.None : EquipmentCatalog.FindEquipmentIndex(equipment);
            if (index == EquipmentIndex.None && !string.Equals(equipment, "None", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("unknown equipment " + equipment);
            Need(Player).inventory.SetEquipmentIndex(index);
        }

        // With seconds the buff is timed: it goes when they run out.
        public static void Buff(string buff, int count = 1, float seconds = 0f, string target = null)
        {
            var index = BuffCatalog.FindBuffIndex(buff);
            if (index == BuffIndex.None) throw new ArgumentException("unknown buff " + buff);
            var body = Body(target);
            body.SetBuffCount(index, count);
            body.SetBuffTimer(index, seconds);
        }

        public static void Damage(float amount, string target = null) => Body(target).healthComponent.TakeDamage(amount);
        public static void Heal(float amount, string target = null) => Body(target).healthComponent.Heal(amount);
        public static void Money(uint amount) => Need(Player).money = amount;
        public static void Lunar(uint coins) => Need(Player).playerCharacterMasterController.lunarCoins = coins;

        // The local player presses the slot's key: a ready skill spends its stock (GenericSkill's own use), the equipment a charge.
        public static bool Use(string slot)
        {
            if (slot == "equipment") return Need(Player).inventory.ExecuteActiveEquipment();
            var skills = Body().skillLocator;
            var skill = slot switch
            {
                "primary" => skills.primary,
                "secondary" => skills.secondary,
                "utility" => skills.utility,
                "special" => skills.special,
                _ => throw new ArgumentException("unknown slot " + slot),
            };
            return skill.ExecuteIfReady();
        }

        // The local player's body is replaced by a fresh one of that survivor.
        public static void Survivor(string body)
        {
            var prefab = BodyPrefab(body);
            if (!prefab.GetComponent<SkillLocator>().primary) throw new ArgumentException(body + " is not a survivor");
            var master = Need(Player);
            master.bodyPrefab = prefab;
            master.SpawnBody();
        }

        // The swap key: the next equipment set becomes the active one.
        public static void Swap()
        {
            var inventory = Need(Player).inventory;
            inventory.SetActiveEquipmentSet(inventory.activeEquipmentLocation.set + 1);
        }

        // The run uses karma from now on, at that many points.
        public static void Karma(int points)
        {
            var karma = KarmaManager.instance ? KarmaManager.instance : NeedRun().gameObject.AddComponent<KarmaManager>();
            karma.NetworkactualKarma = points;
        }

        // The artifact is on for the rest of the run.
        public static void EnableArtifact(string artifact)
        {
            Content.Ensure();
            int index = Content.Find(Content.artifacts, artifact);
            if (index < 0) throw new ArgumentException("unknown artifact " + artifact);
            var enabled = NeedRun().enabledArtifacts;
            if (!enabled.Contains(Content.artifacts[index])) enabled.Add(Content.artifacts[index]);
        }

        public static CharacterMaster[] AddAlly(string body, int count = 1)
        {
            var owner = Need(Player);
            var prefab = BodyPrefab(body);
            return Enumerable.Range(0, count).Select(_ =>
            {
                var master = Master(prefab, false);
                master.minionOwnership.SetOwner(owner);
                master.SpawnBody();
                return master;
            }).ToArray();
        }

        // Another player joins the run with that survivor, holding one of each item named.
        public static CharacterMaster AddPlayer(string body, params string[] items)
        {
            Need(Player);
            var prefab = BodyPrefab(body);
            var indices = items.Select(item => ItemCatalog.FindItemIndex(item)).ToArray();
            int unknown = Array.IndexOf(indices, ItemIndex.None);
            if (unknown >= 0) throw new ArgumentException("unknown item " + items[unknown]);
            var master = Master(prefab, true);
            master.playerCharacterMasterController.userName = "Player " + PlayerCharacterMasterController.instances.Count;
            foreach (var index in indices) master.inventory.GiveItem(index, 1);
            master.SpawnBody();
            return master;
        }

        public static BossGroup StartBoss(string body)
        {
            var master = Master(BodyPrefab(body), false);
            master.SpawnBody();
            var group = new GameObject("BossGroup").AddComponent<CombatSquad>().gameObject.AddComponent<BossGroup>();
            group.combatSquad.AddMember(master);
            group.Observe();
            return group;
        }

        public static void Countdown(string kind, float seconds)
        {
            switch (kind)
            {
                case "doom": Scene<DoomTimer>().Begin(seconds); break;
                case "escape": var escape = Scene<EscapeSequenceController>(); escape.countdownDuration = escape.remaining = seconds; break;
                case "trial": DLC4TrialSelector.totalAllotedSecondsForTrials = seconds; Scene<TrialTimerController>().remaining = seconds; break;
                default: throw new ArgumentException("unknown countdown " + kind);
            }
        }

        public static HoldoutZoneController Charge(float percent)
        {
            var zone = HoldoutZoneController.list.Count > 0 ? HoldoutZoneController.list[0] : new GameObject("HoldoutZone").AddComponent<HoldoutZoneController>();
            zone.charge = Mathf.Clamp01(percent / 100f);
            return zone;
        }

        public static void Objective(string token, string state = null)
        {
            if (state != null && state != "done" && state != "failed") throw new ArgumentException("unknown objective state " + state);
            var objective = GenericObjectiveProvider.list.Find(o => o.objectiveToken == token);
            if (!objective)
            {
                objective = new GameObject("Objective").AddComponent<GenericObjectiveProvider>();
                objective.objectiveToken = token;
            }
            objective.isComplete = state == "done";
            objective.isFailed = state == "failed";
        }

        public static IReadOnlyList<string> ContentNames(string kind)
        {
            Content.Ensure();
            return kind switch
            {
                "item" => Content.items.Select(d => d.name).Concat(Content.keyItems.Select(d => d.name)).ToArray(),
                "equipment" => Content.equipment.Select(d => d.name).ToArray(),
                "buff" => Content.buffs.Select(d => d.name.Substring(2)).ToArray(),
                "body" => Content.bodyPrefabs.Select(d => d.name).ToArray(),
                "interactable" => Content.Interactables.Select(i => i.name).ToArray(),
                _ => throw new ArgumentException("unknown content kind " + kind),
            };
        }

        // The player now looks at a new interactable (an interactable's name, or an item or equipment as a pickup).
        internal static GameObject Interact(string name)
        {
            var driver = Body().GetComponent<InteractionDriver>();
            var row = Content.Interactables.FirstOrDefault(i => i.name == name);
            var pickup = PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex(name));
            if (!pickup.isValid) pickup = PickupCatalog.FindPickupIndex(EquipmentCatalog.FindEquipmentIndex(name));
            if (row.name == null && !pickup.isValid) throw new ArgumentException("unknown interactable " + name);
            if (driver.currentInteractable) Object.Destroy(driver.currentInteractable);
            var gameObject = new GameObject(name);
            if (row.name != null)
            {
                var purchase = gameObject.AddComponent<PurchaseInteraction>();
                purchase.contextToken = name.ToUpperInvariant() + "_CONTEXT";
                purchase.cost = Math.Abs(row.cost);
                purchase.costType = row.cost > 0 ? CostTypeIndex.Money : row.cost < 0 ? CostTypeIndex.LunarCoin : CostTypeIndex.None;
            }
            else gameObject.AddComponent<GenericPickupController>().pickup = new UniquePickup(pickup);
            return driver.currentInteractable = gameObject;
        }

        internal static string ContextString(GameObject interactable)
        {
            var purchase = interactable ? interactable.GetComponent<PurchaseInteraction>() : null;
            if (purchase) return purchase.GetContextString();
            var pickup = interactable ? interactable.GetComponent<GenericPickupController>() : null;
            return pickup ? pickup.GetContextString() : "";
        }

        static CharacterMaster Need(CharacterMaster master) => master ? master : throw new InvalidOperationException("no run: call StartRun first");

        static Run NeedRun() => Run.instance ? Run.instance : throw new InvalidOperationException("no run: call StartRun first");

        static CharacterBody Body(string target = null)
        {
            var body = Target(target).GetBody();
            return body ? body : throw new InvalidOperationException($"the {target ?? "player"} has no body");
        }

        // Whom a command acts on: the local player (null), the body of the boss fighting ("boss") or the ally added last ("ally").
        static CharacterMaster Target(string target)
        {
            switch (target)
            {
                case null: return Need(Player);
                case "boss":
                    var boss = BossGroup.list.SelectMany(group => group.combatSquad.readOnlyMembersList).LastOrDefault(master => master && master.GetBody());
                    return boss ? boss : throw new InvalidOperationException("no boss is fighting");
                case "ally":
                    var allies = MinionOwnership.MinionGroup.FindGroup(Need(Player).netId);
                    return allies != null ? allies.members[allies.memberCount - 1].GetComponent<CharacterMaster>() : throw new InvalidOperationException("no ally yet");
                default: throw new ArgumentException("unknown target " + target);
            }
        }

        static GameObject BodyPrefab(string name) => BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex(name)) ?? throw new ArgumentException("unknown body " + name);

        static T Scene<T>() where T : MonoBehaviour
        {
            var found = Object.FindObjectOfType<T>();
            return found ? found : new GameObject(typeof(T).Name).AddComponent<T>();
        }

        static CharacterMaster Master(GameObject prefab, bool player)
        {
            var gameObject = new GameObject(prefab.name.Replace("Body", "Master") + "(Clone)");
            gameObject.AddComponent<Inventory>();
            gameObject.AddComponent<MinionOwnership>();
            gameObject.AddComponent<CharacterMasterNotificationQueue>();
            if (player) gameObject.AddComponent<PlayerCharacterMasterController>();
            var master = gameObject.AddComponent<CharacterMaster>();
            master.Init(prefab);
            return master;
        }

        static void Application()
        {
            var app = new GameObject("RoR2Application").AddComponent<RoR2Application>();
            var canvasObject = new GameObject("MainCanvas", typeof(RectTransform));
            app.mainCanvas = canvasObject.AddComponent<Canvas>();
            app.mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        }

        // The emitter draws damage numbers as particles from a sheet of digit cells, _CharacterLimit cells to a number.
        static void DamageNumbers()
        {
            const float limit = 6f, size = 1f;
            var gameObject = new GameObject("DamageNumberManager");
            var particles = gameObject.AddComponent<ParticleSystem>();
            var main = particles.main;
            main.startSize3D = true;
            main.startSizeXMultiplier = size * limit;
            main.startSizeYMultiplier = size;
            var renderer = gameObject.AddComponent<ParticleSystemRenderer>();
            renderer.minParticleSize = 0.01f;
            renderer.maxParticleSize = 0.1f;
            var material = new Material(Shader.Find("HGStandard")) { name = "matDamageNumber" };
            material.SetTexture("_MainTex", new Texture2D(64, 16, TextureFormat.RGBA32, false) { name = "texDamageNumbers" });
            material.SetFloat("_CharacterLimit", limit);
            renderer.sharedMaterial = material;
            gameObject.AddComponent<DamageNumberManager>();
        }
    }

    internal static partial class Content
    {
        // Everything static in the model goes with the objects when the host resets.
        static void Clear()
        {
            built = false;
            LocalUserManager.users.Clear();
            MinionOwnership.MinionGroup.groups.Clear();
            PlayerCharacterMasterController.list.Clear();
            BossGroup.list.Clear();
            HoldoutZoneController.list.Clear();
            GenericObjectiveProvider.list.Clear();
            CharacterMaster.nextNetId = 1;
            DLC4TrialSelector.totalAllotedSecondsForTrials = 0f;
            Run.instance = null;
            KarmaManager.instance = null;
            RoR2Application.instance = null;
            DamageNumberManager.instance = null;
        }
    }
}
