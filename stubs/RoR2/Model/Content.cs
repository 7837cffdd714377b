// Stand-in for the game's (Risk of Rain 2) content packs and catalogs: a small set of items, equipment, buffs, key items,
// drones, bodies, skills and difficulties with English names, so SevenUI builds and runs without the game.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;
using T = RoR2.ItemTier;

namespace RoR2
{
    internal static partial class Content
    {
        internal static ItemDef[] items;
        internal static EquipmentDef[] equipment;
        internal static BuffDef[] buffs;
        internal static KeyItemDef[] keyItems;
        internal static ArtifactDef[] artifacts;
        internal static DroneDef[] drones;
        internal static ItemTierDef[] tiers;
        internal static DifficultyDef[] difficulties;
        internal static PickupDef[] pickups;
        internal static SkillDef[] skills;
        internal static CharacterBody[] bodyPrefabs;
        internal static Items.ContagiousItemManager.TransformationInfo[] transformations;
        static bool built;

        static Content() => Host.Resetting += Clear;

        internal static void Ensure()
        {
            if (built) return;
            built = true;
            Build();
        }

        internal static int Find<TDef>(TDef[] defs, string name) where TDef : UnityEngine.Object
            => Array.FindIndex(defs, d => string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase));

        static TDef Def<TDef>(string name) where TDef : ScriptableObject
        {
            var def = ScriptableObject.CreateInstance<TDef>();
            def.name = name;
            return def;
        }

        // Gives the token its English text; returns the token.
        static string En(string token, string text)
        {
            Language.english[token] = text;
            return token;
        }

