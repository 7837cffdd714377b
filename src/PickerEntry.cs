/*
 * Describes one choice offered by the picker, either a pickup or a drone, with its name token,
 * display colour and the stack change it makes. ForPickup and ForDrone build entries. Name and
 * Description look up text through the language system each time they are read.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SevenUI
{
    internal sealed class PickerEntry
    {
        public string NameToken;
        public Color Color = Palette.Text;
        public PickupDef Pickup;
        public bool Permanent = true;
        public string Name
        {
            // Looked up on every read rather than cached. A null token gives an empty name.
            get { return NameToken == null ? "" : RoR2.Language.GetString(NameToken); }
        }
        public StackChange Change = StackChange.Gain;
        public DroneDef Drone;

        public static PickerEntry ForPickup(PickupDef pickup, StackChange change = StackChange.Gain, bool permanent = true)
        {
            return new PickerEntry
            {
                Pickup = pickup,
                Change = change,
                Permanent = permanent,
                NameToken = pickup != null ? pickup.nameToken : null,
                Color = pickup != null ? GameColors.ToCanvas(pickup.baseColor) : Palette.Text,
            };
        }

        public static PickerEntry ForDrone(DroneDef drone)
        {
            return new PickerEntry
            {
                Drone = drone,
                NameToken = drone ? drone.nameToken : null,
                Color = drone ? GameColors.ToCanvas(ColorCatalog.GetColor(drone.color)) : Palette.Text,
            };
        }

        /// <summary>
        /// A drone uses its description token when full is asked for and that token is set, and its
        /// pickup token otherwise. An empty token gives "". Pickups are passed on to
        /// PickupDescriptions together with their change and permanence.
        /// </summary>
        public string Description(MPButton button, bool full)
        {
            if (Drone)
            {
                string token = full && !string.IsNullOrEmpty(Drone.descriptionToken)
                    ? Drone.descriptionToken : Drone.pickupToken;
                return string.IsNullOrEmpty(token) ? "" : RoR2.Language.GetString(token);
            }
            return PickupDescriptions.For(Pickup, button, full, Change, Permanent);
        }
    }
}
