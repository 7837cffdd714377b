// Stand-in for the game's multiplayer event system (RoR2.UI.MPEventSystem and its locator and provider), so SevenUI builds and runs without the game.
using UnityEngine;
using UnityEngine.EventSystems;

namespace RoR2.UI;

public partial class MPEventSystem : EventSystem
{
    private static MPEventSystem local;

    // The local user's event system, made on first use (and again after Host.Reset destroyed it).
    public static MPEventSystem instance => local ? local : local = new GameObject("MPEventSystem").AddComponent<MPEventSystem>();

    public TooltipController currentTooltip { get; internal set; }
    public TooltipProvider currentTooltipProvider { get; internal set; }

    // The event system a component answers to: its provider's above it, else the local one.
    public static MPEventSystem For(Component component)
    {
        MPEventSystemProvider provider = component ? component.GetComponentInParent<MPEventSystemProvider>() : null;
        return provider ? provider.resolvedEventSystem : instance;
    }
}

public partial class MPEventSystemProvider : MonoBehaviour
{
    public MPEventSystem eventSystem;
    public MPEventSystem resolvedEventSystem => eventSystem ? eventSystem : MPEventSystem.instance;
}

public partial class MPEventSystemLocator : MonoBehaviour
{
    public MPEventSystem eventSystem => MPEventSystem.For(this);
}

// Lets pointer input through to what lies under its object; OnlyAllowMovement keeps only navigation.
public partial class UIInputPassthrough : MonoBehaviour
{
    public bool OnlyAllowMovement;
}
