using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using RoR2;

namespace CommandQueue
{
    public static class ModConfig
    {
        public static ConfigEntry<ItemTierSet> enabledTabs;
        public static ConfigEntry<bool> pauseWhileOpen;
        public static ConfigEntry<bool> matchItemBarWidth;
        public static ConfigEntry<bool> bigItemButtonContainer;
        public static ConfigEntry<float> bigItemButtonScale;

        /// <summary>
        /// Item tiers in enum order. In the config file it is the tiers' names joined by commas.
        /// </summary>
        public class ItemTierSet : SortedSet<ItemTier>
        {
            public ItemTierSet(IEnumerable<ItemTier> tiers) : base(tiers)
            {
            }

            public string Serialize() => string.Join(", ", this.Select(GetTierName));

            /// <summary>
            /// Reads what Serialize and GetTierName write. A name that is no enum name stands for every
            /// tier whose ItemTierDef has that name.
            /// </summary>
            public static ItemTierSet Deserialize(string text)
            {
                return new ItemTierSet(text.Split(',')
                    .Select(name => name.Trim())
                    .Where(name => name.Length > 0)
                    .SelectMany(name => Enum.TryParse(name, out ItemTier tier)
                        ? new[] { tier }
                        : ItemTierCatalog.allItemTierDefs.Where(def => def && def.name == name).Select(def => def.tier)));
            }
        }

        /// <summary>
        /// The enum name of a game tier; a modded tier has none, so it goes by its ItemTierDef's name.
        /// </summary>
        public static string GetTierName(ItemTier tier)
        {
            if (Enum.IsDefined(typeof(ItemTier), tier))
            {
                return tier.ToString();
            }
            ItemTierDef tierDef = ItemTierCatalog.GetItemTierDef(tier);
            return tierDef ? tierDef.name : ((int)tier).ToString();
        }

        internal static void Init(ConfigFile config)
        {
            TomlTypeConverter.AddConverter(typeof(ItemTierSet), new TypeConverter
            {
                ConvertToString = (value, type) => ((ItemTierSet)value).Serialize(),
                ConvertToObject = (text, type) => ItemTierSet.Deserialize(text)
            });

            enabledTabs = config.Bind("General", "EnabledQueues", new ItemTierSet(TierInfo.displayNameOverrides.Keys),
                "The item tiers that get a queue, by name, separated by commas.");
            pauseWhileOpen = config.Bind("General", "PauseWhileOpen", true,
                "In single player, pause the game while the Command Queue or Saves page is open.");
            matchItemBarWidth = config.Bind("UI", "MatchItemBarWidth", true,
                "Give the scoreboard the left and right edges of the HUD's item bar.");
            bigItemButtonContainer = config.Bind("UI", "BigItemButtonContainer", false,
                "Lay the item buttons out in a grid as wide as the page instead of the picker's columns.");
            bigItemButtonScale = config.Bind("UI", "BigItemButtonScale", 1.5f,
                "With BigItemButtonContainer, the size of the item buttons against the picker's.");
        }
    }
}
