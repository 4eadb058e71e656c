// Stand-in for Steam: the SteamManager component that comes with Steamworks.NET. It starts Steam for
// the game, lives across scenes and runs Steam's callbacks each frame.
using UnityEngine;

namespace Steamworks {
    public class SteamManager : MonoBehaviour {
        void Awake() {
            DontDestroyOnLoad(gameObject);
            SteamAPI.Init();
        }

        void Update() {
            SteamAPI.RunCallbacks();
        }
    }
}
