using System.Linq;
using Alsatix.Monocles;
using BetterTags;
using Monocles.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Monocles.Tests
{
    [Collection("Mods")]
    public class LocalGameTests
    {
        public LocalGameTests()
        {
            EngineHost.Reset();
            TestEnv.UseRepoRoot();
        }

        // The way in, as two players do it: the title, controls, character select (the second pad joins and picks
        // the next character), the story, and the airship: a generated zone with both players at its start.
        internal static Player[] EnterLocalGame()
        {
            Program.Start();
            foreach (var line in new[] { "click StartLocalMultiplayer", "press Action1", "press Action1", "press2 Action1", "press2 DPadRight", "press2 Action1", "press Action1", "press Action4", "press Action4", "press Action1" })
            {
                Program.Do(line);
            }
            return Players();
        }

        // Each floor's objective completes as its enemies die (what killall does) and opens the way down; both players
        // stepping onto it arrive on the next floor (the shop floor sells an item); the last floor's way out leads to the results, a button back to the airship.
        // The dungeon is the run's one zone: with it finished the next loop starts, and the airship's way leads to the dungeon again.
        [Fact]
        public void FloorsLeadDownToResultsAndBackToAirship()
        {
            EnterLocalGame();
            EnterDungeon();
            int shops = 0;
            for (int floor = 0; floor < 4; floor++)
            {
                int layer = (int)ZoneLayer.Level_0 + floor;
                Assert.All(Players(), p => Assert.Equal(layer, p.gameObject.layer));
                foreach (var enemy in TagSystem.AllGameObjectsForTag("enemy").Where(e => e.layer == layer).ToList())
                    enemy.GetComponent<Destroyable>().CallDie();
                foreach (var door in Object.FindObjectsOfType<Door>().Where(d => d.gameObject.layer == layer).ToList())
                    Object.Destroy(door.gameObject);
                EngineHost.RunFrames(190);
                var objective = TagSystem.GameObjectForTag("objective_level_" + floor)?.GetComponent<Objective>();
                Assert.True(objective == null || objective.IsObjectiveCompleted());
                var shopItem = Object.FindObjectsOfType<ShopItem>().FirstOrDefault(i => i.gameObject.layer == layer && i.RequiresPurchase);
                if (shopItem != null)
                {
                    // The shop floor: player 1, with coins, stands at an item and buys it.
                    var buyer = Players()[0];
                    buyer.CallAddCoins(100, false);
                    buyer.transform.position = shopItem.transform.position;
                    EngineHost.RunFrames(5);
                    Assert.True(buyer.PurchaseIndicator.UIRoot.activeSelf);
                    int coins = buyer.Inventory.Coins - shopItem.Cost;
                    Program.Do("press Action1");
                    Assert.Equal(coins, buyer.Inventory.Coins);
                    Assert.True(shopItem == null);
                    shops++;
                }
                var way = Object.FindObjectsOfType<ZoneTransition>().Single(t => t.gameObject.layer == layer && (t.IsVictoryTrigger || t.ToLayer == (ZoneLayer)(layer + 1)));
                Assert.False(way.IsLocked);
                Assert.Equal(floor == 3, way.IsVictoryTrigger);
                foreach (var player in Players())
                {
                    player.transform.position = way.transform.position;
                    EngineHost.RunFrames(5);
                }
                EngineHost.RunFrames(60);
            }
            Assert.Equal(1, shops);
            Assert.Equal("level_results", SceneManager.GetActiveScene().name);
            Assert.Equal(1, PersistentGameInfo.Instance.LoopCount);
            EngineHost.RunFrames(130);
            Program.Do("press Action1");
            Assert.Equal("airship", PersistentGameInfo.Instance.GetCurrentZone());
            Assert.Equal(2, Players().Length);
            Assert.Contains(Object.FindObjectsOfType<HubTransition>(), t => t.ZoneToLoad == "base-dungeon" && !t.IsLocked);
        }

        // Player 1 walks, shoots the nearest enemy it can see, collects a coin and dies of an enemy's hit;
        // player 2 shoots the tombstone, which spends a life and brings player 1 back. Then a dash, the pause menu,
        // and the game over once both are down (player 1 has died twice), whose restart starts again from the airship.
        [Fact]
        public void PlayersMoveFireCollectCoinsAndLoseALife()
        {
            EnterLocalGame();
            EnterDungeon();
            var players = Players();
            var info = PersistentGameInfo.Instance;
            var body = players[0].transform;
            var map = TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>().GetMapForLayer(body.gameObject.layer);

            Vector3 from = body.position;
            Hold(Program.Gamepad, InControl.InputControlType.LeftStickRight, 0.3f);
            Assert.True(body.position.x > from.x + 1f);

            // The enemies' way to him starts from the tile he stands on, also right of its middle.
            var tile = new Vector3(Mathf.Floor(body.position.x), Mathf.Floor(body.position.y));
            body.position = tile + new Vector3(0.7f, 0.3f);
            EngineHost.RunFrames(2);
            System.Threading.Thread.Sleep(200);
            Assert.Equal(0f, players[0].PathingMap.GetWeight((int)tile.x, (int)tile.y));

            var ways = new[] { (new Vector3(1f, 0f), InControl.InputControlType.LeftStickRight), (new Vector3(-1f, 0f), InControl.InputControlType.LeftStickLeft),
                (new Vector3(0f, 1f), InControl.InputControlType.LeftStickUp), (new Vector3(0f, -1f), InControl.InputControlType.LeftStickDown) };
            var (way, stick) = ways.First(w => new[] { 1f, 2f }.All(d => map.GetTopmostTile((int)(body.position + w.Item1 * d).x, (int)(body.position + w.Item1 * d).y) != Mapgen.Common.TileType.Wall));
            Aim(Program.Gamepad, way);
            EngineHost.RunFrames(2);
            var bullet = Object.FindObjectOfType<Bullet>().transform;
            Vector3 shotAt = bullet.position;
            EngineHost.RunFrames(5);
            Assert.True(Vector3.Distance(shotAt, bullet.position) > 0.5f);
            Aim(Program.Gamepad, Vector3.zero);
            EngineHost.RunFrames(60);

            var coin = ScriptingUtils.SpawnLoot("base-loot_coin", body.position + way * 1.2f).GetComponent<LootPickup>();
            coin.CallSetLayerRecursively(body.gameObject.layer);
            coin.CallSetLootDestination(coin.transform.position, true);
            EngineHost.RunFrames(2);
            int coins = players[0].Inventory.Coins;
            Hold(Program.Gamepad, stick, 0.4f);
            Assert.Equal(coins + 1, players[0].Inventory.Coins);

            var hitter = TagSystem.AllGameObjectsForTag("enemy").Select(e => e.GetComponent<Enemy>()).First(e => e != null);
            players[0].GetDestroyable().TakeMeleeHit(hitter, 100, 0f);
            EngineHost.RunFrames(10);
            Assert.True(players[0].IsDead);
            Assert.True(players[0].GetComponentInChildren<TombstoneBubble>().Renderer.enabled);
            var tomb = Object.FindObjectOfType<RespawnTarget>();
            Assert.Equal(6, info.LivesRemaining);
            Aim(Scenes.Gamepad2, tomb.transform.position - players[1].transform.position);
            EngineHost.RunFrames(90);
            Aim(Scenes.Gamepad2, Vector3.zero);
            Assert.Equal(5, info.LivesRemaining);
            Assert.False(players[0].IsDead);
            Assert.Equal(players[0].GetDestroyable().GetMaxHP(), players[0].GetDestroyable().CurrentHP);

            // Dash, the pause menu, and the game over once no player is left standing.
            EngineHost.RunFrames(120);
            from = body.position;
            Program.Gamepad.SetControl(InControl.InputControlType.RightTrigger, 1f);
            EngineHost.RunFrames(2);
            Program.Gamepad.SetControl(InControl.InputControlType.RightTrigger, 0f);
            var dashing = players[0].CurrentState;
            EngineHost.RunFrames(10);
            Assert.Equal(ActorState.Dashing, dashing);
            Assert.Equal(ActorState.Idle, players[0].CurrentState);
            Program.Do("press Start");
            var pause = TagSystem.GameObjectForTag("pause_menu").GetComponent<PauseMenu>();
            Assert.True(pause.IsVisible());
            Assert.Equal(0f, Time.timeScale);
            Program.Do("click OnResume");
            Assert.False(pause.IsVisible());
            Assert.Equal(1f, Time.timeScale);
            foreach (var player in players)
            {
                player.GetDestroyable().TakeMeleeHit(hitter, 100, 0f);
                EngineHost.RunFrames(10);
            }
            var over = TagSystem.GameObjectForTag("game_over_ui").GetComponent<GameOverScreen>();
            Assert.True(over.MultiPlayerRoot.activeSelf && over.RestartButton.gameObject.activeSelf);
            Assert.Equal("2", over.PlayerStats[0].DeathsLabel.text);
            Program.Do("click OnRestart");
            Assert.Equal("airship", info.GetCurrentZone());
            Assert.Equal(6, info.LivesRemaining);
            Assert.Equal(2, Players().Count(p => !p.IsDead));
        }

        // The right stick pointed along dir (zero: released), which aims and fires the gun; with walk, the left stick, which walks.
        internal static void Aim(InControl.InputDevice pad, Vector3 dir, bool walk = false)
        {
            dir = dir.normalized;
            pad.SetControl(walk ? InControl.InputControlType.LeftStickRight : InControl.InputControlType.RightStickRight, Mathf.Max(dir.x, 0f));
            pad.SetControl(walk ? InControl.InputControlType.LeftStickLeft : InControl.InputControlType.RightStickLeft, Mathf.Max(-dir.x, 0f));
            pad.SetControl(walk ? InControl.InputControlType.LeftStickUp : InControl.InputControlType.RightStickUp, Mathf.Max(dir.y, 0f));
            pad.SetControl(walk ? InControl.InputControlType.LeftStickDown : InControl.InputControlType.RightStickDown, Mathf.Max(-dir.y, 0f));
        }

        static void Hold(InControl.InputDevice pad, InControl.InputControlType control, float seconds)
        {
            pad.SetControl(control, 1f);
            EngineHost.RunFrames((int)(seconds * 60));
            pad.SetControl(control, 0f);
            EngineHost.RunFrames(2);
        }

        // Both players walk onto the airship's way to the dungeon, which loads its first floor.
        internal static void EnterDungeon()
        {
            var at = Object.FindObjectsOfType<HubTransition>().First(t => t.ZoneToLoad == "base-dungeon").transform.position;
            Walk(() => at, () => PersistentGameInfo.Instance.GetCurrentZone() != "airship");
            EngineHost.RunFrames(60);
        }

        // The way in typed as a player types it, then the walk of both players onto the airship's way to the dungeon.
        const string WayIn = "click StartLocalMultiplayer\npress Action1\npress Action1\npress2 Action1\npress2 DPadRight\npress2 Action1\npress Action1\n"
            + "press Action4\npress Action4\npress Action1\nhold LeftStickLeft 1.6\nhold LeftStickUp 1.6\nhold2 LeftStickLeft 1.8\nhold2 LeftStickUp 1.6\n";

        // The example run in a process of its own, less the world's lines (which vary with the zone).
        static string Play(string lines)
        {
            string shown = System.Text.RegularExpressions.Regex.Replace(TestEnv.RunExample(lines), @"^(P\d: floor|(enemy|loot|prop|bullet) \d+ |enemy \w+: |(treasure chest|\w+) \d+: |beam of |boss health|way down|victory way|animations played|particles emitted).*\n", "", System.Text.RegularExpressions.RegexOptions.Multiline);
            return shown.Substring(shown.IndexOf("Creating system for zone: base-dungeon"));
        }

        [Fact]
        public void ConsoleCommandsActOnRunningGame()
        {
            string shown = Play(WayIn + "addcoins 50\naddlives 2\naddlives two\nsetloop 1\nwarp 2\nwarp 9\nkillall\nspawn_all_guns\nspawn_all_items\n"
                + "unlock_all_relics\nreset_relics\nkillplayer 0\ntoggle_hud\nnet_info\ndebug_pathing yes\ndebug_draw true\nquit\n");

            Assert.Matches(@"\nObjective: \[(ffb71c\]OBJECTIVE|0bc97f\]OBJECTIVE COMPLETE):\[-\]\n\w", shown);
            // Each command's echo with its answers, and each screen value it changes on its own: the enemies may kill player 2 in between.
            Assert.Contains("P1 coins: 50\n", shown);
            Assert.Contains("console: > addcoins 50\nconsole: Adding 50 coins to character monobot(Clone)\n", shown);
            Assert.Contains("Lives: 8\n", shown);
            Assert.Contains("console: > addlives 2\nconsole: Adding 2 lives to pool\n", shown);
            Assert.Contains("console: > addlives two\nconsole: Error excuting console command\n", shown);
            Assert.Contains("console: > setloop 1\nconsole: Setting loop to 1, good luck.\n", shown);
            Assert.Contains("console: > warp 2\nconsole: Warping to depth 2\n", shown);
            Assert.Contains("console: > warp 9\nconsole: Error excuting console command\n", shown);
            Assert.Contains("PickupName: KEYGUN\n", shown);
            Assert.Contains("console: > spawn_all_guns\n", shown);
            Assert.Contains("PickupName: EXTRA LIFE\n", shown);
            Assert.Contains("console: > spawn_all_items\n", shown);
            Assert.Contains("console: > unlock_all_relics\nconsole: unlocking all relics...\n", shown);
            Assert.Contains("console: > reset_relics\nconsole: Resetting relic collection...\n", shown);
            Assert.Contains("P1 respawn: DECEASED\n", shown);
            Assert.Contains("console: > killplayer 0\nconsole: You killed character monobot(Clone), you monster.\n", shown);
            Assert.Contains("console: > debug_pathing yes\nconsole: Error: must pass true or false as a value\nconsole: Error excuting console command\n", shown);
            Assert.Matches("console: > debug_draw true\n(?!console: Error)", shown);
            Assert.DoesNotContain("Exception", shown);
        }

        internal static Player[] Players() => Object.FindObjectsOfType<Player>().OrderBy(p => p.GetPlayerNumber()).ToArray();

        // Both players steer their sticks towards target until a condition holds (at most 10 s).
        static void Walk(System.Func<Vector3> target, System.Func<bool> until)
        {
            var pads = new[] { Program.Gamepad, Scenes.Gamepad2 };
            for (int frame = 0; frame < 600 && !until(); frame++)
            {
                foreach (var player in Players())
                {
                    Vector3 to = target() - player.transform.position;
                    var dir = to.magnitude < 0.2f ? Vector3.zero : to.normalized;
                    Aim(pads[player.GetPlayerNumber()], dir, true);
                }
                EngineHost.RunFrame();
            }
            foreach (var pad in pads)
            {
                Aim(pad, Vector3.zero, true);
            }
            EngineHost.RunFrames(30);
        }

        // A relic's progress toward its next level runs from what its level cost to what the next one costs (full at the last).
        [Fact]
        public void RelicShowsItsProgressTowardItsNextLevel()
        {
            var boots = new Relic { Levels = 3, LevelCosts = new System.Collections.Generic.List<int> { 0, 100, 250 } };
            float Progress(int spent) => new RelicInstance { CoinsSpent = spent, Relic = boots }.GetLevelProgress();
            Assert.Equal(new[] { 0f, 0.5f, 0f, 0.5f, 1f }, new[] { 0, 50, 100, 175, 250 }.Select(Progress));
        }

        // At the map table, a slot showing no relic turned back to the end of the list passes over the last relic, worn in another
        // slot, to the one before it, and the player wears that one in this slot.
        [Fact]
        public void RelicSlotTurnedBackFromNonePassesOverARelicWornElsewhere()
        {
            var info = new GameObject("persistent info").AddComponent<PersistentGameInfo>();
            info.CallAddUser(string.Empty, 0);
            RelicInstance Owned(string name) => new RelicInstance { RelicName = name, Relic = new Relic { Name = name } };
            var owned = new System.Collections.Generic.List<RelicInstance> { Owned("base-swift_boots"), Owned("base-poison_rounds") };
            var ui = new GameObject("relic switching").AddComponent<RelicSwitchingUI>();
            ui.Player = new GameObject("player").AddComponent<Player>();
            ui.Player.ActiveRelics = new System.Collections.Generic.List<RelicInstance> { owned[1], null, null };
            var slot = new GameObject("slot 1").AddComponent<RelicSlotSwitcher>();
            slot.Parent = ui;
            slot.Slot = 1;
            slot.RelicSprite = slot.gameObject.AddComponent<UI2DSprite>();
            slot.SetRelicList(owned);
            slot.UpdateWithRelic(null);

            slot.IncrementRelicSelection(-1);
            Assert.Equal("base-swift_boots", info.Players[0].EquippedRelics[1]?.RelicName);
        }

        [Fact]
        public void TitleLeadsThroughCharacterSelectIntoZoneWithBothPlayersAndHUD()
        {
            var players = EnterLocalGame();

            Assert.Equal("local_multiplayer", SceneManager.GetActiveScene().name);
            var zone = TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>().Zone;
            var start = zone.Floors[0].StartingPosition;
            Assert.Equal(2, players.Length);
            Assert.Equal(new[] { "monobot", "monoclops" }, PersistentGameInfo.Instance.Players.Select(p => p.PrefabToUse));
            Assert.All(players, p => Assert.True(Vector3.Distance(p.transform.position, new Vector3(start.X, start.Y, 0)) < 1.5f));
            Assert.All(players, p => Assert.Equal((int)ZoneLayer.Level_0, p.gameObject.layer));
            var hud = TagSystem.GameObjectForTag("hud").GetComponent<InGameHUD>();
            Assert.Equal("6", hud.LivesRemainingLabel.text);
            Assert.Same(players[1], hud.PlayerHUDs[1].Player);

            // Player 1 steps onto the map table and equips its unlocked relic in the relic dialog; both close it.
            PlayerRelicCollection.ClearAllRelics();
            PlayerRelicCollection.Instance.AddRelic("base-swift_boots");
            var table = Object.FindObjectOfType<RelicUITrigger>().transform.position;
            Walk(() => table, () => players[0].CurrentInteractionZone != null);
            Program.Do("press Action1");
            var relicUI = Object.FindObjectOfType<LocalMultiplayerRelicUI>();
            Assert.True(relicUI.Visible && players[1].Paused);
            Program.Do("press DPadUp");
            Program.Do("press Action1");
            Program.Do("press2 Action1");
            Assert.False(relicUI.Visible || players[1].Paused);
            Assert.Equal("base-swift_boots", PersistentGameInfo.Instance.Players[0].EquippedRelics[0].RelicName);

            EnterDungeon();
            hud = TagSystem.GameObjectForTag("hud").GetComponent<InGameHUD>();
            Assert.Matches(@"^\[(ffb71c\]OBJECTIVE|0bc97f\]OBJECTIVE COMPLETE):\[-\]\n\w", hud.ObjectiveLabel.text);
            Assert.Equal(2, Players().Count(p => p.gameObject.layer == (int)ZoneLayer.Level_0));
            Assert.True(Players()[0].IsRelicEquipped("base-swift_boots"));
        }
    }
}
