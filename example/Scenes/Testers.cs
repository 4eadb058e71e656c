using Alsatix.Monocles;
using UnityEngine;
using UnityEngine.UI;

namespace Monocles.Example
{
    // The developer's test scenes, each holding its tester with the fields it reads. The Unity editor starts them on
    // their own, and so does the example when its first argument names one (dotnet run --project example -- loot_tester).
    public static partial class Scenes
    {
        static void RegisterTesters()
        {
            Register("generation_stress_test", () =>
            {
                var root = New("GenerationStressTest");
                LocalGameData.AddCatalogs(root);
                var test = root.AddComponent<GenerationStressTest>();
                test.ZoneToGenerate = "base-dungeon";
                test.SeedStart = 1;
                test.Iterations = 5;
                test.ConsolePrefab = ConsolePrefab;
                test.PersistentInfoPrefab = PersistentInfoPrefab;
                test.ZonePrefab = LocalGameData.ZonePrefab;
                BuildDirectionIndicators();
            });
            Register("loot_tester", () =>
            {
                var tester = New("LootTester").AddComponent<LootTester>();
                var go = tester.gameObject;
                LocalGameData.AddCatalogs(go);
                tester.TableList = New("TableList", go).AddComponent<Dropdown>();
                tester.IterationsInput = New("Iterations", go).AddComponent<InputField>();
                tester.IterationsInput.text = "1000";
                tester.ResultsLabel = New("Results", go).AddComponent<Text>();
                tester.IterationsPerFrame = 1000;
                New("Start", go).AddComponent<UIButton>().onClick.Add(new EventDelegate(tester, "OnStartLootTest"));
            });
            Register("mod_tester", () => LocalGameData.AddCatalogs(New("ModTester")).gameObject.AddComponent<ModTester>());
            Register("djm_test", () => New("DJMTest").AddComponent<DJMTest>());
            var particleRoot = EngineHost.CreatePrefab("Particles");
            Register("particle_system_tester", () =>
            {
                var tester = New("ParticleSystemTester").AddComponent<ParticleSystemTester>();
                LocalGameData.AddCatalogs(tester.gameObject);
                tester.TestPrefab = particleRoot;
            });
        }
    }
}