        // Item rows: internal name, tier, English name, pickup line, description.
        static readonly (string name, T tier, string en, string pickup, string desc)[] ItemRows =
        {
            ("Syringe", T.Tier1, "Soldier's Syringe", "Increase attack speed.", "Increases <style=cIsDamage>attack speed</style> by <style=cIsDamage>15%</style> <style=cStack>(+15% per stack)</style>."),
            ("Bear", T.Tier1, "Tougher Times", "Chance to block incoming damage.", "<style=cIsHealing>15%</style> <style=cStack>(+15% per stack)</style> chance to <style=cIsHealing>block</style> incoming damage. <style=cIsUtility>Unaffected by luck</style>."),
            ("BleedOnHit", T.Tier1, "Tri-Tip Dagger", "Chance to bleed enemies on hit.", "<style=cIsDamage>10%</style> <style=cStack>(+10% per stack)</style> chance to <style=cIsDamage>bleed</style> an enemy for <style=cIsDamage>240%</style> base damage."),
            ("PersonalShield", T.Tier1, "Personal Shield Generator", "Gain a small shield.", "Gain a <style=cIsHealing>shield</style> equal to <style=cIsHealing>8%</style> <style=cStack>(+8% per stack)</style> of your maximum health. Recharges outside of danger."),
            ("ScrapWhite", T.Tier1, "Item Scrap, White", "Does nothing. Prioritized when used with Common 3D Printers.", "<style=cIsUtility>Does nothing.</style> Prioritized when used with Common 3D Printers."),
            ("Missile", T.Tier2, "AtG Missile Mk. 1", "Chance to fire a missile.", "<style=cIsDamage>10%</style> chance to fire a missile that deals <style=cIsDamage>300%</style> <style=cStack>(+300% per stack)</style> TOTAL damage."),
            ("ExecuteLowHealthElite", T.Tier2, "Old Guillotine", "Instantly kill low health Elite monsters.", "Instantly kill Elite monsters below <style=cIsHealth>13%</style> <style=cStack>(+13% per stack)</style> health."),
            ("EquipmentMagazine", T.Tier2, "Fuel Cell", "Hold an additional equipment charge. Reduce equipment cooldown.", "Hold an <style=cIsUtility>additional equipment charge</style> <style=cStack>(+1 per stack)</style>. <style=cIsUtility>Reduce equipment cooldown</style> by <style=cIsUtility>15%</style> <style=cStack>(+15% per stack)</style>."),
            ("ScrapGreen", T.Tier2, "Item Scrap, Green", "Does nothing. Prioritized when used with Uncommon 3D Printers.", "<style=cIsUtility>Does nothing.</style> Prioritized when used with Uncommon 3D Printers."),
            ("ScrapRed", T.Tier3, "Item Scrap, Red", "Does nothing. Prioritized when used with Legendary 3D Printers.", "<style=cIsUtility>Does nothing.</style> Prioritized when used with Legendary 3D Printers."),
            ("Behemoth", T.Tier3, "Brilliant Behemoth", "All your attacks explode!", "All your <style=cIsDamage>attacks explode</style> in a <style=cIsDamage>4m</style> <style=cStack>(+2.5m per stack)</style> radius for a bonus <style=cIsDamage>60%</style> TOTAL damage to nearby enemies."),
            ("Clover", T.Tier3, "57 Leaf Clover", "Luck is on your side.", "All random effects are rolled <style=cIsUtility>+1</style> <style=cStack>(+1 per stack)</style> times for a <style=cIsUtility>favorable outcome</style>."),
            ("ExtraLife", T.Tier3, "Dio's Best Friend", "Cheat death. Consumed on use.", "<style=cIsUtility>Upon death</style>, this item will be <style=cIsUtility>consumed</style> and you will <style=cIsHealing>return to life</style> with <style=cIsHealing>3 seconds of invulnerability</style>."),
            ("BarrierOnOverHeal", T.Tier3, "Aegis", "Healing past full grants you a temporary barrier.", "Healing past full grants you a <style=cIsHealing>temporary barrier</style> for <style=cIsHealing>50%</style> <style=cStack>(+50% per stack)</style> of the amount you <style=cIsHealing>healed</style>."),
            ("ExtraEquipment", T.Tier3, "Functional Coupler", "Hold an additional equipment set.", "Hold an <style=cIsUtility>additional equipment set</style> <style=cStack>(+1 per stack)</style>."),
            ("Knurl", T.Boss, "Titanic Knurl", "Boosts health and regeneration.", "<style=cIsHealing>Increase maximum health</style> by <style=cIsHealing>40</style> <style=cStack>(+40 per stack)</style> and <style=cIsHealing>base health regeneration</style> by <style=cIsHealing>+1.6 hp/s</style> <style=cStack>(+1.6 hp/s per stack)</style>."),
            ("BeetleGland", T.Boss, "Queen's Gland", "Recruit a Beetle Guard.", "<style=cIsUtility>Summon a Beetle Guard</style> with bonus <style=cIsDamage>300%</style> damage and <style=cIsHealing>100% health</style>."),
            ("LunarDagger", T.Lunar, "Shaped Glass", "Double your damage... <color=#FF7F7F>BUT halve your health.</color>", "Increase base damage by <style=cIsDamage>100%</style> <style=cStack>(+100% per stack)</style>. <style=cIsHealing>Reduce maximum health</style> by <style=cIsHealing>50%</style> <style=cStack>(+50% per stack)</style>."),
            ("AutoCastEquipment", T.Lunar, "Gesture of the Drowned", "Dramatically reduce Equipment cooldown... <color=#FF7F7F>BUT it automatically activates.</color>", "<style=cIsUtility>Reduce Equipment cooldown</style> by <style=cIsUtility>50%</style> <style=cStack>(+15% per stack)</style>. Forces your Equipment to <style=cIsUtility>activate</style> whenever it is off <style=cIsUtility>cooldown</style>."),
            ("BleedOnHitVoid", T.VoidTier1, "Needletick", "Chance to collapse an enemy. <style=cIsVoid>Corrupts all Tri-Tip Daggers</style>.", "<style=cIsDamage>10%</style> <style=cStack>(+10% per stack)</style> chance to <style=cIsDamage>collapse</style> an enemy for <style=cIsDamage>400%</style> base damage. <style=cIsVoid>Corrupts all Tri-Tip Daggers</style>."),
            ("MissileVoid", T.VoidTier2, "Plasma Shrimp", "While you have shield, fire missiles on every hit. <style=cIsVoid>Corrupts all AtG Missile Mk. 1s</style>.", "Gain a <style=cIsHealing>shield</style> equal to <style=cIsHealing>10%</style> of your maximum health. While you have a <style=cIsHealing>shield</style>, hitting an enemy fires a missile that deals <style=cIsDamage>40%</style> <style=cStack>(+40% per stack)</style> TOTAL damage. <style=cIsVoid>Corrupts all AtG Missile Mk. 1s</style>."),
            ("ExtraLifeVoid", T.VoidTier3, "Pluripotent Larva", "Cheat death... then become void. <style=cIsVoid>Corrupts all Dio's Best Friends</style>.", "<style=cIsUtility>Upon death</style>, this item will be <style=cIsUtility>consumed</style> and you will <style=cIsHealing>return to life</style> as a void being. <style=cIsVoid>Corrupts all Dio's Best Friends</style>."),
            ("VoidMegaCrabItem", T.VoidBoss, "Newly Hatched Zoea", "Recruit void allies. <style=cIsVoid>Corrupts all boss items</style>.", "Every <style=cIsUtility>60</style> seconds, gain a random <style=cIsVoid>Void</style> ally. <style=cIsVoid>Corrupts all boss items</style>."),
            ("ExtraLifeConsumed", T.NoTier, "Dio's Best Friend (Consumed)", "A spent item with no remaining power.", "A spent item with no remaining power."),
            ("BoostHp", T.NoTier, "Health Boost", "", ""),
            ("DroneUpgradeHidden", T.NoTier, "Drone Upgrade", "", ""),
        };
        static readonly string[] Hidden = { "BoostHp", "DroneUpgradeHidden" }, Consumed = { "ExtraLifeConsumed" };
        static readonly (string original, string corrupted)[] Pairs = { ("BleedOnHit", "BleedOnHitVoid"), ("Missile", "MissileVoid"), ("ExtraLife", "ExtraLifeVoid") };

