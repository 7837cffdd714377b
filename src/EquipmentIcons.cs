using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace SevenUI;

/// <summary>
/// Equipment icons for the deck's queued slots.
/// </summary>
/// <remarks>
/// Loaded on first request and kept, one reference per equipment.
/// </remarks>
internal static class EquipmentIcons
{
    /// <summary>The icon reference of each equipment asked for so far.</summary>
    private static readonly Dictionary<EquipmentIndex, AssetOrDirectReference<Sprite>> Loading = new();

    /// <summary>No icon because neither the index nor its art resolves - no equipment def, or no icon on it.</summary>
    public static Texture Get(EquipmentIndex index)
    {
        // An index without a def is not cached, so it is looked up again on each call.
        if (!Loading.TryGetValue(index, out AssetOrDirectReference<Sprite> reference))
        {
            EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(index);
            if (!equipment) return null;
            reference = AssetOrDirectReference<Sprite>.GetNewInstance(equipment.GetIconReference(), true, equipment.GetIcon());
            Loading.Add(index, reference);
        }
        // Held, never released: the same sprite may be in use elsewhere.
        Sprite sprite = reference.Result;
        return sprite ? sprite.texture : null;
    }
}
