/*
 * Builds the item-queue page: a scrollable sidebar with one button per visible item tier, each
 * showing that tier's summed queued count, beside a panel area that shows one TierPanel at a time.
 * A tier's panel is created the first time the tier is selected and is only shown or hidden after
 * that. The constructor lays out the root horizontally, filters the tiers, builds the sidebar,
 * selects the remembered or first tier, and then subscribes to QueueManager.OnQueueChanged so the
 * counts stay current. Destroy unsubscribes and destroys the panels. QueueRowLayout places a first
 * child that fills the row and a square second child at the right edge.
 */
using System.Collections.Generic;
using System.Linq;
using HG;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CommandQueue.UI
{
    internal class QueuePage
    {
        readonly RectTransform panelArea;

        readonly GameObject itemIconPrefab;
        readonly RoR2.UI.ItemInventoryDisplay inventoryDisplayPrefab;

        /// <summary>
        /// Filled only by GetVisibleTiers, so it also serves as the set of tiers that Select will
        /// accept.
        /// </summary>
        readonly Dictionary<ItemTier, PickupIndex[]> tierPickups = new Dictionary<ItemTier, PickupIndex[]>();
        readonly Dictionary<ItemTier, SidebarEntry> sidebarEntries = new Dictionary<ItemTier, SidebarEntry>();
        /// <summary>
        /// Panels are added lazily in Select and are never removed before Destroy.
        /// </summary>
        readonly Dictionary<ItemTier, TierPanel> panels = new Dictionary<ItemTier, TierPanel>();

        // Persist which tier is shown across open/close of the UI,
        // falling back to the first visible tier if the stored one is gone.
        static ItemTier selectedTier;

        const float SidebarWidth = 210f;

        public QueuePage(RectTransform root, GameObject itemIconPrefab, RoR2.UI.ItemInventoryDisplay inventoryDisplayPrefab)
        {
            this.itemIconPrefab = itemIconPrefab;
            this.inventoryDisplayPrefab = inventoryDisplayPrefab;

            var rootLayout = UIFactory.AddHorizontalLayout(root, 10f);
            rootLayout.childForceExpandHeight = true;
            rootLayout.padding = new RectOffset(10, 10, 10, 10);

            // Must run before Select, because it fills tierPickups and Select returns early for
            // any tier not in it.
            var tiers = GetVisibleTiers();

            BuildSidebar(root, tiers);

            panelArea = UIFactory.CreateRect(root, "TierPanelArea");
            UIFactory.Layout(panelArea, preferredWidth: 0f, flexibleWidth: 1f);

            if (tiers.Count == 0)
            {
                var empty = UIFactory.CreateLabel(panelArea,
                    "No item tiers are enabled. Enable some in the config (EnabledQueues).", 18f,
                    TextAlignmentOptions.Center);
                UIFactory.Stretch(empty.rectTransform);
            }
            else
            {
                // The static selection can name a tier that is no longer visible, for example
                // after a config change, so it falls back to the first visible tier.
                if (!tierPickups.ContainsKey(selectedTier))
                    selectedTier = tiers[0].tier;
                Select(selectedTier);
            }

            // The event is static, so this page stays subscribed, and keeps updating its labels,
            // until Destroy removes the handler.
            QueueManager.OnQueueChanged += HandleQueueChanged;
        }

        // Tiers that are enabled in the config, have pickups, and either have an available item or a non-empty queue.
        List<(ItemTier tier, PickupIndex[] pickups)> GetVisibleTiers()
        {
            var visible = new List<(ItemTier, PickupIndex[])>();
            foreach (ItemTier t in ModConfig.enabledTabs.Value)
            {
                PickupIndex[] pickups = TierInfo.GetPickups(t);
                if (pickups.Length == 0) continue;
                // A tier with no available items is still shown when its queue has entries, so
                // queued items can still be managed.
                if ((TierInfo.AnyAvailable(pickups) || (QueueManager.mainQueues.TryGetValue(t, out var list) && list.Count > 0)))
                {
                    visible.Add((t, pickups));
                    tierPickups[t] = pickups;
                }
            }
            return visible;
        }

        void BuildSidebar(Transform parent, List<(ItemTier tier, PickupIndex[] pickups)> tiers)
        {
            var scrollContent = UIFactory.CreateScrollView(parent, "TierSidebar", out var scrollRect);
            // Pinning minWidth keeps the sidebar from shrinking while the flexible panel area
            // takes the remaining width.
            UIFactory.Layout(scrollRect, preferredWidth: SidebarWidth).minWidth = SidebarWidth;

            UIFactory.AddVerticalLayout(scrollContent, 4f);

            foreach (var (tier, _) in tiers)
            {
                var button = UIFactory.CreateButton(scrollContent, TierInfo.GetDisplayName(tier),
                    () => Select(tier));
                UIFactory.Layout(button.rectTransform, preferredHeight: 40f);
                if (button.textComponent)
                    button.textComponent.margin = new Vector4(16f, 0f, 34f, 0f);

                var stripe = UIFactory.CreateTierStripe(button.rectTransform, tier, true);
                stripe.anchorMin = new Vector2(0f, 0f);
                stripe.anchorMax = new Vector2(0f, 1f);
                stripe.pivot = new Vector2(0f, 0.5f);
                // Because the anchors span the full height, a height delta of -10 with a centred
                // pivot leaves a gap of 5 at the top and bottom.
                stripe.sizeDelta = new Vector2(5f, -10f);
                stripe.anchoredPosition = new Vector2(5f, 0f);

                var countLabel = UIFactory.CreateLabel(button.rectTransform, "", 16f,
                    TextAlignmentOptions.MidlineRight);
                countLabel.color = UIFactory.SubtleTextColor;
                var cl = countLabel.rectTransform;
                cl.anchorMin = new Vector2(1f, 0f);
                cl.anchorMax = new Vector2(1f, 1f);
                cl.pivot = new Vector2(1f, 0.5f);
                cl.sizeDelta = new Vector2(40f, 0f);
                cl.anchoredPosition = new Vector2(-8f, 0f);

                sidebarEntries[tier] = new SidebarEntry { button = button, countLabel = countLabel };
                UpdateCount(tier);
            }
        }

        void Select(ItemTier tier)
        {
            if (!tierPickups.TryGetValue(tier, out var pickups))
                return;

            // The panel created just below is not touched by this loop, because it does not exist
            // yet.
            foreach (var panel in panels.Values)
                panel.root.SetActive(panel.tier == tier);

            if (!panels.ContainsKey(tier))
                panels[tier] = new TierPanel(tier, pickups, panelArea, itemIconPrefab, inventoryDisplayPrefab);

            foreach (var kvp in sidebarEntries)
                UIFactory.MarkButton(kvp.Value.button, kvp.Key == tier);

            selectedTier = tier;
        }

        // Re-applies the sidebar highlight for the current selection.
        public void RefreshSelection()
        {
            // Only sets the highlight on the selected button and clears none of the others.
            if (sidebarEntries.TryGetValue(selectedTier, out var entry))
                UIFactory.MarkButton(entry.button, selected: true);
        }

        void UpdateCount(ItemTier tier)
        {
            if (!sidebarEntries.TryGetValue(tier, out var entry)) return;
            // Adds up the entry counts rather than counting entries, so entries with counts 2 and
            // 3 show "5". A missing or empty queue shows a blank label.
            int count = QueueManager.mainQueues.TryGetValue(tier, out var list) ? list.Sum(e => e.count) : 0;
            entry.countLabel.text = count > 0 ? count.ToString() : "";
        }

        /// <summary>
        /// The change kind and the last argument are ignored, and only the label of the affected
        /// tier is recomputed.
        /// </summary>
        void HandleQueueChanged(QueueManager.QueueChange _, ItemTier tier, int __) => UpdateCount(tier);

        public void Destroy()
        {
            // The handler is removed first so that no queue change reaches the page while it is
            // being torn down.
            QueueManager.OnQueueChanged -= HandleQueueChanged;
            foreach (var p in panels.Values)
                p.Destroy();
            panels.Clear();
        }

        class SidebarEntry
        {
            public UIFactory.ButtonWrapper button;
            public TextMeshProUGUI countLabel;
        }
    }

    // Custom row layout to handle utility buttons on the right for stuff like dupes and recycle.
    internal class QueueRowLayout : LayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            // Minimum and preferred width both equal minRowHeight, and the flexible width of 1
            // lets the parent stretch the row.
            SetLayoutInputForAxis(minRowHeight, minRowHeight, 1f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            float preferred = minRowHeight;
            // The height is the larger of minRowHeight and the first child's preferred height, so
            // tall content grows the row.
            if (rectChildren.Count > 0)
                preferred = Mathf.Max(preferred, LayoutUtility.GetPreferredHeight(rectChildren[0]));
            SetLayoutInputForAxis(preferred, preferred, 0f, 1);
        }

        public override void SetLayoutHorizontal()
        {
            float width = rectTransform.rect.width;
            // With the defaults and a width of 300, the first child spans 0 to 245 and the second
            // sits at 250 with a width of 50.
            if (rectChildren.Count > 0)
                SetChildAlongAxis(rectChildren[0], 0, 0f, Mathf.Max(0f, width - minRowHeight - spacing));
            if (rectChildren.Count > 1)
                SetChildAlongAxis(rectChildren[1], 0, width - minRowHeight, minRowHeight);
        }

        public override void SetLayoutVertical()
        {
            if (rectChildren.Count > 0)
                SetChildAlongAxis(rectChildren[0], 1, 0f, rectTransform.rect.height);
            // The first child fills the row's height, while the second stays a minRowHeight square
            // aligned to the top.
            if (rectChildren.Count > 1)
                SetChildAlongAxis(rectChildren[1], 1, 0f, minRowHeight);
        }

        /// <summary>
        /// Both values are used on both axes: minRowHeight sets the button's size and the row's
        /// minimum height, and spacing sets the gap before the button.
        /// </summary>
        public float spacing = 5f, minRowHeight = 50f;
    }
}