        // Equipment rows: internal name, English name, cooldown, lunar, boss, pickup line, description.
        static readonly (string name, string en, float cooldown, bool lunar, bool boss, string pickup, string desc)[] EquipmentRows =
        {
            ("Blackhole", "Primordial Cube", 60f, false, false, "Pull enemies to a single point.", "Fire a black hole that <style=cIsUtility>draws enemies within 30m into its center</style>. Lasts 10 seconds."),
            ("CritOnUse", "Ocular HUD", 60f, false, false, "Gain 100% Critical Strike Chance for 8 seconds.", "Gain <style=cIsDamage>+100% Critical Strike Chance</style> for 8 seconds."),
            ("Fruit", "Foreign Fruit", 45f, false, false, "Heal on use.", "Instantly heal for <style=cIsHealing>50% of your maximum health</style>."),
            ("Meteor", "Glowing Meteorite", 140f, true, false, "Rain meteors from the sky, damaging ALL characters.", "Rain meteors from the sky, <style=cIsDamage>damaging ALL characters</style> for <style=cIsDamage>600% damage per blast</style>. Lasts 20 seconds."),
            ("BossHunter", "Trophy Hunter's Tricorn", 60f, false, true, "Execute a large monster and claim its trophy.", "<style=cIsDamage>Execute</style> any enemy capable of spawning a <style=cIsDamage>unique reward</style>, and it will drop that <style=cIsDamage>item</style>. Equipment is <style=cIsUtility>consumed</style> on use."),
        };

        // Buff rows: name, stacking, debuff, cooldown, elite, percentage display.
        static readonly (string name, bool stack, bool debuff, bool cooldown, bool elite, bool percent)[] BuffRows =
        {
            ("BanditSkull", true, false, false, false, false),
            ("AttackSpeedOnCrit", true, false, false, false, false),
            ("Bleeding", true, true, false, false, false),
            ("Slow50", false, true, false, false, false),
            ("LunarRuin", true, true, false, false, false),
            ("BearVoidCooldown", true, false, true, false, false),
            ("ElementalRingsCooldown", true, false, true, false, false),
            ("IncreasePrimaryDamageBuff", true, false, false, false, true),
            ("AffixRed", false, false, false, true, false),
        };

        static readonly (string name, string en, string desc)[] KeyItemRows =
        {
            ("LunarKey", "Lunar Key", "Opens a sealed lunar vault."),
            ("VaultKey", "Vault Key", "Opens a vault on this stage."),
        };

        static readonly (string name, string en)[] ArtifactRows =
        {
            ("Command", "Artifact of Command"), ("Sacrifice", "Artifact of Sacrifice"), ("Glass", "Artifact of Glass"), ("Swarms", "Artifact of Swarms"),
        };

