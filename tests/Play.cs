using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The stand-in engine is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the built example as the player does, in a game folder of the test's own.</summary>
    public static class Play
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "commandqueue-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigFolder(folder));
            return folder;
        }

        public static string ConfigFolder(string folder) => Path.Combine(folder, "BepInEx", "config");

        public static void WriteConfig(string folder, string lines) =>
            File.WriteAllText(Path.Combine(ConfigFolder(folder), "CommandQueue.cfg"), lines);

        /// <summary>What the example printed for the lines; Log holds what went to the log.</summary>
        public static string Run(string folder, params string[] lines) => Run(folder, out _, lines);

        public static string Run(string folder, out string log, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            start.ArgumentList.Add(folder);
            using var process = Process.Start(start);
            var errors = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(string.Join("\n", lines) + "\n");
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            log = errors.Result;
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        /// <summary>The lines of one `show`, by its position among the shows.</summary>
        public static string[] Show(string output, int index) =>
            output.Split("HUDSimple\n")[index + 1].Split('\n');

        /// <summary>Whether that `show` printed [paused].</summary>
        public static bool Paused(string output, int index) =>
            output.Split("HUDSimple\n")[index].EndsWith("[paused]\n");

        /// <summary>The count beside a tier's sidebar button, "" when it has none.</summary>
        public static string SidebarCount(string[] show, string tier)
        {
            var at = Array.FindIndex(show, l => l.Trim() == $"Label \"{tier}\"");
            var count = show.Skip(at + 1).First(l => l.Trim().StartsWith("Label"));
            return count.Trim().Substring("Label".Length).Trim(' ', '"');
        }

        /// <summary>The queue row's icons, as "Item" or "Item x3".</summary>
        public static string[] QueueRow(string[] show)
        {
            var text = string.Join("\n", show);
            var row = text.Substring(text.IndexOf("QueueGrid"), text.IndexOf("(Repeat)") - text.IndexOf("QueueGrid"));
            return Regex.Matches(row, @"ItemIcon \((.+?)\) #\d+\n\s+Image\n\s+StackText(?: ""(x\d+)"")?")
                .Select(m => (m.Groups[1].Value + " " + m.Groups[2].Value).Trim()).ToArray();
        }
    }

    /// <summary>The example's game in this process, for what the example does not print.</summary>
    public sealed class InProcess : IDisposable
    {
        public readonly Example.Game game;
        private readonly StringWriter output = new StringWriter();

        public InProcess(string config = null)
        {
            var folder = Play.NewFolder();
            if (config != null)
                Play.WriteConfig(folder, config);
            game = new Example.Game(folder, output);
        }

        /// <summary>What the lines printed.</summary>
        public string Do(params string[] lines)
        {
            var start = output.GetStringBuilder().Length;
            foreach (var line in lines)
                game.Do(line);
            return output.ToString().Substring(start);
        }

        public void Dispose()
        {
            HG.Host.HeldKeys.Clear();
            UnityEngine.Object.DestroyImmediate(game.hud.gameObject);
            UnityEngine.Object.DestroyImmediate(game.plugin);
        }
    }
}
