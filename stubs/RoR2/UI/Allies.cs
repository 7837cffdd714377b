// Stand-in for the game's ally cards in the HUD, so SevenUI builds and runs without the game.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

// A card per other player and per minion of the HUD's master (minions of minions indented), as direct children in that order.
public partial class AllyCardManager : MonoBehaviour
{
    public float indentWidth = 16f;
    internal HUD hud;
    readonly List<AllyCardController> cards = new();

    void Update()
    {
        var wanted = new List<(CharacterMaster master, bool indent)>();
        CharacterMaster viewer = hud.targetMaster;
        foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            if (player && player.master != viewer) wanted.Add((player.master, false));
        if (viewer) AddMinions(viewer, false, wanted, 0);
        for (int i = cards.Count - 1; i >= 0; i--)
            if (!cards[i] || !wanted.Exists(w => w.master == cards[i].sourceMaster))
            {
                if (cards[i]) Destroy(cards[i].gameObject);
                cards.RemoveAt(i);
            }
        for (int i = 0; i < wanted.Count; i++)
        {
            AllyCardController card = cards.Find(c => c.sourceMaster == wanted[i].master);
            if (!card)
            {
                cards.Add(card = UiBuild.AllyCard(transform));
                card.sourceMaster = wanted[i].master;
            }
            card.shouldIndent = wanted[i].indent;
            card.indentWidth = indentWidth;
            if (card.transform.GetSiblingIndex() != i) card.transform.SetSiblingIndex(i);
        }
    }

    static void AddMinions(CharacterMaster owner, bool indent, List<(CharacterMaster, bool)> wanted, int depth)
    {
        var group = MinionOwnership.MinionGroup.FindGroup(owner.netId);
        for (int i = 0; group != null && depth < 8 && i < group.memberCount; i++)
        {
            CharacterMaster minion = group.members[i] ? group.members[i].GetComponent<CharacterMaster>() : null;
            if (!minion) continue;
            wanted.Add((minion, indent));
            AddMinions(minion, true, wanted, depth + 1);
        }
    }
}

// One ally: portrait, name and health bar; indented by the manager's indentWidth while shouldIndent.
public partial class AllyCardController : MonoBehaviour
{
    public TMP_Text nameLabel;
    public HealthBar healthBar;
    public RawImage portraitIconImage;
    public LayoutElement layoutElement;
    internal float indentWidth;

    public CharacterMaster sourceMaster { get; set; }
    public bool shouldIndent { get; set; }
    public RectTransform rectTransform => (RectTransform)transform;

    void Update()
    {
        var row = GetComponent<HorizontalLayoutGroup>();
        int indent = shouldIndent ? Mathf.RoundToInt(indentWidth) : 0;
        if (row.padding.left != indent) row.padding = new RectOffset(indent, row.padding.right, row.padding.top, row.padding.bottom);
        CharacterBody body = sourceMaster ? sourceMaster.GetBody() : null;
        healthBar.source = body ? body.healthComponent : null;
        if (!body) return;
        SkillIcon.Write(nameLabel, Util.GetBestBodyName(body.gameObject));
        if (portraitIconImage.texture != body.portraitIcon) portraitIconImage.texture = body.portraitIcon;
    }
}

// The card of a body carried in a bag (shown beside the skills by the game).
public partial class BaggedCardController : AllyCardController
{
}
