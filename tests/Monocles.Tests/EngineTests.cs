using System.Collections.Generic;
using System.Linq;
using Alsatix.Monocles;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    public class EngineTests
    {
        class Holder : MonoBehaviour
        {
            public int Value;
            public GameObject Child;
            public Holder Self;
            public List<int> Items = new List<int>();
            public int Awakes;
            void Awake() { Awakes++; }
        }

        class Tracker : MonoBehaviour
        {
            public static List<string> Log = new List<string>();
            void OnDisable() { Log.Add("disable " + name); }
            void OnDestroy() { Log.Add("destroy " + name); }
        }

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

        [Fact]
        public void InstantiateCopiesFieldsAndChildrenAndRemapsReferences()
        {
            EngineHost.Reset();
            var prefab = EngineHost.CreatePrefab("thing");
            var child = new GameObject("child");
            child.transform.SetParent(prefab.transform);
            var holder = prefab.AddComponent<Holder>();
            holder.Value = 7;
            holder.Child = child;
            holder.Self = holder;
            holder.Items.Add(1);

            var copy = Object.Instantiate(prefab).GetComponent<Holder>();
            EngineHost.RunFrame();

            Assert.Equal(7, copy.Value);
            Assert.Same(copy, copy.Self);
            Assert.Same(copy.transform.GetChild(0).gameObject, copy.Child);
            Assert.Equal("child", copy.Child.name);
            Assert.NotSame(holder.Items, copy.Items);
            Assert.Equal(new[] { 1 }, copy.Items);
            Assert.Equal(1, copy.Awakes);
            Assert.Equal(0, holder.Awakes);
        }

        [Fact]
        public void DestroyRunsOnDisableAndOnDestroyOnChildrenAtEndOfFrame()
        {
            EngineHost.Reset();
            Tracker.Log.Clear();
            var parent = new GameObject("parent");
            parent.AddComponent<Tracker>();
            var child = new GameObject("child");
            child.transform.SetParent(parent.transform);
            child.AddComponent<Tracker>();

            Object.Destroy(parent);
            Assert.True(parent != null);
            Assert.Empty(Tracker.Log);
            EngineHost.RunFrame();

            Assert.True(parent == null);
            Assert.True(child == null);
            Assert.Equal(new[] { "destroy child", "destroy parent", "disable child", "disable parent" }, Tracker.Log.OrderBy(l => l));
        }
    }
}
