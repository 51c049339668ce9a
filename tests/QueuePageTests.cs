/*
 * Drives the Command Queue page, which has a sidebar of tier tabs, a button grid for the chosen
 * tier and a row showing that tier's queue. Clicks on the grid add items: ctrl adds ten. Clicks on
 * a row icon take one away. The tests also check the item tooltips, the locked buttons and the
 * grid layout that config settings choose.
 */
using System.Linq;
using CommandQueue;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class QueuePageTests
    {
        [Fact]
        public void QueueFromTheGridAndTakeAwayFromTheRow()
        {
            var output = Play.Run(Play.NewFolder(), "tab", "click Command Queue", "show",
                "click Syringe", "ctrl click Syringe", "click Lens", "show", "click #8", "show",
                "click Green", "untab", "tab", "show");

            var opened = Play.Show(output, 0);
            // Sidebar tab labels are printed at an indent of 14 spaces; the second field after
            // splitting on quotes is the label text.
            Assert.Equal(new[] { "White", "Green", "Red", "Lunar", "Boss", "Void White", "Hex" },
                opened.Where(l => l.StartsWith(new string(' ', 14) + "Label \"")).Select(l => l.Trim().Split('"')[1]));
            // Only the Void White tab carries the void color.
            Assert.Single(opened, l => l.Contains("VoidColor"));
            // The page opens on White, so only the Tier1 panel is built.
            Assert.Single(opened, l => l.Contains("Tier1QueuePanel"));
            // Button #11 is a locked item and is shown disabled.
            Assert.Contains(opened, l => l.Trim() == "PickupButton #11 [disabled]");

            var queued = Play.Show(output, 1);
            // The count is 1 + 10 + 1 = 12: one plain Syringe click, one ctrl click adding ten,
            // and one Lens.
            Assert.Equal("12", Play.SidebarCount(queued, "White"));
            // Both Syringe clicks merged into one entry of 11, because Syringe was the last entry
            // at the time.
            Assert.Equal(new[] { "Syringe x11", "Lens" }, Play.QueueRow(queued));
            // The row's Syringe icon carries index #8, which is the target of the later "click
            // #8".
            Assert.Contains(queued, l => l.Trim() == "ItemIcon (Syringe) #8");

            // Clicking the row icon removes one, so 11 becomes 10 and the tab count drops from 12
            // to 11.
            Assert.Equal(new[] { "Syringe x10", "Lens" }, Play.QueueRow(Play.Show(output, 2)));
            Assert.Equal("11", Play.SidebarCount(Play.Show(output, 2), "White"));

            // Green was the last tier chosen before closing, so reopening builds the Tier2 panel
            // and not Tier1.
            var reopened = Play.Show(output, 3);
            Assert.Contains(reopened, l => l.Contains("Tier2QueuePanel"));
            Assert.DoesNotContain(reopened, l => l.Contains("Tier1QueuePanel"));
        }

        [Fact]
        public void ItemButtonsTellTheirItemAndLockedItemsTakeNoClick()
        {
            using var play = new InProcess();
            play.Do("tab", "click Command Queue", "click Hex", "click White");
            var tooltips = Object.FindObjectsOfType<TooltipProvider>(true).Where(t => t.GetComponent<MPButton>()).ToList();
            // Every item button's tooltip body ends with this ctrl hint after the item's own
            // description.
            const string ctrl = "\n\n<style=cStack>Ctrl+click to queue 10.</style>";
            Assert.Equal("Attack a little faster." + ctrl, tooltips.Single(t => t.titleText == "Syringe").overrideBodyText);
            // Style tags already in a description, like the void markup here, are kept as they
            // are.
            Assert.Equal("Curse your foes. <style=cIsVoid>Hexed.</style>" + ctrl, tooltips.Single(t => t.titleText == "Hex Charm").overrideBodyText);
            Assert.Equal("Ring once." + ctrl, tooltips.Single(t => t.titleText == "Hex Bell").overrideBodyText);

            // The only non-interactable button on the White grid is Bandage, which is locked in
            // the run.
            var bandage = Object.FindObjectsOfType<MPButton>().Single(b => !b.interactable);
            Assert.False(bandage.GetComponent<TooltipProvider>().enabled);
            // Even a click invoked directly must not enqueue a locked item.
            bandage.onClick.Invoke();
            Assert.Empty(QueueManager.mainQueues[ItemTier.Tier1]);
        }

        [Fact]
        public void BigItemButtonContainerMakesAFlexibleGridOfScaledCells()
        {
            GridLayoutGroup Grid(InProcess play)
            {
                play.Do("tab", "click Command Queue", "click White");
                return Object.FindObjectsOfType<GridLayoutGroup>().Single();
            }

            using (var play = new InProcess())
            {
                var grid = Grid(play);
                // The default is a fixed grid of 5 columns with 72-wide cells.
                Assert.Equal((GridLayoutGroup.Constraint.FixedColumnCount, 5, 72f), (grid.constraint, grid.constraintCount, grid.cellSize.x));
            }
            using (var play = new InProcess("[UI]\nBigItemButtonContainer = true\nBigItemButtonScale = 2\n"))
            {
                var grid = Grid(play);
                // With the big container and a scale of 2, the grid turns flexible and its cells
                // are 144 wide, double the default 72.
                Assert.Equal((GridLayoutGroup.Constraint.Flexible, 144f), (grid.constraint, grid.cellSize.x));
            }
        }
    }
}
