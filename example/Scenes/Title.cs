using Alsatix.Monocles;

namespace Monocles.Example
{
    public static partial class Scenes
    {
        static void RegisterTitle()
        {
            Register("title_screen", () =>
            {
                var title = New("TitleScreen").AddComponent<TitleScreen>();
                LocalGameData.AddCatalogs(title.gameObject);
                title.PersistentInfoPrefab = PersistentInfoPrefab;
                title.InputUpdaterPrefab = InputUpdaterPrefab;
                title.ConsolePrefab = ConsolePrefab;
                title.SteamManagerPrefab = SteamManagerPrefab;
                title.MusicPlayerPrefab = MusicPlayerPrefab;
                title.DisconnectListener = DisconnectListenerPrefab;
                title.VersionLabel = Label(title.gameObject, "VersionLabel", "");
                AddKiosk(title);
                var go = title.gameObject;
                Focus(go, -1,
                    Button(go, "Local game", title, "StartLocalMultiplayer"),
                    Button(go, "Online", title, "HostMultiplayerPressed"),
                    Button(go, "Settings", title, "SettingsPressed"),
                    Button(go, "Quit", title, "QuitGame"));
            });
        }
    }
}
