using System;
using System.Reflection;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.Items;
using RoR2.UI;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// The picker's option descriptions. Without LookingGlass, or with its full descriptions turned
    /// off, the short line stands; otherwise an item's description is made out for the stack the
    /// option concerns, through LookingGlass.
    /// </summary>
    internal static class PickupDescriptions
    {
        /// <summary>
        /// These must match LookingGlass's GUID, config section and key, type and method exactly. A
        /// mismatch makes the lookups find nothing, and full descriptions count as off.
        /// </summary>
        private const string LookingGlassGUID = "droppod.lookingglass";
        private const string FullDescriptionSection = "Misc";
        private const string FullDescriptionKey = "Full Description in Hud";
        private const string ItemStatsType = "LookingGlass.ItemStatsNameSpace.ItemStats";
        private const string ItemDescriptionMethod = "GetItemDescription";

        /// <summary>
        /// GetMethod picks the overload with exactly these parameter types, in this order.
        /// </summary>
        private static readonly Type[] ItemDescriptionParameters = { typeof(ItemDef), typeof(int), typeof(CharacterMaster), typeof(bool), typeof(bool) };

        /// <summary>The caption placed above the stat lines of a loss.</summary>
        public const string LoseCaption = "With one less stack, you will have:";

        /// <summary>
        /// The lookup is cached. Looked is set only once LookingGlass is found, and Failed keeps
        /// the invoke warning to a single log line.
        /// </summary>
        private static MethodInfo itemDescription;
        private static bool itemDescriptionLooked;
        private static bool itemDescriptionFailed;

        /// <summary>Whether LookingGlass is loaded.</summary>
        public static bool LookingGlass()
        {
            return Chainloader.PluginInfos.TryGetValue(LookingGlassGUID, out BepInEx.PluginInfo info) && info.Instance;
        }

        /// <summary>Whether LookingGlass writes its full descriptions.</summary>
        public static bool Full()
        {
            // If the setting is absent, full descriptions count as off.
            return Chainloader.PluginInfos.TryGetValue(LookingGlassGUID, out BepInEx.PluginInfo info)
                && info.Instance
                && info.Instance.Config.TryGetEntry(FullDescriptionSection, FullDescriptionKey, out BepInEx.Configuration.ConfigEntry<bool> entry)
                && entry.Value;
        }

        /// <summary>
        /// A picker option's line: its short name alone where full descriptions are off; otherwise
        /// the stack-counted description where one applies, then the tooltip's own words, then the
        /// pickup's description.
        /// </summary>
        public static string For(PickupDef pickup, MPButton button, bool full, StackChange change, bool permanent)
        {
            if (pickup == null)
            {
                return "";
            }

            if (!full)
            {
                return Language.GetString(pickup.pickupToken);
            }

            TooltipProvider tip = button ? button.GetComponent<TooltipProvider>() : null;
            // An empty override counts as none.
            string written = tip && !string.IsNullOrEmpty(tip.overrideBodyText) ? tip.overrideBodyText : null;

            string counted = Counted(pickup, written, change, permanent);
            if (counted != null)
            {
                return counted;
            }

            if (written != null)
            {
                return written;
            }

            string token = DescriptionToken(pickup);
            return Language.GetString(string.IsNullOrEmpty(token) ? pickup.pickupToken : token);
        }

        // The stack-counted description for an item option, or null where none applies.
        private static string Counted(PickupDef pickup, string written, StackChange change, bool permanent)
        {
            ItemDef item                 = ItemCatalog.GetItemDef(pickup.itemIndex);
            global::RoR2.LocalUser user     = LocalUserManager.GetFirstLocalUser();
            CharacterMaster master       = user == null ? null : user.cachedMaster;
            if (!item || !master || !master.inventory || ItemDescription() == null)
            {
                return null;
            }

            Inventory inventory = master.inventory;
            int have            = inventory.GetItemCountPermanent(item);
            switch (change)
            {
                case StackChange.Gain:
                {
                    // For a first stack while a contagious pair is held, the tooltip's own words
                    // are kept over the counted text.
                    if (written != null && have == 0 && Contagious(item.itemIndex, inventory))
                    {
                        return null;
                    }
                    return WithStats(item, have, master, true);
                }
                case StackChange.Lose:
                {
                    // Temporary and rental stacks get no counted line when lost.
                    if (!permanent)
                    {
                        return null;
                    }
                    // Losing the only stack leaves none, so the plain description stands. With 3
                    // held, the text is made out for 2 under LoseCaption.
                    if (have <= 1)
                    {
                        return Language.GetString(item.descriptionToken);
                    }
                    string line = WithStats(item, have - 1, master, false);
                    return line == null ? null : ItemStatsText.WithCaption(line, LoseCaption);
                }
                default:
                {
                    // With no change, only a permanent option shows the stack it has.
                    return permanent ? WithStats(item, have, master, false) : null;
                }
            }
        }

        // Whether the player holds the item's transformed form, or an original form that turns into it.
        private static bool Contagious(ItemIndex item, Inventory inventory)
        {
            // None means the item has no transformed form.
            ItemIndex upgrade = ContagiousItemManager.GetTransformedItemIndex(item);
            if (upgrade != ItemIndex.None && inventory.GetItemCountPermanent(upgrade) > 0)
            {
                return true;
            }

            foreach (ContagiousItemManager.TransformationInfo pair in ContagiousItemManager.transformationInfos)
            {
                if (pair.transformedItem == item && inventory.GetItemCountPermanent(pair.originalItem) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// LookingGlass's description of the item, made out for a stack. Null where LookingGlass is not
        /// there or its description failed.
        /// </summary>
        public static string WithStats(ItemDef item, int count, CharacterMaster master, bool oneMore)
        {
            MethodInfo method = ItemDescription();
            if (method == null || !item)
            {
                return null;
            }

            try
            {
                // Invoke wraps what the method throws, hence InnerException in the log. A
                // non-string result comes back as null.
                return method.Invoke(null, new object[] { item, count, master, oneMore, false }) as string;
            }
            catch (Exception e)
            {
                if (!itemDescriptionFailed)
                {
                    itemDescriptionFailed = true;
                    SevenUIPlugin.Log.LogWarning($"LookingGlass's item description failed, so its stats aren't shown apart: "
                        + $"{e.InnerException ?? e}");
                }
                return null;
            }
        }

        // LookingGlass's own description of each item. Looked up by type, since the mod is an
        // optional dependency.
        private static MethodInfo ItemDescription()
        {
            // Once looked up, the result is kept even when null, and is never searched for again.
            if (itemDescriptionLooked)
            {
                return itemDescription;
            }

            // Returns before marking the lookup done, so a later call tries again if LookingGlass
            // was not there yet.
            if (!Chainloader.PluginInfos.TryGetValue(LookingGlassGUID, out BepInEx.PluginInfo info) || !info.Instance)
            {
                return null;
            }

            itemDescriptionLooked = true;
            // A missing type gives null through ?. and leads to the same warning as a missing
            // method.
            itemDescription = info.Instance.GetType().Assembly.GetType(ItemStatsType)
                ?.GetMethod(ItemDescriptionMethod, BindingFlags.Public | BindingFlags.Static, null,
                    ItemDescriptionParameters, null);
            if (itemDescription == null)
            {
                SevenUIPlugin.Log.LogWarning($"LookingGlass has no {ItemStatsType}.{ItemDescriptionMethod}, "
                    + "so its stats aren't shown apart");
            }
            return itemDescription;
        }

        // The description token of the item, equipment or drone behind the pickup.
        private static string DescriptionToken(PickupDef pickup)
        {
            // Item first, then equipment, then drone; the first found gives the token.
            ItemDef item = ItemCatalog.GetItemDef(pickup.itemIndex);
            if (item)
            {
                return item.descriptionToken;
            }

            EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(pickup.equipmentIndex);
            if (equipment)
            {
                return equipment.descriptionToken;
            }

            DroneDef drone = DroneCatalog.GetDroneDef(pickup.droneIndex);
            return drone ? drone.descriptionToken : null;
        }
    }
}
