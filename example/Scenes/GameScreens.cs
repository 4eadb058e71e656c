using System.Collections.Generic;
using System.Linq;
using Alsatix.Monocles;
using UnityEngine;

namespace Monocles.Example
{
    // The local game's loop screens (the loop complete dialog and a seal per loop), the game-over screen's
    // per-player stats, and the tombstone bubble each character shows over itself while it waits to be revived.
    public static partial class Scenes
    {
        static void BuildLoopScreens()
        {
            var loop = New("LoopComplete").AddComponent<LoopCompleteDialog>();
            loop.Root = New("Root", loop.gameObject);
            Label(loop.Root, "LoopComplete", "LOOP COMPLETE! The zones grow stronger.");
            Focus(loop.Root, 0, Button(loop.Root, "Close", loop, "OnClose"));
            loop.Root.SetActive(false);

            // The seals sit in a row along the collider's bounds, out of the players' way.
            var seals = New("LoopIndicators").AddComponent<LoopGameIndicators>();
            seals.transform.position = new Vector3(0f, -100f, 0f);
            seals.Collider = seals.gameObject.AddComponent<BoxCollider>();
            seals.Collider.size = new Vector3(6f, 1f, 1f);
            seals.Collider.isTrigger = true;
            seals.SealPrefab = EngineHost.CreatePrefab("Seal");
            seals.SealPrefab.AddComponent<SpriteRenderer>().sprite = LocalGameData.Blank();
        }

        // One stats section per player for the game-over screen.
        static GameOverPlayerStats[] GameOverStats(GameObject parent)
        {
            return Enumerable.Range(0, 4).Select(i =>
            {
                string p = "P" + (i + 1) + " run ";
                var stats = New("Stats " + (i + 1), parent).AddComponent<GameOverPlayerStats>();
                stats.PlayerIdx = i;
                stats.Root = New("Root", stats.gameObject);
                stats.PlayerSprite = New("Character", stats.Root).AddComponent<UI2DSprite>();
                stats.PlayerSprite.material = new Material((Shader)null);
                stats.KillsLabel = Label(stats.Root, p + "kills", "");
                stats.DeathsLabel = Label(stats.Root, p + "deaths", "");
                stats.CoinsLabel = Label(stats.Root, p + "coins", "");
                stats.Root.SetActive(false);
                return stats;
            }).ToArray();
        }

        // The character prefab's bubble over its tombstone, hidden until its player is dead.
        public static void TombstoneBubble(GameObject character, Player player)
        {
            var bubble = New("tombstone bubble", character).AddComponent<TombstoneBubble>();
            bubble.transform.localPosition = new Vector3(0f, 1f, 0f);
            bubble.Watching = player;
            bubble.Renderer = bubble.gameObject.AddComponent<SpriteRenderer>();
            bubble.Renderer.sprite = LocalGameData.Blank();
            bubble.Renderer.sharedMaterial = new Material((Shader)null);
            bubble.Renderer.enabled = false;
            bubble.Anim = bubble.gameObject.AddComponent<SpriteAnimator>();
            bubble.Anim.Renderer = bubble.Renderer;
            bubble.Anim.AnimationList = new List<SpriteAnimation> { LocalGameData.Animation("bubble", SpriteAnimationType.OneShot, (0.25f, null)) };
        }
    }
}
