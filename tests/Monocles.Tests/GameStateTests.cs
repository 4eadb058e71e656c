using Alsatix.Monocles;
using BetterTags;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class GameStateTests
    {
        public class Target : Actor
        {
            public void Kill()
            {
                _state = ActorState.Dead;
            }
        }

        [Fact]
        public void RunStateIsKeptAcrossScenesAsTheScreensChangeIt()
        {
            TestEnv.UseRepoRoot();
            EngineHost.Reset();
            EngineHost.RegisterScene("local_multiplayer", () => { });
            var prefab = EngineHost.CreatePrefab("persistent info");
            prefab.AddComponent<PersistentGameInfo>();

            PersistentGameInfo.ResetAll();
            var info = Object.Instantiate(prefab).GetComponent<PersistentGameInfo>();
            info.CallSetGameType(GameType.LocalMP);
            info.CallAddUser(string.Empty, 0);
            info.CallAddUser(string.Empty, 0);
            info.CallSetPlayerInfo(1, "monobot", 1);
            info.CallIncrementLives(info.NumPlayers * info.LivesPerPlayer);
            info.CallSetCurrentZone("airship");
            SceneManager.LoadScene("local_multiplayer");
            EngineHost.RunFrame();

            Assert.Same(info, PersistentGameInfo.Instance);
            Assert.Equal(GameType.LocalMP, info.GameType);
            Assert.Equal("monobot", info.Players[1].PrefabToUse);
            for (int i = 0; i < 2 * info.LivesPerPlayer; i++)
            {
                Assert.True(info.LivesAvailable());
                info.CallIncrementLives(-1);
            }
            Assert.False(info.LivesAvailable());

            // The map's way through the zones: each reached and finished; the last one finished starts the next loop, once.
            int zones = info.ZonesToPlay.Count;
            for (int i = 0; i < zones; i++)
            {
                Assert.Equal(0, info.LoopCount);
                info.CallAdvanceZone();
                info.CallSetCurrentZoneComplete();
            }
            Assert.Equal(info.ZonesToPlay[zones - 1], info.GetCurrentZone());
            Assert.Equal(1, info.LoopCount);
            Assert.True(info.ShowLoopNotifier);
            info.CallAdvanceZone();
            Assert.Equal(0, info.CurrentZoneIndex);
            Assert.Equal(1, info.LoopCount);
        }

        [Fact]
        public void FinishingEveryZoneStartsTheNextLoopAndALeftSlotIsReused()
        {
            TestEnv.UseRepoRoot();
            EngineHost.Reset();
            PersistentGameInfo.ResetAll();
            var info = new GameObject("persistent info").AddComponent<PersistentGameInfo>();
            info.CallAddUser("a", 1);
            info.CallAddUser("b", 2);
            info.CallRemovePlayer(0);

            Assert.Equal(0, info.FindOpenPlayerIndex());
            Assert.Same(info.Players[1], info.FindPlayerInfo(2));
            Assert.Equal(1, info.GetActivePlayerCount());

            foreach (var zone in info.ZonesToPlay.ToArray())
            {
                info.CallSetCurrentZone(zone);
                Assert.Equal(0, info.LoopCount);
                info.CallSetCurrentZoneComplete();
            }
            Assert.Equal(1, info.LoopCount);
            Assert.Equal(0, info.GetCompletedZoneCount());
        }

        [Fact]
        public void TopThreatIsTheLiveActorWithMostAggroOnTheEnemysFloor()
        {
            EngineHost.Reset();
            var table = new AggroTable();
            var first = NewTarget(10);
            var second = NewTarget(10);
            var elsewhere = NewTarget(11);
            table.IncrementAggro(first, 5);
            table.IncrementAggro(second, 3);
            table.IncrementAggro(second, 4);
            table.IncrementAggro(elsewhere, 50);

            table.UpdateTable(10);
            Assert.Same(second, table.GetTopThreat());

            second.Kill();
            table.UpdateTable(10);
            Assert.Same(first, table.GetTopThreat());

            Object.Destroy(first.gameObject);
            EngineHost.RunFrame();
            table.UpdateTable(10);
            Assert.Null(table.GetTopThreat());
        }

        private static Target NewTarget(int layer)
        {
            var go = new GameObject("target");
            go.layer = layer;
            go.AddComponent<Rigidbody>();
            return go.AddComponent<Target>();
        }

        [Fact]
        public void TagsAreFoundUntilTheirObjectIsDestroyed()
        {
            EngineHost.Reset();
            var hud = new GameObject("hud");
            hud.AddTag("hud");
            var first = new GameObject("enemy 1");
            first.AddTag("enemy");
            var second = new GameObject("enemy 2");
            second.AddTag("enemy");

            Assert.Same(hud, TagSystem.GameObjectForTag("hud"));
            Assert.True(first.HasTag("enemy"));
            Assert.Equal(new[] { first, second }, TagSystem.AllGameObjectsForTag("enemy"));

            Object.Destroy(first);
            hud.GetComponent<Tag>().RemoveTag("hud");
            EngineHost.RunFrame();

            Assert.Equal(new[] { second }, TagSystem.AllGameObjectsForTag("enemy"));
            Assert.Null(TagSystem.GameObjectForTag("hud"));
        }
    }
}
