// Stand-in for the game's (Risk of Rain 2) inventory: item stacks, equipment slots and sets, the key item,
// so SevenUI builds and runs without the game.
using System;
using System.Collections.Generic;
using RoR2.Items;
using UnityEngine;

namespace RoR2
{
    public struct EquipmentLocation
    {
        public uint slot, set;
        public EquipmentLocation(uint slot, uint set) { this.slot = slot; this.set = set; }
    }

    public struct EquipmentState
    {
        public static readonly EquipmentState empty = new EquipmentState(EquipmentIndex.None, 0);
        public EquipmentIndex equipmentIndex;
        public byte charges;
        // Time.time when the next spent charge comes back.
        public float chargeFinishTime;
        public EquipmentState(EquipmentIndex equipmentIndex, byte charges) { this.equipmentIndex = equipmentIndex; this.charges = charges; }
        public EquipmentDef equipmentDef => EquipmentCatalog.GetEquipmentDef(equipmentIndex);
    }

    public partial class Inventory : MonoBehaviour
    {
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        int[] stacks = new int[0];
        // [slot][set]
        EquipmentState[][] equipment = { new[] { EquipmentState.empty } };
        EquipmentLocation active;

        public event Action onInventoryChanged;

        // Nothing in the stand-in blocks the inventory or the equipment.
        public bool inventoryDisabled => false;
        public KeyItemDef keyItem { get; private set; }
        public KeyItemIndex keyItemIndex => keyItem ? keyItem.keyItemIndex : KeyItemIndex.None;
        public EquipmentLocation activeEquipmentLocation => active;
        public EquipmentLocation nextSlotEquipmentLocation => new EquipmentLocation((active.slot + 1) % (uint)equipmentSlotCount, active.set);
        /// <summary>
        /// Always 1 here, since only one slot is ever made; in the game, some survivors carry a
        /// second equipment slot.
        /// </summary>
        public int equipmentSlotCount => equipment.Length;
        public int accessibleEquipmentSetCount => 1 + GetItemCountEffective(ItemCatalog.FindItemIndex("ExtraEquipment"));
        public EquipmentState currentEquipmentState => GetEquipment(ref active);
        public EquipmentIndex currentEquipmentIndex => currentEquipmentState.equipmentIndex;

        public int GetItemCountPermanent(ItemIndex itemIndex) => (int)itemIndex >= 0 && (int)itemIndex < stacks.Length ? stacks[(int)itemIndex] : 0;
        public int GetItemCountPermanent(ItemDef itemDef) => itemDef ? GetItemCountPermanent(itemDef.itemIndex) : 0;
        // The stand-in has no temporary items, so the effective count is the permanent one.
        public int GetItemCountEffective(ItemIndex itemIndex) => GetItemCountPermanent(itemIndex);
        public int GetItemCountEffective(ItemDef itemDef) => GetItemCountPermanent(itemDef);

        public int GetTotalItemCountOfTier(ItemTier itemTier)
        {
            int total = 0;
            foreach (var index in itemAcquisitionOrder)
                if (ItemCatalog.GetItemDef(index).tier == itemTier) total += stacks[(int)index];
            return total;
        }

        public void GiveItem(ItemDef itemDef, int count = 1) => GiveItem(itemDef.itemIndex, count);
        public void RemoveItem(ItemIndex itemIndex, int count = 1) => GiveItem(itemIndex, -count);

        // A negative count removes. An item whose Void form is held turns into it; a Void item corrupts its originals.
        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            if (!ItemCatalog.GetItemDef(itemIndex) || count == 0) return;
            var corrupted = ContagiousItemManager.GetTransformedItemIndex(itemIndex);
            if (count > 0 && GetItemCountPermanent(corrupted) > 0)
            {
                Corrupt(itemIndex, corrupted, count);
                return;
            }
            Add(itemIndex, count);
            if (count > 0)
                foreach (var info in ContagiousItemManager.transformationInfos)
                    if (info.transformedItem == itemIndex && GetItemCountPermanent(info.originalItem) > 0)
                    {
                        int held = GetItemCountPermanent(info.originalItem);
                        Add(info.originalItem, -held);
                        Corrupt(info.originalItem, itemIndex, held);
                    }
            onInventoryChanged?.Invoke();
        }

