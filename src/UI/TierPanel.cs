/*
 * Builds the queue panel for one item tier, stretched over its parent. The top row reuses the
 * game's inventory box to host a QueueDisplay for the tier, beside a button that toggles repeat in
 * QueueManager. Below that is a scrollable grid with one button per pickup; an available button
 * adds that pickup to the queue when clicked. Icons missing from the PickupDef are loaded through
 * Addressables. Their handles are kept so Destroy can release them before removing the panel's
 * root.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace CommandQueue.UI {
  internal class TierPanel {
    public readonly ItemTier tier;
    public readonly GameObject root;

    // Slightly smaller so the larger item container still fits the window.
    private const float ItemButtonScale = 0.9f;
    /// <summary>
    /// Number queued per click while Ctrl is held, instead of 1.
    /// </summary>
    private const int CtrlClickCount = 10;

    private const ItemTier HexTier = ItemTier.BLACK;
    /// <summary>
    /// Items of HexTier that lack this tag get the extra description formatting in SetupItemButton.
    /// </summary>
    private const ItemTag HexExcludedTag = (ItemTag)9;

    /// <summary>
    /// Read at click time, so the key state when the button is pressed decides the count.
    /// </summary>
    private static bool ControlHeld {
      get {
        return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
      }
    }

    /// <summary>
    /// Every Addressables icon load started by SetupItemButton; Destroy releases them.
    /// </summary>
    private readonly List<AsyncOperationHandle<Sprite>> iconHandles =
      new List<AsyncOperationHandle<Sprite>>();

    public TierPanel(
      ItemTier tier,
      PickupIndex[] pickups,
      Transform parent,
      GameObject itemIconPrefab,
      ItemInventoryDisplay inventoryDisplayPrefab) {
      this.tier = tier;

      RectTransform rootTransform = UIFactory.CreateRect(
        parent, $"{tier}QueuePanel");
      UIFactory.Stretch(rootTransform);
      root = rootTransform.gameObject;
      UIFactory.AddVerticalLayout(rootTransform, 5);

      BuildQueueRow(rootTransform, itemIconPrefab, inventoryDisplayPrefab);
      BuildItemGrid(rootTransform, pickups);
    }

    private void BuildQueueRow(
      Transform parent,
      GameObject itemIconPrefab,
      ItemInventoryDisplay inventoryDisplayPrefab) {
      RectTransform row = UIFactory.CreateRect(parent, "QueueRow");
      row.gameObject.AddComponent<QueueRowLayout>().minRowHeight = 50;

      // Reuse the vanilla item box; strip the items-per-row distribution.
      GameObject queueBox = Object.Instantiate(
        inventoryDisplayPrefab.gameObject, row, false);
      queueBox.name = "QueueBox";
      // DestroyImmediate removes the components right away, so they are gone before the following
      // GetComponents calls and before any layout pass this frame.
      Object.DestroyImmediate(
        queueBox.GetComponent<ItemInventoryDisplay>());
      foreach (LayoutGroup group in queueBox.GetComponents<LayoutGroup>()) {
        Object.DestroyImmediate(group);
      }
      foreach (ContentSizeFitter fitter in
        queueBox.GetComponents<ContentSizeFitter>()) {
        Object.DestroyImmediate(fitter);
      }
      // Let the box fill the row; the queue display positions its own icons.
      foreach (Transform child in queueBox.transform) {
        LayoutElement element = UIFactory.Layout(child, -1, -1, -1, -1);
        // Keeps the prefab's own children out of the vertical layout added below, so it only
        // arranges the queue grid.
        element.ignoreLayout = true;
      }

      // Icons sit at the top of the box, so the queue doesn't recenter itself
      // under the arrow as it grows.
      UIFactory.AddVerticalLayout(queueBox.transform, 0);

      // The display sizes its icons from its own rect, so build it inactive:
      // the height is only final once its parent's width is. Re-enabling it
      // then runs OnEnable with that settled size.
      Component queueGrid = UIFactory.CreateRect(queueBox.transform, "QueueGrid");
      LayoutElement queueGridLayout = queueGrid.gameObject.AddComponent<LayoutElement>();
      queueGridLayout.minHeight = 50;
      queueGrid.gameObject.SetActive(false);
      QueueDisplay display = queueGrid.gameObject.AddComponent<QueueDisplay>();
      display.itemIconPrefab = itemIconPrefab;
      display.tier = tier;
      queueGrid.gameObject.SetActive(true);

      // Given a value first because C# rejects capturing an unassigned local; the lambda only
      // reads the variable at click time, after the assignment below.
      UIFactory.ButtonWrapper repeatButton = default;
      repeatButton = UIFactory.CreateButton(
        row, "", () => {
          QueueManager.ToggleRepeat(tier);
          // Marks the button to match the state after the toggle.
          UIFactory.MarkButton(
            repeatButton, QueueManager.DoesRepeat(tier));
        });
      UIFactory.SetTooltip(
        repeatButton.gameObject,
        "Repeat", "When enabled, items picked from this queue are " +
        "added back to the end of it.");
      // Initial marking, so a tier that already repeats shows as on when the panel is built.
      UIFactory.MarkButton(repeatButton, QueueManager.DoesRepeat(tier));
      RectTransform repeatIcon = UIFactory.CreateRect(
        repeatButton.rectTransform, "RepeatIcon");
      repeatIcon.anchorMin = Vector2.zero;
      repeatIcon.anchorMax = Vector2.one;
      // With stretched anchors, a size delta of -14 insets the icon 7 units on every side of the
      // button.
      repeatIcon.sizeDelta = new Vector2(-14, -14);
      RawImage iconImage = repeatIcon.gameObject.AddComponent<RawImage>();
      iconImage.texture = UIFactory.RepeatIcon;
      // Lets clicks fall through to the repeat button under the icon.
      iconImage.raycastTarget = false;
    }

    private void BuildItemGrid(Transform parent, PickupIndex[] pickups) {
      RectTransform scrollSpace = UIFactory.CreateScrollView(
        parent, "ItemGridScroll", out ScrollRect scrollRect);
      UIFactory.Layout(scrollRect, flexibleWidth: 1, flexibleHeight: 1);
      UIFactory.AddVerticalLayout(scrollSpace, 0);

      GameObject scrollContents = Object.Instantiate(
        UIFactory.ItemContainerPrefab, scrollSpace, false);
      foreach (ContentSizeFitter fitter in
        scrollContents.GetComponents<ContentSizeFitter>()) {
        Object.DestroyImmediate(fitter);
      }
      RectTransform container =
        scrollContents.transform as RectTransform;
      GridLayoutGroup itemGridLayout =
        scrollContents.GetComponent<GridLayoutGroup>();
      // Top-left, so a non-full last row doesn't drift under the cursor.
      itemGridLayout.childAlignment = TextAnchor.UpperLeft;
      // Cells shrink to 90% first; with the big container they are then scaled again, e.g. 0.9 *
      // 1.5 = 1.35 times the prefab size.
      itemGridLayout.cellSize *= ItemButtonScale;
      if (ModConfig.bigItemButtonContainer.Value) {
        // The vanilla background frames a fixed column count; in a
        // full-width grid the slot strip looks detached from it.
        Object.Destroy(scrollContents.GetComponent<RawImage>());
        // Flexible lets the grid fit as many columns as the width allows.
        itemGridLayout.constraint =
          GridLayoutGroup.Constraint.Flexible;
        itemGridLayout.startCorner =
          GridLayoutGroup.Corner.UpperLeft;
        itemGridLayout.startAxis = GridLayoutGroup.Axis.Horizontal;
        itemGridLayout.cellSize *= ModConfig.bigItemButtonScale.Value;
      } else {
        itemGridLayout.constraint =
          GridLayoutGroup.Constraint.FixedColumnCount;
        // Without the big container, uses the same column count as the game's pickup picker panel.
        itemGridLayout.constraintCount =
          UIFactory.PickupPickerPanelPrefab.maxColumnCount;
      }

      var buttonAllocator = new UIElementAllocator<MPButton>(
        container,
        UIFactory.ItemButtonPrefab,
        true) {
        onCreateElement = (int index, MPButton button) => {
          // The element index matches the pickups array, so button N shows pickups[N].
          PickupIndex pickupIndex = pickups[index];
          bool available = TierInfo.IsAvailable(pickupIndex);
          SetupItemButton(button, pickupIndex, available);
          // Unavailable buttons get no click listener, on top of being non-interactable.
          if (available) {
            button.onClick.AddListener(() => {
              QueueManager.TryEnqueue(
                pickupIndex, ControlHeld ? CtrlClickCount : 1);
            });
          }
        }
      };
      buttonAllocator.AllocateElements(pickups.Length);
    }

    /// <summary>
    /// Sets one grid button's state, icon and tooltip. Unavailable pickups get a gray locked icon
    /// and a disabled tooltip and are not configured further.
    /// </summary>
    private void SetupItemButton(MPButton button, PickupIndex pickupIndex, bool available) {
      PickupDef pickupDef = PickupCatalog.GetPickupDef(pickupIndex);

      Transform iconContainer = button.GetComponent<ChildLocator>().FindChild("Icon");
      Image image = iconContainer.GetComponent<Image>();

      // Disabled tiers have a placeholder index, so it is not a pickup.
      available &= pickupDef != null;

      button.interactable = available;
      image.color = available ? Color.white : Color.gray;
      image.sprite = available ? pickupDef.iconSprite : UIFactory.LockedIcon;
      // Hides the image while it has no sprite, e.g. a pickup whose icon must still be loaded
      // below.
      image.enabled = image.sprite;

      AsyncImage asyncImage = iconContainer.GetComponent<AsyncImage>();
      if (asyncImage) {
        // Disable this component because it likes to swap out images.
        asyncImage.enabled = false;
      }

      // There is no public API for loading arbitrary icons, so load them
      // through Addressables and release the handles in Destroy.
      if (available && !image.sprite && pickupDef.iconSpriteReference != null &&
        pickupDef.iconSpriteReference.RuntimeKeyIsValid()) {
        // Runs only for an available pickup whose sprite was not set directly and whose reference
        // has a valid runtime key.
        AsyncOperationHandle<Sprite> loadIcon =
          Addressables.LoadAssetAsync<Sprite>(
            pickupDef.iconSpriteReference.RuntimeKey);
        // Stored before the load completes, so Destroy can release it even if still pending.
        iconHandles.Add(loadIcon);
        loadIcon.Completed += (AsyncOperationHandle<Sprite> handle) => {
          // The image check covers a button destroyed before the load finishes; a failed load
          // leaves the image hidden.
          if (image && handle.Status ==
            AsyncOperationStatus.Succeeded) {
            image.sprite = handle.Result;
            image.enabled = true;
          }
        };
      }

      // Reuses a TooltipProvider the prefab may already carry, otherwise adds one.
      if (!button.TryGetComponent(out TooltipProvider tooltipProvider)) {
        tooltipProvider =
          button.gameObject.AddComponent<TooltipProvider>();
      }
      tooltipProvider.enabled = available;
      tooltipProvider.removeTooltipOnDeselect = false;
      tooltipProvider.AllowTooltipOnNavigationSelect = true;
      if (!available) {
        return;
      }
      ItemDef itemDef = ItemCatalog.GetItemDef(pickupDef.itemIndex);
      // When no ItemDef is found, the description comes from the pickup's own token instead.
      string description = Language.GetString(
        itemDef ? itemDef.descriptionToken : pickupDef.pickupToken);

      if (itemDef && itemDef.tier == HexTier &&
        itemDef.DoesNotContainTag(HexExcludedTag)) {
        // For HexTier items without HexExcludedTag, the description is passed through this
        // formatted string.
        description = Language.GetStringFormatted(
          "HEXTIER_PICKUP_SUFFIX", description);
      }

      tooltipProvider.titleToken = pickupDef.nameToken;
      tooltipProvider.titleColor = pickupDef.darkColor;
      // Appends a hint naming the Ctrl-click count, so the tooltip ends with "Ctrl+click to queue
      // 10."
      tooltipProvider.overrideBodyText = description +
        $"\n\n<style=cStack>Ctrl+click to queue {CtrlClickCount}.</style>";
      tooltipProvider.bodyColor = UIFactory.SubtleTextColor;
    }

    /// <summary>
    /// Releases only handles still valid, then destroys the root if it still exists. The list is
    /// cleared and the root is checked, so a second call does nothing further.
    /// </summary>
    public void Destroy() {
      foreach (AsyncOperationHandle<Sprite> handle in iconHandles) {
        if (handle.IsValid()) {
          Addressables.Release(handle);
        }
      }
      iconHandles.Clear();
      if (root) {
        Object.Destroy(root);
      }
    }
  }
}
