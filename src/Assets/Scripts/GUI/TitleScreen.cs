/*
 * Sets up the title screen and the objects that persist across scenes, then routes menu buttons to
 * other scenes. Awake clears the level-load flag and makes sure the steam manager exists. Start
 * sets up crash reporting with the version, loads mods once, and resets persistent game info and
 * stats. It then creates any missing tagged singletons, leaves an active network session and sends
 * a system-info analytics event. Each Initialize method looks up its object by tag and
 * instantiates the prefab only when none exists, so returning to the title does not duplicate
 * them.
 */
using System.Collections.Generic;

namespace Alsatix.Monocles
{
    using Auditory;
    using InControl;
    using Alsatix.Networking;
    using UnityEngine;
    using UnityEngine.Analytics;
    using UnityEngine.CrashLog;
    using UnityEngine.SceneManagement;

    public class TitleScreen : MonoBehaviour
    {
        public GameObject PersistentInfoPrefab;

        public GameObject InputUpdaterPrefab;

        public GameObject ConsolePrefab;

        public GameObject SteamManagerPrefab;

        public GameObject MusicPlayerPrefab;

        public GameObject DisconnectListener;

        public UILabel VersionLabel;

        /// <summary>
        /// Turns on the idle timer in Update that switches to the attract mode scene after
        /// AttractModeTime seconds.
        /// </summary>
        public bool UseAttractMode;

        public float AttractModeTime;

        /// <summary>
        /// Seconds spent on the title screen; reset in Start and counted only while attract mode is
        /// on.
        /// </summary>
        float _sinceStart;

        void Awake()
        {
            NetworkManager.InLevelLoad = false;

            InitializeSteam();
        }

        void Start()
        {
            var version = VersionInfo.GeneratedVersion;
            CrashReporting.Init("YOUR_CRASHLOG_PROJECT_ID", version, string.Empty);

            Cursor.visible = true;

            // this is here because we start on the title screen
            if (!ModLoader.AreModsLoaded)
            {
                // Mods are loaded once per run; later visits to the title see AreModsLoaded and
                // skip this.
                ModLoader.LoadAllMods();
            }

            // Clears game info and stats left from a previous game before a new one starts.
            PersistentGameInfo.ResetAll();
            GameStats.ResetStats();

            InitializeInput();
            InitializeConsole();
            InitializeMusic();
            InitializeDisconnectListener();

            // Ends any networked session that is still active on returning here.
            DetachNetworkGame();

            _sinceStart = 0f;
            VersionLabel.text = version;

            // Hardware details sent together as one custom analytics event.
            var props = new Dictionary<string, object>
            {
                { "gpu_device_name", SystemInfo.graphicsDeviceName },
                { "cpu_type", SystemInfo.processorType },
                { "operating_system", SystemInfo.operatingSystem },
                { "ram_amount", SystemInfo.systemMemorySize },
            };

            Analytics.CustomEvent("system_info", props);
        }

        void DetachNetworkGame()
        {
            if (NetworkManager.IsNetworkedGame)
            {
                NetworkManager.Instance.LeaveActiveSession();
            }
        }

        void InitializeDisconnectListener()
        {
            var target = BetterTags.TagSystem.GameObjectForTag("disconnect_listener");
            if (target == null)
            {
                Instantiate(DisconnectListener);
            }
        }

        void InitializeMusic()
        {
            var target = BetterTags.TagSystem.GameObjectForTag("music_player");
            if (target == null)
            {
                target = Instantiate(MusicPlayerPrefab);
            }

            MusicPlayer p = target.GetComponent<MusicPlayer>();
            // The music player is reset to its default even when it already existed.
            p.ResetToDefault();
        }

        void Update()
        {
            if (UseAttractMode)
            {
                _sinceStart += Time.deltaTime;
                if (_sinceStart >= AttractModeTime)
                {
                    SceneManager.LoadScene("attract_mode");
                }
            }
        }

        void InitializeSteam()
        {
            var target = BetterTags.TagSystem.GameObjectForTag("steam_manager");
            if (target == null)
            {
                Instantiate(SteamManagerPrefab);
            }
        }

        void InitializeInput()
        {
            var target = BetterTags.TagSystem.GameObjectForTag("input_updater");
            if (target == null)
            {
                Instantiate(InputUpdaterPrefab);
            }
        }

        void InitializeConsole()
        {
            var target = BetterTags.TagSystem.GameObjectForTag("console");
            if (target == null)
            {
                Instantiate(ConsolePrefab);
            }
        }

        /// <summary>
        /// Returns the existing PersistentGameInfo singleton, or instantiates its prefab when there
        /// is none.
        /// </summary>
        PersistentGameInfo CreateGameInfo()
        {
            var p = PersistentGameInfo.Instance;
            if (p == null)
            {
                var g = Instantiate(PersistentInfoPrefab);
                p = g.GetComponent<PersistentGameInfo>();
            }
            return p;
        }

        public void QuitGame()
        {
            Application.Quit();
        }

        public void HostMultiplayerPressed()
        {
           NetworkManager.LoadLevel("lobby_screen");
        }

        public void SettingsPressed()
        {
            NetworkManager.LoadLevel("settings_screen");
        }

        public void StartLocalMultiplayer()
        {
            var info = CreateGameInfo();
            // The game type is set before loading, because later scenes such as the story intro
            // and the relic UI read it from PersistentGameInfo.Instance.
            info.CallSetGameType(GameType.LocalMP);
            NetworkManager.LoadLevel("controls");
        }
    }
}
