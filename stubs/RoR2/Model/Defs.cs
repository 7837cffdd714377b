// Stand-in for the game's (Risk of Rain 2) content definitions, so SevenUI builds and runs without the game.
using System;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum KeyItemIndex { None = -1 }
    public enum DroneIndex { None = -1 }
    public enum BodyIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss, AssignedAtRuntime }
    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard, Eclipse1, Eclipse2, Eclipse3, Eclipse4, Eclipse5, Eclipse6, Eclipse7, Eclipse8 }
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public partial class ItemDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken;
        public ItemTier tier;
        public ItemIndex itemIndex = ItemIndex.None;
        public bool hidden, isConsumed;
        public Sprite pickupIconSprite;
    }

    public partial class EquipmentDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken;
        public float cooldown;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public bool isLunar, isBoss;
        public ColorCatalog.ColorIndex colorIndex;
        public Sprite pickupIconSprite;
        public object GetIconReference() => name;
        public Sprite GetIcon() => pickupIconSprite;
    }

    public partial class BuffDef : ScriptableObject
    {
        public enum StackingDisplayMethod { Default, Percentage }
        public BuffIndex buffIndex = BuffIndex.None;
        public bool isDebuff, isCooldown, canStack, isElite;
        public int displayOffset;
        public StackingDisplayMethod stackingDisplayMethod;
        public Color buffColor = Color.white;
        public Sprite iconSprite;
    }

    public partial class KeyItemDef : ScriptableObject
    {
        public string nameToken, descriptionToken;
        public ColorCatalog.ColorIndex colorIndex;
        public KeyItemIndex keyItemIndex = KeyItemIndex.None;
        public Sprite iconSprite;
    }

    public partial class ArtifactDef : ScriptableObject
    {
        public string nameToken;
        public Sprite iconSprite;
    }

    public partial class ItemTierDef : ScriptableObject
    {
        public ItemTier tier;
        public ColorCatalog.ColorIndex colorIndex;
    }

    public partial class DroneDef : ScriptableObject
    {
        public DroneIndex droneIndex = DroneIndex.None;
        public GameObject bodyPrefab;
        public bool canCombine;
        public int tier;
        public string nameToken, descriptionToken, pickupToken, skillDescriptionToken, droneTechCommandToken;
        public ColorCatalog.ColorIndex color;
        public Sprite iconSprite;
    }

    public partial class DifficultyDef
    {
        public string nameToken;
        public float scalingValue;
        public ColorCatalog.ColorIndex colorIndex;
    }

    public struct PickupIndex : IEquatable<PickupIndex>
    {
        public static readonly PickupIndex none = new PickupIndex(-1);
        public readonly int value;
        public PickupIndex(int value) => this.value = value;
        /// <summary>
        /// A pickup index counts as valid here whenever its value is zero or more; the game's
        /// PickupIndex also requires the value to be below PickupCatalog's pickup count.
        /// </summary>
        public bool isValid => value >= 0;
        public bool Equals(PickupIndex other) => value == other.value;
        public override bool Equals(object obj) => obj is PickupIndex other && Equals(other);
        public override int GetHashCode() => value;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public bool isTempItem, isRental;
        public UniquePickup(PickupIndex pickupIndex) { this.pickupIndex = pickupIndex; isTempItem = isRental = false; }
    }

    public partial class PickupDef
    {
        public PickupIndex pickupIndex;
        public string internalName, nameToken, pickupToken;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public DroneIndex droneIndex = DroneIndex.None;
        public ItemTier itemTier = ItemTier.NoTier;
        public ColorCatalog.ColorIndex colorIndex;
        public Color baseColor;
        public Sprite iconSprite;
        public object GetIconReference() => internalName;
        public Sprite GetIcon() => iconSprite;
    }
}

namespace EntityStates
{
    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType) => this.stateType = stateType;
        public Type stateType { get; }
    }
}

namespace EntityStates.Bandit2.Weapon
{
    public partial class PrepSidearmSkullRevolver { }
}

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public EntityStates.SerializableEntityStateType activationState;
        public float baseRechargeInterval;
        public int baseMaxStock = 1, rechargeStock = 1, stockToConsume = 1;
        public Sprite icon;
        public int skillIndex { get; set; } = -1;
    }
}

namespace RoR2.ContentManagement
{
    // The stand-in has no asset bundles: the direct reference is the loaded asset.
    public partial class AssetOrDirectReference<T> where T : UnityEngine.Object
    {
        public T Result { get; private set; }
        public static AssetOrDirectReference<T> GetNewInstance(object address, bool loadOnCreate, T directRef, object a = null, object b = null)
            => new AssetOrDirectReference<T> { Result = directRef };
    }
}

namespace HG
{
    // The plug-in imports this namespace; nothing in it is used.
    internal static partial class Namespace { }
}
