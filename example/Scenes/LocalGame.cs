using System.Collections.Generic;
using System.Linq;
using Alsatix.Monocles;
using InControl;
using UnityEngine;

namespace Monocles.Example
{
    // The scenes of the local game: controls, character_select, story_intro and local_multiplayer (the generated zone
    // with its HUD, pause menu and game-over screen). The engine data they name is in LocalGameData.
    public static partial class Scenes
    {
        // A second gamepad, for a second local player ("press2 <Control>").
        public static readonly InputDevice Gamepad2 = new InputDevice("Gamepad 2");

        // What the local game's players do beyond "press": "press2 <Control>" presses a control of the second gamepad
        // for a frame; "hold[2] <Control>[=value] <seconds>" holds a control (a stick direction at value, 1 by default) of
        // the first (second) gamepad for that long, e.g. "hold LeftStickLeft 0.5" walks left, "hold2 RightStickUp 1" fires
        // up, "hold RightTrigger 0.1" dashes. False when the line is none of these.
        public static bool PlayerInput(string verb, string rest)
        {
            if (verb != "press2" && verb != "hold" && verb != "hold2")
            {
                return false;
            }
            var device = verb.EndsWith("2") ? Gamepad2 : Program.Gamepad;
            string[] args = rest.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            string[] control = args[0].Split('=');
            float value = 1f, seconds = 1f / 60f;
            if (!System.Enum.TryParse(control[0], true, out InputControlType type)
                || (control.Length > 1 && !float.TryParse(control[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                || (verb != "press2" && (args.Length < 2 || !float.TryParse(args[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))))
            {
                System.Console.WriteLine("usage: press2 <Control> | hold[2] <Control>[=value] <seconds>");
                return true;
            }
            device.SetControl(type, value);
            Program.Frames(System.Math.Max(1, (int)(seconds * 60f)));
            device.SetControl(type, 0f);
            return true;
        }

        static void RegisterLocalGame()
        {
            LocalGameData.Reset();
            if (!InputManager.Devices.Contains(Gamepad2))
            {
                InputManager.AttachDevice(Gamepad2);
            }
            Register("controls", () =>
            {
                var root = New("ControlsScreen");
                Networked(root, 1);
                LocalGameData.AddCatalogs(root);
                var screen = root.AddComponent<ControlsScreen>();
                screen.RequiredDelay = 0.5f;
                screen.AutomaticTransition = 30f;
                screen.ContinueIndicator = Label(root, "ContinueIndicator", "Press a button to continue").transform;
            });
            Register("character_select", () =>
            {
                var root = New("CharacterSelectScreen");
                Networked(root, 2);
                LocalGameData.AddCatalogs(root);
                var screen = root.AddComponent<CharacterSelectScreen>();
                screen.PrefabNames = LocalGameData.Characters.ToList();
                screen.PlayerColors = new List<Color> { Color.red, Color.blue, Color.green, Color.yellow };
                screen.IncontrolPrefab = InputUpdaterPrefab;
                screen.PersistentInfoPrefab = PersistentInfoPrefab;
                screen.Regions = new List<CharacterSelectRegion>();
                for (int i = 0; i < 4; i++)
                {
                    var region = New("Player " + (i + 1), root).AddComponent<CharacterSelectRegion>();
                    region.JoinPrompt = Label(region.gameObject, "Player " + (i + 1) + " join", "Press a button to join").gameObject;
                    region.ReadyIndicator = Label(region.gameObject, "Player " + (i + 1) + " ready", "Ready").gameObject;
                    region.ReadyIndicator.SetActive(false);
                    region.Characters = LocalGameData.Characters.Select(c => Label(region.gameObject, "Player " + (i + 1) + " character", c).gameObject).ToList();
                    screen.Regions.Add(region);
                }
            });
            Register("story_intro", () =>
            {
                var intro = New("StoryIntro").AddComponent<StoryIntroEvents>();
                Networked(intro.gameObject, 3);
                LocalGameData.AddCatalogs(intro.gameObject);
                intro.MusicPlayerPrefab = MusicPlayerPrefab;
                intro.AirshipMusic = AudioClip.Create("airship_music", 44100, 1, 44100, false);
                intro.TownMusic = AudioClip.Create("town_music", 44100, 1, 44100, false);
                Label(intro.gameObject, "Story", "Once upon a time, an airship...");
                Button(intro.gameObject, "Skip", intro, "CallSkip");
            });
            Register("local_multiplayer", BuildLocalGame);
            Register("level_results", () =>
            {
                var screen = New("LevelResults").AddComponent<LevelResultsScreen>();
                LocalGameData.AddCatalogs(screen.gameObject);
                screen.ContinueDelay = 2f;
                screen.ContinueNotifier = Label(screen.gameObject, "Continue", "Press a button to continue").gameObject;
                screen.PlayerInfo = new List<PlayerResultsSection>();
                for (int i = 0; i < 4; i++)
                {
                    string p = "P" + (i + 1) + " ";
                    var section = New("Results " + (i + 1), screen.gameObject).AddComponent<PlayerResultsSection>();
                    section.StatsSectionTransform = New("Stats", section.gameObject).transform;
                    section.BackgroundSprites = new List<UISprite>();
                    section.StatIcons = new List<UISprite>();
                    section.CharacterSprite = New("Character", section.gameObject).AddComponent<UISprite>();
                    section.Characters = LocalGameData.Characters.Select(c => new CharacterMappings { key = c, spriteName = c }).ToList();
                    section.KillsLabel = Label(section.StatsSectionTransform.gameObject, p + "kills", "");
                    section.DeathsLabel = Label(section.StatsSectionTransform.gameObject, p + "deaths", "");
                    section.CoinsLabel = Label(section.StatsSectionTransform.gameObject, p + "coins", "");
                    section.LandingSFX = "base-ui-select";
                    screen.PlayerInfo.Add(section);
                }
            });
        }

        static void BuildLocalGame()
        {
            var root = New("LocalGame");
            LocalGameData.AddCatalogs(root);
            var game = root.AddComponent<MapTest>();
            game.ZonePrefab = LocalGameData.ZonePrefab;
            game.ConsolePrefab = ConsolePrefab;
            game.IncontrolPrefab = InputUpdaterPrefab;
            game.MusicPrefab = MusicPlayerPrefab;
            game.PersistentInfoPrefab = PersistentInfoPrefab;
            root.AddComponent<DeviceListener>().CharacterPrefabNames = LocalGameData.Characters.ToList();

            var camera = New("Camera");
            camera.tag = "MainCamera";
            LocalGameData.Tag(camera, "camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraShake>();
            var follow = camera.AddComponent<MultiplayerCamera>();
            follow.Players = new List<Actor>();
            follow.FOVRange = new Vector2(5f, 12f);
            follow.BossFOVRange = new Vector2(8f, 14f);
            follow.LookDamping = 0.1f;

            var iris = New("Iris");
            LocalGameData.Tag(iris, "iris");
            var irisEffect = iris.AddComponent<CameraIrisEffect>();
            irisEffect.Filter = iris.AddComponent<MeshFilter>();
            irisEffect.Renderer = iris.AddComponent<MeshRenderer>();
            irisEffect.Renderer.sharedMaterial = new Material((Shader)null);
            irisEffect.NumSlices = 8;
            irisEffect.IrisIn = irisEffect.IrisOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f));
            irisEffect.ScreenBounds = new Bounds(Vector3.zero, new Vector3(20f, 12f, 1f));

            var loading = New("LoadingScreen");
            LocalGameData.Tag(loading, "loading_screen");
            var loadingScreen = loading.AddComponent<LoadingScreen>();
            loadingScreen.Root = Label(loading, "Loading", "Loading...").gameObject;

            BuildDirectionIndicators();
            for (int i = 0; i < 4; i++)
            {
                var djm = New("DJM viewer " + i);
                LocalGameData.Tag(djm, "djm_player_" + i);
                djm.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                djm.AddComponent<DJMViewer>();
            }

            var netInfo = New("NetworkDebugInfo");
            LocalGameData.Tag(netInfo, "network_debug_info");
            var netText = netInfo.AddComponent<UnityEngine.UI.Text>();
            netText.enabled = false;
            netInfo.AddComponent<NetworkStatDebug>().TextBox = netText;

            BuildHUD();
            BuildMenus();
            BuildLoopScreens();
        }

        static void BuildDirectionIndicators()
        {
            var indicators = New("DirectionIndicators");
            LocalGameData.Tag(indicators, "direction_indicators");
            var indicator = EngineHost.CreatePrefab("Direction Indicator").AddComponent<DirectionIndicator>();
            indicator.IndicatorIcon = New("Icon", indicator.gameObject);
            indicator.SpecificIndicator = indicator.IndicatorIcon.AddComponent<SpriteRenderer>();
            indicator.Renderers = new Renderer[] { indicator.SpecificIndicator };
            indicators.AddComponent<DirectionIndicatorManager>().IndicatorPrefab = indicator.gameObject;
        }

        static void BuildHUD()
        {
            var go = New("HUD");
            LocalGameData.Tag(go, "hud");
            var hud = go.AddComponent<InGameHUD>();
            hud.ActiveLayer = -1;
            hud.UICamera = go.AddComponent<Camera>();
            hud.LivesRemainingLabel = Label(go, "Lives", "");
            hud.ObjectiveLabel = Label(go, "Objective", "");
            hud.ObjectiveLabelScale = New("ObjectiveFlash", go).AddComponent<UILabel>();
            hud.ObjectiveFlashTime = 0.5f;
            hud.PeriodicObjectiveFlashTime = 10f;
            hud.ObjectiveFlashAlpha = hud.ObjectiveFlashScale = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
            var death = New("SinglePlayerDeath", go).AddComponent<SinglePlayerDeathDialog>();
            death.Root = New("Root", death.gameObject);
            death.LivesLabel = Label(death.Root, "DeathLives", "");
            death.Root.SetActive(false);
            hud.SPDeathDialog = death;
            hud.PlayerHUDs = new List<PlayerHUD>();
            var atlas = go.AddComponent<UIAtlas>();
            foreach (var entry in LocalGameData.GunCatalog.Entries)
            {
                atlas.spriteList.Add(new UISpriteData { name = entry.Prefab.GetComponent<Gun>().SelectedSprite, width = 16, height = 8 });
            }
            for (int i = 0; i < 4; i++)
            {
                string p = "P" + (i + 1) + " ";
                var ph = New("PlayerHUD " + (i + 1), go).AddComponent<PlayerHUD>();
                ph.MainRoot = New("Main", ph.gameObject);
                ph.PressStartRoot = Label(ph.gameObject, p + "press start", "Press start").gameObject;
                ph.PlayerHeadIcon = New("Head", ph.MainRoot).AddComponent<UI2DSprite>();
                ph.PlayerHeadIcon.material = new Material((Shader)null);
                ph.HeadSpriteInfo = LocalGameData.Characters.Select(c => new PlayerHUD.PlayerHeadInfo { name = c, sprite = LocalGameData.Blank(), Colors = Enumerable.Range(0, 4).Select(_ => new Texture2D(1, 1)).ToArray() }).ToList();
                ph.HueCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
                ph.CoinLabel = Label(ph.MainRoot, p + "coins", "");
                ph.ComboLevelLabel = Label(ph.MainRoot, p + "combo", "");
                ph.RespawnLabel = Label(ph.MainRoot, p + "respawn", "");
                ph.PlayerNameLabel = Label(ph.MainRoot, p + "name", "");
                ph.ComboBarSprite = New("ComboBar", ph.MainRoot).AddComponent<UISprite>();
                ph.DashBarSprite = New("DashBar", ph.MainRoot).AddComponent<UISprite>();
                ph.HealthBarSprite = New("HealthBar", ph.MainRoot).AddComponent<UISprite>();
                ph.GunSprite01 = New("Gun1", ph.MainRoot).AddComponent<UISprite>();
                ph.GunSprite02 = New("Gun2", ph.MainRoot).AddComponent<UISprite>();
                ph.GunSprite01.atlas = ph.GunSprite02.atlas = atlas;
                ph.Relics = Enumerable.Range(0, 3).Select(r => New("Relic" + r, ph.MainRoot).AddComponent<UI2DSprite>()).ToArray();
                ph.OverheatIndicators = Enumerable.Range(0, 2).Select(g => Overheat(ph.MainRoot, p + "heat " + (g + 1), g)).ToArray();
                hud.PlayerHUDs.Add(ph);
            }
        }

        // A gun's heat bar, with the icon shown while it overheats.
        static OverheatUI Overheat(GameObject parent, string name, int gun)
        {
            var ui = New(name, parent).AddComponent<OverheatUI>();
            ui.GunIndex = gun;
            ui.Backing = ui.gameObject.AddComponent<UISprite>();
            ui.ProgressBar = New("Bar", ui.gameObject).AddComponent<UISprite>();
            ui.OverheatIcon = New("Icon", ui.gameObject).AddComponent<UISprite>();
            ui.Backing.enabled = ui.ProgressBar.enabled = ui.OverheatIcon.enabled = false;
            return ui;
        }

        static void BuildMenus()
        {
            var pause = New("PauseMenu");
            LocalGameData.Tag(pause, "pause_menu");
            var menu = pause.AddComponent<PauseMenu>();
            menu.Root = New("Root", pause);
            menu.FocusMgr = Focus(menu.Root, 0, Button(menu.Root, "Resume", menu, "OnResume"), Button(menu.Root, "Quit to title", menu, "OnQuit"));
            menu.FocusMgr.IgnoreTimeScale = true;
            menu.Root.SetActive(false);

            var over = New("GameOver");
            Networked(over, 5);
            LocalGameData.Tag(over, "game_over_ui");
            var screen = over.AddComponent<GameOverScreen>();
            screen.MultiPlayerRoot = New("Root", over);
            Label(screen.MultiPlayerRoot, "GameOverTitle", "GAME OVER");
            var restart = Button(screen.MultiPlayerRoot, "Restart", screen, "OnRestart");
            screen.RestartButton = restart.GetComponent<UIButton>();
            Focus(screen.MultiPlayerRoot, -1, restart, Button(screen.MultiPlayerRoot, "Main menu", screen, "OnMainMenu"));
            screen.WaitingLabel = Label(screen.MultiPlayerRoot, "Waiting", "Waiting for the host");
            screen.PlayerStats = GameOverStats(screen.MultiPlayerRoot);
            screen.MultiPlayerRoot.SetActive(false);

            var intro = New("LevelIntro");
            LocalGameData.Tag(intro, "level_intro");
            var dialog = intro.AddComponent<LevelIntroDialog>();
            dialog.Root = New("Root", intro);
            dialog.Panel = dialog.Root.AddComponent<UIPanel>();
            dialog.TitleLabel = Label(dialog.Root, "FloorTitle", "");
            dialog.ObjectiveLabel = Label(dialog.Root, "FloorObjective", "");
            dialog.LivesLabel = Label(dialog.Root, "FloorLives", "");
            dialog.FadeRange = new Vector2(0f, 1f);
            dialog.FadeTime = 0.25f;
            dialog.ShowTime = 1f;
            dialog.FadeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            dialog.ShownForFloor = new List<bool> { false, false, false, false, false };
            dialog.Root.SetActive(false);

            var relics = New("RelicsLocalMP");
            LocalGameData.Tag(relics, "relics_local_mp");
            relics.AddComponent<LocalMultiplayerRelicUI>().RelicUIs = Enumerable.Range(1, 4).Select(i => LocalGameData.RelicSwitching(relics, "P" + i + " relics")).ToList();

            var bossBar = New("BossHealthBar");
            LocalGameData.Tag(bossBar, "boss_health_bar");
            var bar = bossBar.AddComponent<BossHealthBar>();
            bar.Root = New("Root", bossBar);
            bar.Bar = New("Bar", bar.Root).AddComponent<UISprite>();
            bar.Range = new Vector2(0f, 1f);
            bar.Root.SetActive(false);
        }
    }
}
