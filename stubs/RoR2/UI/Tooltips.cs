// Stand-in for the game's tooltips (TooltipProvider on what can be pointed at, TooltipController the card it opens), so SevenUI builds and runs without the game.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2.UI;

public partial class TooltipProvider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string titleToken = "", bodyToken = "", overrideTitleText = "", overrideBodyText = "";
    public Color titleColor = Color.white, bodyColor = Color.white;

    public string titleText => string.IsNullOrEmpty(overrideTitleText) ? Language.GetString(titleToken) : overrideTitleText;
    public string bodyText => string.IsNullOrEmpty(overrideBodyText) ? Language.GetString(bodyToken) : overrideBodyText;

    public void OnPointerEnter(PointerEventData eventData) => TooltipController.Open(MPEventSystem.For(this), this);
    public void OnPointerExit(PointerEventData eventData) => TooltipController.Close(MPEventSystem.For(this), this);
    private void OnDisable() => TooltipController.Close(MPEventSystem.For(this), this);
}

// The card, on its own canvas, built when a provider is pointed at and destroyed when the pointer leaves.
public partial class TooltipController : MonoBehaviour
{
    public TMP_Text titleLabel, bodyLabel;
    public Image colorHighlightImage;

    internal static void Open(MPEventSystem events, TooltipProvider provider)
    {
        if (!events || events.currentTooltipProvider == provider) return;
        Close(events, events.currentTooltipProvider);
        RectTransform root = ScreenBuild.Root("TooltipCanvas", false);
        Canvas canvas = root.GetComponent<Canvas>();
        TooltipController tooltip = root.gameObject.AddComponent<TooltipController>();

        // The card hangs below and right of the pointed object's top-left corner.
        var corners = new Vector3[4];
        ((RectTransform)provider.transform).GetWorldCorners(corners);
        RectTransform offset = UiBuild.Node("TooltipOffset", root).Place(Vector2.zero, Vector2.zero, corners[1] / canvas.scaleFactor, Vector2.zero);
        offset.pivot = new Vector2(0f, 1f);
        RectTransform panel = UiBuild.Node("Panel", offset, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter))
            .Place(new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero, new Vector2(400f, 100f));
        panel.pivot = new Vector2(0f, 1f);
        panel.anchoredPosition = Vector2.zero;
        var column = panel.GetComponent<VerticalLayoutGroup>();
        column.childControlWidth = column.childControlHeight = column.childForceExpandWidth = true;
        column.childForceExpandHeight = false;
        panel.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        UiBuild.Image("Outline", panel, Color.white, UiBuild.Sprite("texUIOutlineOnly"), Image.Type.Sliced).rectTransform.Stretch()
            .gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

        tooltip.colorHighlightImage = Part(panel, "TitleRect", provider.titleColor, out tooltip.titleLabel, provider.titleText, 20f);
        Part(panel, "BodyRect", new Color(0.1f, 0.1f, 0.12f, 0.95f), out tooltip.bodyLabel, provider.bodyText, 16f);
        tooltip.bodyLabel.color = provider.bodyColor;
        events.currentTooltip = tooltip;
        events.currentTooltipProvider = provider;
    }

    internal static void Close(MPEventSystem events, TooltipProvider provider)
    {
        if (!events || !provider || events.currentTooltipProvider != provider) return;
        if (events.currentTooltip) Destroy(events.currentTooltip.gameObject);
        events.currentTooltip = null;
        events.currentTooltipProvider = null;
    }

    private static Image Part(RectTransform panel, string name, Color color, out TMP_Text label, string text, float size)
    {
        RectTransform part = UiBuild.Node(name, panel, typeof(VerticalLayoutGroup));
        var group = part.GetComponent<VerticalLayoutGroup>();
        group.padding = new RectOffset(12, 12, 8, 8);
        group.childControlWidth = group.childControlHeight = group.childForceExpandWidth = true;
        Image image = part.gameObject.AddComponent<Image>();
        image.color = color;
        label = UiBuild.Text(name == "TitleRect" ? "TitleLabel" : "BodyLabel", part, text, size);
        label.enableWordWrapping = true;
        return image;
    }
}
