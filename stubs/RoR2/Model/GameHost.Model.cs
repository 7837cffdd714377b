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
            run.gameObject.AddComponent<KarmaManager>();
            var master = Master(prefab, true);
            LocalUserManager.users.Clear();
            LocalUserManager.users.Add(new LocalUser { cachedMaster = master });
            master.SpawnBody();
            return run;
        }

        public static CharacterMaster Player => LocalUserManager.GetFirstLocalUser()?.cachedMaster;

        // Item or key item by internal name; a negative count removes (a key item is dropped by any count below 1).
        public static void GiveItem(string item, int count = 1)
        {
            var inventory = Need(Player).inventory;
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

        public static void Buff(string buff, int count = 1)
        {
            var index = BuffCatalog.FindBuffIndex(buff);
            if (index == BuffIndex.None) throw new ArgumentException("unknown buff " + buff);
            Body().SetBuffCount(index, count);
        }

        public static void Damage(float amount) => Body().healthComponent.TakeDamage(amount);
        public static void Heal(float amount) => Body().healthComponent.Heal(amount);
        public static void Money(uint amount) => Need(Player).money = amount;
        public static void Lunar(uint coins) => Need(Player).playerCharacterMasterController.lunarCoins = coins;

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

        static CharacterBody Body()
        {
            var body = Need(Player).GetBody();
            return body ? body : throw new InvalidOperationException("the player has no body");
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
            var canvas = new GameObject("MainCanvas", typeof(RectTransform));
            app.mainCanvas = canvas.AddComponent<Canvas>();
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
