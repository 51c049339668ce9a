/*
 * Gives item tiers a display name, a color and, for void tiers, their regular counterpart. It also
 * builds per-tier pickup lists from transmutation groups. Those lists are cached per tier, and the
 * cache is emptied at each run start once Init has subscribed to Run.onRunStartGlobal. A pickup's
 * tier is checked through QueueManager.TryGetTier, and its availability through the current run
 * when there is one.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;

namespace CommandQueue
{
    public static class TierInfo
    {
        /// <summary>
        /// For these tiers, the fixed names here take precedence over the tier-def name.
        /// </summary>
        internal static readonly Dictionary<ItemTier, string> displayNameOverrides = new Dictionary<ItemTier, string>
        {
            { ItemTier.Tier1, "White" },
            { ItemTier.Tier2, "Green" },
            { ItemTier.Tier3, "Red" },
            { ItemTier.Boss, "Boss" },
            { ItemTier.Lunar, "Lunar" },
            { ItemTier.VoidTier1, "Void White" },
            { ItemTier.VoidTier2, "Void Green" },
            { ItemTier.VoidTier3, "Void Red" },
            { ItemTier.VoidBoss, "Void Boss" },
            { ItemTier.FoodTier, "Food" },
            { ItemTier.AssignedAtRuntime, "Hallowed" },
            { ItemTier.PURPLE, "Page" },
            { ItemTier.BLACK, "Hex" }
        };

        /// <summary>
        /// "FooTierDef" gives "Foo" and "BarDef" gives "Bar". "TierDef" alone is not longer than
        /// its suffix, so the second rule turns it into "Tier". The length checks keep the result
        /// from becoming empty.
        /// </summary>
        public static string GetDisplayName(ItemTier tier)
        {
            if (displayNameOverrides.TryGetValue(tier, out string overridden))
            {
                return overridden;
            }
            string name = ModConfig.GetTierName(tier);
            // ItemTierDef assets are usually named XTierDef; strip that suffix for modded tiers.
            if (name.EndsWith("TierDef") && name.Length > "TierDef".Length)
            {
                return name.Substring(0, name.Length - "TierDef".Length);
            }
            if (name.EndsWith("Def") && name.Length > "Def".Length)
            {
                return name.Substring(0, name.Length - "Def".Length);
            }
            return name;
        }

        /// <summary>
        /// For a void tier, the regular tier it corresponds to (e.g. VoidBoss maps to Boss).
        /// </summary>
        public static ItemTier? GetMirroredTier(ItemTier tier)
        {
            switch (tier)
            {
                case ItemTier.VoidTier1:
                    return ItemTier.Tier1;
                case ItemTier.VoidTier2:
                    return ItemTier.Tier2;
                case ItemTier.VoidTier3:
                    return ItemTier.Tier3;
                case ItemTier.VoidBoss:
                    return ItemTier.Boss;
            }
            return null;
        }

        public static Color GetColor(ItemTier tier)
        {
            ItemTierDef tierDef = ItemTierCatalog.GetItemTierDef(tier);
            // A tier with no ItemTierDef falls back to white.
            return tierDef != null ? (Color)ColorCatalog.GetColor(tierDef.colorIndex) : Color.white;
        }

        /// <summary>
        /// These arrays are shared with every caller of GetPickups, so they must not be modified.
        /// </summary>
        private static readonly Dictionary<ItemTier, PickupIndex[]> pickupCache = new Dictionary<ItemTier, PickupIndex[]>();

        internal static void Init()
        {
            Run.onRunStartGlobal += _ => pickupCache.Clear();
        }

        /// <summary>
        /// Items of the tier, collected through their transmutation groups.
        /// </summary>
        public static PickupIndex[] GetPickups(ItemTier tier)
        {
            // Empty arrays are cached too, so a tier with no items is not rebuilt on each call.
            if (!pickupCache.TryGetValue(tier, out var cached))
            {
                pickupCache[tier] = cached = BuildPickups(tier);
            }
            return cached;
        }

        private static PickupIndex[] BuildPickups(ItemTier tier)
        {
            var pickups = new List<PickupIndex>();
            var added = new HashSet<PickupIndex>();
            // Several items of the tier share one transmutation group; visit each group once.
            var seenGroups = new HashSet<PickupIndex[]>();
            // An item whose pickup has no transmutation group adds nothing, and group members of
            // other tiers are filtered out through TierOf.
            foreach (ItemDef itemDef in ItemCatalog.allItemDefs)
            {
                if (itemDef && itemDef.tier == tier)
                {
                    var group = PickupTransmutationManager.GetGroupFromPickupIndex(PickupCatalog.FindPickupIndex(itemDef.itemIndex));
                    // Groups are compared by array reference.
                    if (group != null && seenGroups.Add(group))
                    {
                        foreach (PickupIndex pickupIndex in group)
                        {
                            if (TierOf(pickupIndex) == tier && added.Add(pickupIndex))
                            {
                                pickups.Add(pickupIndex);
                            }
                        }
                    }
                }
            }
            return pickups.ToArray();
        }

        public static bool IsAvailable(PickupIndex pickupIndex)
        {
            // Outside a run, when Run.instance is null or destroyed, every pickup counts as
            // available.
            return !Run.instance || Run.instance.IsPickupAvailable(pickupIndex);
        }

        private static ItemTier? TierOf(PickupIndex pickupIndex)
        {
            // Null when QueueManager cannot place the pickup in a tier, so such a pickup never
            // matches in BuildPickups.
            return QueueManager.TryGetTier(pickupIndex, out var tier) ? (ItemTier?)tier : null;
        }

        public static bool AnyAvailable(IEnumerable<PickupIndex> pickups)
        {
            // Returns false for an empty sequence, and stops at the first available pickup.
            return pickups.Any(IsAvailable);
        }
    }
}
