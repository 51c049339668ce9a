/*
 * Builds the CommandQueue interface out of Unity UI pieces made in code, plus buttons cloned from
 * a cancel button found in a prefab held by CommandQueue. TryInit must succeed before CreateButton
 * is called, because it fills the static prefabs, the text template, the icons and the two color
 * blocks that the other helpers read. CreateLabel and CreateInputField also work before TryInit,
 * but they keep TextMeshPro's default font. Buttons come back inside ButtonWrapper, and MarkButton
 * switches them between the normal color block and the selected color block, both captured from
 * the template.
 */
using RoR2;
using RoR2.UI;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static UnityEngine.Object;

namespace CommandQueue.UI
{
    internal static class UIFactory
    {
        /// <summary>
        /// Fill color that a selected button shows in both its normal and highlighted states.
        /// </summary>
        public readonly static Color SelectedColor = new Color(0.7f, 0.55f, 0.1f, 1f);
        /// <summary>
        /// Darkening factor for selected buttons. Its alpha is 1, so multiplying a color by it
        /// scales only RGB: (1, 1, 1, 0.5) becomes (0.3, 0.3, 0.3, 0.5).
        /// </summary>
        private readonly static Color selectedColorMult = new Color(0.3f, 0.3f, 0.3f);
        /// <summary>
        /// Translucent black, used here for the scrollbar track.
        /// </summary>
        public readonly static Color PanelColor = new Color(0f, 0f, 0f, 0.35f);
        /// <summary>
        /// Grey, used for tooltip body text and the scrollbar handle.
        /// </summary>
        public readonly static Color SubtleTextColor = new Color(0.6f, 0.6f, 0.6f, 1f);

        /// <summary>
        /// Caches a button's components once, at construction. Copies of the struct refer to the
        /// same Unity objects, so setting text or adding listeners through any copy affects the
        /// same button.
        /// </summary>
        public struct ButtonWrapper
        {
            public HGButton hgButton { get; private set; }
            public TextMeshProUGUI textComponent { get; private set; }
            public RectTransform rectTransform { get; private set; }
            public LanguageTextMeshController languageTextMeshController { get; private set; }

            /// <summary>
            /// The label is read from a child, and the other components from the button's own
            /// object. A missing component leaves its property null, which the setters check.
            /// </summary>
            public ButtonWrapper(HGButton button)
            {
                hgButton = button;
                textComponent = button.GetComponentInChildren<TextMeshProUGUI>();
                rectTransform = button.GetComponent<RectTransform>();
                languageTextMeshController = button.GetComponent<LanguageTextMeshController>();
            }

            public GameObject gameObject => hgButton.gameObject;

            /// <summary>
            /// Forwards to the HGButton's UnityEvent, so += and -= add and remove persistent-free
            /// runtime listeners on that button.
            /// </summary>
            public event UnityAction onClick
            {
                add => hgButton.onClick.AddListener(value);
                remove => hgButton.onClick.RemoveListener(value);
            }

            /// <summary>
            /// Write-only. When an enabled LanguageTextMeshController is present, the value is
            /// treated as a language token for it to resolve; otherwise the value is written to the
            /// label as-is.
            /// </summary>
            public string text
            {
                set
                {
                    if (languageTextMeshController && languageTextMeshController.enabled)
                        languageTextMeshController.token = value;
                    else if (textComponent)
                        textComponent.text = value;
                }
            }

            /// <summary>
            /// Disables the language controller before writing, so a token lookup cannot replace
            /// the literal string. After this, text also writes straight to the label, because the
            /// controller stays disabled.
            /// </summary>
            public string rawText
            {
                set
                {
                    if (languageTextMeshController)
                        languageTextMeshController.enabled = false;
                    if (textComponent)
                        textComponent.text = value;
                }
            }
        }

        /// <summary>
        /// Font, material and color source for CreateLabel. It stays null until TryInit succeeds.
        /// </summary>
        private static TextMeshProUGUI templateText;

        public static GameObject CancelButtonPrefab { get; private set; }
        public static PickupPickerPanel PickupPickerPanelPrefab { get; private set; }
        public static GameObject ItemButtonPrefab { get; private set; }
        public static GameObject ItemContainerPrefab { get; private set; }
        public static Sprite LockedIcon { get; private set; }
        public static Texture2D RepeatIcon { get; private set; }
        public static ColorBlock NormalColors { get; private set; }
        public static ColorBlock SelectedColors { get; private set; }

