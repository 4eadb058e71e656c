/*
 * Runs a player character that moves, dashes, fires guns, collects loot and relics, builds kill
 * combos, dies and respawns, and changes level layers, in both offline and networked games. Most
 * actions come in pairs: a Call method either sends an Rpc naming its partner to the owner, the
 * server or all peers, or, offline, calls that partner directly. Update splits by authority: the
 * machine responsible for the object reads input and runs the state machine, while other copies
 * move toward the _correctPos and direction set by NetDeserialize. Offline or on the server,
 * Update also refreshes a DijkstraMap on a thread-pool thread whenever the player enters a new
 * integer cell. Coins, kills and deaths are pushed to PersistentGameInfo at a fixed rate only
 * after UpdateInventoryWithPlayerInfo has loaded this player's stored info.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Threading;

using InControl;
using Mapgen;
using Auditory;

using BetterTags;
using Alsatix.Networking;

using UnityEngine;

namespace Alsatix.Monocles {
    // Player that is networked to move Npc objects  
    public class Player : Actor {
        // public methods 
        public bool CanTransition {
            // True once the _sinceTransition countdown has reached zero or below; Update lowers it
            // by deltaTime each frame, except while _inTransition is set.
            get {
                return _sinceTransition <= 0.0f;
            }
            // Assigning false starts a 3-second lockout and assigning true clears it at once;
            // CallLevelTransition assigns false, so a new transition is refused for about 3
            // seconds of frames that are outside a transition.
            set {
                _sinceTransition = value ? 0.0f : 3.0f;
            }
        }

        /// <summary>
        /// Mirrors _inTransition: while it is true, Update returns at its first check and HasData
        /// reports nothing to send.
        /// </summary>
        public bool InTransition {
            get {
                return _inTransition;
            }
            set {
                _inTransition = value;
            }
        }

        /// <summary>
        /// Unity focus callback; _hasFocus gates trigger dashing in HandleMovement, so trigger
        /// values read while the window is unfocused never start a dash.
        /// </summary>
        private void OnApplicationFocus(bool val) {
            _hasFocus = val;
        }

        /// <summary>
        /// HandleStandardMovement consumes these: while the time is positive, the force is added to
        /// the input velocity and the time counts down by deltaTime.
        /// </summary>
        public void StartGunKickback(float time, Vector3 force) {
            _gunKickbackTime = time;
            _gunKickbackForce = force;
        }

        /// <summary>
        /// Update passes the current input device to this trigger each frame on the responsible
        /// machine; assigning null stops that.
        /// </summary>
        public void SetInteractionTrigger(InteractionTrigger newTrigger) {
            CurrentInteractionZone = newTrigger;
        }

        /// <summary>
        /// Networked games send the request addressed with the owner's id; offline games add the
        /// relic at once.
        /// </summary>
        public void CallAddRelic(string type) {
            if(NetworkManager.IsNetworkedGame) {
                Rpc("AddRelic", NetworkObj.OwnerId, type);
            }
            else {
                AddRelic(type);
            }
        }

        [ServerRpc]
        public void AddRelic(string type) {
            // Only the responsible machine records the relic in PlayerRelicCollection and gets its
            // instance back; other machines build a local instance with the same name and zero
            // coins spent, so the equip call below gets the same arguments apart from coins.
            RelicInstance newRelic = null;
            if(NetworkManager.ResponsibleForObject(NetworkObj)) {
                newRelic = PlayerRelicCollection.Instance.AddRelic(type);
            }
            else {
                newRelic = new RelicInstance{ RelicName = type, CoinsSpent = 0};
            }

            // -1 means every relic slot is filled.
            int slot = GetFreeRelicSlot();

            // Equipping needs both a free slot and no relic of the same name; the relic is
            // equipped through PersistentGameInfo by player number and slot, not written into
            // ActiveRelics here.
            if(slot != -1 && !IsRelicEquipped(type)) {
                PersistentGameInfo.Instance.CallEquipRelic(GetPlayerNumber(), slot, newRelic.RelicName, newRelic.CoinsSpent);
            }
        }

        public void CallAddItem(string type) {
            if(NetworkManager.IsNetworkedGame) {
                Rpc("AddItem", NetworkObj.OwnerId, type);
            }
            else {
                AddItem(type);
            }
        }

        [ServerRpc]
        public void AddItem(string type) {
            // Duplicate items are ignored, so the notifier and the persistent record run only for
            // an item not already held.
            if(Inventory.ContainsItem(type)) {
                return;
            }
            Inventory.AddItem(type);
            PersistentGameInfo.Instance.CallAddItem(GetPlayerNumber(), type);
            ItemNotifier.ShowForItem(type);
        }

        /// <summary>
        /// Empties both the local inventory and this player's stored item list; Die calls it after
        /// death items have had their chance to apply.
        /// </summary>
        public void ClearItems() {
            Inventory.ClearItems();
            PersistentGameInfo.Instance.CallClearItems(GetPlayerNumber());
        }

        /// <summary>
        /// Rebuilds only the local inventory from the given list and does not touch
        /// PersistentGameInfo; UpdateInventoryWithPlayerInfo uses it to load the stored items.
        /// </summary>
        public void UpdateItems(List<string> itemSet) {
            Inventory.ClearItems();
            foreach(string item in itemSet) {
                Inventory.AddItem(item);
            }
        }

        /// <summary>
        /// Applies the base actor modification first and then the inventory's, so item effects work
        /// on the already modified value.
        /// </summary>
        public override float GetModifiedStat(float baseVal, EffectStatOptions option) {
            float valWithRelics = base.GetModifiedStat(baseVal, option);
            return Inventory.ModifyStat(valWithRelics, option);
        }

        /// <summary>
        /// Linear search by exact relic name; empty slots are null and are skipped.
        /// </summary>
        public bool IsRelicEquipped(string type) {
            for(int i = 0; i < ActiveRelics.Count; i++) {
                if(ActiveRelics[i] != null && ActiveRelics[i].RelicName == type) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first null entry, so the slot list keeps its length and marks empty slots
        /// with null, as UpdateRelics copies them.
        /// </summary>
        private int GetFreeRelicSlot() {
            int freeIdx = -1;
            for(int i = 0; i < ActiveRelics.Count; i++) {
                if(ActiveRelics[i] == null) {
                    freeIdx = i;
                    break;
                }
            }

            return freeIdx;
        }

        /// <summary>
        /// A networked server runs the kill locally when it owns the player and otherwise sends it
        /// to the owner; clients and offline games run it directly.
        /// </summary>
        public void CallRegisterKill() {
            if(NetworkManager.IsServer && NetworkManager.IsNetworkedGame) {
                if(NetworkObj.IsMine) {
                    RegisterKill();
                }
                else {
                    Rpc("RegisterKill", NetworkObj.OwnerId);
                }
            }
            else {
                RegisterKill();
            }
        }

        public void CallRegisterHit() {
            if(NetworkManager.IsServer && NetworkManager.IsNetworkedGame) {
                if(NetworkObj.IsMine) {
                    RegisterHit();
                }
                else {
                    Rpc("RegisterHit", NetworkObj.OwnerId);
                }
            }
            else {
                RegisterHit();
            }
        }

        /// <summary>
        /// Counts a kill, grows the combo and raises the level each time ComboCount lands on a
        /// multiple of the kills needed. With 5 kills per level and MaxComboLevel 3, kills 5, 10
        /// and 15 raise the level to 1, 2 and 3.
        /// </summary>
        [UncheckedRpc]
        private void RegisterKill() {
            _sinceLastHit = 0.0f;

            ++_kills;
            GameStats.IncrementPlayerKills(_playerIndex, 1);
            // The cap is kills per level times MaxComboLevel, 15 with the defaults; past it the
            // count stays at 15, 15 % 5 is 0, but the clamped level equals oldLevel, so no effect
            // plays.
            ComboCount = Mathf.Clamp(ComboCount + 1, 0, GetKillsPerComboLevel() * MaxComboLevel);
            if( ComboCount % GetKillsPerComboLevel() == 0) {
                int oldLevel = ComboLevel;
                ComboLevel = Mathf.Clamp(ComboLevel + 1, 0, MaxComboLevel);
                if(oldLevel != ComboLevel) {
                    ShowCombo(true);
                }
            }
        }

        /// <summary>
        /// A hit only restarts the cooldown, keeping a combo alive without adding to it.
        /// </summary>
        [UncheckedRpc]
        private void RegisterHit() {
            _sinceLastHit = 0.0f;
        }

        /// <summary>
        /// Adds a quarter per combo level: levels 0 to 3 give 1.0, 1.25, 1.5 and 1.75.
        /// </summary>
        public float GetDamageModifier() {
            return 1.0f + (0.25f * ComboLevel);
        }

        /// <summary>
        /// Does nothing while no kills are counted, so the timer only runs during a combo.
        /// </summary>
        public void UpdateCombo() {
            if(ComboCount == 0) {
               return;
            }

            _sinceLastHit += Time.deltaTime;
            // Once time since the last kill or hit exceeds the modified cooldown (3 s by default),
            // count and level drop to zero; setting _sinceLastHit to zero ends the loop after one
            // pass for any non-negative cooldown.
            while(_sinceLastHit > GetModifiedStat(ComboCooldownTimer, EffectStatOptions.ComboCooldown)) {
                _sinceLastHit = 0.0f;
                int oldLevel = ComboLevel;
                ComboLevel = 0;
                ComboCount = 0;
                if(oldLevel > 0) {
                    ShowCombo(false);
                }
            }
        }

        /// <summary>
        /// At the top level the bar is full; otherwise it is progress within the current level.
        /// </summary>
        public float GetComboBarPercentage() {
            if(ComboLevel == MaxComboLevel) {
                return 1.0f;
            }
            // Kills beyond those used by earned levels; with 5 per level, count 7 at level 1 gives
            // 2, and 2 / 5 = 0.4.
            int partialCount = ComboCount - (ComboLevel * GetKillsPerComboLevel());
            return ((float)(partialCount)) / GetKillsPerComboLevel();
        }

        public int GetComboLevel() {
            return ComboLevel;
        }

        /// <summary>
        /// Relics that change the kills required can only lower the base value, since the minimum
        /// is kept.
        /// </summary>
        private int GetKillsPerComboLevel() {
            int baseVal = KillsPerComboLevel;
            for(int i = 0; i < ActiveRelics.Count; i++) {
                RelicInstance currInstance = ActiveRelics[i];
                if(currInstance != null && currInstance.AppliesToPlayerStat(EffectStatOptions.ComboKillsRequired)) {
                    // The change value is cast to int, truncating: a relic change of 3.0 with base
                    // 5 makes 3 kills per level.
                    baseVal = Mathf.Min(baseVal, (int)(currInstance.GetEffectForCurrentLevel().Change));
                }
            }
            return baseVal;
        }

        /// <summary>
        /// Offline the transition runs here at once; on a networked server the player is frozen and
        /// the owner runs it; on a networked client this does nothing.
        /// </summary>
        public void CallLevelTransition(ZoneLayer layer, Vector3 pos) {
            if(!NetworkManager.IsNetworkedGame) {
                StartLevelTransition((int)layer, pos);
                CanTransition = false;
            }
            else if(NetworkManager.IsServer) {
                // Marked in transition before the Rpc, so the server stops sending this player's
                // data and skips its Update until DoneWithLevelTransition.
                _inTransition = true;
                if(!IsDead) {
                    SetInvincible(true);
                    _rigidbody.isKinematic = true;
                    Paused = true;
                }
                Rpc("StartLevelTransition", NetworkObj.OwnerId, (int)layer, pos);
                CanTransition = false;
            }
        }

        /// <summary>
        /// Freezes a living player, moves them to the target layer, shows the intro, reports
        /// completion and plays the iris, then unfreezes, all within this one call.
        /// </summary>
        [ServerRpc]
        protected void StartLevelTransition(int layerInt, Vector3 pos) {
            if(!IsDead) {
                SetInvincible(true);
                _rigidbody.isKinematic = true;
                Paused = true;
            }
            // The int is cast back to ZoneLayer because the Rpc carries the layer as an int.
            TransitionTo((ZoneLayer)layerInt, pos);
            ShowLevelIntro((ZoneLayer)layerInt);

            CallDoneWithLevelTransition();

            CameraIrisEffect iris = BetterTags.TagSystem.GameObjectForTag("iris").GetComponent<CameraIrisEffect>();
            iris.TransitionIn();
            // Makes Update skip its work for one second after arrival, after the lockout countdown
            // step.
            _temporaryPause = 1.0f;

            if(!IsDead) {
                SetInvincible(false);
                _rigidbody.isKinematic = false;
                Paused = false;
            }
        }

        /// <summary>
        /// Only the server or the responsible machine moves the player between layers.
        /// </summary>
        public void TransitionTo(ZoneLayer layer, Vector3 pos) {
            if(NetworkManager.IsServer || NetworkManager.ResponsibleForObject(NetworkObj)) {
                ZoneObject zoneObj = BetterTags.TagSystem.GameObjectForTag("zone").GetComponent<ZoneObject>();
                // Kept before the layer change so the previous layer's map object can still be
                // found and hidden below.
                int originalLayer = gameObject.layer;
                CallSetLayerRecursively((int)layer, true);
                _map = zoneObj.GetMapForLayer(gameObject.layer);
                // Resetting the last cell makes the next cell check in Update see a new cell
                // unless the player stands exactly in cell (-1, -1), so the pathing map is
                // refreshed for the new layer.
                LastPathX = -1;
                LastPathY = -1;
                CallJumpToPosition(pos);
                ClearStatusEffects();
                if(!IsDead) {
                    CallSetState(ActorState.Idle);
                }

                InGameHUD hud = BetterTags.TagSystem.GameObjectForTag("hud").GetComponent<InGameHUD>();
                hud.ActiveLayer = (int)layer;

                MultiplayerCamera currCamera = BetterTags.TagSystem.GameObjectForTag("camera").GetComponent<MultiplayerCamera>();
                // Moves the camera over the arrival point on x and y and keeps its z.
                if(currCamera != null) {
                    Vector3 currPos = currCamera.transform.position;
                    currPos.x = pos.x;
                    currPos.y = pos.y;
                    currCamera.transform.position = currPos;
                }
                
                // The old layer's map is hidden when it exists and the new layer's map is shown.
                MapObject oldMap = zoneObj.GetMapObjectForLayer(originalLayer);
                if(oldMap != null) {
                    oldMap.gameObject.SetActive(false);
                }
                MapObject newMap = zoneObj.GetMapObjectForLayer((int)layer);
                newMap.gameObject.SetActive(true);

                // brief respite at level start
                if(!IsDead) {
                    _destroyable.CallSetTemporaryInvincibility(3.0f);
                }
            }
        }

        /// <summary>
        /// In a networked game only the responsible machine tells the server; offline the
        /// completion runs directly.
        /// </summary>
        protected void CallDoneWithLevelTransition() {
            if(NetworkManager.IsNetworkedGame) {
                if(NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Rpc("DoneWithLevelTransition", SendOptions.Server);
                }
            }
            else {
                DoneWithLevelTransition();
            }
        }

        /// <summary>
        /// Unfreezes a living player and builds a pathing map for the new layer before clearing
        /// _inTransition, which resumes Update and HasData.
        /// </summary>
        [OwnerRpc]
        protected void DoneWithLevelTransition() {
            if(!IsDead) {
                SetInvincible(false);
                _rigidbody.isKinematic = false;
                Paused = false;
            }
            CreatePathingMap();
            _inTransition = false;
        }

        /// <summary>
        /// Shows the intro for the level index layer - Level_0; local multiplayer shows it only for
        /// player 0 so it appears once, network multiplayer only on the owning machine, and other
        /// game types never.
        /// </summary>
        public void ShowLevelIntro(ZoneLayer layer) {
            LevelIntroDialog intro = BetterTags.TagSystem.GameObjectForTag("level_intro").GetComponent<LevelIntroDialog>();
            switch(PersistentGameInfo.Instance.GameType) {
                case GameType.LocalMP:
                    if(GetPlayerNumber() == 0) {
                        intro.SetVisible(true, layer - ZoneLayer.Level_0);
                    }
                    break;
                case GameType.NetworkMP:
                    if(NetworkManager.ResponsibleForObject(NetworkObj)) {
                        intro.SetVisible(true, layer - ZoneLayer.Level_0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reverses death: physics back on, the current gun re-equipped after DisableGun, Idle
        /// state, then a respawn through Destroyable.
        /// </summary>
        public void Ressurect() {
            _rigidbody.isKinematic = false;
            CallEquipGun(Inventory.CurrentGunIndex);
            Destroyable destroyable = GetComponent<Destroyable>();
            CallSetState(ActorState.Idle);
            destroyable.CallRespawn(0, true);
        }

        public int GetPlayerNumber() {
            return _playerIndex;
        }

        public int GetPlayerColorIndex() {
            return _playerColorIndex;
        }

        /// <summary>
        /// Palette texture chosen by the color index from SetPlayerColor or SetPlayerNumber.
        /// </summary>
        public Texture2D GetPlayerColorPalette() {
            return PlayerColorSchemes[_playerColorIndex];
        }

        // this is a bit inefficient, but better for data transmission
        public void UpdateRelics(RelicInstance[] newRelics) {
            // Replaces the list with the array's contents, null entries included, so slot
            // positions match the sender's.
            if(ActiveRelics == null) {
                ActiveRelics = new List<RelicInstance>();
            }
            ActiveRelics.Clear();
            foreach(RelicInstance ri in newRelics) {
                ActiveRelics.Add(ri);
                // Health changes only on the responsible machine; a MaxHP relic adds HP times its
                // change, so HP 100 and change 0.2 add 20. Every entry, null ones too, also sends
                // a zero health change.
                if(NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Destroyable destroyable = GetComponent<Destroyable>();
                    if(ri != null && ri.AppliesToPlayerStat(EffectStatOptions.MaxHP)) {
                        float toAdd = (destroyable.HP * ri.GetEffectForCurrentLevel().Change);
                        destroyable.CallAddHealth(Mathf.RoundToInt(toAdd));
                    }
                    destroyable.CallAddHealth(0);
                }
            }
            RelicSwitchingUI switchUI = GetComponentInChildren<RelicSwitchingUI>();
            switchUI.RefreshRelics(newRelics);
        }

        // unity overrides
        protected override void Start() {
            // _correctPos starts at the spawn point so remote copies do not move toward the origin
            // before the first packet.
            base.Start();
            _lootUnderPlayer = new List<LootPickup>();
            _state = ActorState.Idle;
            _correctPos = transform.position;
            _kills = 0;
            _coins = 0;
            _deaths = 0;

            GetMap();
        }

        /// <summary>
        /// Without a map for the current layer no pathing map is built and PathingMap keeps its old
        /// value.
        /// </summary>
        protected void CreatePathingMap() {
            Mapgen.Common.Map mp = GetMap();
            if(mp == null) {
                return;
            }
            UnityEngine.Debug.LogFormat("Creating a new map for player {0} on layer {1}", _playerIndex, mp.Layer);
            PathingMap = new DijkstraMap(mp);
            // The viewer is found by a tag built from the player index, for example "djm_player_1"
            // for player 1.
            GameObject arrowRoot = TagSystem.GameObjectForTag("djm_player_" + _playerIndex);
            DJMViewer viewer = arrowRoot.GetComponent<DJMViewer>();
            viewer.SetPlayer(this);
        }

        public void CallSetPlayerNumber(int idx, int col) {
            if(NetworkManager.IsNetworkedGame) {
                Rpc("SetPlayerNumber", SendOptions.All, idx, col); // only server can call this
            }
            else {
                SetPlayerNumber(idx, col);
            }
        }

        /// <summary>
        /// Applies the assigned index and color and then loads this player's stored info.
        /// </summary>
        [OwnerRpc]
        private void SetPlayerNumber(int idx, int col) {
            SetPlayerColor(col);
            // Must be set before UpdateInventoryWithPlayerInfo, which reads PersistentGameInfo at
            // _playerIndex; the circle color below is chosen by index, not by color.
            _playerIndex = idx;
            _playerColorIndex = col;
            PlayerCircle.material.color = PlayerCircleColors[idx];
            RegisterWithHUD(idx);
            UpdateInventoryWithPlayerInfo();
        }

        /// <summary>
        /// Loads guns, coins, relics and items from the stored info for this player index.
        /// </summary>
        private void UpdateInventoryWithPlayerInfo() {
            PlayerInfo info = PersistentGameInfo.Instance.Players[_playerIndex];
            Inventory.Guns.Clear();
            // Null gun slots are skipped, so gun indices are compacted and the first stored gun
            // becomes index 0.
            for(int i = 0; i < info.Guns.Length; i++) {
                if(info.Guns[i] != null) {
                    Inventory.Guns.Add(info.Guns[i]);
                }
            }
            Inventory.CurrentGunIndex = 0;

            Inventory.Coins = info.CoinBalance;

            EquipGun(Inventory.CurrentGunIndex);

            UpdateRelics(info.EquippedRelics);

            UpdateItems(info.Items);

            // Enabled last, so the periodic push of coins, kills and deaths never runs before the
            // stored values are loaded.
            _sendInfrequent = true;
        }

        /// <summary>
        /// Switches the palette texture used by the player's material through the "_PaletteImage"
        /// property.
        /// </summary>
        private void SetPlayerColor(int idx) {
            Texture2D tex2D = PlayerColorSchemes[idx];
            _playerColorIndex = idx;
            Renderer renderer = GetComponent<Renderer>();
            renderer.material.SetTexture("_PaletteImage", tex2D);
        }

        /// <summary>
        /// Reapplies the palette after the base class sets up the material.
        /// </summary>
        public override void PopulateMaterial() {
            base.PopulateMaterial();
            SetPlayerColor(_playerColorIndex);
        }

        private void RegisterWithHUD(int idx) {
            InGameHUD hud = BetterTags.TagSystem.GameObjectForTag("hud").GetComponent<InGameHUD>();
            hud.RegisterPlayer(idx, this);
        }

        /// <summary>
        /// Footstep sound follows the animation name.
        /// </summary>
        protected override void OnAnimationChange(string newAnimation) {
            UpdateSound(newAnimation);
        }

        /// <summary>
        /// Ending knockback returns to Idle unless the player is dead or respawning, so knockback
        /// cannot revive a dying player.
        /// </summary>
        protected override void OnKnockbackComplete() {
            switch(_state) {
                case ActorState.Dead: 
                case ActorState.Respawning:
                    return;
                default:
                    _state = ActorState.Idle;
                    break;
            }
        }

        /// <summary>
        /// Null hit data is ignored; knockback applies only to a living player and a positive
        /// strength.
        /// </summary>
        private void OnHit(HitData data) {
            if(data == null) {
                return;
            }
            Destroyable destroyable = GetComponent<Destroyable>();
            // Knockback is sent from the hit location with the hit's strength.
            if(!destroyable.IsDead && data.Knockback > 0.0f) {
                CallKnockback(data.Location, data.Knockback);
            }
        }

        private void OnFalseHit() {

        }

        /// <summary>
        /// A second call while already dead does nothing.
        /// </summary>
        private void Die() {
            if(IsDead) {
                return;
            }

            // When an item grants a revive, the player respawns at current HP and none of the
            // death steps below run.
            bool takeRevive = Inventory.ApplyItemsOnDeath();
            if(takeRevive) {
                Destroyable des = GetDestroyable();
                des.CallRespawn(des.CurrentHP, false);
                return;
            }

            // The body is frozen and put to sleep, and firing is stopped, before the respawn flow
            // starts.
            _rigidbody.isKinematic = true;
            CallStopFiring();
            _rigidbody.Sleep();
            GameStats.IncrementPlayerDeaths(_playerIndex, 1);
            SetRespawning();
            _deaths++;
            UpdateInfrequentValues();
            // Items are lost on death locally and in the stored info, after stats and counters are
            // pushed.
            ClearItems();
            
            PurchaseIndicator.Hide();
            PickupIndicator.Hide();
        }

        /// <summary>
        /// Chooses between a death dialog, game over, or a respawn marker, depending on game type,
        /// player count and remaining lives.
        /// </summary>
        private void SetRespawning() {
            GameType gt = PersistentGameInfo.Instance.GameType;
            bool livesAvailable = PersistentGameInfo.Instance.LivesAvailable();
            int numPlayers = PersistentGameInfo.Instance.NumPlayers;
            // Respawning is set first; single-player with no lives left then moves on to Dead.
            CallSetState(ActorState.Respawning);
            switch(gt) {
                case GameType.LocalSP:
                    CallChangeAnimation("dead-no-lives", false);
                    // One local player: with lives left the HUD death dialog is shown, otherwise
                    // the game-over screen.
                    if(numPlayers == 1) { // singlePlayer, show GameOver either way
                        if(livesAvailable) {
                            InGameHUD hud = BetterTags.TagSystem.GameObjectForTag("hud").GetComponent<InGameHUD>();
                            hud.ShowSinglePlayerDeathDialog();
                        }
                        else {
                            CallSetState(ActorState.Dead);
                            GameOverScreen gm = BetterTags.TagSystem.GameObjectForTag("game_over_ui").GetComponent<GameOverScreen>();
                            gm.CallShow();
                        }
                    }
                    else { // multiplayer, only game out if everyone is dead
                        if(NoPlayersRemaining()) {
                            CallChangeAnimation("dead-no-lives", false);
                            GameOverScreen gm = BetterTags.TagSystem.GameObjectForTag("game_over_ui").GetComponent<GameOverScreen>();
                            gm.CallShow();
                        }
                        else {
                            CallChangeAnimation("dead-no-lives", false);
                            CreateRespawnObject();
                        }
                    }
                    break;
                default: // local and network MP
                    if(NoPlayersRemaining()) {
                        CallChangeAnimation("dead-no-lives", false);
                        GameOverScreen gm = BetterTags.TagSystem.GameObjectForTag("game_over_ui").GetComponent<GameOverScreen>();
                        gm.CallShow();
                    }
                    else {
                        CallChangeAnimation("dead-no-lives", false);
                        CreateRespawnObject();
                    }
                    break;
            }
            // A carried key gun is removed and dropped as loot slightly above the body on the
            // player's layer.
            if(Inventory.HasKeygun()) {
                Inventory.RemoveKeygun();
                GameObject keys = ScriptingUtils.SpawnLoot("base-loot_gun_keygun", transform.position);
                LootPickup lp = keys.GetComponent<LootPickup>();
                lp.CallSetLayerRecursively(gameObject.layer);
                lp.CallSetLootDestination(transform.position + new Vector3(0.0f, 0.33f, 0.0f), true);
            }
            // Every branch ends with no gun enabled; Ressurect re-equips it.
            CallDisableGun();
        }

        /// <summary>
        /// Game over only when every object tagged "player" reports dead; an empty list also
        /// returns true.
        /// </summary>
        public bool NoPlayersRemaining() {
            List<GameObject> players = BetterTags.TagSystem.AllGameObjectsForTag("player");
            foreach(GameObject o in players) {
                Player player = o.GetComponent<Player>();
                if(!player.IsDead) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The respawn marker is placed half a unit above the body, on the player's layer and tied
        /// to this player's number.
        /// </summary>
        private void CreateRespawnObject() {
            GameObject respawn = null;
            Vector3 pos = transform.position;
            // The offset is applied to a copy of the position, not to the player.
            pos.y += 0.5f;
            if(NetworkManager.IsNetworkedGame) {
                respawn = NetworkManager.Instantiate(RespawnPrefab, pos, Quaternion.identity, Vector3.one);
            }
            else {
                respawn = Instantiate(RespawnPrefab, pos, Quaternion.identity);
            }
            RespawnTarget rt = respawn.GetComponent<RespawnTarget>();
            rt.CallSetLayerRecursively(gameObject.layer);
            rt.CallSetPlayer(GetPlayerNumber());
        }

        /// <summary>
        /// The footstep loop plays only for the "run" animation and stops for any other.
        /// </summary>
        private void UpdateSound(string anim) {
            if(anim == "run") {
                Footsteps.PlayLoop();
            }
            else {
                Footsteps.StopLoop();
            }
        }

        /// <summary>
        /// Only the responsible machine broadcasts the change in a networked game.
        /// </summary>
        private void CallDisableGun() {
            if(NetworkManager.IsNetworkedGame) {
                if(NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Rpc("DisableGun", SendOptions.All);
                }
            }
            else {
                DisableGun();
            }
        }

        /// <summary>
        /// Disables the current gun but leaves Gun and CurrentGunIndex unchanged, so Ressurect can
        /// re-equip by index.
        /// </summary>
        [OwnerRpc]
        private void DisableGun() {
            EquipGun(-1); // special case for no gun equipped
        }

        private void CallEquipGun(int idx) {
            if(NetworkManager.IsNetworkedGame) {
                if(NetworkManager.ResponsibleForObject(NetworkObj)) {
                    Rpc("EquipGun", SendOptions.All, idx);
                }
            }
            else {
                EquipGun(idx);
            }
        }

        /// <summary>
        /// Gun instances are cached by type, so each gun type is built at most once per player and
        /// then reused.
        /// </summary>
        [OwnerRpc]
        internal void EquipGun(int idx) {
            // The previous gun is always disabled first, so at most one gun is enabled.
            if(Gun != null) {
                Gun.SetEnabled(false);
            }
            if(idx == -1) {
                return; // leaves no gun enabled
            }
            Inventory.CurrentGunIndex = idx;
            
            string type = Inventory.GetGunTypeForIndex(idx);
            // A cached gun for this type is reused and enabled.
            if(GunCollection.ContainsKey(type)) {
                Gun = GunCollection[type];
                Gun.SetEnabled(true);
            }
            else {
                // Otherwise the prefab is built and attached under GunAttachPoint.
                GameObject gunObj = Inventory.GetGunPrefab(idx);
                GameObject gun = Instantiate(gunObj);
                // The prefab's local offset is reapplied after parenting so the gun keeps its
                // position relative to the attach point.
                Vector3 originalPos = gun.transform.localPosition;
                gun.transform.parent = GunAttachPoint.transform;
                gun.transform.localPosition = originalPos;
                gun.transform.localRotation = Quaternion.identity;
                gun.transform.localScale = Vector3.one;

                // Applied to the whole player so the new child gun joins the player's layer.
                SetLayerRecursively(gameObject.layer, false);
                
                Gun g = gun.GetComponent<Gun>();
                g.Player = this;
                Gun = g;
                Gun.SetEnabled(true);

                // Cached by type for later equips and for GetGunAtIndex.
                GunCollection[type] = Gun;
            }
        }

        /// <summary>
        /// Returns only guns already built; a held gun that was never equipped yields null.
        /// </summary>
        public Gun GetGunAtIndex(int idx) {
            if(!Inventory.HasGunAtIndex(idx)) {
                return null;
            }

            string type = Inventory.GetGunTypeForIndex(idx);
            if(GunCollection.ContainsKey(type)) {
                return GunCollection[type];
            }
            return null;
        }

        /// <summary>
        /// Steps forward and wraps: with 3 guns, index 2 becomes 0.
        /// </summary>
        private void NextGun() {
            ++Inventory.CurrentGunIndex;
            if(Inventory.CurrentGunIndex >= Inventory.Guns.Count) {
                Inventory.CurrentGunIndex = 0;
            }
            CallChangeGun();
        }

        /// <summary>
        /// Steps back and wraps: with 3 guns, index 0 becomes 2.
        /// </summary>
        private void PrevGun() {
            --Inventory.CurrentGunIndex;
            if(Inventory.CurrentGunIndex < 0) {
                Inventory.CurrentGunIndex = Inventory.Guns.Count - 1;
            }
            CallChangeGun();
        }

        /// <summary>
        /// Knockback physics runs in the fixed step and only on the responsible machine.
        /// </summary>
        private void FixedUpdate() {
            if(NetworkManager.ResponsibleForObject(NetworkObj)) {
                switch(_state) {
                    case ActorState.Knockback:
                        HandleKnockback();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Order of a frame: transition check, lockout countdown, temporary pause, then either
        /// local control or remote interpolation, then pathing and visuals.
        /// </summary>
        private void Update() {
            if(_inTransition) {
                return;
            }
            // The lockout timer counts down even during the one-second pause that follows a
            // transition.
            if(_sinceTransition > 0.0f) {
                _sinceTransition -= Time.deltaTime;
            }
            // During the temporary pause the rest of Update, visuals included, is skipped.
            if(_temporaryPause > 0.0f) {
                _temporaryPause -= Time.deltaTime;
                return;
            }

            // While paused or in a menu the method returns, so pathing and visual updates below
            // are skipped on the responsible machine too.
            if(NetworkManager.ResponsibleForObject(NetworkObj)) {
                if(Paused || InMenus()) {
                    return;
                }
                // An interaction zone reads the same device the player is using.
                if(CurrentInteractionZone != null) {
                    CurrentInteractionZone.ProcessInput(GetDevice());
                }
                UpdateForState();
                UpdateStatusEffects();
                UpdateHealthRegen();
                UpdateInfrequentValues();
            }
            else {
                // we don't process joystick input on actors we can't modify 
                // just interpolate; note that we shouldn't be able to  be simultaneously controlled by multiple computers, so this should be fine
                if(_state == ActorState.Dead || _state == ActorState.Respawning) {
                    // Dead or respawning remote copies snap to the received position and skip the
                    // rest of Update.
                    transform.position = _correctPos;
                    return;
                }


                // Animation is driven by the received input direction; the zero look vector leaves
                // only movement to choose run or idle.
                Vector3 dir = _direction;

                //network animation update (client side)
                UpdateAnimation(dir, Vector2.zero);

                dir.Normalize();
                // scale is different on backfacing and sides; take the gun into account
                if(Gun != null && Gun.IsFiring) {
                    // While firing, the gun angle sets facing: above 90 and below 270 degrees
                    // flips the sprite, above 20 and below 160 shows the back. At 180 the sprite
                    // flips without showing the back; at 90 it shows the back without flipping.
                    float angle = Gun.GetAngle();
                    // ugly workaround for disappearing face 
                    transform.localScale = new Vector3(angle > 90.0f && angle < 270.0f ? -1 : 1, 1, 1);
                    BackFacing = angle > 20.0f && angle < 160.0f;
                }
                else {
                    // Without firing, facing follows the received direction: left flips, up shows
                    // the back.
                    transform.localScale = new Vector3(dir.x < 0.0f ? -1 : 1, 1, 1);
                    BackFacing = dir.y > 0.0f;
                }

                // move
                Vector3 predictedPos = GetPredictedPosition();
                // Squared distance compared with 10 squared, so the snap happens beyond 10 units.
                float dist = (transform.position - predictedPos).sqrMagnitude;
                // if we're really far apart, just snap into position
                if(dist < (10.0f * 10.0f)) {
                    _rigidbody.MovePosition(Vector3.Lerp(transform.position, GetPredictedPosition(), NetworkPositionLerpFactor));
                }
                else {
                    _rigidbody.MovePosition(predictedPos);
                }

                // Grows the elapsed time since the last packet so the predicted position keeps
                // advancing until NetDeserialize resets it.
                _timeDiff += GetDeltaTimeAsLong();
                UpdateSortOrder();

                if(Gun != null) {
                    Gun.UpdateView();
                }
            }


            // worst hax
            if(!NetworkManager.IsNetworkedGame || NetworkManager.IsServer) {
                // Pathing runs only offline or on the server; the map is built lazily on first
                // need.
                Vector3 pos = transform.position;
                if(PathingMap == null) {
                    CreatePathingMap();
                }
                if(PathingMap != null) {
                    // Cells come from flooring the position: (3.7, -0.2) falls in cell (3, -1).
                    PathX = Mathf.FloorToInt(pos.x);
                    PathY = Mathf.FloorToInt(pos.y);
                    // Work is queued only when the cell changes and the player is on the map's
                    // layer.
                    if((PathX != LastPathX || PathY != LastPathY) && (gameObject.layer == PathingMap.Layer)) {
                        // The queued work reads PathX and PathY when it runs, not when it is
                        // queued.
                        ThreadPool.QueueUserWorkItem(UpdatePathingMap);
                        LastPathX = PathX;
                        LastPathY = PathY;
                    }
                }                
            }

            // Visual updates run on both local and remote copies unless an earlier return skipped
            // them.
            _actorAnimator.UpdateAnimator();
            _destroyable.FlashIfNeeded();
            DrawNetworkDebug();
            UpdateOcclusion();
        }

        /// <summary>
        /// Runs on a thread-pool thread and refreshes the map's weights around the player's current
        /// cell.
        /// </summary>
        private void UpdatePathingMap(object state) {
            PathingMap.UpdateWeights(PathX, PathY);
}

        /// <summary>
        /// Does nothing until UpdateInventoryWithPlayerInfo enables the periodic push.
        /// </summary>
        private void UpdateInfrequentValues() {
            if(!_sendInfrequent) {
                return;
            }
            // Die also calls this, so a death frame adds deltaTime a second time.
            _sinceLastInfrequentUpdate += Time.deltaTime;

            if(_sinceLastInfrequentUpdate >= InfrequentUpdateRate) {
                PersistentGameInfo.Instance.CallSetCoins(_playerIndex, _coins, Inventory.Coins);
                PersistentGameInfo.Instance.CallSetKills(_playerIndex, _kills);
                PersistentGameInfo.Instance.CallSetDeaths(_playerIndex, _deaths);
                // Subtracting the rate keeps the leftover: 0.52 s with a 0.5 s rate carries 0.02 s
                // into the next interval.
                _sinceLastInfrequentUpdate -= InfrequentUpdateRate;
            }
        }

        /// <summary>
        /// Movement, gun switching and loot run only in Idle, Running or Dashing; dash recharge and
        /// combo decay run in every state.
        /// </summary>
        private void UpdateForState() {
            switch(_state) {
                case ActorState.Idle:
                case ActorState.Running:
                case ActorState.Dashing:
                    HandleMovement();
                    UpdateGunSelection();
                    UpdateLootPickup();
                    break;
                case ActorState.Respawning:
                    UpdateRespawning();
                    break;
                case ActorState.Dead:
                case ActorState.Frozen:
                    _rigidbody.Sleep();
                    _direction = Vector3.zero;
                    break;
            }
            UpdateDashTimer();
            UpdateCombo();
        }

        /// <summary>
        /// Entering Dashing turns on invincibility, the trail and a dust cloud; any other state
        /// turns invincibility and the trail off, which also ends a dash's invincibility.
        /// </summary>
        protected override void OnStateChange(int stateval) {
            base.OnStateChange(stateval);
            ActorState state = ((ActorState)stateval);
            switch(state) {
                case ActorState.Dashing:
                    _destroyable.Invincible = true;
                    DashEffect.SetVisible(true);
                    SpawnEffect(DashCloudPrefab, 0.0f, DashCloudYOffset, 0.0f);
                    break;
                default:
                    _destroyable.Invincible = false;
                    DashEffect.SetVisible(false);
                    break;
            }
        }

        /// <summary>
        /// Spawns a local-only effect offset from the player at z 0 and on the player's layer.
        /// </summary>
        private void SpawnEffect(string prefabName, float x, float y, float angle) {
            Vector3 pos = transform.position;
            GameObject effect = NetworkManager.SpawnLocalObject(prefabName, new Vector3(pos.x + x, pos.y + y, 0.0f), Quaternion.Euler(0, 0, angle));

            // When the effect flips, it faces left while moving left and right otherwise.
            Vector3 fixedDir = (_direction.x >= 0.0f) ? Vector3.one : new Vector3(-1.0f, 1.0f, 1.0f);
            if(ShouldFlip) {
                effect.transform.localScale = fixedDir;
            }

            effect.SetLayer(gameObject.layer, true);
        }

        // state action methods
        private void UpdateRespawning() {
            // Holds the player still while in Respawning.
            if(_state != ActorState.Respawning) {
                return;
            }
            FreezeMovement(); // freeze in place
        }

        /// <summary>
        /// Only the nearest loot, first after sorting, is offered; with none, both prompts are
        /// hidden.
        /// </summary>
        private void UpdateLootPickup() {
            FindIntersectingPickups();
            // Loot that needs purchase uses the shop prompt; everything else uses the pickup
            // prompt.
            if(_lootUnderPlayer.Count > 0) {
                LootPickup firstLoot = _lootUnderPlayer[0];
                ShopItem si = firstLoot.GetComponent<ShopItem>();
                if(si != null && si.RequiresPurchase) {
                    HandleShopLoot(si);
                }
                else {
                    HandleNormalLoot(firstLoot);
                }
            }
            else {
                PurchaseIndicator.Hide();
                PickupIndicator.Hide();
            }
        }

        private void HandleShopLoot(ShopItem loot) {
            InputDevice device = GetDevice();
            PurchaseIndicator.Show(loot);
            // The purchase prompt is hidden only when the purchase succeeds; a failed purchase
            // leaves it open.
            if(device.Action1.WasPressed) {
                if(loot.CallPurchase(this)) {
                    PurchaseIndicator.Hide();
                }
            }
        }

        /// <summary>
        /// Pressing Action1 collects the nearest loot for this player.
        /// </summary>
        private void HandleNormalLoot(LootPickup loot) {
            InputDevice device = GetDevice();
            PickupIndicator.Show(loot);
            if(device.Action1.WasPressed) {
                loot.CallLootCollect(this);
            }
        }

        /// <summary>
        /// When both bumpers are pressed in one frame, only the left one acts.
        /// </summary>
        private void UpdateGunSelection() {
            InputDevice device = GetDevice();
            if(device.LeftBumper.WasPressed) {
                PrevGun();
            }
            else if(device.RightBumper.WasPressed) {
                NextGun();
            }
        }

        /// <summary>
        /// AI-driven players skip every input step here, the pause button included.
        /// </summary>
        private void HandleMovement() {
            if(AIDriven) { // when ai driven, movement is handled externally
                return;
            }

            // The left stick moves and the right stick aims.
            InputDevice device = GetDevice();
            Vector2 dir = device.LeftStick.Vector;
            Vector2 look = device.RightStick.Vector;

            // Start or Options opens the pause menu and skips the rest of this frame's input.
            if(device.GetControl(InputControlType.Start).WasPressed || device.GetControl(InputControlType.Options).WasPressed) {
                GetPauseMenu().SetVisible(true);
                return;
            }

            // arrow keys for move, WASD for aim, {SPACE} for fire
            bool keyboardControls = device.Name == KeyboardControls.KeyboardControlsName;
            // With the keyboard device, aim comes from the mouse instead of the right stick.
            if(keyboardControls) { // only keyboard/mouse; allow mouse to set aim direction
                dir.Normalize();

                Camera cam = TagSystem.GameObjectForTag("camera").GetComponent<Camera>();
                // Using the camera's negated z as depth projects the mouse onto the plane where z
                // is 0, the plane the player moves in.
                Vector3 mouseWorld = new Vector3(Input.mousePosition.x, Input.mousePosition.y, -cam.transform.position.z);
                mouseWorld = cam.ScreenToWorldPoint(mouseWorld);
                mouseWorld.z = 0.0f;
                // Aim is measured from the gun when one exists, otherwise from the player.
                if(Gun != null) {
                    look = mouseWorld - Gun.transform.position;
                }
                else {
                    look = mouseWorld - transform.position;
                }
                look.Normalize();
            }

            // handle cursor visibility 
            if(Cursor.visible != keyboardControls) {
                // The cursor shows only while keyboard controls are in use, and is set only when
                // it differs.
                Cursor.visible = keyboardControls;
            }

            HandleMovement(dir, look, keyboardControls);

            // A dash is attempted when either trigger exceeds 0.15 while the window has focus.
            bool attemptDash = false;
            float left = device.LeftTrigger.Value;
            float right = device.RightTrigger.Value;
            _left = left;
            _right = right;
            if(_hasFocus) {
                if(left > 0.15f || right > 0.15f) {
                    attemptDash = true;
                }
            }
            if(attemptDash && CanDash()) {
                // With the stick almost still, below 0.05, the dash follows the sprite's facing,
                // +1 or -1 on x from localScale.
                if(dir.magnitude < 0.05f) {
                    dir = new Vector2(transform.localScale.x, 0.0f); // continue on previous heading
                }
                StartDash(dir);
            }

            if(Gun != null) {
                Gun.UpdateView();
            }
        }

        /// <summary>
        /// The pause menu is found by tag once and cached.
        /// </summary>
        private PauseMenu GetPauseMenu() {
            if(_pauseMenu == null) {
                _pauseMenu = TagSystem.GameObjectForTag("pause_menu").GetComponent<PauseMenu>();
            }
            return _pauseMenu;
        }

        private bool InMenus() {
            return GetPauseMenu().IsVisible();
        }

        /// <summary>
        /// Local multiplayer uses this player's own device; every other game type uses InControl's
        /// active device.
        /// </summary>
        public InputDevice GetDevice() {
            switch(PersistentGameInfo.Instance.GameType) {
                case GameType.LocalMP:
                    return Device;
                case GameType.NetworkMP:
                default:
                    return InputManager.ActiveDevice;
            }
        }

        /// <summary>
        /// _direction is what NetSerialize sends and what remote copies use for animation and
        /// facing.
        /// </summary>
        public void HandleMovement(Vector2 dir, Vector2 look, bool usingKeyboard) {
            _direction = dir;
            switch(_state) {
                case ActorState.Dashing:
                    HandleDashMovement(dir, look, usingKeyboard);
                    break;
                default:
                    HandleStandardMovement(dir, look, usingKeyboard);
                    break;
            }
        }

        /// <summary>
        /// Ready once time since the last dash reaches the modified recharge time, 1.5 s by
        /// default.
        /// </summary>
        private bool CanDash() {
            return _sinceLastDash >= GetModifiedStat(DashRechargeTime, EffectStatOptions.DashRechargeTime);
        }

        /// <summary>
        /// The timer is held during a dash and clamped at the recharge time, so it never
        /// overshoots.
        /// </summary>
        private void UpdateDashTimer() {
            if(_state != ActorState.Dashing) {
                _sinceLastDash = Mathf.Clamp(_sinceLastDash + Time.deltaTime, 0.0f, GetModifiedStat(DashRechargeTime, EffectStatOptions.DashRechargeTime));
            }
        }

        /// <summary>
        /// Fraction of recharge from 0 to 1 for the HUD.
        /// </summary>
        public float GetDashRechargePercentage() {
            return Mathf.Clamp01(_sinceLastDash / GetModifiedStat(DashRechargeTime, EffectStatOptions.DashRechargeTime));
        }

        /// <summary>
        /// Enters Dashing, whose state change also sets invincibility, stores the direction, stops
        /// firing and restarts the recharge.
        /// </summary>
        private void StartDash(Vector2 dir) {
            CallSetState(ActorState.Dashing);
            
            Destroyable d = GetComponent<Destroyable>();
            d.Invincible = true;

            d.CallFlash(Color.white, 0.05f, false);
            // Dash direction is fixed at the start and ignores later stick input.
            _dashDir = dir;
            _dashTime = 0.0f;
            CallStopFiring();
            _sinceLastDash = 0.0f;
        }

        /// <summary>
        /// Moves along the stored direction at the modified dash speed; the current dir and look
        /// are ignored.
        /// </summary>
        private void HandleDashMovement(Vector2 dir, Vector2 look, bool usingKeyboard) {
            UpdatePosition(_dashDir, GetModifiedStat(DashSpeed, EffectStatOptions.DashSpeed));
            _dashTime += Time.deltaTime;
            // After DashTime, 0.1 s by default, invincibility ends, the recharge restarts and the
            // player returns to Idle.
            if(_dashTime >= DashTime) {
                Destroyable d = GetComponent<Destroyable>();
                d.Invincible = false;
                _sinceLastDash = 0.0f;
                CallSetState(ActorState.Idle);
            }
        }

        /// <summary>
        /// Aim counts twice as much as movement: dir (1, 0) and look (0, 1) sum to (1, 2),
        /// normalized to about (0.447, 0.894).
        /// </summary>
        private void HandleStandardMovement(Vector2 dir, Vector2 look, bool usingKeyboard) {
            // both movement and look vectors update velocity, with look having more weight
            // velocity is used to shift sprites around
            Velocity = (dir + (2.0f * look)).normalized;

            // update dir to be in movement direction when not shooting a gun
            float lookX = (look.x != 0.0f) ? look.x : dir.x;
            // Facing falls back to the movement direction on each axis where aim is zero.
            float lookY = (look.y != 0.0f) ? look.y : dir.y;

            UpdateAnimation(dir, look);

            // During kickback the force is added to the movement velocity and the result's length
            // becomes the speed: dir (1, 0) at speed 2 with force (-3, 0, 0) gives (-1, 0, 0),
            // moving back at speed 1.
            if(_gunKickbackTime > 0.0f) {
                Vector3 actualVelocity = dir * GetSpeed();
                actualVelocity += _gunKickbackForce;
                float mag = actualVelocity.magnitude;
                Vector3 actualDir = actualVelocity.normalized;
                UpdatePosition(actualDir, mag);
                _gunKickbackTime -= Time.deltaTime;
            }
            else {
                UpdatePosition(dir, GetSpeed());
            }

            // Facing and gun angle follow the aim only when the gun allows rotation.
            if(Gun.CanRotate()) {
                UpdateFacing(lookX, lookY);
                Gun.SetAngle(look);
            }

            // With the keyboard, firing follows the "Button19" control; start and stop are sent
            // only when the gun's firing state differs.
            if(usingKeyboard) { // mouse overrides keyboard
                if(GetDevice().GetControlByName("Button19").IsPressed && !Gun.IsFiring) {
                    CallStartFiring();
                }
                else if(!GetDevice().GetControlByName("Button19").IsPressed && Gun.IsFiring) {
                    CallStopFiring();
                }
            }
            else {
                // With a controller, any non-zero aim fires and releasing the aim stops firing.
                if(look.sqrMagnitude > 0.0f && !Gun.IsFiring) {
                    CallStartFiring();
                }
                else if(look.sqrMagnitude == 0.0f && Gun.IsFiring) {
                    CallStopFiring();
                }
            }
        }

        /// <summary>
        /// Any movement above 0.01 plays "run", otherwise "idle".
        /// </summary>
        private void UpdateAnimation(Vector2 dir, Vector2 look) {
            if(dir.magnitude > 0.01f) {
                CallChangeAnimation("run", false);
            }
            else {
                CallChangeAnimation("idle", false);
            }
        }

        // (Private) RPC 
        private void CallChangeGun() {
            // Sends the already updated index so every peer equips the same gun.
            if(NetworkManager.IsNetworkedGame) {
                Rpc("ChangeGun", SendOptions.All, Inventory.CurrentGunIndex); // only server can call this
            }
            else {
                ChangeGun(Inventory.CurrentGunIndex);
            }
        }

        /// <summary>
        /// Stores the index and equips that gun.
        /// </summary>
        [OwnerRpc]
        private void ChangeGun(int idx) {
            Inventory.CurrentGunIndex = idx;
            EquipGun(idx);
        }

        /// <summary>
        /// The current angle is sent so every peer starts firing at the same aim.
        /// </summary>
        private void CallStartFiring() {
            if(NetworkManager.IsNetworkedGame) {
                Rpc("StartFiring", SendOptions.All, Gun.GetAngle()); // only server can call this
            }
            else {
                StartFiring(Gun.GetAngle());
            }
        }

        /// <summary>
        /// Firing is skipped when no gun is equipped.
        /// </summary>
        [OwnerRpc]
        private void StartFiring(float angle) {
            if(Gun != null) {
               Gun.StartFiring(angle);
            }
        }

        private void CallStopFiring() {
            if(NetworkManager.IsNetworkedGame) {
                Rpc("StopFiring", SendOptions.All); // only server can call this
            }
            else {
                StopFiring();
            }
        }

        /// <summary>
        /// Stopping is skipped when no gun is equipped.
        /// </summary>
        [OwnerRpc]
        private void StopFiring() {
            if(Gun != null) {
               Gun.StopFiring();
            }
        }

        // Networking
        public void CallAddCoins(int amt, bool useModifier = true) {
            // Only positive amounts get the bonus-coins modifier, rounded; zero and negative
            // amounts, such as spending, pass unchanged.
            int amtToAdd = amt;
            // If the modifier turns 10 into 12.6, 13 coins are sent.
            if(useModifier && amt > 0) {
                amtToAdd = Mathf.RoundToInt(GetModifiedStat(amt, EffectStatOptions.BonusCoins));
            }
            if(NetworkManager.IsNetworkedGame) {
                Rpc("AddCoins", SendOptions.All, amtToAdd);
            }
            else {
                AddCoins(amtToAdd);
            }
        }

        /// <summary>
        /// Applies a coin change on each machine that receives it.
        /// </summary>
        [UncheckedRpc]
        public void AddCoins(int amt) {
            // _coins and the game stats count only coins gained, so spending lowers the balance
            // but not the earned total.
            if(amt > 0) {
                _coins += amt;
                GameStats.IncrementPlayerCoins(_playerIndex, amt);
            }
            // The balance takes both gains and losses: -30 lowers Inventory.Coins by 30.
            Inventory.Coins += amt;
        }

        /// <summary>
        /// The shake is sent to the owner, whose camera and controller it affects.
        /// </summary>
        public void CallShakeCamera(float duration, float magnitude) {
            if(NetworkManager.IsNetworkedGame) {
                Rpc("ShakePlayerCamera", NetworkObj.OwnerId, duration, magnitude);
            }
            else {
                ShakePlayerCamera(duration, magnitude);
            }
        }

        [UncheckedRpc]
        private void ShakePlayerCamera(float duration, float magnitude) {
            CameraShake.ShakePlayerCamera(duration, magnitude);
            // Vibration uses twice the shake magnitude.
            Vibration.Vibrate(duration, magnitude * 2.0f);
        }
        
        // private methods 
        private void FindIntersectingPickups() {
            // Checks a sphere of radius 0.5 centered half a unit above the player, only on the
            // player's own layer.
            Collider[] results = Physics.OverlapSphere(transform.position + new Vector3(0.0f, 0.5f, 0.0f), 0.5f, 1 << gameObject.layer);
            _lootUnderPlayer.Clear();
            foreach(Collider c in results) {
                if(c.gameObject.HasTag("loot")) {
                    LootPickup lootPickup = c.GetComponent<LootPickup>();
                    if(lootPickup != null && !lootPickup.AutoPickup) {
                        _lootUnderPlayer.Add(lootPickup);
                    }
                }
            }

            // Loot tagged "loot" that is collected automatically is left out, since it needs no
            // prompt.
            if(_lootUnderPlayer.Count == 0) {
                return;
            }
            
            // Sorted by squared distance, nearest first, so UpdateLootPickup can take the first
            // entry.
            _lootUnderPlayer.Sort((LootPickup a, LootPickup b) => {
                float sqrDistA = (a.transform.position - transform.position).sqrMagnitude;
                float sqrDistB = (b.transform.position - transform.position).sqrMagnitude;
                return sqrDistA.CompareTo(sqrDistB);
            });
        }

        /// <summary>
        /// Plays the combo up or down animation and sound.
        /// </summary>
        private void ShowCombo(bool isUp) {
            if(isUp) {
                ComboEffect.PlaySpecificAnimation("Weapon Combo Up");
                // Pitch rises with level: level 1 gives 1.0 and level 3 gives 1.5.
                float freqMod = 1.0f + ((ComboLevel - 1) * 0.25f);
                PlaySFXAtPosition(ComboUpSFX, freqMod);
            }
            else {
                ComboEffect.PlaySpecificAnimation("Weapon Combo Down");
                PlaySFXAtPosition(ComboDownSFX, 1.0f);
            }
        }

        // network
        public override bool HasData() { // may stop sending on respawn
            // No state is sent while a level transition is in progress.
            return !_inTransition;
        }

        /// <summary>
        /// Writes position, direction, gun angle, combo level, combo count and dash timer after the
        /// base state; NetDeserialize must read them in the same order.
        /// </summary>
        public override void NetSerialize(BinaryWriter writer) {
            // serialize state
            base.NetSerialize(writer); 
            // Position and direction are packed into one int each by DataPacking.
            int posInt = DataPacking.PosToInt(transform.position);
            int dirInt = DataPacking.DirToInt(_direction);
            float angle = 0.0f;
            if(Gun != null) {
                angle = Gun.GetAngle(); // should takle into account left/right flip
            }
            // The angle keeps one decimal: 123.45 degrees is sent as 1234 and read back as 123.4.
            short angleShort = (short)(angle * 10.0f);
            short comboLevelShort = (short)(ComboLevel);
            short comboCountShort = (short)(ComboCount);
            // The dash timer keeps two decimals: 1.234 s is sent as 123 and read back as 1.23.
            short sinceLastDash = (short)(_sinceLastDash * 100.0f);

            writer.Write(posInt);
            writer.Write(dirInt);
            writer.Write(angleShort);
            writer.Write(comboLevelShort);
            writer.Write(comboCountShort);
            writer.Write(sinceLastDash);
        }

        /// <summary>
        /// Reads the fields written by NetSerialize and applies them only when the packet is not
        /// older than the last one applied.
        /// </summary>
        public override void NetDeserialize(BinaryReader reader, long timestamp) {
            base.NetDeserialize(reader, timestamp);
            // All six values are read before the age check, so the reader's position is the same
            // whether or not the packet is applied.
            int posInt = reader.ReadInt32();
            int dirInt = reader.ReadInt32();
            short angleShort = reader.ReadInt16();
            short comboLevelShort = reader.ReadInt16();
            short comboCountShort = reader.ReadInt16();
            short sinceLastDashShort = reader.ReadInt16();

            // strict ordering of packets... don't accept packet if timestamp < currentstamp!
            if(timestamp < _lastTime) {
                return;
            }
            // The newest accepted timestamp, used for the age check above.
            _lastTime = timestamp;

            // Remote copies move toward this position in Update and snap to it when dead or
            // respawning.
            _correctPos = DataPacking.IntToPos(posInt);
            _direction = DataPacking.IntToDir(dirInt);
            float angle = angleShort / 10.0f;
            if(Gun != null) {
                Gun.SetAngle(angle); // should takle into account left/right flip
            }

            int oldComboLevel = ComboLevel;
            // updated combo level
            ComboLevel = comboLevelShort;
            ComboCount = comboCountShort;
            // Lets remote copies show the dash recharge.
            _sinceLastDash = sinceLastDashShort / 100.0f;
            // Combo effects play only on a level change: down when it reaches 0, otherwise up,
            // even for a drop between non-zero levels.
            if(ComboLevel != oldComboLevel) {
                // network experiences data loss; we only show the up/down sprite for the first two levels
                // if we go from 2 to 1, we don't accurately get the down level
                // or if we attempt to skip 2 levels; upper levels are negligible
                if(ComboLevel == 0) {
                    ShowCombo(false);
                }
                else {
                    ShowCombo(true);
                }
            }
            // Time since the packet was stamped, by server time and at least zero; Update adds
            // local frame time until the next packet.
            _timeDiff = NetworkManager.ServerTime - timestamp;
            if(_timeDiff < 0) {
                _timeDiff = 0L;
            }
        }

        /// <summary>
        /// Broadcast to every peer in a networked game.
        /// </summary>
        public void CallFreezePlayer(bool isFrozen) {
            if(NetworkManager.IsNetworkedGame) {
                Rpc("FreezePlayer", SendOptions.All, isFrozen);
            }
            else {
                FreezePlayer(isFrozen);
            }
        }

        [OwnerRpc]
        protected void FreezePlayer(bool isFrozen) {
            _state = isFrozen ? ActorState.Frozen : ActorState.Idle;
            // A very large mass and no collision detection stop the frozen player from being
            // pushed; unfreezing restores mass 10.
            _rigidbody.mass = isFrozen ? 100000000.0f : 10.0f;
            _rigidbody.detectCollisions = !isFrozen;
            if(isFrozen) {
                _rigidbody.velocity = Vector3.zero;
            }
        }

        // network debug
        private void DrawNetworkDebug() {
            // Blue marks the current position; for remote copies the line to the received
            // position, that position in green and the prediction in magenta show the gap.
            DDraw.DrawBox(transform.position, Color.blue);
            if(NetworkManager.IsNetworkedGame && !NetworkObj.IsMine) {
                DDraw.DrawLine(_correctPos, transform.position, Color.red, 1u);
                DDraw.DrawBox(_correctPos, Color.green, 1u);
                DDraw.DrawBox(GetPredictedPosition(), Color.magenta, 1u);
            }
        }

        // constants
        public float DashCloudYOffset = -0.5f;
        /// <summary>
        /// Share of the gap to the predicted position closed each frame on remote copies.
        /// </summary>
        public float NetworkPositionLerpFactor = 0.1f;

        // private fields
        private bool _hasFocus = true;
        // _direction and Velocity do the same thing,
        // but we keep them separate to allow separated handling of input direction (facing) and velocity (actual movement)
        // in the future, we might consider checking _state to separate velocity differently (ex. having velolcity not reflect run/backrun changes)

        private Dictionary<string, Gun> GunCollection = new Dictionary<string, Gun>(20);

        // public fields
        public Gun Gun;
        /// <summary>
        /// Parent for gun instances built by EquipGun.
        /// </summary>
        public GameObject GunAttachPoint;
        /// <summary>
        /// Indexed by the player's color index.
        /// </summary>
        public List<Texture2D> PlayerColorSchemes;
        /// <summary>
        /// Weighted blend of movement and aim set by HandleStandardMovement.
        /// </summary>
        public Vector2 Velocity = Vector2.zero; // normalized

        /// <summary>
        /// Holds guns, current gun index, coins and items.
        /// </summary>
        public Inventory Inventory;
        public bool AIDriven = false; // is being controlled by AI? player control is ignored
        
        /// <summary>
        /// Not read or written elsewhere in this class.
        /// </summary>
        public ZoneTransition LastTransition = null;

        public PickupIndicator PickupIndicator;
        /// <summary>
        /// The purchase prompt shown for shop items.
        /// </summary>
        public PurchaseDialog PurchaseIndicator;
        public ItemEquippedNotifier ItemNotifier;
        public SoundEffectPlayer Footsteps;

        /// <summary>
        /// Used only in local multiplayer; other game types read the active device.
        /// </summary>
        public InputDevice Device = null; // controller is player specific

        /// <summary>
        /// Marker spawned by CreateRespawnObject when other players are still alive.
        /// </summary>
        public GameObject RespawnPrefab;

        /// <summary>
        /// Base dash speed before stat modifiers.
        /// </summary>
        public float DashSpeed = 3.0f;
        /// <summary>
        /// Dash length in seconds, not modified by stats.
        /// </summary>
        public float DashTime = 0.1f;
        /// <summary>
        /// Base seconds between dashes before stat modifiers.
        /// </summary>
        public float DashRechargeTime = 1.5f;
        public ActorTrailEffect DashEffect;
        public string DashCloudPrefab;

        /// <summary>
        /// Highest combo level, which sets the top damage modifier and the combo count cap.
        /// </summary>
        public int MaxComboLevel = 3;
        /// <summary>
        /// Base kills per combo level; relics can lower it.
        /// </summary>
        public int KillsPerComboLevel = 5;
        /// <summary>
        /// Base seconds without a kill or hit before a combo resets.
        /// </summary>
        public float ComboCooldownTimer = 3.0f;
        /// <summary>
        /// Combo kills, from 0 up to kills per level times MaxComboLevel; sent as a short.
        /// </summary>
        public int ComboCount = 0;
        /// <summary>
        /// Combo level from 0 to MaxComboLevel; also set on remote copies by NetDeserialize.
        /// </summary>
        public int ComboLevel = 0;
        public SpriteAnimator ComboEffect;
        public string ComboUpSFX;
        public string ComboDownSFX;

        /// <summary>
        /// Seconds between pushes of coins, kills and deaths to PersistentGameInfo.
        /// </summary>
        public float InfrequentUpdateRate = 0.5f;
        /// <summary>
        /// When true, the responsible machine skips input and state updates.
        /// </summary>
        public bool Paused;

        public InteractionTrigger CurrentInteractionZone = null;

        /// <summary>
        /// Built lazily in Update and rebuilt after each level transition.
        /// </summary>
        public DijkstraMap PathingMap;
        /// <summary>
        /// Current cell, read by the thread-pool work in UpdatePathingMap.
        /// </summary>
        private int PathX;
        private int PathY;
        /// <summary>
        /// Last cell for which an update was queued; -1 after a transition.
        /// </summary>
        private int LastPathX;
        private int LastPathY;

        /// <summary>
        /// Marker under the player colored by player index.
        /// </summary>
        public SpriteRenderer PlayerCircle;
        public Color[] PlayerCircleColors;

        /// <summary>
        /// Drives controller vibration during camera shakes.
        /// </summary>
        public VibrationController Vibration;

        // private fields                
        private float _sinceLastHit = 0.0f;
        /// <summary>
        /// Time carried toward the next periodic push.
        /// </summary>
        private float _sinceLastInfrequentUpdate = 0.0f;

        /// <summary>
        /// Player number from SetPlayerNumber; indexes the stored info, stats and HUD.
        /// </summary>
        private int _playerIndex;
        private int _playerColorIndex;

        /// <summary>
        /// Time spent in the current dash.
        /// </summary>
        private float _dashTime = 0.0f;
        private Vector2 _dashDir;
        /// <summary>
        /// Time since the last dash, clamped at the recharge time and sent with two decimals.
        /// </summary>
        private float _sinceLastDash = 0.0f;

        /// <summary>
        /// Counted here and pushed periodically to PersistentGameInfo.
        /// </summary>
        private int _kills;
        /// <summary>
        /// Coins gained in total; spending does not lower it.
        /// </summary>
        private int _coins;
        private int _deaths;

        /// <summary>
        /// Set by UpdateInventoryWithPlayerInfo to turn on the periodic push.
        /// </summary>
        private bool _sendInfrequent;
        private bool _inTransition = false;
        /// <summary>
        /// Remaining kickback time and the force added during it.
        /// </summary>
        private float _gunKickbackTime;
        private Vector3 _gunKickbackForce;

        /// <summary>
        /// Non-automatic loot near the player, nearest first, rebuilt each frame by
        /// FindIntersectingPickups.
        /// </summary>
        List<LootPickup> _lootUnderPlayer;

        /// <summary>
        /// Seconds Update stays idle after a transition.
        /// </summary>
        private float _temporaryPause = 0.0f;
        /// <summary>
        /// Seconds left in the lockout read by CanTransition.
        /// </summary>
        private float _sinceTransition = 0.0f;

        /// <summary>
        /// Cached by GetPauseMenu.
        /// </summary>
        private PauseMenu _pauseMenu;

        /// <summary>
        /// Last raw trigger values read by HandleMovement.
        /// </summary>
        public float _left;
        public float _right;
    }
}
