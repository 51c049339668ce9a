using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;

namespace CommandQueue
{
    /// <summary>
    /// One queue of items for each enabled tier. When a command essence's picker opens for the player,
    /// the first queued item that it offers is picked for them.
    /// </summary>
    public static class QueueManager
    {
        public enum QueueChange
        {
            Added,
            Removed,
            Cleared
        }

        public class QueueEntry
        {
            public PickupIndex pickupIndex;
            public int count;
        }

        public static readonly Dictionary<ItemTier, List<QueueEntry>> mainQueues = new Dictionary<ItemTier, List<QueueEntry>>();

        public static readonly Dictionary<ItemTier, bool> queueRepeat = new Dictionary<ItemTier, bool>();

        /// <summary>Raised on each change with the tier and the number of items it concerns.</summary>
        public static event Action<QueueChange, ItemTier, int> OnQueueChanged;

        internal static void Enable()
        {
            mainQueues.Clear();
            foreach (ItemTier tier in ModConfig.enabledTabs.Value)
            {
                mainQueues[tier] = new List<QueueEntry>();
            }
            On.RoR2.PickupPickerController.OnDisplayBegin += PickupPickerController_OnDisplayBegin;
        }

        internal static void Disable()
        {
            On.RoR2.PickupPickerController.OnDisplayBegin -= PickupPickerController_OnDisplayBegin;
        }

        public static bool DoesRepeat(ItemTier tier)
        {
            return queueRepeat.TryGetValue(tier, out bool repeat) && repeat;
        }

        public static void ToggleRepeat(ItemTier tier)
        {
            queueRepeat[tier] = !DoesRepeat(tier);
        }

        /// <summary>False for PickupIndex.none and for any pickup that is no item.</summary>
        public static bool TryGetTier(PickupIndex pickupIndex, out ItemTier tier)
        {
            PickupDef pickupDef = PickupCatalog.GetPickupDef(pickupIndex);
            ItemDef itemDef = pickupDef != null ? ItemCatalog.GetItemDef(pickupDef.itemIndex) : null;
            tier = itemDef ? itemDef.tier : ItemTier.NoTier;
            return itemDef;
        }

        /// <summary>
        /// Appends to the tier's queue, adding to the last entry when it holds the same item. False when
        /// the pickup has no tier or its tier has no queue.
        /// </summary>
        public static bool TryEnqueue(PickupIndex pickupIndex, int count)
        {
            if (!TryGetTier(pickupIndex, out ItemTier tier) || !mainQueues.TryGetValue(tier, out List<QueueEntry> queue))
            {
                return false;
            }
            QueueEntry last = queue.LastOrDefault();
            if (last != null && last.pickupIndex == pickupIndex)
            {
                last.count += count;
            }
            else
            {
                queue.Add(new QueueEntry { pickupIndex = pickupIndex, count = count });
            }
            OnQueueChanged?.Invoke(QueueChange.Added, tier, count);
            return true;
        }

        /// <summary>Takes one from the entry at index; an entry that reaches zero goes.</summary>
        public static void Remove(ItemTier tier, int index)
        {
            if (!mainQueues.TryGetValue(tier, out List<QueueEntry> queue) || index < 0 || index >= queue.Count)
            {
                return;
            }
            if (--queue[index].count <= 0)
            {
                queue.RemoveAt(index);
            }
            OnQueueChanged?.Invoke(QueueChange.Removed, tier, 1);
        }

        public static void ClearAllQueues()
        {
            foreach (KeyValuePair<ItemTier, List<QueueEntry>> pair in mainQueues)
            {
                int count = pair.Value.Sum(entry => entry.count);
                pair.Value.Clear();
                OnQueueChanged?.Invoke(QueueChange.Cleared, pair.Key, count);
            }
        }

        private static void PickupPickerController_OnDisplayBegin(On.RoR2.PickupPickerController.orig_OnDisplayBegin orig, PickupPickerController self)
        {
            // Only the command essence's picker; scrappers and other pickers open as they are.
            if (!self.panelPrefab || self.panelPrefab != CommandQueue.CommandUIPrefab || !TryPick(self))
            {
                orig(self);
            }
        }

        /// <summary>
        /// Picks the first entry of the tier's queue that the picker offers as available. With repeat on,
        /// one of the item goes back at the end of the queue.
        /// </summary>
        private static bool TryPick(PickupPickerController picker)
        {
            PickupPickerController.Option[] options = picker.options;
            if (options.Length == 0 || !TryGetTier(options[0].pickupIndex, out ItemTier tier) ||
                !mainQueues.TryGetValue(tier, out List<QueueEntry> queue))
            {
                return false;
            }
            for (int entryIndex = 0; entryIndex < queue.Count; entryIndex++)
            {
                PickupIndex pickupIndex = queue[entryIndex].pickupIndex;
                int choice = Array.FindIndex(options, option => option.available && option.pickupIndex == pickupIndex);
                if (choice < 0)
                {
                    continue;
                }
                picker.SubmitChoice(choice);
                Remove(tier, entryIndex);
                if (DoesRepeat(tier))
                {
                    TryEnqueue(pickupIndex, 1);
                }
                return true;
            }
            return false;
        }
    }
}