        // Skill rows: name, English name, description, cooldown, stock.
        static readonly (string name, string en, string desc, float cooldown, int stock)[] SkillRows =
        {
            ("FirePistol", "Double Tap", "Shoot twice for <style=cIsDamage>2x100% damage</style>.", 0f, 1),
            ("FireFMJ", "Phase Round", "Fire a <style=cIsDamage>piercing</style> bullet for <style=cIsDamage>300% damage</style>.", 3f, 1),
            ("Roll", "Tactical Dive", "<style=cIsUtility>Roll</style> a short distance.", 4f, 1),
            ("Barrage", "Suppressive Fire", "<style=cIsDamage>Stunning</style>. Fire rapidly for <style=cIsDamage>100% damage</style> per bullet.", 9f, 1),
            ("Bandit2Blast", "Burst", "Fire a shotgun burst for <style=cIsDamage>5x100% damage</style>. Can hold up to 4 shells.", 0f, 4),
            ("Bandit2Knife", "Serrated Dagger", "Lunge and slash for <style=cIsDamage>360% damage</style>.", 4f, 1),
            ("ThrowSmokebomb", "Smoke Bomb", "Turn <style=cIsUtility>invisible</style>.", 6f, 1),
            ("SkullRevolver", "Desperado", "Fire a revolver shot for <style=cIsDamage>600% damage</style>. Kills grant <style=cIsDamage>stacking tokens</style> for <style=cIsDamage>10%</style> more damage.", 4f, 1),
            ("DroneTechPrimary", "Arc Bolt", "Fire a bolt for <style=cIsDamage>150% damage</style>.", 0f, 1),
            ("Command: Activate", "Command", "Order your drones to use their <style=cIsUtility>special ability</style>.", 6f, 1),
            ("DroneTechUtility", "Reposition", "Dash a short distance.", 5f, 1),
            ("DroneTechSpecial", "Overclock", "Your drones <style=cIsDamage>attack faster</style> for 8 seconds.", 12f, 1),
            ("VoidBlinkUp", "Trespass", "<style=cIsUtility>Vanish</style> into the void.", 5f, 1),
        };

        // Body rows: name, English name, subtitle, health, health per level, regen, skills (primary..special), drone upgradable.
        static readonly (string name, string en, string subtitle, float health, float levelHealth, float regen, string[] skills, bool upgrade)[] BodyRows =
        {
            ("CommandoBody", "Commando", "", 110f, 33f, 1f, new[] { "FirePistol", "FireFMJ", "Roll", "Barrage" }, false),
            ("Bandit2Body", "Bandit", "", 110f, 33f, 1f, new[] { "Bandit2Blast", "Bandit2Knife", "ThrowSmokebomb", "SkullRevolver" }, false),
            ("DroneTechBody", "Operator", "", 120f, 36f, 1f, new[] { "DroneTechPrimary", "Command: Activate", "DroneTechUtility", "DroneTechSpecial" }, false),
            ("VoidSurvivorBody", "Void Fiend", "", 110f, 33f, 1f, new[] { "FirePistol", "FireFMJ", "VoidBlinkUp", "Barrage" }, false),
            ("Drone1Body", "Gunner Drone", "", 150f, 45f, 2.5f, new string[0], true),
            ("Drone2Body", "Healing Drone", "", 150f, 45f, 2.5f, new string[0], true),
            ("EmergencyDroneBody", "Emergency Drone", "", 200f, 60f, 2.5f, new string[0], false),
            ("Turret1Body", "Gunner Turret", "", 300f, 90f, 0f, new string[0], false),
            ("BeetleQueen2Body", "Beetle Queen", "Hive Ruler", 2100f, 630f, 0f, new string[0], false),
            ("TitanBody", "Stone Titan", "Crisis Vanguard", 2100f, 630f, 0f, new string[0], false),
        };

        // Drone rows: body, tier, can combine, pickup line, skill line, tech command.
        static readonly (string body, int tier, bool combine, string pickup, string skill, string command)[] DroneRows =
        {
            ("Drone1Body", 1, true, "A drone that shoots at enemies.", "Fires at nearby enemies for <style=cIsDamage>4x100% damage</style>.", "Focus fire"),
            ("Drone2Body", 1, true, "A drone that heals allies.", "Heals nearby allies for <style=cIsHealing>2% of their maximum health</style> per second.", "Heal burst"),
            ("EmergencyDroneBody", 2, false, "A drone that heals allies in emergencies.", "Heals allies below half health.", ""),
        };

