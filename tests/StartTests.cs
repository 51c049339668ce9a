/*
 * Loads the mod in a fresh run, checks that the page buttons and a scoreboard wrapper are added,
 * unloads it, and checks that the HUD goes back to the game's own three lines with no errors
 * logged and the default config values written.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadsAddsThePageButtonsAboveTheScoreboardAndUnloadsCleanly()
        {
            var folder = Play.NewFolder();
            var output = Play.Run(folder, out var log, "tab", "show", "unload", "show");

            var loaded = Play.Show(output, 0);
            // Its index locates the scoreboard content; the wrapper line and the button labels are
            // placed against it.
            var content = System.Array.FindIndex(loaded, l => l.Contains("PlayerStrip \"Player 1\""));
            var buttons = new[] { "Scoreboard", "Command Queue", "Saves" }
                .Select(label => System.Array.FindIndex(loaded, l => l.Trim() == $"Label \"{label}\"")).ToArray();
            // All three page button labels print after the player strip.
            Assert.All(buttons, b => Assert.True(b > content));
            // The line just above the player strip is the wrapper that now holds the scoreboard
            // content.
            Assert.Contains("CommandQueueScoreboardWrapper", loaded[content - 1]);

            var unloaded = Play.Show(output, 1).Where(l => l.Length > 0).ToArray();
            // After unload only the game's own three lines are left.
            Assert.Equal(new[] { "  ItemInventoryDisplay", "  ScoreboardPanel", "    PlayerStrip \"Player 1\"" }, unloaded);
            Assert.DoesNotContain("[Error]", log);

            var config = File.ReadAllText(Path.Combine(Play.ConfigFolder(folder), "CommandQueue.cfg"));
            // The first run writes every setting with its default value.
            foreach (var setting in new[] { "EnabledQueues = Tier1, Tier2, Tier3, Lunar, Boss,", "PauseWhileOpen = true", "MatchItemBarWidth = true", "BigItemButtonContainer = false", "BigItemButtonScale = 1.5" })
                Assert.Contains(setting, config);
        }
    }
}
