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

        [Fact]
        public void FirstSceneLeadsToTitleWhoseConsoleAnswers()
        {
            Program.Start();

            Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
            Assert.Equal(VersionInfo.GeneratedVersion, Object.FindObjectOfType<TitleScreen>().VersionLabel.text);
            Assert.True(ModLoader.AreModsLoaded);
            Program.Do("list");
            Program.Do("warpp 2");
            var output = Object.FindObjectOfType<CommandExecutor>().OutputList.paragraphs;
            Assert.Contains("reload_sounds, ", output[1]);
            Assert.Equal("Unknown command: warpp", output[2]);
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

        // As a new start of the game: GameSettings reads settings.json again.
        static void ForgetSettings()
        {
            typeof(GameSettings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
