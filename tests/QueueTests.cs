/*
 * Checks the queue rules: how entries merge, which pickups are refused, and how a command essence
 * takes the head of its tier's queue. When the queue is empty the normal picker opens, and with
 * Repeat on the picked item goes back into the queue. Also covers the EnabledQueues setting and
 * turning tier names to config text and back, including a modded tier.
 */
using System.Linq;
using CommandQueue;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class QueueTests
    {
        /// <summary>
        /// Looks up a pickup by its catalog name string, such as "ItemIndex.Lens".
        /// </summary>
        private static PickupIndex Pickup(string name) => PickupCatalog.FindPickupIndex(name);

        [Fact]
        public void CommandEssencePicksTheQueueHeadUntilEmptyAndRepeatPutsItBack()
        {
            // The queue starts as Syringe x2 then Lens. Four cubes use it up, and the fourth opens
            // the picker. Then Repeat is turned on and Lens is queued for one more cube.
            var output = Play.Run(Play.NewFolder(), "tab", "click Command Queue",
                "click Syringe", "click Syringe", "click Lens", "show",
                "cube Tier1", "show", "cube Tier1", "cube Tier1", "cube Tier1",
                "click Repeat", "click Lens", "cube Tier1", "show");

            var queued = Play.Show(output, 0);
            Assert.Equal("3", Play.SidebarCount(queued, "White"));
            Assert.Equal(new[] { "Syringe x2", "Lens" }, Play.QueueRow(queued));
            Assert.Equal("2", Play.SidebarCount(Play.Show(output, 1), "White"));
            // The first three cubes take the queue head in order; the fourth finds Tier1 empty and
            // falls through to the picker.
            Assert.Equal(new[] { "picked Syringe", "picked Syringe", "picked Lens", "picker opened", "picked Lens" },
                output.Split('\n').Where(l => l.StartsWith("pick")));
            // With Repeat on, the picked Lens goes back into the queue, so the row still shows
            // Lens after the pick.
            Assert.Equal(new[] { "Lens" }, Play.QueueRow(Play.Show(output, 2)));
        }

        [Fact]
        public void EnabledQueuesLimitsTheSidebarAndNoneShowsTheMessage()
        {
            var folder = Play.NewFolder();
            Play.WriteConfig(folder, "[General]\nEnabledQueues = Tier1, Tier2\n");
            var sidebar = Play.Show(Play.Run(folder, "tab", "click Command Queue", "show"), 0)
                .Where(l => l.StartsWith(new string(' ', 14) + "Label \"")).Select(l => l.Trim());
            // Only tabs for enabled tiers are built, in the order shown.
            Assert.Equal(new[] { "Label \"White\"", "Label \"Green\"" }, sidebar);

            // An empty EnabledQueues leaves no tabs, and the page shows this message in their
            // place.
            Play.WriteConfig(folder, "[General]\nEnabledQueues = \n");
            Assert.Contains("No item tiers are enabled. Enable some in the config (EnabledQueues).",
                Play.Run(folder, "tab", "click Command Queue", "show"));
        }

        [Fact]
        public void EnqueueMergesOnlyIntoTheLastEntryAndRefusesWhatHasNoQueue()
        {
            using var play = new InProcess("[General]\nEnabledQueues = Tier1, Tier2\n");
            var syringe = Pickup("ItemIndex.Syringe");
            var lens = Pickup("ItemIndex.Lens");
            Assert.True(QueueManager.TryEnqueue(syringe, 2));
            QueueManager.TryEnqueue(syringe, 3);
            QueueManager.TryEnqueue(lens, 1);
            // Syringe 2 + 3 merge into 5, but the Syringe after Lens starts a new entry because
            // only the last entry can absorb a repeat.
            QueueManager.TryEnqueue(syringe, 1);
            // No pickup, equipment, and an item whose tier has no queue are all refused.
            Assert.False(QueueManager.TryEnqueue(PickupIndex.none, 1));
            Assert.False(QueueManager.TryEnqueue(Pickup("EquipmentIndex.Bomb"), 1));
            Assert.False(QueueManager.TryEnqueue(Pickup("ItemIndex.Anchor"), 1));

            // Only enabled tiers get a queue.
            Assert.Equal(new[] { ItemTier.Tier1, ItemTier.Tier2 }, QueueManager.mainQueues.Keys.OrderBy(t => t));
            Assert.Equal(new[] { (syringe, 5), (lens, 1), (syringe, 1) },
                QueueManager.mainQueues[ItemTier.Tier1].Select(e => (e.pickupIndex, e.count)));
        }

        [Fact]
        public void PickSkipsWhatThePickerDoesNotOfferAndLeavesOtherPickersAlone()
        {
            using var play = new InProcess();
            var lens = Pickup("ItemIndex.Lens");
            QueueManager.TryEnqueue(Pickup("ItemIndex.Bandage"), 1);
            QueueManager.TryEnqueue(lens, 2);

            var scrapper = new GameObject("Scrapper").AddComponent<PickupPickerController>();
            scrapper.panelPrefab = new GameObject("ScrapperPanel");
            scrapper.options = new[] { new PickupPickerController.Option { pickupIndex = lens, available = true } };
            // Opening a picker other than the command essence's must open its panel and leave the
            // queue untouched: 1 + 2 = 3.
            scrapper.Interact();
            Assert.True(scrapper.panelInstance);
            Assert.Equal(3, QueueManager.mainQueues[ItemTier.Tier1].Sum(e => e.count));

            // Bandage is locked in the run, so the command essence offers it as unavailable.
            Assert.Equal("picked Lens\n", play.Do("cube Tier1"));
            // Bandage is skipped but stays at the head; Lens drops from 2 to 1.
            Assert.Equal(new[] { (Pickup("ItemIndex.Bandage"), 1), (lens, 1) },
                QueueManager.mainQueues[ItemTier.Tier1].Select(e => (e.pickupIndex, e.count)));
            Object.Destroy(scrapper.gameObject);
        }

        [Fact]
        public void TierNamesRoundTripWithAModdedTier()
        {
            var modded = (ItemTier)20;
            // Tier 20 has no enum name, so its config name and display name come from its tier
            // def.
            Assert.Equal("ModdedTierDef", ModConfig.GetTierName(modded));
            Assert.Equal("Modded", TierInfo.GetDisplayName(modded));
            // Spaces are trimmed and the unknown name is dropped. The result comes out as Tier1,
            // BLACK, modded whatever the input order.
            var tiers = ModConfig.ItemTierSet.Deserialize(" BLACK,ModdedTierDef , Tier1, Unknown");
            Assert.Equal(new[] { ItemTier.Tier1, ItemTier.BLACK, modded }, tiers);
            Assert.Equal("Tier1, BLACK, ModdedTierDef", tiers.Serialize());
            // Turning the set to text and reading it back gives the same set.
            Assert.Equal(tiers, ModConfig.ItemTierSet.Deserialize(tiers.Serialize()));
        }
    }
}
