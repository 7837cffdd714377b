using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace SevenUI
{
    /// <summary>
    /// A pickup's icon, read from the pickup's own record and loaded at most once per pickup.
    /// </summary>
    internal static class PickupIcons
    {
        /// <summary>
        /// One reference per pickup index, kept for the rest of the session and never cleared.
        /// </summary>
        private static readonly Dictionary<PickupIndex, AssetOrDirectReference<Sprite>> Loading = new Dictionary<PickupIndex, AssetOrDirectReference<Sprite>>();

        /// <summary>The icon, or null where it has none.</summary>
        public static Sprite Get(PickupDef pickup)
        {
            // A null pickup has no icon and adds nothing to the cache.
            if (pickup == null)
            {
                return null;
            }

            if (!Loading.TryGetValue(pickup.pickupIndex, out AssetOrDirectReference<Sprite> reference))
            {
                // Made once, so later calls read the same reference's Result rather than starting
                // another load.
                reference = AssetOrDirectReference<Sprite>.GetNewInstance(
                    pickup.GetIconReference(), true, pickup.GetIcon(), null, null);
                Loading.Add(pickup.pickupIndex, reference);
            }

            return reference.Result;
        }
    }
}
