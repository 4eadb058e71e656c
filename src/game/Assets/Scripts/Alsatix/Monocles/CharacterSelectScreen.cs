using System.Collections.Generic;
using Alsatix.Monocles;
using UnityEngine;
using System.Collections;
using System.Linq;
using InControl;
using Alsatix.Networking;

namespace Alsatix.Monocles
{
    /// <summary>
    /// Overall behavior for character select screen
    /// </summary>
    public class CharacterSelectScreen : NetworkedComponent
    {
        bool _movingCharacter = false;

        /// <summary>
        /// Set when DoTransition starts; Update then reads no more input.
        /// </summary>
        bool _finishing = false;

        /// <summary>
        /// Set in Awake when editor test data was spawned, so Start runs the level-loaded setup
        /// itself.
        /// </summary>
        bool _testEditorStart = false;

        public GameObject IncontrolPrefab;

        public GameObject PersistentInfoPrefab;

        public List<Color> PlayerColors;

        /// <summary>
        /// One region per player slot; a region's index is also its player index.
        /// </summary>
        public List<CharacterSelectRegion> Regions;

        // Prefab names of characters
        public List<string> PrefabNames;

        /// <summary>
        /// Create data objects if we're starting at this stage
        /// </summary>
        PersistentGameInfo CreateRequiredFrameworkForEditorTesting()
        {
            Debug.Log("spawning testing data");

            ModLoader.LoadAllMods();
            
            // In case we aren't at the title screen
            Instantiate(IncontrolPrefab);
            var obj = Instantiate(PersistentInfoPrefab);
            var info = obj.GetComponent<PersistentGameInfo>();
            // Local multiplayer is set here so SetupForGameMode takes the local path during editor
            // testing.
            info.CallSetGameType(GameType.LocalMP);

            return info;
        }

        public override void Awake()
        {
            base.Awake();

            // If we are running in the editor, make sure we are in a valid state
            if (Application.isEditor)
            {
                // If there is no InControl object, spawn one
                GameObject obj = BetterTags.TagSystem.GameObjectForTag("input_updater");
                // The flag defers level setup to Start, after every Awake in the scene has run.
                if (obj == null)
                {
                    CreateRequiredFrameworkForEditorTesting();
                    _testEditorStart = true;
                }
            }
        }

        // We test configuration at the start when testing in editor
        void Start()
        {
            // If we need to test as though we're at the start of the level
            if (_testEditorStart)
                OnNetworkLoadedLevel();
        }

        /// <summary>
        /// Called when a level has continued loaded
        /// </summary>
        void OnNetworkLoadedLevel()
        {
            // First, configure our UI accordingly 
            SetupForGameMode();
        }

        /// <summary>
        /// Setup UI for the current game mode from persistent data
        /// </summary>
        void SetupForGameMode()
        {
            var pgi = PersistentGameInfo.Instance;
            var type = pgi.GameType;

            // How we sort players depends on game type
            switch (type)
            {
                // Any other game type leaves the regions as they are.
                case GameType.LocalMP:
                {
                    // We need to configure this is local multiplayer mode
                    ConfigureLocalGame();
                    break;
                }
                case GameType.NetworkMP:
                {
                    ConfigureForNetworkGame();
                    break;
                }
            }
        }

        /// <summary>
        /// Configure this character selection screen for local co-op play (where multiple players are on the same machine with different controllers)
        /// </summary>
        void ConfigureLocalGame()
        {
            // First off, get the devices plugged in
            var devices = InputManager.Devices.Distinct().ToList();

            Debug.Log("# of devices; " + devices.Count);

            foreach (var d in devices)
                Debug.LogFormat("Device: {0}", d.Name);

            // Needs at least four regions; two devices enable regions 0 and 1 and disable 2 and 3.
            for (int i = 0; i < 4; i++)
                Regions[i].SetEnabled(i < devices.Count);
        }

        /// <summary>
        /// Configure this character selection screen for networked play
        /// </summary>
        void ConfigureForNetworkGame()
        {
            // Enable/disable characters based on number of players
            for (int i = 0; i < Regions.Count; i++)
            {
                Regions[i].SetEnabled(i < PersistentGameInfo.Instance.NumPlayers);

                // Each region below NumPlayers is activated with no device, since every machine
                // reads its own active device.
                if (i < PersistentGameInfo.Instance.NumPlayers)
                {
                    Regions[i].Activate(null);

                    // By default, each character should be on its own spot
                    CallJumpTo(i, i);
                }
            }
        }

