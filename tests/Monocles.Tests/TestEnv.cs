using System;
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

        static string SourceFile([CallerFilePath] string file = "") => file;
    }
}