        void Corrupt(ItemIndex from, ItemIndex to, int count)
        {
            Add(to, count);
            var master = GetComponent<CharacterMaster>();
            if (master) CharacterMasterNotificationQueue.PushItemTransformNotification(master, from, to);
            onInventoryChanged?.Invoke();
        }

        void Add(ItemIndex itemIndex, int count)
        {
            if (stacks.Length != ItemCatalog.itemCount) Array.Resize(ref stacks, ItemCatalog.itemCount);
            int i = (int)itemIndex, before = stacks[i];
            stacks[i] = Math.Max(0, before + count);
            if (before == 0 && stacks[i] > 0) itemAcquisitionOrder.Add(itemIndex);
            else if (stacks[i] == 0) itemAcquisitionOrder.Remove(itemIndex);
        }

        public EquipmentState GetEquipment(ref EquipmentLocation location)
            => location.slot < equipment.Length && location.set < equipment[location.slot].Length ? equipment[location.slot][location.set] : EquipmentState.empty;

        // Into the active slot (the stand-in has one): the first empty accessible set, else replacing the active one.
        public void SetEquipmentIndex(EquipmentIndex equipmentIndex)
        {
            uint set = active.set;
            for (uint s = 0; equipmentIndex != EquipmentIndex.None && s < accessibleEquipmentSetCount; s++)
            {
                var at = new EquipmentLocation(active.slot, s);
                if (GetEquipment(ref at).equipmentIndex == EquipmentIndex.None) { set = s; break; }
            }
            ref var sets = ref equipment[active.slot];
            if (set >= sets.Length)
            {
                int old = sets.Length;
                Array.Resize(ref sets, (int)set + 1);
                for (int i = old; i < sets.Length; i++) sets[i] = EquipmentState.empty;
            }
            sets[set] = new EquipmentState(equipmentIndex, (byte)maxCharges);
            onInventoryChanged?.Invoke();
        }

        int maxCharges => 1 + GetItemCountEffective(ItemCatalog.FindItemIndex("EquipmentMagazine"));

        // A use spends a charge of the active equipment; from full, the recharge starts.
        internal bool ExecuteActiveEquipment()
        {
            var state = currentEquipmentState;
            if (!state.equipmentDef || state.charges == 0 || GetEquipmentDisabled()) return false;
            if (state.charges >= maxCharges) state.chargeFinishTime = Time.time + state.equipmentDef.cooldown * CalculateEquipmentCooldownScale();
            state.charges--;
            equipment[active.slot][active.set] = state;
            return true;
        }

        // Every set recharges, active or not: one charge a cooldown until full.
        void Update()
        {
            foreach (var sets in equipment)
                for (int i = 0; i < sets.Length; i++)
                {
                    ref var state = ref sets[i];
                    if (!state.equipmentDef || state.charges >= maxCharges || Time.time < state.chargeFinishTime) continue;
                    state.charges++;
                    state.chargeFinishTime += state.equipmentDef.cooldown * CalculateEquipmentCooldownScale();
                }
        }

        public void SetActiveEquipmentSet(uint set)
        {
            active.set = set % (uint)accessibleEquipmentSetCount;
            onInventoryChanged?.Invoke();
        }

        public bool GetEquipmentDisabled() => false;

        // Fuel Cells take 15% each; Gesture of the Drowned halves, then 15% per extra stack.
        public float CalculateEquipmentCooldownScale()
        {
            float scale = Mathf.Pow(0.85f, GetItemCountEffective(ItemCatalog.FindItemIndex("EquipmentMagazine")));
            int gesture = GetItemCountEffective(ItemCatalog.FindItemIndex("AutoCastEquipment"));
            return gesture > 0 ? scale * 0.5f * Mathf.Pow(0.85f, gesture - 1) : scale;
        }

        public void SetKeyItem(KeyItemDef keyItemDef)
        {
            keyItem = keyItemDef;
            onInventoryChanged?.Invoke();
        }
    }
}