        /// <summary>
        /// Nothing runs once DoTransition has started.
        /// </summary>
        void Update()
        {
            if (_finishing)
                return;

            var pgi = PersistentGameInfo.Instance;
            var type = pgi.GameType;
            switch (type)
            {
                case GameType.NetworkMP:
                {
                    UpdateForNetworkMultiplayer();
                    break;
                }
                case GameType.LocalMP:
                {
                    UpdateForLocalMP();
                    break;
                }
            }
        }

        /// <summary>
        /// Update for local multiplayer version of the screen
        /// </summary>
        void UpdateForLocalMP()
        {
            // First, check through registered devices and allow them to update their boxes
            var players = PersistentGameInfo.Instance.Players;
            // Copy of the device list; claimed devices are removed so only unclaimed ones can join
            // below.
            var devices = new List<InputDevice>(InputManager.Devices);

            // First, get the positions from devices we've already claimed
            for (int i = 0; i < Regions.Count; i++)
            {
                var region = Regions[i];

                if (region.Device == null)
                    continue;

                devices.Remove(region.Device);

                // Get the player controlling this device  
                var player = players[i];
                // A claimed but locked or finished region has already removed its device above, so
                // that device cannot join again.
                if (!region.CanMove || region.IsFinished)
                    continue;

                // This is the same device AssignNextPlayerIndicator stored on both the player and
                // the region.
                var device = player.Device;

                var x = device.LeftStickX.Value;

                // Movement repeats every frame the stick is past 0.9 or the pad is held; Action1
                // fires only on the press frame.
                if (x > 0.9f || device.DPadRight.IsPressed)
                    CallMoveRight(i);

                if (x < -0.9f || device.DPadLeft.IsPressed)
                    CallMoveLeft(i);

                if (device.Action1.WasPressed)
                    CallSelect(i);
            }

            // Now check for new device inputs
            for (int i = devices.Count - 1; i >= 0; i--)
            {
                var device = devices[i];

                // Any button press on a device no region has claimed joins a new player.
                if (device.AnyButton.WasPressed)
                {
                    AssignNextPlayerIndicator(device);

                    // Remove device from our list (so other inputs don't assign it)
                    devices.RemoveAll((toCheck) => { return toCheck == device; });
                }
            }
        }

        /// <summary>
        /// A player presses a button and should have a panel assigned to them
        /// </summary>
        void AssignNextPlayerIndicator(InputDevice device)
        {
            // The player added here lands at index count, which must match the region index Update
            // uses; CallAddUser must append before Players[count] is read.
            var pgi = PersistentGameInfo.Instance;

            // Check how many PlayerInfo objects we have and find one that hasn't been filled yet
            var count = pgi.Players.Count;
            // Once every region has a player, further devices are ignored.
            if (count >= Regions.Count)
                return;

            // Add the player
            pgi.CallAddUser(string.Empty, 0);

            // Set the device on the new item
            pgi.Players[count].Device = device;

            // Announce this
            Regions[count].Activate(device);
        }

        /// <summary>
        /// Update for network multiplayer version of the screen
        /// </summary>
        void UpdateForNetworkMultiplayer()
        {
            // Get the character that applies to us (and the index)
            int characterIdx = PersistentGameInfo.Instance.FindPlayerIndex(NetworkManager.GetLocalPlayerId());
            var character = Regions[characterIdx];
            if (!character.CanMove || character.IsFinished)
                return;

            // ActiveDevice is the most recently used device, so any controller on this machine
            // drives the local region.
            var device = InputManager.ActiveDevice;

            var x = device.LeftStickX.Value;

            // Test for movement now
            if (x > 0.9f || device.DPadRight.IsPressed)
            {
                Debug.Log("Move right!");
                CallMoveRight(characterIdx);
            }
            else if (x < -0.9f || device.DPadLeft.IsPressed)
            {
                Debug.Log("Move left!");
                CallMoveLeft(characterIdx);
            }

            // Test to select a character
            if (device.Action1.WasPressed)
                CallSelect(characterIdx);
        }

        /// <summary>
        /// Call when currently active character should move themselves to the right
        /// </summary>
        public void CallMoveRight(int idx)
        {
            var region = Regions[idx];
            if (!region.CanMove)
                return;

            // In a networked game the move goes to all peers by RPC so every screen moves the same
            // region.
            if (NetworkManager.IsNetworkedGame)
                Rpc("MoveRight", SendOptions.All, idx);
            else
                MoveRight(idx);
        }

        [UncheckedRpc]
        void MoveRight(int idx)
        {
            var toMove = Regions[idx];

            toMove.MoveRight();
        }