        /// <summary>
        /// Keyed on CancelButtonPrefab, which TryInit assigns last, so Ready becomes true only
        /// after every other field is filled. Unity's object-to-bool conversion also makes it false
        /// again if that object is destroyed.
        /// </summary>
        public static bool Ready => CancelButtonPrefab;

        /// <summary>
        /// Returns false and leaves Ready false while the command prefab or its cancel button is
        /// unavailable, so the caller can retry later. Once Ready is true, it returns immediately.
        /// </summary>
        public static bool TryInit()
        {
            if (Ready)
                return true;

            var prefab = CommandQueue.CommandUIPrefab;
            if (!prefab)
                return false;

            // Passing true includes inactive children in the search for the button named
            // CancelButton.
            var button = prefab.GetComponentsInChildren<HGButton>(true).FirstOrDefault(a => a.name == "CancelButton");
            if (!button)
                return false;

            // The item button prefab and container prefab are taken from the PickupPickerPanel on
            // the prefab's root.
            PickupPickerPanelPrefab = prefab.GetComponent<PickupPickerPanel>();
            ItemButtonPrefab = PickupPickerPanelPrefab.buttonPrefab;
            ItemContainerPrefab = PickupPickerPanelPrefab.buttonContainer.gameObject;
            LockedIcon = LegacyResourcesAPI.Load<Sprite>("Textures/MiscIcons/texUnlockIcon");
            templateText = button.GetComponentInChildren<TextMeshProUGUI>(true);

            // ColorBlock is a struct, so the edits below change only this local copy and leave
            // NormalColors as the template had it.
            var colors = button.colors;
            NormalColors = colors;
            // Disabled and pressed colors keep their alpha and get RGB scaled by 0.3. Normal and
            // highlighted both become SelectedColor.
            colors.disabledColor *= selectedColorMult;
            colors.pressedColor *= selectedColorMult;
            colors.highlightedColor = colors.normalColor = SelectedColor;
            SelectedColors = colors;

            // Skipped when a texture already exists, so a later successful TryInit does not build
            // a second texture. LoadImage resizes the 0×0 texture to the decoded PNG.
            if (!RepeatIcon)
            {
                RepeatIcon = new Texture2D(0, 0);
                using (var iStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CommandQueue.repeat-solid.png"))
                using (var oStream = new MemoryStream())
                {
                    iStream.CopyTo(oStream);
                    RepeatIcon.LoadImage(oStream.ToArray());
                }
            }

            // Assigned last so that Ready flips only after every step above has succeeded.
            CancelButtonPrefab = button.gameObject;
            return true;
        }

        /// <summary>
        /// Requires a successful TryInit. Instantiate copies the template's event objects and their
        /// serialized listeners, so fresh ones replace them. Turning off the skin controller's
        /// recommended width and height lets layout components size the clone. When both are
        /// passed, rawText is applied after text and wins.
        /// </summary>
        public static ButtonWrapper CreateButton(Transform parent, string text = null, UnityAction onClick = null, string rawText = null)
        {
            var @object = Instantiate(CancelButtonPrefab, parent);
            @object.name = "CommandQueueButton";
            var button = @object.GetComponent<HGButton>();
            button.onSelect = new UnityEvent();
            button.onDeselect = new UnityEvent();
            button.onClick = new Button.ButtonClickedEvent();
            if (@object.TryGetComponent<RoR2.UI.SkinControllers.ButtonSkinController>(out var controller))
            {
                controller.useRecommendedButtonWidth = false;
                controller.useRecommendedButtonHeight = false;
            }
            var wrapper = new ButtonWrapper(button);
            if (text != null)
                wrapper.text = text;
            if (rawText != null)
                wrapper.rawText = rawText;
            if (onClick != null)
                wrapper.onClick += onClick;
            return wrapper;
        }

        /// <summary>
        /// Stops the skin controller from reapplying its own label style and alignment. Each
        /// argument left null keeps the label's current value. Setting a font size turns off auto
        /// sizing, which would otherwise override it.
        /// </summary>
        public static void SetLabelStyle(ButtonWrapper button, float? fontSize = null, TextAlignmentOptions? alignment = null, Color? color = null)
        {
            if (button.gameObject.TryGetComponent<RoR2.UI.SkinControllers.ButtonSkinController>(out var controller))
            {
                controller.useRecommendedLabel = false;
                controller.useRecommendedAlignment = false;
            }
            var label = button.textComponent;
            if (!label)
                return;
            if (fontSize.HasValue)
            {
                label.enableAutoSizing = false;
                label.fontSize = fontSize.Value;
            }
            if (alignment.HasValue)
                label.alignment = alignment.Value;
            if (color.HasValue)
                label.color = color.Value;
        }

        /// <summary>
        /// Does nothing for a default wrapper with no button. Besides swapping the color block, it
        /// tints the hover image grey (0.3) when selected and white when not, keeping that image's
        /// alpha.
        /// </summary>
        public static void MarkButton(ButtonWrapper button, bool selected)
        {
            if (!button.hgButton)
                return;
            button.hgButton.colors = selected ? SelectedColors : NormalColors;
            var image = button.hgButton.imageOnHover;
            if (image)
            {
                var mult = selected ? selectedColorMult : Color.white;
                image.color = new Color(mult.r, mult.g, mult.b, image.color.a);
            }
        }

        /// <summary>
        /// Produces a label that cannot be clicked and does not wrap. Text too wide for the rect is
        /// cut off with an ellipsis.
        /// </summary>
        public static TextMeshProUGUI CreateLabel(Transform parent, string text, float fontSize = 18f, TextAlignmentOptions alignment = TextAlignmentOptions.Center)
        {
            var go = new GameObject("Label", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var label = go.AddComponent<TextMeshProUGUI>();
            if (templateText)
            {
                label.font = templateText.font;
                label.fontSharedMaterial = templateText.fontSharedMaterial;
                label.color = templateText.color;
            }
            label.fontSize = fontSize;
            label.alignment = alignment;
            label.raycastTarget = false;
            label.enableWordWrapping = false;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.text = text;
            return label;
        }

        /// <summary>
        /// Makes a single full-size color when TierInfo gives no mirrored tier. Otherwise it splits
        /// the stripe into two halves. When vertical, the tier's color takes the top half (y from
        /// 0.5 to 1) and the mirrored tier's color takes the bottom half. When horizontal, they
        /// take the left and right halves.
        /// </summary>
        public static RectTransform CreateTierStripe(Transform parent, ItemTier tier, bool vertical)
        {
            var rect = CreateRect(parent, "TierStripe");
            var mirror = TierInfo.GetMirroredTier(tier);
            if (!mirror.HasValue)
            {
                Stretch(CreateImage(rect, TierInfo.GetColor(tier), "Color").rectTransform);
                return rect;
            }
            var light = CreateImage(rect, TierInfo.GetColor(tier), "VoidColor").rectTransform;
            var dark = CreateImage(rect, TierInfo.GetColor(mirror.Value), "BaseColor").rectTransform;
            Stretch(light);
            Stretch(dark);
            if (vertical)
            {
                light.anchorMin = new Vector2(0f, 0.5f);
                dark.anchorMax = new Vector2(1f, 0.5f);
            }
            else
            {
                light.anchorMax = new Vector2(0.5f, 1f);
                dark.anchorMin = new Vector2(0.5f, 0f);
            }
            return rect;
        }

        /// <summary>
        /// Scales the icon so that the larger side of its image equals size, and centers the image
        /// on the icon's anchor point. For a 64×48 image and size 32, scale is 32 / 64 = 0.5.
        /// </summary>
        public static void FitItemIcon(ItemIcon icon, float size)
        {
            var target = (RectTransform)icon.transform;
            var image = icon.image ? icon.image.rectTransform : target;

            var imageSize = Mathf.Max(image.rect.width, image.rect.height);
            // A zero size means layout has not yet run. The fallback uses the icon's width, kept
            // at 1 or more so the division below cannot be by zero.
            if (imageSize <= 0f)
                imageSize = Mathf.Max(target.rect.width, 1f);

            // Distance from the icon's rect center to the image's center, in the icon's local
            // space. It is measured before the pivot changes, and the line further down moves the
            // icon by the negative of this distance, scaled, to cancel it.
            var offset = (Vector2)target.InverseTransformPoint(image.TransformPoint(image.rect.center)) - target.rect.center;
            var scale = size / imageSize;

            target.pivot = target.anchorMax = target.anchorMin = new Vector2(0.5f, 0.5f);
            target.localScale = new Vector3(scale, scale, 1f);
            target.anchoredPosition = -offset * scale;
        }

        /// <summary>
        /// Raycasting is turned off so decorative images do not block clicks. The input field and
        /// the scrollbar turn it back on.
        /// </summary>
        public static Image CreateImage(Transform parent, Color color, string name = "Image")
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var image = go.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Creating the object with typeof(RectTransform) means GetComponent finds that transform.
        /// SetParent with false keeps its local values instead of its world position.
        /// </summary>
        public static RectTransform CreateRect(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.GetComponent<RectTransform>();
        }

        /// <summary>
        /// The dark background image serves as the field's clickable area. The text area is inset
        /// 10 horizontally and 2 vertically, and RectMask2D clips scrolled text to it. The
        /// placeholder is created first, so the value text is drawn above it.
        /// </summary>
        public static TMP_InputField CreateInputField(Transform parent, string placeholder, int characterLimit, float fontSize = 18f)
        {
            var @object = CreateImage(parent, new Color(0.1f, 0.1f, 0.1f, 0.9f), "InputField");
            @object.raycastTarget = true;
            var textArea = CreateRect(@object.transform, "TextArea");
            TextMeshProUGUI CreateText(string text, Color color)
            {
                var label = CreateLabel(textArea, text, fontSize, TextAlignmentOptions.MidlineLeft);
                label.color = color;
                Stretch(label.rectTransform);
                return label;
            }
            textArea.gameObject.AddComponent<RectMask2D>();
            textArea.anchorMin = Vector2.zero;
            textArea.anchorMax = Vector2.one;
            textArea.offsetMin = new Vector2(10f, 2f);
            textArea.offsetMax = new Vector2(-10f, -2f);
            var placeholderText = CreateText(placeholder, new Color(0.5f, 0.5f, 0.5f, 0.8f));
            var valueText = CreateText("", Color.white);
            var input = @object.gameObject.AddComponent<TMP_InputField>();
            input.textViewport = textArea;
            input.textComponent = valueText;
            input.placeholder = placeholderText;
            input.fontAsset = valueText.font;
            input.pointSize = fontSize;
            input.characterLimit = characterLimit;
            return input;
        }

        /// <summary>
        /// Returns the Content rect, where callers should add children. Scrolling is vertical only,
        /// clamped, and has no inertia.
        /// </summary>
        public static RectTransform CreateScrollView(Transform parent, string name, out ScrollRect scrollRect)
        {
            var scrollRoot = CreateRect(parent, name);
            scrollRect = scrollRoot.gameObject.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = 40f;
            scrollRect.inertia = false;
            var viewport = CreateRect(scrollRoot, "Viewport");
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            viewport.offsetMin = Vector2.zero;
            // Leaves 10 units at the right for the scrollbar. The clear Image gives the whole
            // viewport a raycast surface, so drags and the scroll wheel register over empty space
            // too.
            viewport.offsetMax = new Vector2(-10f, 0f);
            viewport.gameObject.AddComponent<RectMask2D>();
            viewport.gameObject.AddComponent<Image>().color = Color.clear;
            var content = CreateRect(viewport, "Content");
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = Vector2.zero;
            // Content is pinned to the top and takes its height from its children's preferred
            // sizes, so it needs a layout group to report that height.
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // A 6-unit track on the right edge. The handle fills the sliding area, and the
            // Scrollbar resizes it.
            var scrollbar = CreateImage(scrollRoot, PanelColor, "Scrollbar");
            scrollbar.raycastTarget = true;
            var scrollbarRect = scrollbar.rectTransform;
            scrollbarRect.anchorMin = new Vector2(1f, 0f);
            scrollbarRect.anchorMax = new Vector2(1f, 1f);
            scrollbarRect.pivot = new Vector2(1f, 0.5f);
            scrollbarRect.sizeDelta = new Vector2(6f, 0f);
            var slidingArea = CreateRect(scrollbarRect, "SlidingArea");
            Stretch(slidingArea);
            var handle = CreateImage(slidingArea, SubtleTextColor, "Handle");
            handle.raycastTarget = true;
            Stretch(handle.rectTransform);
            var scrollbarComponent = scrollbar.gameObject.AddComponent<Scrollbar>();
            scrollbarComponent.direction = Scrollbar.Direction.BottomToTop;
            scrollbarComponent.handleRect = handle.rectTransform;
            scrollbarComponent.targetGraphic = handle;
            // No navigation, so controller and keyboard focus skips the scrollbar.
            scrollbarComponent.navigation = new Navigation { mode = Navigation.Mode.None };
            scrollRect.viewport = viewport;
            scrollRect.content = content;
            scrollRect.verticalScrollbar = scrollbarComponent;
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
            scrollRect.verticalScrollbarSpacing = 4f;
            return content;
        }

        /// <summary>
        /// Reuses an existing TooltipProvider, so calling this again overwrites the earlier text.
        /// The title defaults to white.
        /// </summary>
        public static void SetTooltip(GameObject target, string title, string body, Color? titleColor = null)
        {
            if (!target.TryGetComponent<TooltipProvider>(out var tooltip))
                tooltip = target.AddComponent<TooltipProvider>();
            tooltip.overrideTitleText = title;
            tooltip.overrideBodyText = body;
            tooltip.titleColor = titleColor ?? Color.white;
            tooltip.bodyColor = SubtleTextColor;
            tooltip.enabled = true;
        }

        /// <summary>
        /// A value of -1 leaves that LayoutElement setting unused. A positive preferred height is
        /// also used as the minimum height, so the element cannot shrink below it, while the
        /// minimum width of 0 lets its width shrink.
        /// </summary>
        public static LayoutElement Layout(Component component, float preferredWidth = -1f, float preferredHeight = -1f, float flexibleWidth = -1f, float flexibleHeight = -1f)
        {
            if (!component.TryGetComponent<LayoutElement>(out var layout))
                layout = component.gameObject.AddComponent<LayoutElement>();
            layout.minWidth = 0f;
            layout.minHeight = preferredHeight > 0f ? preferredHeight : -1f;
            layout.preferredWidth = preferredWidth;
            layout.preferredHeight = preferredHeight;
            layout.flexibleWidth = flexibleWidth;
            layout.flexibleHeight = flexibleHeight;
            return layout;
        }

        /// <summary>
        /// Children get their preferred widths and are stretched to the full row height.
        /// </summary>
        public static HorizontalLayoutGroup AddHorizontalLayout(Component component, float spacing = 5f)
        {
            var group = component.gameObject.AddComponent<HorizontalLayoutGroup>();
            group.spacing = spacing;
            group.childControlWidth = true;
            group.childControlHeight = true;
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = true;
            return group;
        }

        /// <summary>
        /// Children are stretched to the full column width and get their preferred heights.
        /// </summary>
        public static VerticalLayoutGroup AddVerticalLayout(Component component, float spacing = 5f)
        {
            var group = component.gameObject.AddComponent<VerticalLayoutGroup>();
            group.spacing = spacing;
            group.childControlWidth = true;
            group.childControlHeight = true;
            group.childForceExpandWidth = true;
            group.childForceExpandHeight = false;
            return group;
        }

        /// <summary>
        /// Makes the rect fill its parent exactly.
        /// </summary>
        public static void Stretch(RectTransform transform)
        {
            transform.anchorMin = Vector2.zero;
            transform.anchorMax = Vector2.one;
            transform.offsetMin = Vector2.zero;
            transform.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Zeroing the position and size makes the rect match its anchor region exactly. For
        /// example, (0, 0, 0.5, 1) fills the parent's left half.
        /// </summary>
        public static void SetAnchors(RectTransform transform, float xMin, float yMin, float xMax, float yMax)
        {
            transform.anchorMin = new Vector2(xMin, yMin);
            transform.anchorMax = new Vector2(xMax, yMax);
            transform.anchoredPosition = Vector2.zero;
            transform.sizeDelta = Vector2.zero;
        }
    }
}