        static void Build()
        {
            foreach (var (token, text) in Language.Interface) En(token, text);

            items = ItemRows.Select((r, i) =>
            {
                var def = Def<ItemDef>(r.name);
                string prefix = "ITEM_" + r.name.ToUpperInvariant();
                def.nameToken = En(prefix + "_NAME", r.en); def.pickupToken = En(prefix + "_PICKUP", r.pickup); def.descriptionToken = En(prefix + "_DESC", r.desc);
                def.tier = r.tier; def.itemIndex = (ItemIndex)i;
                def.hidden = Hidden.Contains(r.name); def.isConsumed = Consumed.Contains(r.name);
                def.pickupIconSprite = Icon("tex" + r.name + "Icon", ColorOf(r.tier));
                return def;
            }).ToArray();
            transformations = Pairs.Select(p => new Items.ContagiousItemManager.TransformationInfo
                { originalItem = (ItemIndex)Find(items, p.original), transformedItem = (ItemIndex)Find(items, p.corrupted) }).ToArray();

            tiers = new[] { T.Tier1, T.Tier2, T.Tier3, T.Lunar, T.Boss, T.VoidTier1, T.VoidTier2, T.VoidTier3, T.VoidBoss }.Select(t =>
            {
                var def = Def<ItemTierDef>(t + "Def");
                def.tier = t; def.colorIndex = ColorOf(t);
                return def;
            }).ToArray();

            equipment = EquipmentRows.Select((r, i) =>
            {
                var def = Def<EquipmentDef>(r.name);
                string prefix = "EQUIPMENT_" + r.name.ToUpperInvariant();
                def.nameToken = En(prefix + "_NAME", r.en); def.pickupToken = En(prefix + "_PICKUP", r.pickup); def.descriptionToken = En(prefix + "_DESC", r.desc);
                def.cooldown = r.cooldown; def.isLunar = r.lunar; def.isBoss = r.boss; def.equipmentIndex = (EquipmentIndex)i;
                def.colorIndex = r.lunar ? ColorCatalog.ColorIndex.LunarItem : r.boss ? ColorCatalog.ColorIndex.BossItem : ColorCatalog.ColorIndex.Equipment;
                def.pickupIconSprite = Icon("tex" + r.name + "Icon", def.colorIndex);
                return def;
            }).ToArray();

            buffs = BuffRows.Select((r, i) =>
            {
                var def = Def<BuffDef>("bd" + r.name);
                def.buffIndex = (BuffIndex)i; def.canStack = r.stack; def.isDebuff = r.debuff; def.isCooldown = r.cooldown; def.isElite = r.elite;
                def.stackingDisplayMethod = r.percent ? BuffDef.StackingDisplayMethod.Percentage : BuffDef.StackingDisplayMethod.Default;
                def.buffColor = r.debuff ? new Color(0.8f, 0.2f, 0.2f) : r.cooldown ? Color.gray : Color.white;
                def.iconSprite = Icon("tex" + r.name + "Icon", r.debuff ? ColorCatalog.ColorIndex.Blood : ColorCatalog.ColorIndex.Tier1Item);
                return def;
            }).ToArray();

            keyItems = KeyItemRows.Select((r, i) =>
            {
                var def = Def<KeyItemDef>(r.name);
                string prefix = "KEYITEM_" + r.name.ToUpperInvariant();
                def.nameToken = En(prefix + "_NAME", r.en); def.descriptionToken = En(prefix + "_DESC", r.desc);
                def.keyItemIndex = (KeyItemIndex)i; def.colorIndex = ColorCatalog.ColorIndex.Interactable;
                def.iconSprite = Icon("tex" + r.name + "Icon", def.colorIndex);
                return def;
            }).ToArray();

            artifacts = ArtifactRows.Select(r =>
            {
                var def = Def<ArtifactDef>(r.name);
                def.nameToken = En("ARTIFACT_" + r.name.ToUpperInvariant() + "_NAME", r.en);
                def.iconSprite = Icon("texArtifact" + r.name + "Enabled", ColorCatalog.ColorIndex.Unlockable);
                return def;
            }).ToArray();

            skills = SkillRows.Select((r, i) =>
            {
                var def = Def<SkillDef>(r.name);
                string prefix = "SKILL_" + r.name.Replace("Command: ", "").ToUpperInvariant();
                def.skillName = r.name; def.skillNameToken = En(prefix + "_NAME", r.en); def.skillDescriptionToken = En(prefix + "_DESC", r.desc);
                def.baseRechargeInterval = r.cooldown; def.baseMaxStock = r.stock; def.rechargeStock = r.cooldown > 0f ? 1 : r.stock;
                def.activationState = new EntityStates.SerializableEntityStateType(r.name == "SkullRevolver"
                    ? typeof(EntityStates.Bandit2.Weapon.PrepSidearmSkullRevolver) : typeof(SkillDef));
                def.skillIndex = i;
                def.icon = Icon("tex" + r.name + "Icon", ColorCatalog.ColorIndex.UtilitySkillBackground);
                return def;
            }).ToArray();

            bodyPrefabs = BodyRows.Select((r, i) =>
            {
                string prefix = r.name.ToUpperInvariant().Replace("BODY", "_BODY");
                En(prefix + "_NAME", r.en);
                if (r.subtitle.Length > 0) En(prefix + "_SUBTITLE", r.subtitle);
                return BodySpawner.Build(new BodySpawner.Spec
                {
                    name = r.name, index = (BodyIndex)i, nameToken = prefix + "_NAME", subtitleToken = r.subtitle.Length > 0 ? prefix + "_SUBTITLE" : null,
                    health = r.health, levelHealth = r.levelHealth, regen = r.regen, upgrade = r.upgrade,
                    skills = r.skills.Select(s => skills[Find(skills, s)]).ToArray(),
                    portrait = Icon("tex" + r.name.Replace("Body", "") + "Icon", ColorCatalog.ColorIndex.Tier1Item).texture,
                }, null);
            }).ToArray();

            drones = DroneRows.Select((r, i) =>
            {
                var body = bodyPrefabs[Find(bodyPrefabs, r.body)];
                var def = Def<DroneDef>(r.body.Replace("Body", ""));
                string prefix = "DRONE_" + def.name.ToUpperInvariant();
                def.droneIndex = (DroneIndex)i; def.bodyPrefab = body.gameObject; def.canCombine = r.combine; def.tier = r.tier;
                def.nameToken = body.baseNameToken; def.pickupToken = En(prefix + "_PICKUP", r.pickup); def.descriptionToken = En(prefix + "_DESC", r.pickup + " " + r.skill);
                def.skillDescriptionToken = En(prefix + "_SKILL", r.skill); def.droneTechCommandToken = r.command.Length > 0 ? En(prefix + "_COMMAND", r.command) : "";
                def.color = r.tier > 1 ? ColorCatalog.ColorIndex.Tier2Item : ColorCatalog.ColorIndex.Tier1Item;
                def.iconSprite = Icon("tex" + def.name + "Icon", def.color);
                return def;
            }).ToArray();

            string[] difficultyNames = { "Drizzle", "Rainstorm", "Monsoon" };
            difficulties = Enumerable.Range(0, 11).Select(i =>
            {
                bool eclipse = i >= 3;
                string token = eclipse ? "ECLIPSE_" + (i - 2) + "_NAME" : "DIFFICULTY_" + ((DifficultyIndex)i).ToString().ToUpperInvariant() + "_NAME";
                En(token, eclipse ? "Eclipse (" + (i - 2) + ")" : difficultyNames[i]);
                return new DifficultyDef { nameToken = token, scalingValue = eclipse ? 3f : i + 1f,
                    colorIndex = eclipse || i == 2 ? ColorCatalog.ColorIndex.Blood : ColorCatalog.ColorIndex.Healing };
            }).ToArray();

            // Only items, equipment and drones become pickups here, numbered in that order from 0.
            // The game's pickup catalog also holds other pickups, such as lunar coins, so pickup
            // indices here do not match the game's.
            var list = new List<PickupDef>();
            foreach (var item in items)
                list.Add(new PickupDef { internalName = "ItemIndex." + item.name, nameToken = item.nameToken, pickupToken = item.pickupToken, itemIndex = item.itemIndex,
                    itemTier = item.tier, colorIndex = ColorOf(item.tier), iconSprite = item.pickupIconSprite });
            foreach (var def in equipment)
                list.Add(new PickupDef { internalName = "EquipmentIndex." + def.name, nameToken = def.nameToken, pickupToken = def.pickupToken,
                    equipmentIndex = def.equipmentIndex, colorIndex = def.colorIndex, iconSprite = def.pickupIconSprite });
            foreach (var def in drones)
                list.Add(new PickupDef { internalName = "DroneIndex." + def.name, nameToken = def.nameToken, pickupToken = def.pickupToken,
                    droneIndex = def.droneIndex, colorIndex = def.color, iconSprite = def.iconSprite });
            for (int i = 0; i < list.Count; i++)
            {
                list[i].pickupIndex = new PickupIndex(i);
                list[i].baseColor = ColorCatalog.GetColor(list[i].colorIndex);
            }
            pickups = list.ToArray();

            foreach (var (name, en, _) in Interactables) En(name.ToUpperInvariant() + "_CONTEXT", en);
        }

