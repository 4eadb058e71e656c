using Alsatix.Monocles;
using UnityEngine;

namespace Monocles.Example
{
    public static partial class Scenes
    {
        public static GameObject ResolutionItemPrefab;

        static void RegisterSettings()
        {
            ResolutionItemPrefab = EngineHost.CreatePrefab("ResolutionItem");
            var item = ResolutionItemPrefab.AddComponent<ResolutionListItem>();
            item.Label = Label(ResolutionItemPrefab, "Resolution", "");
            item.Background = ResolutionItemPrefab.AddComponent<UISprite>();
            item.SelectedColor = Color.yellow;

            Register("settings_screen", () =>
            {
                var screen = New("SettingsScreen").AddComponent<SettingsScreen>();
                var go = screen.gameObject;
                screen.InputPrefab = InputUpdaterPrefab;

                var audio = New("AudioSettings", go).AddComponent<AudioSettings>();
                audio.MasterVolume = Slider(audio, "Volume", "OnVolumeChanged");
                var controls = New("ControlSettings", go).AddComponent<ControlSettings>();
                controls.ScreenshakeSlider = Slider(controls, "Screen shake", "OnScreenshakeChanged");
                controls.VibrationSlider = Slider(controls, "Vibration", "OnVibrationChanged");

                screen.Video = New("VideoSettings", go).AddComponent<VideoSettings>();
                var list = New("Resolutions", screen.Video.gameObject).AddComponent<ResolutionList>();
                screen.Video.Resolutions = list;
                list.ListRoot = New("Grid", list.gameObject);
                list.Grid = list.ListRoot.AddComponent<UIGrid>();
                list.Center = list.ListRoot.AddComponent<UICenterOnChild>();
                list.ScrollView = list.gameObject.AddComponent<UIScrollView>();
                list.ListItemPrefab = ResolutionItemPrefab;
                var listItem = list.gameObject.AddComponent<ListFocusItem>();
                listItem.List = list;
                listItem.ScrollTime = 0.2f;
                screen.Video.FullscreenToggle = New("Fullscreen", screen.Video.gameObject).AddComponent<UIToggle>();
                var fullscreen = screen.Video.FullscreenToggle.gameObject.AddComponent<CheckboxFocusItem>();
                fullscreen.Toggle = screen.Video.FullscreenToggle;

                Focus(go, 6,
                    audio.MasterVolume.GetComponent<FocusItem>(),
                    controls.ScreenshakeSlider.GetComponent<FocusItem>(),
                    controls.VibrationSlider.GetComponent<FocusItem>(),
                    listItem,
                    fullscreen,
                    Button(go, "Apply", screen.Video, "ApplyChanges"),
                    Button(go, "Back", screen, "OnBackButton"));
            });
        }
    }
}
