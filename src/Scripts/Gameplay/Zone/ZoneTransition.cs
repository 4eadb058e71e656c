/*
 * Trigger volume that moves all players to another zone layer once every living player stands in
 * it, or ends the run when it is a victory trigger. Entering players join an active set, and the
 * object's responsible peer compares that set with the live player count before telling each
 * player to move to Position plus a per-player offset. While locked, the trigger ignores players
 * and polls for the objective tagged for its layer, unlocking once that objective is complete.
 * Setup and lock changes go through Call methods that send an RPC in networked games and call
 * directly otherwise.
 */
using Alsatix.Networking;
using UnityEngine;
using System.Collections.Generic;
using BetterTags;


namespace Alsatix.Monocles
{
    public class ZoneTransition : MonocleBehavior
    {
        /// <summary>
        /// Players currently inside the trigger who are able to transition. Dead or null entries
        /// are pruned on each entry, and players are removed when they exit.
        /// </summary>
        private readonly List<Player> _activeSet = new List<Player>();

        /// <summary>
        /// Arrival offsets indexed by player number, covering player numbers 0 to 3. E.g. player 1
        /// lands at Position + (3,0).
        /// </summary>
        private readonly Vector3[] _transitionOffsets = 
        {
            new Vector3(-1.0f, 0.0f),
            new Vector3(3.0f, 0.0f),
            new Vector3(-1.0f, 1.0f),
            new Vector3(3.0f, 1.0f)
        };

        /// <summary>
        /// Indicator created when a downward transition unlocks; SetInfo destroys it if the
        /// transition is switched to point up.
        /// </summary>
        private GameObject _dirIndicator;
        /// <summary>
        /// Set by SetInfo; only downward transitions get a direction indicator when they unlock.
        /// </summary>
        private bool _isDown;
        /// <summary>
        /// Objective found by tag in Update and cached once it is found.
        /// </summary>
        private Objective _toComplete;

        public Sprite           DirectionIndicatorSprite;
        public SpriteRenderer   DownSprite;
        /// <summary>
        /// While true, enter and exit events are ignored and Update polls the objective.
        /// </summary>
        public bool             IsLocked;
        public bool             IsVictoryTrigger;
        public SpriteRenderer   LockSprite;

        public SpriteRenderer NotifierSprite;

        /// <summary>
        /// Base destination handed to each player, with that player's offset added.
        /// </summary>
        public Vector3 Position;
        public ZoneLayer ToLayer;

        public SpriteRenderer UpSprite;

        protected override void Start()
        {
            base.Start();

            if (NetworkManager.ResponsibleForObject(NetworkObj))
            {
                // Only the responsible peer clears traps. It destroys objects tagged trap on this
                // Unity layer within the collider's width plus one unit, e.g. within 3 units for a
                // collider 2 units wide.
                var trapRadius = GetComponent<Collider>().bounds.size.x + 1.0f;
                var colliders = Physics.OverlapSphere(transform.position, trapRadius, 1 << gameObject.layer);
                foreach (var col in colliders)
                {
                    if (col.gameObject.HasTag("trap"))
                    {
                        NetworkManager.Destroy(col.gameObject);
                    }
                }
            }
        }

        private void OnTriggerEnter(Collider c)
        {
            if (IsLocked)
            {
                return;
            }

            var player = c.GetComponent<Player>();
            // Players already flagged as in transition do not join the set.
            if (player == null || player.InTransition)
            {
                return;
            }
            HandleMultiEnterLogic(player);
        }

        private void HandleMultiEnterLogic(Player player)
        {
            // A player is added only if it can transition and is not already in the set.
            if ((player != null) && (!player.InTransition) && player.CanTransition && (!_activeSet.Contains(player)))
            {
                _activeSet.Add(player);
            }

            // The loop runs backwards so that RemoveAt does not skip the element after a removed
            // one.
            for (var i = _activeSet.Count - 1; i >= 0; --i)
            {
                if ((_activeSet[i] == null) || (_activeSet[i].IsDead))
                {
                    _activeSet.RemoveAt(i);
                }
            }

            // Every peer keeps its own set, which Update uses for the notifier sprite, but only
            // the responsible peer starts a transition.
            if (!NetworkManager.ResponsibleForObject(NetworkObj))
            {
                return;
            }

            if (_activeSet.Count == 0)
            {
                return;
            }

            // The set is compared with the number of living tagged players. E.g. with three
            // players and one dead, two living players in the set start the transition.
            if (_activeSet.Count == GetLivePlayers())
            {
                // The victory path returns without clearing the set.
                if (IsVictoryTrigger)
                {
                    DoVictory();
                    return;
                }
                _activeSet.Clear();
                StartTransition();
            }
        }

        private void StartTransition()
        {
            var players = GetAllPlayers();

            foreach (var p in players)
            {
                // Every tagged player is sent, dead or alive, and each player's number selects its
                // offset.
                p.CallLevelTransition(ToLayer, Position + _transitionOffsets[p.GetPlayerNumber()]);
            }
        }

