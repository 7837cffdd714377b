// Stand-in host API: what the game does when it makes the HUD and the player acts on it, so the example and tests can drive SevenUI without the game.
using RoR2.UI;
using UnityEngine;

namespace RoR2;

public static partial class GameHost
{
    // The HUD for the local user; setting its target raises HUD.onHudTargetChangedGlobal.
    public static HUD CreateHud()
    {
        LocalUser user = LocalUserManager.GetFirstLocalUser();
        HUD hud = UiBuild.Hud(user);
        hud.targetMaster = user?.cachedMaster;
        return hud;
    }

    public static void ToggleScoreboard()
    {
        GameObject board = Hud ? Hud.scoreboardPanel : null;
        if (board) board.SetActive(!board.activeSelf);
    }

    public static void ToggleChat()
    {
        ChatBox chat = Hud ? Hud.GetComponentInChildren<ChatBox>(true) : null;
        if (chat) chat.showInput = !chat.showInput;
    }

    public static void Look(string interactable) => Interact(interactable);

    // The player picks up an item or equipment: it goes into the inventory and its notification is queued.
    public static void Pickup(string item)
    {
        ItemIndex index = ItemCatalog.FindItemIndex(item);
        if (index != ItemIndex.None)
        {
            GiveItem(item);
            CharacterMasterNotificationQueue.PushItemNotification(Player, index);
            return;
        }
        Equip(item);
        CharacterMasterNotificationQueue.PushEquipmentNotification(Player, EquipmentCatalog.FindEquipmentIndex(item));
    }
}
