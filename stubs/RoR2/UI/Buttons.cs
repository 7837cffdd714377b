// Stand-in for the game's buttons (MPButton, HGButton), button skins and token-driven labels, so SevenUI builds and runs without the game.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2.UI
{
    public partial class MPButton : Button
    {
        public MPEventSystem eventSystem => MPEventSystem.For(this);
    }

    public partial class HGButton : MPButton
    {
        public Image imageOnInteractable;
        public bool hovering { get; private set; }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            hovering = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            hovering = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            hovering = false;
        }

        // The game shows this image only while the button can be used.
        protected void LateUpdate()
        {
            if (imageOnInteractable) imageOnInteractable.enabled = interactable;
        }
    }

    // Writes its token's text, in the current language, into the label on or under its object.
    public partial class LanguageTextMeshController : MonoBehaviour
    {
        private string _token;

        public string token
        {
            get => _token;
            set { _token = value; Apply(); }
        }

        private void OnEnable() => Apply();

        private void Apply()
        {
            TMP_Text label = GetComponentInChildren<TMP_Text>(true);
            if (label && _token != null) label.text = Language.GetString(_token);
        }
    }
}

namespace RoR2.UI.SkinControllers
{
    // Repaints its button from the skin every frame, so colours set by anyone else do not last while it is on.
    public partial class ButtonSkinController : MonoBehaviour
    {
        public ColorBlock skinColors = ColorBlock.defaultColorBlock;
        private Button button;

        private void Awake() => button = GetComponent<Button>();

        private void Update()
        {
            if (button) button.colors = skinColors;
        }
    }
}
