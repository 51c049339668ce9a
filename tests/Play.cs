using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    }
}
