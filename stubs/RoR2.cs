// Stand-in for the game's own systems and content (namespace RoR2), not the game: a small item catalog of a
// few tiers, its pickups, tiers, colours, language and prefabs, a run, and the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.UI;
using RoR2.UI.SkinControllers;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss, AssignedAtRuntime, FoodTier, PURPLE, BLACK }

    public enum ItemTag { Any }

    public enum ItemIndex { None = -1 }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex;
        public ItemTier tier;
        public string nameToken, descriptionToken;
        public ItemTag[] tags = Array.Empty<ItemTag>();

        public bool DoesNotContainTag(ItemTag tag) => !tags.Contains(tag);
    }

    public static class ItemCatalog
    {
        public static ItemDef[] allItemDefs => GameContent.items;

        public static ItemDef GetItemDef(ItemIndex itemIndex) =>
            (uint)itemIndex < (uint)allItemDefs.Length ? allItemDefs[(int)itemIndex] : null;
    }

    public class ItemTierDef : ScriptableObject
    {
        public ItemTier tier;
        public ColorCatalog.ColorIndex colorIndex;
    }

    public static class ItemTierCatalog
    {
        public static ItemTierDef[] allItemTierDefs => GameContent.tierDefs;

        public static ItemTierDef GetItemTierDef(ItemTier tier) => allItemTierDefs.FirstOrDefault(def => def.tier == tier);
    }

    public static class ColorCatalog
    {
        public enum ColorIndex { None, Tier1Item, Tier2Item, Tier3Item, LunarItem, BossItem, VoidItem, HexItem, ModdedItem }

        private static readonly Color32[] colors =
        {
            new Color32(255, 255, 255, 255), new Color32(230, 230, 230, 255), new Color32(120, 200, 60, 255),
            new Color32(220, 70, 60, 255), new Color32(80, 140, 255, 255), new Color32(230, 200, 40, 255),
            new Color32(190, 90, 200, 255), new Color32(60, 60, 60, 255), new Color32(0, 200, 200, 255)
        };

        public static Color32 GetColor(ColorIndex colorIndex) => colors[(int)colorIndex];
    }

    public struct PickupIndex : IEquatable<PickupIndex>
    {
        public readonly int value;

        public PickupIndex(int value) => this.value = value;

        public static readonly PickupIndex none = new PickupIndex(-1);

        public bool Equals(PickupIndex other) => value == other.value;
        public override bool Equals(object obj) => obj is PickupIndex other && Equals(other);
        public override int GetHashCode() => value;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;

        /// <summary>The pickup's internal name, such as ItemIndex.Syringe.</summary>
        public override string ToString() => PickupCatalog.GetPickupDef(this)?.internalName ?? "PickupIndex.none";
    }

    public class PickupDef
    {
        public string internalName, nameToken, pickupToken;
        public ItemIndex itemIndex = ItemIndex.None;
        public Sprite iconSprite;
        public AssetReference iconSpriteReference;
        public Color darkColor;
    }

    public static class PickupCatalog
    {
        /// <summary>Items come first in the pickups, in item order.</summary>
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) =>
            ItemCatalog.GetItemDef(itemIndex) ? new PickupIndex((int)itemIndex) : PickupIndex.none;

        public static PickupIndex FindPickupIndex(string pickupName) =>
            new PickupIndex(Array.FindIndex(GameContent.pickups, pickup => pickup.internalName == pickupName));

        public static PickupDef GetPickupDef(PickupIndex pickupIndex) =>
            (uint)pickupIndex.value < (uint)GameContent.pickups.Length ? GameContent.pickups[pickupIndex.value] : null;
    }

    public static class PickupTransmutationManager
    {
        /// <summary>Each tier's items make one group.</summary>
        public static PickupIndex[] GetGroupFromPickupIndex(PickupIndex pickupIndex) =>
            GameContent.groups.FirstOrDefault(group => group.Contains(pickupIndex));
    }

    public class Run : Object
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal;

        /// <summary>One item stays locked in every run.</summary>
        private readonly PickupIndex locked = PickupCatalog.FindPickupIndex("ItemIndex.Bandage");

        /// <summary>
        /// Fixed here to one locked item; the game's run decides availability from its own lists of
        /// the pickups it allows.
        /// </summary>
        public bool IsPickupAvailable(PickupIndex pickupIndex) =>
            pickupIndex != locked && PickupCatalog.GetPickupDef(pickupIndex) != null;

        /// <summary>The host starts a new run.</summary>
        public static void Begin()
        {
            instance = new Run { name = "Run" };
            onRunStartGlobal?.Invoke(instance);
        }
    }

    public static class RoR2Application
    {
        public static bool isInSinglePlayer, isInLocalMultiPlayer;
    }

    public class PauseStopController : Object
    {
        public static PauseStopController instance;
        public bool isPaused;

        public void Pause(bool shouldPause) => isPaused = shouldPause;
    }

    /// <summary>A token with no string reads as itself.</summary>
    public static class Language
    {
        public static string GetString(string token) =>
            token != null && GameContent.tokens.TryGetValue(token, out var text) ? text : token;

        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : Object => GameContent.Find(path) as T;
    }

    public class ChildLocator : MonoBehaviour
    {
        /// <summary>
        /// Searches the descendants by object name, inactive ones included, unlike the game's
        /// ChildLocator, which looks the name up in its own list of named transforms.
        /// </summary>
        public Transform FindChild(string childName) =>
            GetComponentsInChildren<Transform>(true).FirstOrDefault(child => child.name == childName);
    }

    public class PickupPickerController : MonoBehaviour
    {
        public struct Option
        {
            public PickupIndex pickupIndex;
            public bool available;
        }

        public GameObject panelPrefab;
        public Option[] options = Array.Empty<Option>();
        public event Action<PickupIndex> onPickupSelected;

        /// <summary>The panel that the display opened, if it did.</summary>
        [NonSerialized] public GameObject panelInstance;

        /// <summary>The player's interaction: the display begins, through its hook point.</summary>
        public void Interact() => On.RoR2.PickupPickerController.Run(this, self => self.OnDisplayBegin());

        /// <summary>
        /// Only instantiates the panel in this stub; the game's controller also hands the panel its
        /// options, which builds the buttons. Here the panel's button container stays empty.
        /// </summary>
        private void OnDisplayBegin() => panelInstance = Instantiate(panelPrefab, null);

        public void SubmitChoice(int choiceIndex)
        {
            if ((uint)choiceIndex < (uint)options.Length && options[choiceIndex].available)
                onPickupSelected?.Invoke(options[choiceIndex].pickupIndex);
        }
    }

    /// <summary>The content behind the catalogs, the language and the loadable assets.</summary>
    internal static class GameContent
    {
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>
        {
            { "CANCEL", "Cancel" },
            { "EQUIPMENT_BOMB_NAME", "Bomb" },
            { "HEXTIER_PICKUP_SUFFIX", "{0} <style=cIsVoid>Hexed.</style>" }
        };

        internal static readonly ItemTierDef[] tierDefs =
        {
            TierDef(ItemTier.Tier1, ColorCatalog.ColorIndex.Tier1Item), TierDef(ItemTier.Tier2, ColorCatalog.ColorIndex.Tier2Item),
            TierDef(ItemTier.Tier3, ColorCatalog.ColorIndex.Tier3Item), TierDef(ItemTier.Lunar, ColorCatalog.ColorIndex.LunarItem),
            TierDef(ItemTier.Boss, ColorCatalog.ColorIndex.BossItem), TierDef(ItemTier.VoidTier1, ColorCatalog.ColorIndex.VoidItem),
            TierDef(ItemTier.BLACK, ColorCatalog.ColorIndex.HexItem),
            // A tier that a mod adds: no enum name, only its ItemTierDef's.
            new ItemTierDef { name = "ModdedTierDef", tier = (ItemTier)20, colorIndex = ColorCatalog.ColorIndex.ModdedItem }
        };

        internal static readonly ItemDef[] items = new[]
        {
            Item("Syringe", "Syringe", ItemTier.Tier1, "Attack a little faster."),
            Item("Lens", "Lens", ItemTier.Tier1, "Strike critically more often."),
            Item("Bandage", "Bandage", ItemTier.Tier1, "Heal over time."),
            Item("Feather", "Feather", ItemTier.Tier2, "Jump once more in the air."),
            Item("Harp", "Harp", ItemTier.Tier2, "Move faster after a kill."),
            Item("Anchor", "Anchor", ItemTier.Tier3, "Hold your ground."),
            Item("Halo", "Halo", ItemTier.Tier3, "Rise again once."),
            Item("Knurl", "Knurl", ItemTier.Boss, "More health and regeneration."),
            Item("Pearl", "Pearl", ItemTier.Boss, "More of every stat."),
            Item("MoonGlass", "Moon Glass", ItemTier.Lunar, "Double damage, half health."),
            Item("MoonRock", "Moon Rock", ItemTier.Lunar, "Shields instead of health."),
            Item("VoidSyringe", "Void Syringe", ItemTier.VoidTier1, "Attack faster. Corrupts all Syringes."),
            Item("VoidLens", "Void Lens", ItemTier.VoidTier1, "Strike critically. Corrupts all Lenses."),
            Item("HexCharm", "Hex Charm", ItemTier.BLACK, "Curse your foes."),
            Item("HexBell", "Hex Bell", ItemTier.BLACK, "Ring once.", (ItemTag)9)
        }.Select((item, index) =>
        {
            item.itemIndex = (ItemIndex)index;
            return item;
        }).ToArray();

        internal static readonly PickupDef[] pickups = items.Select(item => new PickupDef
        {
            internalName = "ItemIndex." + item.name,
            nameToken = item.nameToken,
            itemIndex = item.itemIndex,
            darkColor = ColorCatalog.GetColor(ItemTierCatalog.GetItemTierDef(item.tier).colorIndex),
            // One item's icon comes only through its Addressables reference.
            iconSprite = item.name == "Harp" ? null : new Sprite { name = $"tex{item.name}Icon" },
            iconSpriteReference = item.name == "Harp" ? new AssetReference("RoR2/Base/Harp/texHarpIcon.png") : null
        }).Append(new PickupDef { internalName = "EquipmentIndex.Bomb", nameToken = "EQUIPMENT_BOMB_NAME" }).ToArray();

        internal static readonly PickupIndex[][] groups = items.GroupBy(item => item.tier)
            .Select(group => group.Select(item => PickupCatalog.FindPickupIndex(item.itemIndex)).ToArray()).ToArray();

        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>
        {
            { "RoR2/Base/Harp/texHarpIcon.png", new Sprite { name = "texHarpIcon" } },
            { "Textures/MiscIcons/texUnlockIcon", new Sprite { name = "texUnlockIcon" } },
            { "Prefabs/HUDSimple", BuildHud() },
            { "RoR2/Base/Command/CommandPickerPanel.prefab", BuildPickerPanel() }
        };

        internal static Object Find(string key) => key != null && assets.TryGetValue(key, out var asset) ? asset : null;

        private static ItemTierDef TierDef(ItemTier tier, ColorCatalog.ColorIndex colorIndex) =>
            new ItemTierDef { name = tier + "Def", tier = tier, colorIndex = colorIndex };

        private static ItemDef Item(string key, string name, ItemTier tier, string description, params ItemTag[] tags)
        {
            var token = "ITEM_" + key.ToUpperInvariant();
            tokens[token + "_NAME"] = name;
            tokens[token + "_DESC"] = description;
            return new ItemDef { name = key, tier = tier, nameToken = token + "_NAME", descriptionToken = token + "_DESC", tags = tags };
        }

        /// <summary>A prefab's object: a root is an asset, so nothing in it wakes.</summary>
        private static GameObject Node(string name, GameObject parent, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent)
                go.transform.SetParent(parent.transform, false);
            else
                go.isAsset = true;
            foreach (var type in components)
                go.AddComponent(type);
            return go;
        }

        private static RectTransform Place(GameObject go, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta)
        {
            var rect = (RectTransform)go.transform;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = sizeDelta;
            return rect;
        }

        /// <summary>A HUD 1920 by 1080 with an item bar at the top and an inactive scoreboard.</summary>
        private static GameObject BuildHud()
        {
            var itemIcon = Node("ItemIcon", null, typeof(ItemIcon), typeof(TooltipProvider));
            Place(itemIcon, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(64f, 64f));
            var icon = itemIcon.GetComponent<ItemIcon>();
            icon.image = Node("Image", itemIcon, typeof(Image)).GetComponent<Image>();
            Place(icon.image.gameObject, Vector2.zero, Vector2.one, Vector2.zero);
            icon.stackText = Node("StackText", itemIcon, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            icon.tooltipProvider = itemIcon.GetComponent<TooltipProvider>();

            var strip = Node("ScoreboardStrip", null, typeof(ScoreboardStrip));
            var stripItems = Node("ItemInventoryDisplay", strip, typeof(ItemInventoryDisplay), typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter));
            Node("Background", stripItems, typeof(Image));
            stripItems.GetComponent<ItemInventoryDisplay>().itemIconPrefab = itemIcon;
            strip.GetComponent<ScoreboardStrip>().itemInventoryDisplay = stripItems.GetComponent<ItemInventoryDisplay>();

            var hudObject = Node("HUDSimple", null, typeof(HUD));
            Place(hudObject, Vector2.zero, Vector2.zero, new Vector2(1920f, 1080f));
            var bar = Node("ItemInventoryDisplay", hudObject, typeof(ItemInventoryDisplay));
            Place(bar, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(800f, 64f)).pivot = new Vector2(0.5f, 1f);
            bar.GetComponent<ItemInventoryDisplay>().itemIconPrefab = itemIcon;
            var scoreboard = Node("ScoreboardPanel", hudObject, typeof(ScoreboardController));
            Place(scoreboard, new Vector2(0.2f, 0.15f), new Vector2(0.8f, 0.85f), Vector2.zero);
            scoreboard.GetComponent<ScoreboardController>().stripPrefab = strip;
            Node("PlayerStrip", scoreboard, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "Player 1";
            scoreboard.SetActive(false);
            var hud = hudObject.GetComponent<HUD>();
            hud.itemInventoryDisplay = bar.GetComponent<ItemInventoryDisplay>();
            hud.scoreboardPanel = scoreboard;
            return hudObject;
        }

        /// <summary>The command essence's picker: a button prefab, a button container and a cancel button.</summary>
        private static GameObject BuildPickerPanel()
        {
            var itemButton = Node("PickupButton", null, typeof(MPButton), typeof(ChildLocator));
            Node("Icon", itemButton, typeof(Image), typeof(AsyncImage));
            var panelObject = Node("CommandPickerPanel", null, typeof(PickupPickerPanel));
            var container = Node("ButtonContainer", panelObject, typeof(GridLayoutGroup), typeof(RawImage), typeof(ContentSizeFitter));
            container.GetComponent<GridLayoutGroup>().cellSize = new Vector2(80f, 80f);
            var cancel = Node("CancelButton", panelObject, typeof(HGButton), typeof(LanguageTextMeshController), typeof(ButtonSkinController));
            Node("Label", cancel, typeof(TextMeshProUGUI));
            var button = cancel.GetComponent<HGButton>();
            button.imageOnHover = Node("HoverImage", cancel, typeof(Image)).GetComponent<Image>();
            button.colors = new ColorBlock
            {
                normalColor = Color.white, highlightedColor = new Color(0.9f, 0.9f, 0.9f),
                pressedColor = new Color(0.7f, 0.7f, 0.7f), disabledColor = Color.gray
            };
            cancel.GetComponent<LanguageTextMeshController>().token = "CANCEL";
            cancel.GetComponent<ButtonSkinController>().skinData = new UISkinData { buttonStyle = new UISkinData.ButtonStyle { recommendedHeight = 48f } };
            var panel = panelObject.GetComponent<PickupPickerPanel>();
            panel.buttonPrefab = itemButton;
            panel.buttonContainer = (RectTransform)container.transform;
            panel.maxColumnCount = 5;
            return panelObject;
        }
    }
}
