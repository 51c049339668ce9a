/*
 * Checks what the mod adds to the game HUD and removes again: a preview of each queue's next item
 * beside the item bar, a pause that follows the chosen page, and scoreboard edges matched to the
 * item bar. Some tests run a separate game through Play.Run and read its printed snapshots. Others
 * use InProcess to reach live objects and config values between commands.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HudTests
    {
        [Fact]
        public void PreviewShowsEachQueuesNextItemBesideTheItemBar()
        {
            var output = Play.Run(Play.NewFolder(), "tab", "click Command Queue", "click Lens", "click Green", "click Feather",
                "untab", "show", "cube Tier1", "show", "unload", "show");
            // Preview lines are the two-space-indented lines printed before the ScoreboardPanel
            // line, trimmed, taken from the show snapshot with the given index.
            string[] Preview(int show) => Play.Show(output, show).TakeWhile(l => l.StartsWith("  ") && !l.Contains("ScoreboardPanel")).Select(l => l.Trim()).ToArray();
            // White holds Lens and Green holds Feather, so the preview shows one icon per queue
            // head, each with its Image and StackText children.
            Assert.Equal(new[] { "ItemInventoryDisplay", "CommandQueuePreview", "ItemIcon (Lens)", "Image", "StackText", "ItemIcon (Feather)", "Image", "StackText" }, Preview(0));
            // The Tier1 command essence took Lens, the White queue's only entry, so only Feather
            // is left.
            Assert.Equal(new[] { "ItemInventoryDisplay", "CommandQueuePreview", "ItemIcon (Feather)", "Image", "StackText" }, Preview(1));
            // After unload the item bar has no preview child left.
            Assert.Equal(new[] { "ItemInventoryDisplay" }, Preview(2));
        }

        [Fact]
        public void PagesStayChosenAndPauseOnlyOffTheScoreboard()
        {
            var folder = Play.NewFolder();
            var output = Play.Run(folder, "tab", "click Command Queue", "show", "click Scoreboard", "show", "click Saves", "show",
                "untab", "show", "tab", "show", "unload", "show");
            // Per snapshot: Command Queue pauses, Scoreboard does not, Saves pauses, closing
            // unpauses, reopening lands on Saves and pauses again, and unload leaves the game
            // running.
            Assert.Equal(new[] { true, false, true, false, true, false }, Enumerable.Range(0, 6).Select(i => Play.Paused(output, i)));
            // Snapshot 4 is the one taken after reopening, so the Saves container there shows the
            // chosen page survived closing.
            Assert.Contains(Play.Show(output, 4), l => l.Contains("SaveLoadContainer"));

            Play.WriteConfig(folder, "[General]\nPauseWhileOpen = false\n");
            // With PauseWhileOpen off, even the Command Queue page leaves the game running.
            Assert.False(Play.Paused(Play.Run(folder, "tab", "click Command Queue", "show"), 0));
        }

        [Fact]
        public void ScoreboardTakesAWideItemBarsEdgesAndGetsItsOwnBack()
        {
            using var play = new InProcess();
            var scoreboard = (RectTransform)play.game.hud.scoreboardPanel.transform;
            var bar = (RectTransform)play.game.hud.itemInventoryDisplay.transform;
            (float, float) Edges() => (scoreboard.offsetMin.x, scoreboard.offsetMax.x);

            // The bar is 800 wide in the middle of 1920; the scoreboard's anchors lie at 20% and 80%.
            play.Do("tab");
            // The anchors span 384 to 1536 and the bar spans 560 to 1360, so the left offset is
            // 560 - 384 = 176 and the right is 1360 - 1536 = -176.
            Assert.Equal((176f, -176f), Edges());
            CommandQueue.ModConfig.matchItemBarWidth.Value = false;
            play.Do("show");
            Assert.Equal((0f, 0f), Edges());
            CommandQueue.ModConfig.matchItemBarWidth.Value = true;
            bar.sizeDelta = new Vector2(399f, 64f);
            play.Do("show");
            // A bar only 399 wide leaves the edges at zero instead of pulling them inward.
            Assert.Equal((0f, 0f), Edges());
            bar.sizeDelta = new Vector2(1000f, 64f);
            play.Do("show");
            // A 1000-wide bar spans 460 to 1460, giving 460 - 384 = 76 and 1460 - 1536 = -76.
            Assert.Equal((76f, -76f), Edges());
            play.Do("unload");
            Assert.Equal((0f, 0f), Edges());
            // Unload must also destroy every object whose name starts with CommandQueue, so the
            // scoreboard's only child is PlayerStrip again.
            Assert.DoesNotContain(play.game.hud.GetComponentsInChildren<Transform>(true), t => t.name.StartsWith("CommandQueue"));
            Assert.Equal(new[] { "PlayerStrip" }, scoreboard.Cast<Transform>().Select(t => t.name));
        }

        [Fact]
        public void APauseTheGameAlreadyHadIsLeftAlone()
        {
            using var play = new InProcess();
            // The pause is set before the HUD opens, and neither the pausing pages nor closing may
            // clear it.
            PauseStopController.instance.isPaused = true;
            play.Do("tab", "click Command Queue", "click Scoreboard", "click Saves", "untab");
            Assert.True(PauseStopController.instance.isPaused);
        }
    }
}
