using System;
using System.IO;
using Monocles.Example;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class LocalGameClosingTests
    {
        public LocalGameClosingTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
        }

        // Typing quit inside the dungeon closes the game without the hidden floors' objects running their death effects.
        [Fact]
        public void QuittingFromDungeonLogsNoException()
        {
            LocalGameTests.EnterLocalGame();
            LocalGameTests.EnterDungeon();
            var errors = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(errors);
            try
            {
                Program.Do("quit");
                Program.Close();
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.Equal("", errors.ToString());
        }
    }
}