        /// <summary>
        /// Call when currently active character should move themselves to the left
        /// </summary>
        public void CallMoveLeft(int idx)
        {
            var region = Regions[idx];
            if (!region.CanMove)
                return;

            if (NetworkManager.IsNetworkedGame)
                Rpc("MoveLeft", SendOptions.All, idx);
            else
                MoveLeft(idx);
        }

        [UncheckedRpc]
        void MoveLeft(int idx)
        {
            var toMove = Regions[idx];

            toMove.MoveLeft();
        }

        /// <summary>
        /// Call when a player should jump to a specific spot
        /// </summary>
        public void CallJumpTo(int playerIdx, int toMoveTo)
        {
            Debug.Log("In call jump to");
            if (NetworkManager.IsNetworkedGame)
            {
                Debug.Log("We're networked");

                // Only the responsible peer sends the jump, so initial placement is not broadcast
                // once per peer.
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                {
                    Debug.Log("Calling RPC");
                    Rpc("JumpTo", SendOptions.All, playerIdx, toMoveTo);
                }
            }
            else
            {
                JumpTo(playerIdx, toMoveTo);
            }
        }

        [UncheckedRpc]
        void JumpTo(int playerIdx, int toMoveTo)
        {
            Debug.Log("JumpTo(" + playerIdx + "," + toMoveTo + ")");

            var region = Regions[playerIdx];
            region.JumpToIndex(toMoveTo);
        }

        /// <summary>
        /// Called by players to select a character/color for this game
        /// </summary>
        public void CallSelect(int idx)
        {
            var region = Regions[idx];

            // The region index is passed as the color index too, so each player's color follows
            // their slot.
            if (NetworkManager.IsNetworkedGame)
                Rpc("SetPlayerSelection", SendOptions.All, idx, region.GetSelectedIndex(), idx);
            else
                SetPlayerSelection(idx, region.GetSelectedIndex(), idx);
        }

        /// <summary>
        /// Called when a player has finished selecting a character/color
        /// </summary>
        [UncheckedRpc]
        void SetPlayerSelection(int playerIdx, int charIdx, int colorIdx)
        {
            Debug.Log("Setting player selection: " + playerIdx + ", " + charIdx + ", " + colorIdx);

            // Marked finished before TransitionIfFinished runs, so AllPlayersSelected counts this
            // region.
            Regions[playerIdx].SetFinished();

            // Set the persistent data for the player character to remember them on the next level
            var pgi = PersistentGameInfo.Instance;
            // charIdx must be a valid index into PrefabNames.
            pgi.CallSetPlayerInfo(playerIdx, PrefabNames[charIdx], colorIdx);

            TransitionIfFinished();
        }

        /// <summary>
        /// Test if all players in the game have selected
        /// </summary>
        bool AllPlayersSelected()
        {
            int count = 0;

            foreach (var region in Regions)
            {
                if (region.IsFinished)
                    count++;
            }

            var activePlayers = PersistentGameInfo.Instance.GetActivePlayerCount();

            // Exact match: with 3 active players, the third finished region triggers the
            // transition.
            return count == activePlayers;
        }

        /// <summary>
        /// Test if all players are finished selecting and if so, transition
        /// </summary>
        void TransitionIfFinished()
        {
            // In a networked game only the server starts the transition; clients just record the
            // selection.
            if (NetworkManager.IsNetworkedGame && !NetworkManager.IsServer)
                return;

            if (AllPlayersSelected())
            {
                StartCoroutine(DoTransition());
            }
        }

        /// <summary>
        /// Do transitioning from the menu to the first stage
        /// </summary>
        IEnumerator DoTransition()
        {
            // For now, just wait a second and switch scenes (into story mode)
            _finishing = true;

            // _finishing is set before this wait so Update reads no input during it.
            yield return new WaitForSeconds(1);

            var pgi = PersistentGameInfo.Instance;

            var players = pgi.NumPlayers;

            // Lives are pooled: 2 players at 3 lives each add 6.
            pgi.CallIncrementLives(players * pgi.LivesPerPlayer);

            pgi.CallSetCurrentZone("airship");
            
            CallLoadLevel("story_intro");
        }

        /// <summary>
        /// Call to load a new level
        /// </summary>
        public void CallLoadLevel(string toLoad)
        {
            // In a networked game every peer receives the load request.
            if (NetworkManager.IsNetworkedGame)
                Rpc("CharacterSelectScreenLoadLevel", SendOptions.All, toLoad);
            else
                CharacterSelectScreenLoadLevel(toLoad);
        }

        [ServerRpc]
        void CharacterSelectScreenLoadLevel(string toLoad)
        {
            // Simply load the next level - If we're in a networked game, all clients will follow this onto the next level, if not, just this client will move onto the next level
            NetworkManager.LoadLevel(toLoad);
        }
    }
}
