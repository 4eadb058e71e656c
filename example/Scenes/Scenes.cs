using System;
using Alsatix.Monocles;
using Auditory;
using BetterTags;
using UnityEngine;

namespace Monocles.Example
{
    // What each scene name holds, built in code as Unity loads it from the scene and prefab assets:
    // the project's own components with the field values the scripts read, and blank placeholder art.
    // To add a scene: a file beside this one with a RegisterX method calling Register(name, build),
    // and its call in RegisterAll. Registering a name again replaces what it builds.
    public static partial class Scenes
    {
        // Unity's first scene (build index 0), whose object runs InitialLoadingScreen.
        public const string First = "initial_loading";

        // The prefabs the screens name, shared by the scenes.
        public static GameObject PersistentInfoPrefab, InputUpdaterPrefab, ConsolePrefab, SteamManagerPrefab, MusicPlayerPrefab, DisconnectListenerPrefab, ErrorDialogPrefab;

        public static void Register(string name, Action build)
        {
            EngineHost.RegisterScene(name, build);
        }

        public static void RegisterAll()
        {
            CreatePrefabs();
            Register(First, () => New("InitialLoadingScreen").AddComponent<InitialLoadingScreen>());
            RegisterTitle();
            RegisterSettings();
            RegisterLocalGame();
            RegisterOnline();
            RegisterTesters();
            RegisterKiosk();
        }

        static void CreatePrefabs()
        {
            PersistentInfoPrefab = EngineHost.CreatePrefab("PersistentInfo");
            PersistentInfoPrefab.AddComponent<Alsatix.Networking.NetworkedObject>();
            PersistentInfoPrefab.AddComponent<PersistentGameInfo>();

            InputUpdaterPrefab = Prefab("InputUpdater", "input_updater", true);
            InputUpdaterPrefab.AddComponent<InControl.InControlManager>();
            InputUpdaterPrefab.AddComponent<QuitListener>();

            ConsolePrefab = Prefab("Console", "console", true);
            var console = ConsolePrefab.AddComponent<CommandExecutor>();
            console.Root = New("Root", ConsolePrefab).transform;
            console.Root.gameObject.SetActive(false);
            console.InputField = ConsolePrefab.AddComponent<UIInput>();
            console.OutputList = ConsolePrefab.AddComponent<UITextList>();
            console.Curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            console.TransitionTime = 0.25f;
            console.OffscreenLocation = new Vector3(0f, 400f, 0f);

            SteamManagerPrefab = Prefab("SteamManager", "steam_manager", false);
            SteamManagerPrefab.AddComponent<Steamworks.SteamManager>();

            MusicPlayerPrefab = EngineHost.CreatePrefab("MusicPlayer");
            MusicPlayerPrefab.AddComponent<AudioSource>();
            MusicPlayerPrefab.AddComponent<MusicPlayer>().DefaultMusic = AudioClip.Create("title_music", 44100, 1, 44100, false);

            ErrorDialogPrefab = EngineHost.CreatePrefab("ErrorDialog");
            var errorDialog = ErrorDialogPrefab.AddComponent<ErrorDialog>();
            errorDialog.Details = Label(ErrorDialogPrefab, "Details", "");
            New("Close", ErrorDialogPrefab).AddComponent<UIButton>().onClick.Add(new EventDelegate(errorDialog, "OnClose"));

            DisconnectListenerPrefab = Prefab("DisconnectListener", "disconnect_listener", true);
            DisconnectListenerPrefab.AddComponent<GameDisconnectListener>().ErrorUIPrefab = ErrorDialogPrefab;
        }

        static GameObject Prefab(string name, string tag, bool keep)
        {
            var go = EngineHost.CreatePrefab(name);
            go.AddComponent<Tag>().m_tagList.Add(tag);
            if (keep)
            {
                go.AddComponent<GameObjectSettings>().DontDestroy = true;
            }
            return go;
        }

        public static GameObject New(string name, GameObject parent = null)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }

        public static UILabel Label(GameObject parent, string name, string text)
        {
            var label = New(name, parent).AddComponent<UILabel>();
            label.text = text;
            return label;
        }

        // An NGUI button calling handler on target when clicked, and its focus item for the gamepad.
        public static FocusItem Button(GameObject parent, string name, MonoBehaviour target, string handler)
        {
            var go = New(name, parent);
            go.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, handler));
            go.AddComponent<ButtonFocusHandler>();
            var item = go.AddComponent<FocusItem>();
            item.Target = go;
            return item;
        }

        // A slider of 11 steps calling handler on target when it changes, with its focus item.
        public static UISlider Slider(MonoBehaviour target, string name, string handler)
        {
            var go = New(name, target.gameObject);
            var slider = go.AddComponent<UISlider>();
            slider.numberOfSteps = 11;
            slider.onChange.Add(new EventDelegate(target, handler));
            var item = go.AddComponent<SliderFocusItem>();
            item.Slider = slider;
            item.TickDelay = 0.2f;
            return slider;
        }

        // The gamepad's focus over the items, top to bottom.
        public static FocusManager Focus(GameObject parent, int cancel, params FocusItem[] items)
        {
            var manager = New("Focus", parent).AddComponent<FocusManager>();
            manager.SwitchDelay = 0.2f;
            manager.FocusList = new FocusList { Items = new System.Collections.Generic.List<FocusItem>(items), CancelSelection = cancel };
            for (int i = 0; i < items.Length; i++)
            {
                items[i].UpItem = i > 0 ? items[i - 1] : null;
                items[i].DownItem = i < items.Length - 1 ? items[i + 1] : null;
                if (items[i] is SelectableFocusItem s)
                {
                    s.Parent = manager;
                    s.HighlightElement = New("Highlight", s.gameObject);
                    s.HighlightElement.AddComponent<UISprite>();
                }
            }
            return manager;
        }
    }
}
