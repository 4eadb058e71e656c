/*
 * Drives the story intro scene. It makes sure a music player exists and exposes public hooks that
 * play or stop its music. It leaves the intro for the game level that matches the game type,
 * either on an Action1 press or when the intro finishes. In networked games the level load is sent
 * as an RPC to the server; otherwise it runs locally.
 */
using Auditory;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
    using UnityEngine;

    public class StoryIntroEvents : NetworkedComponent
    {
        public AudioClip AirshipMusic;

        public GameObject MusicPlayerPrefab;

        public AudioClip TownMusic;

        bool _transitioning;

        MusicPlayer _music;

        void Start()
        {
            // Reuses a music player already in the scene and creates one from the prefab only if
            // none is found.
            _music = FindObjectOfType<MusicPlayer>();

            if (_music == null)
            {
                var musicObj = Instantiate(MusicPlayerPrefab);
                _music = musicObj.GetComponent<MusicPlayer>();
            }
        }

        void Update()
        {
            InControl.InputDevice device = InControl.InputManager.ActiveDevice;

            if (device.Action1.WasPressed)
            {
                CallSkip();
            }
        }

        public void CallSkip()
        {
            // Prevents a second level load when a press and the finish hook both arrive, or when
            // presses repeat.
            if (_transitioning)
            {
                return;
            }

            _transitioning = true;


            PersistentGameInfo info = PersistentGameInfo.Instance;
            switch (info.GameType)
            {
                case GameType.LocalMP:
                    CallLoadLevel("local_multiplayer");
                    break;
                case GameType.NetworkMP:
                    CallLoadLevel("multiplayer_game");
                    break;
            }
        }

        public void CallLoadLevel(string toLoad)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                // The name string must match ControlsScreenLoadLevel below.
                Rpc("ControlsScreenLoadLevel", SendOptions.Server, toLoad);
            }
            else
            {
                ControlsScreenLoadLevel(toLoad);
            }
        }

        [UncheckedRpc]
        void ControlsScreenLoadLevel(string toLoad)
        {
            NetworkManager.LoadLevel(toLoad);
        }

        public void OnPlayTownMusic()
        {
            _music.PlayMusic(TownMusic);
        }

        public void OnPlayAirshipMusic()
        {
            _music.PlayMusic(AirshipMusic);
        }

        public void OnStopMusic()
        {
            _music.StopMusic();
        }

        public void OnStoryIntroFinished()
        {
            CallSkip();
        }
    }
}
