using System.Linq;
using Alsatix.Monocles;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    public class EngineTests
    {
        [Fact]
        public void BossExplosionSpawnsExplosionsThenDestroysItself()
        {
            EngineHost.Reset();
            var boom = EngineHost.CreatePrefab("Boom");
            var boss = new GameObject("boss") { layer = 11 }.AddComponent<BossExplosion>();
            boss.transform.position = new Vector3(5, 5, 0);
            boss.SmallExplosionPrefab = boss.LargeExplosionPrefab = boom;
            boss.DelayBetweenExplosions = 0.5f;
            boss.TotalExplosionTime = 1.9f;
            boss.ExplosionRadius = 1f;

            EngineHost.RunFrames(8, 0.25f);
            var spawned = Object.FindObjectsOfType<GameObject>().Where(g => g.name == "Boom(Clone)").ToArray();
            Assert.Equal(4, spawned.Length);
            Assert.All(spawned, g => Assert.Equal(11, g.layer));
            Assert.All(spawned, g => Assert.True(Vector3.Distance(g.transform.position, boss.transform.position) <= 1f));
            Assert.True(boss != null);

            EngineHost.RunFrame(0.25f);
            Assert.True(boss == null);
        }
    }
}
