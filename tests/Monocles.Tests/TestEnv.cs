using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine stand-in is static (one scene, one clock): test classes must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Monocles.Tests
{
    // Tests that load Mods/ share static catalogs: they run in this collection, one at a time.
    [CollectionDefinition("Mods", DisableParallelization = true)]
    public class ModsCollection
    {
    }

    public static class TestEnv
    {
        // Runs from the repository root (where Mods/ is) with the persistent data path in a temp folder.
        public static void UseRepoRoot()
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(SourceFile()));
            while (!File.Exists(Path.Combine(dir.FullName, "Monocles.sln")))
            {
                dir = dir.Parent;
            }
            Environment.CurrentDirectory = dir.FullName;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "monocles-tests-" + Environment.ProcessId);
        }

        // The example run as a player starts it, in a process of its own (the test host holds assemblies whose types the
        // console cannot list): the lines typed, what it shows.
        public static string RunExample(string lines, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(typeof(Monocles.Example.Program).Assembly.Location);
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.Environment["MONOCLES_DATA_PATH"] = Application.persistentDataPath;
            using var game = Process.Start(start);
            game.StandardInput.Write(lines);
            game.StandardInput.Close();
            string shown = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            return shown;
        }

        static string SourceFile([CallerFilePath] string file = "") => file;
    }
}
