// Stand-in for the game's screens outside the HUD (pause screen, dialog box, the user's notification canvas) and their builders, so SevenUI builds and runs without the game.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RoR2.UI.SkinControllers;

namespace RoR2.UI;

public partial class PauseScreenController : MonoBehaviour
{
    public static List<PauseScreenController> instancesList = new();
    public RectTransform mainPanel;

    private void OnEnable() => instancesList.Add(this);
    private void OnDisable() => instancesList.Remove(this);
}

public partial class SimpleDialogBox : MonoBehaviour
{
    public static List<SimpleDialogBox> instancesList = new();
    public TMP_Text headerLabel, descriptionLabel;
    public GameObject rootObject;
    public RectTransform buttonContainer;

    private void OnEnable() => instancesList.Add(this);
    private void OnDisable() => instancesList.Remove(this);

    // A button in the row that runs action, then closes the box.
    public MPButton AddActionButton(UnityAction action, string token)
    {
        HGButton button = ScreenBuild.Button(token, buttonContainer, 220f, 48f);
        button.onClick.AddListener(action);
        button.onClick.AddListener(() => ScreenBuild.Close(rootObject));
        return button;
    }
}

public partial class AchievementNotificationPanel : MonoBehaviour
{
    private static readonly Dictionary<LocalUser, Canvas> canvases = new();

    // The canvas a user's notifications (and Music Display's track name) are drawn on, made on first use.
    public static Canvas GetUserCanvas(LocalUser localUser)
    {
        if (localUser == null) return null;
        if (!canvases.TryGetValue(localUser, out Canvas canvas) || !canvas)
            canvases[localUser] = canvas = ScreenBuild.Root("AchievementNotificationCanvas").GetComponent<Canvas>();
        return canvas;
    }
}

// Types its label out letter by letter in the game; the plug-in only switches it off.
public partial class TypewriteTextController : MonoBehaviour
{
}

internal static partial class ScreenBuild
{
    private static readonly Color Face = new(0.16f, 0.17f, 0.2f, 1f);

    // A root object with its own overlay canvas kept 1080 lines high as the screen changes, as the game's screens have.
    internal static RectTransform Root(string name, bool raycasts = true)
    {
        RectTransform root = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
        Canvas canvas = root.gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        root.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920f, 1080f);
        if (raycasts) root.gameObject.AddComponent<GraphicRaycaster>();
        return root;
    }

    // Leaves the instance lists at once (OnDisable), then goes at the end of the frame.
    internal static void Close(GameObject screen)
    {
        screen.SetActive(false);
        Object.Destroy(screen);
    }

    internal static PauseScreenController PauseScreen()
    {
        RectTransform root = Root("PauseScreen");
        PauseScreenController pause = root.gameObject.AddComponent<PauseScreenController>();
        pause.mainPanel = UiBuild.Image("MainPanel", root, new Color(0f, 0f, 0f, 0.7f)).rectTransform.Stretch();
        RectTransform options = UiBuild.Image("OptionsPanel (JUICED)", pause.mainPanel, new Color(0.05f, 0.05f, 0.07f, 0.9f)).rectTransform
            .Place(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(420f, 320f));
        var column = options.gameObject.AddComponent<VerticalLayoutGroup>();
        column.padding = new RectOffset(20, 20, 20, 20);
        column.spacing = 10f;
        column.childControlWidth = column.childControlHeight = column.childForceExpandWidth = true;
        column.childForceExpandHeight = false;
        // Only the first button, Resume, does anything here: it closes the pause screen. The
        // settings and the two quit buttons get no listener, unlike the game's, which open the
        // settings or leave the run.
        foreach (string token in new[] { "PAUSE_RESUME", "PAUSE_SETTINGS", "PAUSE_QUIT_TO_MENU", "PAUSE_QUIT_TO_DESKTOP" })
            Button(token, options, 380f, 56f).gameObject.AddComponent<LayoutElement>().preferredHeight = 56f;
        options.GetChild(0).GetComponent<HGButton>().onClick.AddListener(() => Close(root.gameObject));
        return pause;
    }

    internal static SimpleDialogBox Dialog(string headerToken, string bodyToken)
    {
        RectTransform root = Root("SimpleDialogBox");
        UiBuild.Image("Backdrop", root, new Color(0f, 0f, 0f, 0.6f)).rectTransform.Stretch();
        SimpleDialogBox box = root.gameObject.AddComponent<SimpleDialogBox>();
        box.rootObject = root.gameObject;
        RectTransform panel = UiBuild.Image("JuicePanel", root, Face, UiBuild.Sprite("texUIPanel"), Image.Type.Sliced).rectTransform
            .Place(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(640f, 260f));
        UiBuild.Image("Outline", panel, Color.white, UiBuild.Sprite("texUIOutlineOnly"), Image.Type.Sliced).rectTransform.Stretch();
        box.headerLabel = UiBuild.Text("HeaderLabel", panel, Language.GetString(headerToken), 30f, TextAlignmentOptions.Left);
        box.headerLabel.rectTransform.Place(new Vector2(0f, 1f), Vector2.one, new Vector2(0f, -36f), new Vector2(-40f, 44f));
        box.descriptionLabel = UiBuild.Text("DescriptionLabel", panel, Language.GetString(bodyToken), 20f, TextAlignmentOptions.Left);
        box.descriptionLabel.rectTransform.Place(Vector2.zero, Vector2.one, new Vector2(0f, 10f), new Vector2(-40f, -140f));
        box.buttonContainer = UiBuild.Node("ButtonContainer", panel, typeof(HorizontalLayoutGroup))
            .Place(Vector2.zero, new Vector2(1f, 0f), new Vector2(0f, 40f), new Vector2(-40f, 56f));
        var row = box.buttonContainer.GetComponent<HorizontalLayoutGroup>();
        row.spacing = 12f;
        row.childAlignment = TextAnchor.MiddleCenter;
        row.childControlWidth = row.childControlHeight = false;
        return box;
    }

    // The game's button: a face, its outlines and a token label (none without a token).
    internal static HGButton Button(string token, Transform parent, float width, float height)
    {
        RectTransform rect = UiBuild.Image(token ?? "PickupButton", parent, Face, UiBuild.Sprite("texUIButton"), Image.Type.Sliced).rectTransform;
        rect.sizeDelta = new Vector2(width, height);
        HGButton button = rect.gameObject.AddComponent<HGButton>();
        button.image = rect.GetComponent<Image>();
        rect.gameObject.AddComponent<ButtonSkinController>();
        button.imageOnInteractable = UiBuild.Image("BaseOutline", rect, new Color(1f, 1f, 1f, 0.3f), UiBuild.Sprite("texUIOutlineOnly"), Image.Type.Sliced);
        button.imageOnInteractable.rectTransform.Stretch();
        UiBuild.Image("HoverOutline", rect, Color.white, UiBuild.Sprite("texUIHighlightBoxOutline"), Image.Type.Sliced).rectTransform.Stretch();
        if (token == null) return button;
        UiBuild.Text("ButtonText", rect, "", 22f, TextAlignmentOptions.Center).rectTransform.Stretch();
        rect.gameObject.AddComponent<LanguageTextMeshController>().token = token;
        return button;
    }
}