        // Interactables the prompt can show: name, English action, cost ($ or lunar coins, 0 = free).
        internal static readonly (string name, string en, int cost)[] Interactables =
        {
            ("Chest1", "Open chest", 25), ("Chest2", "Open large chest", 50), ("LunarChest", "Open Lunar Pod", -1),
            ("ShrineChance", "Try your luck", 17), ("Duplicator", "3D print", 0), ("Scrapper", "Scrap items", 0),
            ("Drone1Broken", "Repair Gunner Drone", 40), ("DroneScrapper", "Scrap drones", 0),
        };

        static ColorCatalog.ColorIndex ColorOf(T tier) => tier switch
        {
            T.Tier1 => ColorCatalog.ColorIndex.Tier1Item,
            T.Tier2 => ColorCatalog.ColorIndex.Tier2Item,
            T.Tier3 => ColorCatalog.ColorIndex.Tier3Item,
            T.Lunar => ColorCatalog.ColorIndex.LunarItem,
            T.Boss => ColorCatalog.ColorIndex.BossItem,
            T.VoidTier1 or T.VoidTier2 or T.VoidTier3 or T.VoidBoss => ColorCatalog.ColorIndex.VoidItem,
            _ => ColorCatalog.ColorIndex.Unaffordable,
        };

        // A small flat icon in the content's colour, named like the game's textures.
        static Sprite Icon(string name, ColorCatalog.ColorIndex color)
        {
            var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
            for (int i = 0; i < 16; i++) texture.SetPixel(i % 4, i / 4, ColorCatalog.GetColor(color));
            texture.Apply(false, false);
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }

