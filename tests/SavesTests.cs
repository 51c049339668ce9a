/*
 * Covers the Saves page and the saves file in the config folder. It saves the queue under a name
 * and loads it at the next start. Loading skips unknown pickups and disabled tiers, a file that
 * can't be read is moved aside, and two older formats are imported once.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class SavesTests
    {
        /// <summary>
        /// Saves are stored as JSON beside the mod's config file.
        /// </summary>
        private static string SavesFile(string folder) => Path.Combine(Play.ConfigFolder(folder), "CommandQueue.saves.json");

        [Fact]
        public void SaveThenLoadAtTheNextStart()
        {
            var folder = Play.NewFolder();
            // Syringe 1 plus a ctrl-clicked Lens 10 makes 11 items to save.
            var saved = Play.Show(Play.Run(folder, "tab", "click Command Queue", "click Syringe", "ctrl click Lens",
                "click Saves", "type My run", "click Save current queue", "show"), 0).Select(l => l.Trim()).ToList();
            Assert.Contains("Label \"Saved 'My run' (11 items).\"", saved);
            // The new save's row is button #2, and its first four labels are the summary and the
            // Overwrite, Rename and Delete actions.
            var row = saved.IndexOf("CommandQueueButton (My run) #2");
            Assert.Equal(new[] { "Label \"My run (11 items)\"", "Label \"Overwrite\"", "Label \"Rename\"", "Label \"Delete\"" },
                saved.Skip(row).Where(l => l.StartsWith("Label")).Take(4));
            // Entries are written by pickup name, not by index.
            Assert.Contains("\"pickup\": \"ItemIndex.Lens\"", File.ReadAllText(SavesFile(folder)));

            // A fresh run reads the file at start, so the save loaded here was made by the
            // previous run.
            var output = Play.Run(folder, "tab", "click Saves", "click My run", "show", "click Command Queue", "click White", "show");
            Assert.Contains("Label \"Loaded 'My run': 11 items.\"", Play.Show(output, 0).Select(l => l.Trim()));
            Assert.Equal(new[] { "Syringe", "Lens x10" }, Play.QueueRow(Play.Show(output, 1)));
        }

        [Fact]
        public void LoadCountsWhatItSkipsAndLeavesTheQueueWhenNothingLoads()
        {
            var folder = Play.NewFolder();
            Play.WriteConfig(folder, "[General]\nEnabledQueues = Tier1\n");
            // Only Tier1 is enabled, so Anchor counts as a disabled tier. The Removed pickup is
            // unknown. Lens with a count of 0 adds nothing.
            File.WriteAllText(SavesFile(folder), @"{""saves"": [
                {""id"": ""gone"", ""name"": ""Gone"", ""entries"": [{""pickup"": ""ItemIndex.Removed"", ""count"": 4}]},
                {""id"": ""mixed"", ""name"": ""Mixed"", ""repeatTiers"": [""Tier1""], ""entries"": [
                    {""pickup"": ""ItemIndex.Removed"", ""count"": 2}, {""pickup"": ""ItemIndex.Anchor"", ""count"": 1},
                    {""pickup"": ""ItemIndex.Syringe"", ""count"": 3}, {""pickup"": ""ItemIndex.Lens"", ""count"": 0}]}]}");
            var output = Play.Run(folder, out var log, "tab", "click Saves", "click Mixed", "show", "click Gone", "show",
                "click Command Queue", "click White", "show", "cube Tier1", "show");

            // Mixed loads Syringe 3; the 2 Removed are skipped as unknown and the 1 Anchor as a
            // disabled tier.
            Assert.Contains("Label \"Loaded 'Mixed': 3 items. 2 unknown skipped. 1 in disabled tiers skipped.\"", Play.Show(output, 0).Select(l => l.Trim()));
            // Gone loads 0 items, so the queue from Mixed stays in place.
            Assert.Contains("Label \"Loaded 'Gone': 0 items. 4 unknown skipped.\"", Play.Show(output, 1).Select(l => l.Trim()));
            Assert.Equal(new[] { "Syringe x3" }, Play.QueueRow(Play.Show(output, 2)));
            // Mixed's repeatTiers turns on Repeat for Tier1, so a pick leaves Syringe x3 in place.
            Assert.Equal(new[] { "Syringe x3" }, Play.QueueRow(Play.Show(output, 3)));
            Assert.Contains("[Warning] [CommandQueue] Loaded save 'Mixed' partially", log);
        }

        [Fact]
        public void UnreadableSavesFileIsMovedAside()
        {
            var folder = Play.NewFolder();
            File.WriteAllText(SavesFile(folder), "{ not json");
            var output = Play.Run(folder, out var log, "tab", "click Saves", "show");
            // A file that can't be read shows as having no saves, and an error is logged.
            Assert.Contains("Label \"No saves yet. Type a name and press Save.\"", Play.Show(output, 0).Select(l => l.Trim()));
            Assert.Contains("[Error] [CommandQueue] Could not read", log);
            // The bad file is renamed with a corrupt- suffix and its bytes are kept as they were.
            var aside = Directory.GetFiles(Play.ConfigFolder(folder), "CommandQueue.saves.json.corrupt-*").Single();
            Assert.Equal("{ not json", File.ReadAllText(aside));
        }

        [Fact]
        public void OldSlotsAndEarlierExtensionSavesComeInOnce()
        {
            var folder = Play.NewFolder();
            // An old slot file sits in the game folder, not the config folder; slot 3 becomes the
            // "Slot 3" save.
            File.WriteAllText(Path.Combine(folder, "commandQueueSlot_3.save"), "ItemIndex.Syringe*2, ItemIndex.Lens*2000, ItemIndex.Halo*0\n");
            // Older pipe-separated lines: "Old|Run" stays as one name. The last field becomes
            // createdAt. The broken line is skipped.
            File.WriteAllText(Path.Combine(Play.ConfigFolder(folder), "commandQueueSaves.json"),
                "x|Old|Run|ItemIndex.Feather*4|1700000000\nbroken line\n");
            // The first run imports both old files; the second run below shows that they appear
            // only once.
            Play.Run(folder, "tab");
            var rows = Play.Show(Play.Run(folder, "tab", "click Saves", "show"), 0)
                .Where(l => l.Contains("CommandQueueButton (")).Select(l => l.Trim()).ToArray();
            Assert.Equal(new[] { "CommandQueueButton (Slot 3) #2", "CommandQueueButton (Old|Run) #6" }, rows);
            var file = File.ReadAllText(SavesFile(folder));
            // Lens*2000 is stored as 999.
            Assert.Contains("\"count\": 999", file);
            Assert.Contains("\"createdAt\": 1700000000", file);
        }
    }
}
