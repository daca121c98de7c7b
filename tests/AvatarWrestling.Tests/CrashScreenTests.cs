/*
 * Runs the built game as a separate dotnet process from a temporary folder that lacks the first
 * font Game1 loads, and checks the crash screen through its standard output. The stub Guide prints
 * each message box, so the output shows whether exactly one box came up, which buttons it offered,
 * and whether the process keeps running. Output lines arrive on another thread through
 * OutputDataReceived, so every access to the shared list takes its lock. The finally block ends
 * the process and deletes the folder whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace AvatarWrestling.Tests
{
    /// <summary>
    /// The crash screen, run by Program when the game throws. The test run already has a game,
    /// so the built game runs as a separate process.
    /// </summary>
    public class CrashScreenTests
    {
        /// <summary>
        /// These are copied; runtimes and each content file are linked instead.
        /// </summary>
        static readonly string[] AppFiles = { "AvatarWrestling.dll", "AvatarWrestling.runtimeconfig.json",
            "AvatarWrestling.deps.json", "MonoGame.Framework.dll", "NVorbis.dll" };

        /// <summary>
        /// A copy of the built game (content linked) without the font Game1 loads first.
        /// </summary>
        static string GameWithoutImpactFont()
        {
            string bin = AppContext.BaseDirectory;
            string dir = Directory.CreateTempSubdirectory("crash").FullName;
            foreach (string file in AppFiles)
                File.Copy(Path.Combine(bin, file), Path.Combine(dir, file));
            // One directory link brings in the whole runtimes folder.
            Directory.CreateSymbolicLink(Path.Combine(dir, "runtimes"), Path.Combine(bin, "runtimes"));
            string content = Path.Combine(bin, "Content");
            foreach (string file in Directory.EnumerateFiles(content, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(bin, file);
                // The path is compared with Path.Combine so its separator matches the platform's.
                if (relative == Path.Combine("Content", "fonts", "impactFont.xnb"))
                    continue;
                // A file link needs its parent folder to exist, so nested content folders are made
                // first.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, relative)));
                File.CreateSymbolicLink(Path.Combine(dir, relative), file);
            }
            return dir;
        }

        [Fact]
        public void AFailingGameShowsTheCrashScreenWithOneErrorBox()
        {
            string dir = GameWithoutImpactFont();
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "AvatarWrestling.dll")
            {
                WorkingDirectory = dir,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            // Picks OpenAL Soft's null backend, so the game starts without a sound device.
            info.Environment["ALSOFT_DRIVERS"] = "null";
            List<string> output = new List<string>();
            Process game = Process.Start(info);
            try
            {
                game.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
                game.BeginOutputReadLine();
                Stopwatch clock = Stopwatch.StartNew();
                // Polls every 100 ms for up to 60 seconds, stopping early once the process exits
                // or the error text is seen.
                while (clock.Elapsed.TotalSeconds < 60 && !game.HasExited && !Seen(output, "Unexpected Error"))
                    game.WaitForExit(100);
                Assert.True(Seen(output, "Unexpected Error"), "no error box: " + string.Join("\n", output));

                // The crash screen stays up, and the box is asked for once.
                Assert.False(game.WaitForExit(2000), "the crash screen closed");
                lock (output)
                {
                    // The stub prints "Message box" once per box, so a second box fails here.
                    Assert.Single(output, line => line.Contains("Message box"));
                    Assert.Contains(output, line => line.Contains("Buttons: [Exit to Dashboard] [View Error Details]"));
                }
            }
            finally
            {
                // Kill(true) ends the whole process tree, and WaitForExit makes sure it is gone
                // before the folder is deleted.
                if (!game.HasExited)
                    game.Kill(true);
                game.WaitForExit();
                game.Dispose();
                Directory.Delete(dir, true);
            }
        }

        static bool Seen(List<string> output, string text)
        {
            lock (output)
                return output.Any(line => line.Contains(text));
        }
    }
}