    public static partial class ItemCatalog
    {
        /// <summary>
        /// Items, and through Content.Ensure every other catalog in this stub, are built lazily on
        /// the first read. The game instead fills its catalogs once while its content loads at
        /// startup.
        /// </summary>
        public static ItemDef[] allItemDefs { get { Content.Ensure(); return Content.items; } }
        public static int itemCount => allItemDefs.Length;
        public static ItemDef GetItemDef(ItemIndex itemIndex) => Get(allItemDefs, (int)itemIndex);
        public static ItemIndex FindItemIndex(string name) => (ItemIndex)Content.Find(allItemDefs, name);
        internal static TDef Get<TDef>(TDef[] defs, int index) where TDef : class => index >= 0 && index < defs.Length ? defs[index] : null;
    }

    public static partial class EquipmentCatalog
    {
        public static EquipmentDef[] equipmentDefs { get { Content.Ensure(); return Content.equipment; } }
        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => ItemCatalog.Get(equipmentDefs, (int)equipmentIndex);
        public static EquipmentIndex FindEquipmentIndex(string name) => (EquipmentIndex)Content.Find(equipmentDefs, name);
    }

    public static partial class BuffCatalog
    {
        public static BuffDef[] buffDefs { get { Content.Ensure(); return Content.buffs; } }
        public static BuffDef GetBuffDef(BuffIndex buffIndex) => ItemCatalog.Get(buffDefs, (int)buffIndex);
        public static BuffIndex FindBuffIndex(string name) => (BuffIndex)Array.FindIndex(buffDefs, d => string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(d.name, "bd" + name, StringComparison.OrdinalIgnoreCase));
    }

    public static partial class KeyItemCatalog
    {
        public static KeyItemDef[] keyItemDefs { get { Content.Ensure(); return Content.keyItems; } }
        public static KeyItemDef GetKeyItemDef(KeyItemIndex keyItemIndex) => ItemCatalog.Get(keyItemDefs, (int)keyItemIndex);
        public static KeyItemIndex FindKeyItemIndex(string name) => (KeyItemIndex)Content.Find(keyItemDefs, name);
    }

    public static partial class ItemTierCatalog
    {
        public static ItemTierDef GetItemTierDef(ItemTier itemTier)
        {
            Content.Ensure();
            return Array.Find(Content.tiers, t => t.tier == itemTier);
        }
    }

    public static partial class DroneCatalog
    {
        public static DroneDef GetDroneDef(DroneIndex droneIndex)
        {
            Content.Ensure();
            return ItemCatalog.Get(Content.drones, (int)droneIndex);
        }

        public static DroneIndex GetDroneIndexFromBodyIndex(BodyIndex bodyIndex)
        {
            Content.Ensure();
            var def = Array.Find(Content.drones, d => d.bodyPrefab.GetComponent<CharacterBody>().bodyIndex == bodyIndex);
            return def ? def.droneIndex : DroneIndex.None;
        }
    }

