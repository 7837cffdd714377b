/*
 * Sorts items into display groups by tier: one group per listed tier set, each with its count
 * color, plus a final catch-all group.
 */
using System;
using RoR2;
using UnityEngine;

namespace SevenUI
{
    // Each tier is its own group; items of any other tier fall into the last one.
    internal static class TierGroups
    {
        public static readonly ValueTuple<ItemTier[], Color>[] Main = new ValueTuple<ItemTier[], Color>[]
        {
            new ValueTuple<ItemTier[], Color>(new ItemTier[] { ItemTier.Tier1 }, Palette.Text),
            new ValueTuple<ItemTier[], Color>(new ItemTier[] { ItemTier.Tier2 }, Palette.CountUncommon),
            new ValueTuple<ItemTier[], Color>(new ItemTier[] { ItemTier.Tier3 }, Palette.CountLegendary),
            new ValueTuple<ItemTier[], Color>(new ItemTier[] { ItemTier.Boss }, Palette.CountBoss),
            new ValueTuple<ItemTier[], Color>(new ItemTier[] { ItemTier.Lunar }, Palette.CountLunar),
            new ValueTuple<ItemTier[], Color>(new ItemTier[] { ItemTier.VoidTier1, ItemTier.VoidTier2, ItemTier.VoidTier3, ItemTier.VoidBoss }, Palette.CountVoid)
        };
        /// <summary>
        /// Six listed groups plus the catch-all, so 7.
        /// </summary>
        public static readonly int Count = Main.Length + 1;

        /// <summary>
        /// Returns the first group whose tiers include the item's tier, so VoidTier2 gives 5; an
        /// item with no definition or an unlisted tier gives Main.Length, the catch-all.
        /// </summary>
        public static int Of(ItemIndex item)
        {
            ItemDef def = ItemCatalog.GetItemDef(item);
            if (!def) return Main.Length;
            for (int i = 0; i < Main.Length; i++)
            {
                if (Array.IndexOf(Main[i].Item1, def.tier) >= 0) return i;
            }
            return Main.Length;
        }
    }
}
