// Stand-in for the game's UI (namespaces RoR2.UI, RoR2.UI.SkinControllers), not the game: the HUD, its
// scoreboard and item icons, the picker panel, buttons, tooltips and the element allocator, as far as the
// plug-in calls them. The HUD's and the scoreboard's own Awake run through their hook events.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        public ItemInventoryDisplay itemInventoryDisplay;
        public GameObject scoreboardPanel;

        /// <summary>
        /// Only the hooks do anything in this stub's Awake; the game's HUD also does its own setup
        /// there.
        /// </summary>
        private void Awake() => On.RoR2.UI.HUD.Run(this, self => { });

        /// <summary>The scoreboard is open while TAB is held.</summary>
        private void LateUpdate()
        {
            if (scoreboardPanel)
                scoreboardPanel.SetActive(Input.GetKey(KeyCode.Tab));
        }
    }

    public class ScoreboardController : MonoBehaviour
    {
        public GameObject stripPrefab;

        private void Awake() => On.RoR2.UI.ScoreboardController.Run(this, self => { });
    }

    public class ScoreboardStrip : MonoBehaviour
    {
        public ItemInventoryDisplay itemInventoryDisplay;
    }

    public class ItemInventoryDisplay : MonoBehaviour
    {
        public GameObject itemIconPrefab;
    }

    public class ItemIcon : MonoBehaviour
    {
        public Image image;
        public TextMeshProUGUI stackText;
        public TooltipProvider tooltipProvider;

        public void SetItemIndex(ItemIndex itemIndex, int count)
        {
            var itemDef = ItemCatalog.GetItemDef(itemIndex);
            image.sprite = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(itemIndex))?.iconSprite;
            stackText.text = count > 1 ? $"x{count}" : "";
            tooltipProvider.titleToken = itemDef ? itemDef.nameToken : null;
        }
    }

    public class AsyncImage : MonoBehaviour { }

    public class MPButton : Button { }

    public class HGButton : MPButton
    {
        public UnityEvent onSelect = new UnityEvent(), onDeselect = new UnityEvent();
        public Image imageOnHover;
    }

    public class PickupPickerPanel : MonoBehaviour
    {
        public GameObject buttonPrefab;
        public RectTransform buttonContainer;
        public int maxColumnCount;
    }

    public class TooltipProvider : MonoBehaviour
    {
        public string titleToken, overrideTitleText, overrideBodyText;
        public Color titleColor = Color.white, bodyColor = Color.white;
        public bool removeTooltipOnDeselect = true, AllowTooltipOnNavigationSelect;

        /// <summary>The title as the tooltip shows it.</summary>
        public string titleText => string.IsNullOrEmpty(overrideTitleText) ? Language.GetString(titleToken) : overrideTitleText;
    }

    /// <summary>Shows its token's string in the label under it.</summary>
    public class LanguageTextMeshController : MonoBehaviour
    {
        private string m_Token;

        public string token
        {
            get => m_Token;
            set
            {
                m_Token = value;
                var label = GetComponentInChildren<TMP_Text>(true);
                if (label)
                    label.text = Language.GetString(value);
            }
        }
    }

    public class UISkinData : ScriptableObject
    {
        [Serializable]
        public struct ButtonStyle
        {
            public float recommendedHeight;
        }

        public ButtonStyle buttonStyle;
    }

    /// <summary>Copies the prefab under the container once for each element asked for.</summary>
    public class UIElementAllocator<T> where T : Component
    {
        public delegate void ElementOperationDelegate(int index, T element);

        private readonly RectTransform containerTransform;
        private readonly GameObject elementPrefab;
        private readonly List<T> elements = new List<T>();
        public ElementOperationDelegate onCreateElement;

        /// <summary>
        /// This stub ignores markElementsDirty.
        /// </summary>
        public UIElementAllocator(RectTransform containerTransform, GameObject elementPrefab, bool markElementsDirty = true)
        {
            this.containerTransform = containerTransform;
            this.elementPrefab = elementPrefab;
        }

        /// <summary>
        /// Only grows in this stub: a smaller count leaves the extra elements in place, unlike the
        /// game's allocator, which destroys them.
        /// </summary>
        public void AllocateElements(int desiredCount)
        {
            while (elements.Count < desiredCount)
            {
                var element = Object.Instantiate(elementPrefab, containerTransform, false).GetComponent<T>();
                elements.Add(element);
                onCreateElement?.Invoke(elements.Count - 1, element);
            }
        }
    }
}

namespace RoR2.UI.SkinControllers
{
    public class ButtonSkinController : MonoBehaviour
    {
        public UISkinData skinData;
        public bool useRecommendedButtonWidth = true, useRecommendedButtonHeight = true, useRecommendedLabel = true, useRecommendedAlignment = true;
    }
}
