using System.IO;
using System.Reflection;
using Alsatix.Monocles;
using Monocles.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class StartTests
    {
        public StartTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
        }

        // Run as a player would.
        [Fact]
        public void FirstSceneLeadsToTitleWhoseConsoleAnswers()
        {
            string shown = TestEnv.RunExample("list\nwarpp 2\nclick QuitGame\nreload_sounds\n");

            Assert.Contains("== scene title_screen\n", shown);
            Assert.Contains("VersionLabel: " + VersionInfo.GeneratedVersion + "\n", shown);
            Assert.Contains("music: title_music\n", shown);
            Assert.Contains("console: > list\nconsole: clear, debug_draw, debug_pathing, list, net_info, reload_sounds,", shown);
            Assert.Contains("console: Unknown command: warpp\n", shown);
            Assert.DoesNotContain("> reload_sounds", shown);
        }

        [Fact]
        public void SettingsChangedBySliderAreSavedAndReadBackNextStart()
        {
            File.Delete(Path.Combine(Application.persistentDataPath, "settings.json"));
            ForgetSettings();
            Program.Start();
            Program.Do("click SettingsPressed");
            Program.Do("press DPadLeft");
            Program.Do("press Action2");

            Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
            Assert.Single(Object.FindObjectsOfType<CommandExecutor>());
            ForgetSettings();
            Program.Do("click SettingsPressed");
            Assert.Equal(0.9f, Object.FindObjectOfType<AudioSettings>().MasterVolume.value, 3);
        }

        // The settings screen's resolution list starts on the current resolution; stepping to the previous one selects it.
        [Fact]
        public void ResolutionListSelectsTheCurrentResolutionAndStepsFromIt()
        {
            Program.Start();
            Program.Do("click SettingsPressed");
            var list = Object.FindObjectOfType<ResolutionList>();
            int current = System.Array.IndexOf(Screen.resolutions, Screen.currentResolution);

            Assert.Equal(Screen.currentResolution, list.CurrentSelection.GetInfo());
            list.HighlightPrev();
            Assert.Equal(Screen.resolutions[System.Math.Max(current - 1, 0)], list.GetSelectedResolution());
        }

        // As a new start of the game: GameSettings reads settings.json again.
        static void ForgetSettings()
        {
            typeof(GameSettings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