    public static partial class BodyCatalog
    {
        public static BodyIndex FindBodyIndex(string bodyName)
        {
            Content.Ensure();
            return (BodyIndex)Content.Find(Content.bodyPrefabs, bodyName);
        }

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex)
        {
            Content.Ensure();
            var body = ItemCatalog.Get(Content.bodyPrefabs, (int)bodyIndex);
            return body ? body.gameObject : null;
        }
    }

    public static partial class DifficultyCatalog
    {
        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex)
        {
            Content.Ensure();
            return ItemCatalog.Get(Content.difficulties, (int)difficultyIndex);
        }
    }

    public static partial class PickupCatalog
    {
        public static PickupDef GetPickupDef(PickupIndex pickupIndex)
        {
            Content.Ensure();
            return ItemCatalog.Get(Content.pickups, pickupIndex.value);
        }

        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => Find(p => p.itemIndex == itemIndex && itemIndex != ItemIndex.None);
        public static PickupIndex FindPickupIndex(EquipmentIndex equipmentIndex) => Find(p => p.equipmentIndex == equipmentIndex && equipmentIndex != EquipmentIndex.None);
        public static PickupIndex FindPickupIndex(DroneIndex droneIndex) => Find(p => p.droneIndex == droneIndex && droneIndex != DroneIndex.None);

        static PickupIndex Find(Predicate<PickupDef> match)
        {
            Content.Ensure();
            var def = Array.Find(Content.pickups, match);
            return def != null ? def.pickupIndex : PickupIndex.none;
        }
    }

    public static partial class RoR2Content
    {
        public static partial class Buffs
        {
            /// <summary>
            /// A property here, which looks the buff up by name on every read. The game's
            /// RoR2Content.Buffs members are static fields filled when content loads. If no buff
            /// has that name, FindBuffIndex gives -1 and GetBuffDef returns null.
            /// </summary>
            public static BuffDef BanditSkull => BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex("BanditSkull"));
        }
    }

    public static partial class DLC3Content
    {
        public static partial class Items
        {
            /// <summary>
            /// Like the other content members in this stub, this is a property that searches the
            /// item catalog by name on each read. The game uses a static field set when content
            /// loads.
            /// </summary>
            public static ItemDef DroneUpgradeHidden => ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("DroneUpgradeHidden"));
        }

        public static partial class BodyPrefabs
        {
            /// <summary>
            /// This is resolved by a body-name lookup on each read. The game's content classes hold
            /// fields assigned during content loading.
            /// </summary>
            public static CharacterBody DroneTechBody => BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex("DroneTechBody")).GetComponent<CharacterBody>();
        }
    }

    public static partial class ColorCatalog
    {
        public enum ColorIndex
        {
            None, Tier1Item, Tier2Item, Tier3Item, LunarItem, Equipment, Interactable, Teleporter, Money, Blood, Unaffordable, Unlockable,
            LunarCoin, BossItem, Error, EasyDifficulty, NormalDifficulty, HardDifficulty, Healing, VoidItem, VoidCoin, LunarCloud,
            LunarKeyword, Loot, Blight, VoidKeyword, Trial, UtilitySkillBackground,
        }

        static readonly Color32[] Colors =
        {
            new(0, 0, 0, 0), new(255, 255, 255, 255), new(119, 255, 23, 255), new(231, 84, 58, 255), new(48, 127, 255, 255), new(255, 128, 0, 255),
            new(235, 232, 122, 255), new(127, 57, 199, 255), new(239, 235, 26, 255), new(206, 41, 41, 255), new(222, 222, 222, 255), new(143, 143, 143, 255),
            new(173, 189, 250, 255), new(255, 238, 0, 255), new(255, 0, 255, 255), new(156, 212, 111, 255), new(245, 210, 99, 255), new(232, 73, 73, 255),
            new(201, 242, 77, 255), new(237, 127, 205, 255), new(244, 173, 250, 255), new(121, 136, 191, 255), new(119, 160, 255, 255), new(255, 204, 0, 255),
            new(190, 120, 255, 255), new(255, 110, 190, 255), new(73, 200, 234, 255), new(91, 122, 138, 255),
        };

        public static Color32 GetColor(ColorIndex colorIndex) => (int)colorIndex >= 0 && (int)colorIndex < Colors.Length ? Colors[(int)colorIndex] : Colors[(int)ColorIndex.Error];
    }
}

namespace RoR2.Skills
{
    public static partial class SkillCatalog
    {
        public static int FindSkillIndexByName(string skillName)
        {
            Content.Ensure();
            return Array.FindIndex(Content.skills, s => s.skillName == skillName);
        }
    }
}

namespace RoR2.Items
{
    public static partial class ContagiousItemManager
    {
        public struct TransformationInfo
        {
            public ItemIndex originalItem, transformedItem;
        }

        public static TransformationInfo[] transformationInfos { get { Content.Ensure(); return Content.transformations; } }

        public static ItemIndex GetTransformedItemIndex(ItemIndex itemIndex)
        {
            foreach (var info in transformationInfos)
                if (info.originalItem == itemIndex) return info.transformedItem;
            return ItemIndex.None;
        }
    }
}
