using BetterTags;
using UnityEngine;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class GameStateTests
    {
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