        private int GetLivePlayers()
        {
            // Counts the objects tagged player whose Player component is not dead.
            var playerGameObjs = TagSystem.AllGameObjectsForTag("player");

            var numPlayers = 0;
            foreach (var pObj in playerGameObjs)
            {
                var p = pObj.GetComponent<Player>();
                if (!p.IsDead)
                {
                    numPlayers++;
                }
            }

            return numPlayers;
        }

        /// <summary>
        /// Returns the Player component of each object tagged player.
        /// </summary>
        public List<Player> GetAllPlayers()
        {
            var playerList = new List<Player>();

            var playerGameObjs = TagSystem.AllGameObjectsForTag("player");

            foreach (var pObj in playerGameObjs)
            {
                var p = pObj.GetComponent<Player>();
                playerList.Add(p);
            }

            return playerList;
        }

        private void OnTriggerExit(Collider c)
        {
            if (IsLocked)
            {
                return;
            }

            HandleExitLogic(c);
        }

        private void HandleExitLogic(Collider c)
        {
            var player = c.GetComponent<Player>();
            // A player still flagged as in transition has the flag cleared on leaving any trigger
            // other than the one it last used; leaving that one keeps the flag set.
            if ((player != null) && player.InTransition)
            {
                if (player.LastTransition != this)
                {
                    player.InTransition = false;
                    player.LastTransition = null;
                }
            }

            // The player is removed from the set whatever its transition state.
            _activeSet.Remove(player);
        }

        public void CallSetInfo(ZoneLayer layer, Vector3 position, bool isDown)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                // The zone layer is sent as a Unity layer number, and SetInfo converts it back.
                Rpc("SetInfo", SendOptions.All, new object[] { Zone.ToUnityLayer(layer), position, isDown });
            }
            else
            {
                SetInfo(Zone.ToUnityLayer(layer), position, isDown);
            }
        }

        [ServerRpc]
        protected void SetInfo(int layer, Vector3 pos, bool isDown)
        {
            _isDown = isDown;
            ToLayer = Zone.ToZoneLayer(layer);
            Position = pos;

            // The down or up sprite is shown to match the direction, and an existing indicator is
            // removed when the transition points up.
            DownSprite.enabled = isDown;
            UpSprite.enabled = !isDown;
            if ((!_isDown) && (_dirIndicator != null))
            {
                Destroy(_dirIndicator);
            }
        }

        public void CallSetLockState(bool isLocked)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                // Same pattern as CallSetInfo: an RPC to all peers when networked, a direct call
                // otherwise.
                Rpc("SetLockState", SendOptions.All, new object[] { isLocked });
            }
            else
            {
                SetLockState(isLocked);
            }
        }

        [ServerRpc]
        protected void SetLockState(bool val)
        {
            IsLocked = val;
            LockSprite.enabled = val;
            // Unlocking a downward transition adds a direction indicator for it; locking does not
            // remove one that already exists.
            if ((!val) && (_isDown))
            {
                CreateDirectionIndicator();
            }
        }

        private void CreateDirectionIndicator()
        {
            // Expects an object tagged direction_indicators that carries a
            // DirectionIndicatorManager.
            var indicators = TagSystem.GameObjectForTag("direction_indicators");
            var dirMan = indicators.GetComponent<DirectionIndicatorManager>();
            _dirIndicator = dirMan.AddNewIndicator(gameObject, DirectionIndicatorSprite);
        }

        private void Update()
        {
            // The notifier shows on every peer while the trigger is unlocked and anyone is waiting
            // in the set.
            NotifierSprite.enabled = !IsLocked && (_activeSet.Count > 0);
            if (!IsLocked)
            {
                return;
            }
            if (_toComplete == null)
            {
                // The lookup repeats each frame until an objective is found, using a tag built
                // from this object's own Unity layer.
                var go = TagSystem.GameObjectForTag("objective_" + Zone.ToTag(gameObject.layer));

                if (go != null)
                {
                    _toComplete = go.GetComponent<Objective>();
                }
            }
            if (_toComplete == null)
            {
                return;
            }

            if (NetworkManager.IsNetworkedGame)
            {
                // In networked games only the responsible peer unlocks, and its RPC updates every
                // peer. Offline, the direct call unlocks locally. Once unlocked, Update returns
                // early.
                if (NetworkManager.ResponsibleForObject(NetworkObj) && _toComplete.IsObjectiveCompleted())
                {
                    CallSetLockState(false);
                }
            }
            else
            {
                if (_toComplete.IsObjectiveCompleted())
                {
                    CallSetLockState(false);
                }
            }
        }

        [ServerRpc]
        protected void DoVictory()
        {
            Debug.Log("In DoVictory");
            var info = PersistentGameInfo.Instance;
            // The zone is marked complete before the transfer to the results screen.
            info.CallSetCurrentZoneComplete();
            info.CallTransferToResultsScreen();
        }
    }
}
