using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>What taking an option in exchange gives, kept with its option.</summary>
    internal sealed class Exchange
    {
        /// <summary>The produced scrap.</summary>
        public PickupDef Scrap;

        /// <summary>
        /// Plain fields set by whoever builds the exchange. Left unset, the count below is one
        /// scrap and no held item is taken.
        /// </summary>
        public int Held;

        public int DroneUpgrades;

        public bool CarryingItems;

        /// <summary>How many produced.</summary>
        public int ScrapCount = 1;

        /// <summary>The held item it takes.</summary>
        public ItemIndex Item = ItemIndex.None;
    }
}
