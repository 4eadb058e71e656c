/*
 * Runs a multiplayer session as a Unity singleton component. It spawns and destroys networked
 * objects locally and tells the other peers, packs outgoing RPCs and object-state data into
 * messages, and applies the matching messages that peers send back. The static API reaches the one
 * manager through Instance, which creates its hidden GameObject on first use. Most static helpers
 * fall back to plain local behaviour while no session is active. SetActiveSession must be called
 * before any networked behaviour: it registers the handlers for incoming level-load, object-state,
 * RPC-batch, spawn and destroy messages and creates the channels the send methods use. Spawn,
 * destroy and RPC requests wait in a queue that Update drains after the session updates and
 * tracked objects serialize their state.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using Alsatix.Networking.Messages;


namespace Alsatix.Networking
{
    /// <summary>
    /// Rpc invoker that processes queued RPC invocations, and is responsible for sending/receiving items from other machines.
    /// Also tracks objects added/destroyed via the NetworkManager.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        #region Private Class Variables
        /// <summary>
        /// Cached singleton, assigned only by SpawnManagerInstance.
        /// </summary>
        static NetworkManager _managerInstance;
        /// <summary>
        /// Hidden host GameObject that carries the manager component.
        /// </summary>
        static GameObject _spawnedGameObject;

        /// <summary>
        /// Null means the game is not networked; nearly every static query branches on this field.
        /// </summary>
        Session _activeSession;

        /// <summary>
        /// Assigns object IDs and resolves the IDs found in incoming state, RPC and destroy
        /// messages back to objects.
        /// </summary>
        readonly NetworkObjectTracker _tracker = new NetworkObjectTracker();
        readonly PrefabRegistry _prefabs = new PrefabRegistry();

        /// <summary>
        /// Shared buffer that tracked objects append their state to during Update;
        /// SendSerializationData ships its contents and empties it.
        /// </summary>
        MemoryStream _serializeStream;
        BinaryWriter _serializeWriter;

        /// <summary>
        /// Scratch buffer reused for building every RPC batch; it is reset between batches.
        /// </summary>
        RpcSendBuffer _allBuffer;

        /// <summary>
        /// Pool of reusable RpcInfo objects, handed out by GetRpcObject and refilled once each RPC
        /// has been copied into a batch.
        /// </summary>
        List<RpcInfo> _rpcObjects;
        /// <summary>
        /// Pool of reusable MessageInfo wrappers, handed out by GetMessageInfoObject and refilled
        /// after each non-RPC message is sent.
        /// </summary>
        List<MessageInfo> _msgObjects;

        /// <summary>
        /// Outgoing spawn, destroy and RPC entries, kept in the order they were queued and emptied
        /// by SendPendingMessages each Update.
        /// </summary>
        List<MessageInfo> _pendingMessages;

        /// <summary>
        /// Discard buffer for the payload bytes of incoming entries whose object ID is not tracked.
        /// </summary>
        byte[] _trashArray;

        /// <summary>
        /// While true, Update still services the session but serializes and sends nothing.
        /// </summary>
        bool _inLevelLoad;
        #endregion

        #region Public Variables
        /// <summary>
        /// TrackObject applies this rate to any object whose UpdatesPerSecond is still 0.
        /// </summary>
        public static int DefaultUpdatesPerSecond = 20;

        /// <summary>
        /// Returns the instance of this spawned GameObject.
        /// </summary>
        public static NetworkManager Instance
        {
            // UnityEngine.Object overloads ==, so a destroyed manager also counts as null here,
            // and a fresh one is spawned.
            get { return _managerInstance == null ? SpawnManagerInstance() : _managerInstance; }
        }

        /// <summary>
        /// Whether this network manager is currently loading a level from a network call.
        /// </summary>
        public static bool InLevelLoad
        {
            // Reading or writing this property creates the manager if none exists yet.
            get { return Instance._inLevelLoad; }
            set { Instance._inLevelLoad = value; }
        }

        /// <summary>
        /// Returns a value specifying whether this device is the currently designated server.
        /// </summary>
        public static bool IsServer
        {
            get
            {
                NetworkManager instance = Instance;
                // The server is whichever player owns the lobby. Without a session, no device
                // counts as server.
                return instance._activeSession != null && instance._activeSession.Lobby.IsOwner;
            }
        }

        public static bool IsNetworkedGame
        {
            get
            {
                NetworkManager instance = Instance;
                return !(instance._activeSession == null);
            }
        }

        /// <summary>
        /// Without a session every object counts as local, so this returns true. Otherwise the
        /// object's OwnerId must equal the local player ID.
        /// </summary>
        public static bool ResponsibleForObject(NetworkedObject toCheck)
        {
            if (!IsNetworkedGame)
            {
                return true;
            }

            ulong ownerId = toCheck.OwnerId;
            return ownerId == GetLocalPlayerId();
        }

        public static List<PlayerInfo> GetNetworkPlayers()
        {
            if (!IsNetworkedGame)
            {
                // Offline callers get an empty list, never null.
                return new List<PlayerInfo>();
            }
            else
            {
                // Returns a new list holding the lobby's players, so callers can change it without
                // touching the lobby's own collection.
                return new List<PlayerInfo>(Instance._activeSession.Lobby.Players);
            }
        }

        public static PlayerInfo GetLocalPlayer()
        {
            if (!IsNetworkedGame)
            {
                // There is no player record offline, so callers must handle null.
                return null;
            }

            ulong playerId = GetLocalPlayerId();

            return Instance._activeSession.Lobby.GetPlayerForId(playerId);
        }

        public static ulong GetLocalPlayerId()
        {
            if (!IsNetworkedGame)
            {
                // Offline the local ID is 0, the same value TrackObject treats as "no owner yet".
                return 0;
            }

            return Instance._activeSession.Lobby.GetLocalPlayerId();
        }

        public static long ServerTime
        {
            get
            {
                if (IsNetworkedGame)
                {
                    return Instance._activeSession.ServerTime;
                }

                // Offline, wall-clock milliseconds stand in for server time. For example,
                // 10,000,000 ticks divided by 10,000 ticks per millisecond gives 1000.
                return System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
            }
        }

        public static long ServerPing
        {
            get
            {
                if (IsNetworkedGame)
                {
                    return Instance._activeSession.ServerPing;
                }

                // Offline there is no round trip, so the ping reads as 0.
                return 0;
            }
        }

        /// <summary>
        /// Returns the { Instance._activeSession } field of the Network Manager object.
        /// </summary>
        public static Session ActiveSession
        {
            get
            {
                return IsNetworkedGame ? Instance._activeSession : null;
            }
        }

        /// <summary>
        /// The short ID is the byte prefix passed to the tracker's ID generator for objects this
        /// player spawns. Offline it is 0.
        /// </summary>
        public static byte GetLocalPlayerShortId()
        {
            if (!IsNetworkedGame)
            {
                return 0;
            }

            ulong localId = Instance._activeSession.Lobby.GetLocalPlayerId();
            // The lobby must have a player record for the local ID, because the result is
            // dereferenced directly.
            return Instance._activeSession.Lobby.GetPlayerForId(localId).ShortId;
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Offline, the scene loads at once. Online, only the server broadcasts a LoadLevel
        /// message; a non-server caller does nothing.
        /// </summary>
        public static void LoadLevel(string name)
        {
            if (!IsNetworkedGame)
            {
                Instance.StartCoroutine(Instance.StartLoadLevel(name));
                return;
            }

            if (IsServer)
            {
                LoadLevel message = MessageSystem.GetMessageObject<LoadLevel>();
                message.LevelToLoad = name;
                // Level changes go out reliably on the "default" channel. ProcessLoadLevel handles
                // them on the receiving side.
                Instance._activeSession.BroadcastMessage("default", message, MessageReliability.Reliable);
            }
        }


        /// <summary>
        /// Returns the prefab object for the specified prefab.
        /// </summary>
        /// <param name="toSpawn"></param>
        /// <returns>The { GameObject }, or { null } if it is not registered.</returns>
        public static GameObject FindPrefab(string toSpawn)
        {
            // Lookup by registered prefab name. The result feeds the GameObject overloads of
            // Instantiate below.
            return Instance._prefabs.GetPrefabByName(toSpawn);
        }

        public static GameObject Instantiate(string toSpawn)
        {
            // The name-based overloads resolve the prefab first, then follow the same networked
            // path as the GameObject overloads.
            return Instantiate(FindPrefab(toSpawn));
        }

        public static GameObject Instantiate(string toSpawn, Vector3 pos, Quaternion rot)
        {
            // Forwards unit scale, so the scale check in the four-argument overload never adds
            // scale data to the spawn message.
            return Instantiate(FindPrefab(toSpawn), pos, rot, Vector3.one);
        }

        /// <summary>
        /// Tracks the specified object, and spawns it on all other machines.
        /// </summary>
        /// <param name="toSpawn">The object to spawn.</param>
        /// <returns>The instantiated prefab object.</returns>
        public static GameObject Instantiate(GameObject toSpawn)
        {
            // Offline this is a plain Unity clone, forced active, with no ID or tracking.
            if (!IsNetworkedGame)
            {
                GameObject spawned = Object.Instantiate(toSpawn);
                spawned.SetActive(true);
                return spawned;
            }

            NetworkManager instance = Instance;
            // Only registered prefabs can be spawned across the network. Any other object is
            // logged and null is returned.
            if (instance._prefabs.ContainsObject(toSpawn))
            {
                SpawnObject message = MessageSystem.GetMessageObject<SpawnObject>();
                // Remote peers look up the prefab by this hash in ProcessSpawn, so both sides need
                // the same prefab registered.
                message.PrefabHash = instance._prefabs.GetObjectHash(toSpawn);

                GameObject instantiated = instance._prefabs.Spawn(toSpawn);
                NetworkedObject networkData = instantiated.GetComponent<NetworkedObject>();

                if (networkData != null)
                {
                    // The spawning player owns the object. Its ID is generated with that player's
                    // short ID as prefix and is never already tracked locally.
                    networkData.OwnerId = GetLocalPlayerId();
                    networkData.ObjectId = Instance._tracker.GetNextId(GetLocalPlayerShortId());

                    // The object is registered before the message is queued, so local lookups by
                    // its ID work immediately.
                    networkData.RegisterWithManager(Instance);

                    message.OwnerId = networkData.OwnerId;
                    message.ObjectId = networkData.ObjectId;

                    if (networkData.ChildNetworkedObjects != null && networkData.ChildNetworkedObjects.Count > 0)
                    {
                        // The child count travels as a single byte.
                        message.ChildCount = (byte)networkData.ChildNetworkedObjects.Count;

                        for (int i = 0; i < networkData.ChildNetworkedObjects.Count; i++)
                        {
                            NetworkedObject child = networkData.ChildNetworkedObjects[i];

                            child.OwnerId = networkData.OwnerId;
                            child.ObjectId = Instance._tracker.GetNextId(GetLocalPlayerShortId());

                            child.RegisterWithManager(Instance);

                            // Child IDs are stored by list index. ProcessSpawn assigns them by the
                            // same index, so the prefab's ChildNetworkedObjects order must match
                            // on every peer.
                            message.ChildObjectIds[i] = child.ObjectId;
                        }
                    }
                }

                // The spawn is only queued here. It goes out reliably to the other players on the
                // next Update that is not inside a level load.
                MessageInfo messageInfo = instance.GetMessageInfoObject();
                messageInfo.FullMessage = message;
                instance._pendingMessages.Add(messageInfo);

                return instantiated;
            }

            Debug.LogErrorFormat("Error: NetworkManager can't spawn {0} because it is not registered as a prefab", toSpawn.name);
            return null;
        }

        /// <summary>
        /// Instantiates the specified object with the specified position and rotation on this machine and all other machines connected to the world.
        /// </summary>
        /// <param name="toSpawn">The object to spawn.</param>
        /// <param name="pos">The position to instantiate the object at.</param>
        /// <param name="rot">The rotation to set the spawned object to.</param>
        /// <param name="scale">The scale to set the objects local scale to.</param>
        /// <returns>The spawned object that exists on this machine.</returns>
        public static GameObject Instantiate(GameObject toSpawn, Vector3 pos, Quaternion rot, Vector3 scale)
        {
            if (!IsNetworkedGame)
            {
                GameObject spawned = Object.Instantiate(toSpawn);
                spawned.transform.position = pos;
                spawned.transform.rotation = rot;
                spawned.transform.localScale = scale;
                spawned.SetActive(true);
                return spawned;
            }

            NetworkManager instance = Instance;
            if (instance._prefabs.ContainsObject(toSpawn))
            {
                SpawnObject message = MessageSystem.GetMessageObject<SpawnObject>();
                message.PrefabHash = instance._prefabs.GetObjectHash(toSpawn);

                GameObject instantiated = instance._prefabs.Spawn(toSpawn);
                instantiated.transform.position = pos;
                instantiated.transform.rotation = rot;
                instantiated.transform.localScale = scale;

                // Only transform parts that differ from the defaults are written. The receiver
                // keeps the prefab's own values for the rest. For example, a spawn at the origin
                // with identity rotation sends no position or rotation.
                if (pos != Vector3.zero)
                {
                    message.SetPosition(pos);
                }

                if (rot != Quaternion.identity)
                {
                    message.SetRotation(rot);
                }

                if (scale != Vector3.one)
                {
                    message.SetScale(scale);
                }

                NetworkedObject networkData = instantiated.GetComponent<NetworkedObject>();

                if (networkData != null)
                {
                    networkData.OwnerId = GetLocalPlayerId();
                    networkData.ObjectId = Instance._tracker.GetNextId(GetLocalPlayerShortId());
                    networkData.RegisterWithManager(Instance);

                    message.OwnerId = networkData.OwnerId;
                    message.ObjectId = networkData.ObjectId;

                    if (networkData.ChildNetworkedObjects != null && networkData.ChildNetworkedObjects.Count > 0)
                    {
                        message.ChildCount = (byte)networkData.ChildNetworkedObjects.Count;

                        for (int i = 0; i < networkData.ChildNetworkedObjects.Count; i++)
                        {
                            NetworkedObject child = networkData.ChildNetworkedObjects[i];

                            child.OwnerId = networkData.OwnerId;
                            child.ObjectId = Instance._tracker.GetNextId(GetLocalPlayerShortId());

                            child.RegisterWithManager(Instance);

                            message.ChildObjectIds[i] = child.ObjectId;
                        }
                    }
                }

                MessageInfo messageInfo = instance.GetMessageInfoObject();
                messageInfo.FullMessage = message;
                instance._pendingMessages.Add(messageInfo);

                return instantiated;
            }

            Debug.LogErrorFormat("Error: NetworkManager can't spawn {0} because it is not registered as a prefab", toSpawn.name);
            return null;
        }

        /// <summary>
        /// Offline, or for objects without a NetworkedObject, this is a plain Unity destroy.
        /// Online, only the owner or the server may destroy; any other caller leaves the object
        /// untouched and sends nothing.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            NetworkedObject networkData = obj.GetComponent<NetworkedObject>();
            if (!IsNetworkedGame || networkData == null)
            {
                Object.Destroy(obj);
                return;
            }

            bool responsible = ResponsibleForObject(networkData);
            if (responsible || IsServer)
            {
                DestroyObject message = MessageSystem.GetMessageObject<DestroyObject>();
                message.ObjectId = networkData.ObjectId;

                MessageInfo messageInfo = Instance.GetMessageInfoObject();
                messageInfo.FullMessage = message;

                Instance._pendingMessages.Add(messageInfo);
                // The ID leaves the tracker before the object is destroyed, so later incoming data
                // for that ID is discarded instead of reaching a dead object.
                Instance._tracker.RemoveObject(networkData);
                Object.Destroy(obj);
            }
        }

        /// <summary>
        /// Registers the prefab that will be instantiated with this network manager.
        /// </summary>
        /// <param name="toRegister"></param>
        /// <param name="isDynamicPrefab">If this prefab is being created at runtime.</param>
        public static void RegisterPrefab(GameObject toRegister, bool isDynamicPrefab)
        {
            // Prefabs registered here become available to FindPrefab, Instantiate and
            // ProcessSpawn.
            Instance._prefabs.AddPrefab(toRegister, isDynamicPrefab);
        }

        /// <summary>
        /// Spawns a registered prefab on this machine only, with no ID, tracking or message.
        /// </summary>
        public static GameObject SpawnLocalObject(string prefabName)
        {
            return Instance._prefabs.Spawn(prefabName);
        }

        public static GameObject SpawnLocalObject(string prefabName, Vector3 pos, Quaternion rot)
        {
            GameObject instantiated = Instance._prefabs.Spawn(prefabName);
            instantiated.transform.position = pos;
            instantiated.transform.rotation = rot;

            return instantiated;
        }

        /// <summary>
        /// RPC metadata is cached before the manager exists. AddComponent runs Awake at once, so
        /// the pools and buffers are ready before this returns.
        /// </summary>
        protected static NetworkManager SpawnManagerInstance()
        {
            NetworkedComponent.CacheRpcInfo();

            _spawnedGameObject = new GameObject("- Network Manager");
            // DontSave keeps the manager out of saved scenes.
            _spawnedGameObject.hideFlags = HideFlags.DontSave;
            _managerInstance = _spawnedGameObject.AddComponent<NetworkManager>();

            return _managerInstance;
        }
        #endregion

        #region RPC Methods
        /// <summary>
        /// Adds the specified network object to the network object tracker.
        /// </summary>
        /// <param name="toTrack">The object to track.</param>
        public void TrackObject(NetworkedObject toTrack)
        {
            // An ObjectId of 0 means "unassigned". A fresh ID is generated, prefixed with the
            // owner's short ID, or 0 when there is no owner yet.
            if (toTrack.ObjectId == 0)
            {
                byte shortId = 0;

                if (toTrack.OwnerId != 0)
                {
                    // Needs an active session with a lobby record for this owner whenever OwnerId
                    // is non-zero.
                    shortId = _activeSession.Lobby.GetPlayerForId(toTrack.OwnerId).ShortId;
                }

                toTrack.ObjectId = _tracker.GetNextId(shortId);
            }

            // Tracking has to follow ID assignment, because the tracker files each object under a
            // bucket derived from its ID.
            _tracker.TrackObject(toTrack);

            if (toTrack.UpdatesPerSecond == 0)
            {
                toTrack.UpdatesPerSecond = NetworkManager.DefaultUpdatesPerSecond;
            }

            // Objects with no owner are given to the lobby owner, or to 0 when offline.
            if (toTrack.OwnerId == 0)
            {
                toTrack.OwnerId = GetOwnerId();
            }
        }

        /// <summary>
        /// Lookup by network ID; returns null when the ID is not tracked.
        /// </summary>
        public static NetworkedObject FindNetworkedObject(uint netId)
        {
            return Instance._tracker.FindObject(netId);
        }

        /// <summary>
        /// Returns the player ID of the currently designated server.
        /// </summary>
        /// <returns></returns>
        public ulong GetOwnerId()
        {
            // Returns 0 when there is no session; callers treat 0 as "no owner".
            return _activeSession == null ? 0 : _activeSession.Lobby.GetOwnerId();
        }

        /// <summary>
        /// Removes the specified network object from the network object tracker.
        /// </summary>
        /// <param name="toStopTracking">The object to be removed.</param>
        public void StopTrackingObject(NetworkedObject toStopTracking)
        {
            _tracker.RemoveObject(toStopTracking);
        }

        /// <summary>
        /// Handlers are registered before the session is stored. The "rpc" and "serialization"
        /// channels created here are the ones SendPendingMessages, SendRpcBatch and
        /// SendSerializationData send on.
        /// </summary>
        public void SetActiveSession(Session newSession)
        {
            RegisterMessageHandlers(newSession);

            _activeSession = newSession;

            _activeSession.CreateChannel("rpc");
            _activeSession.CreateChannel("serialization");
        }

        /// <summary>
        /// Offline this does nothing. Online it leaves the lobby and clears the session, which
        /// switches every static helper back to local behaviour.
        /// </summary>
        public void LeaveActiveSession()
        {
            if (IsNetworkedGame)
            {
                _activeSession.Lobby.LeaveLobby();
                _activeSession = null;
            }
        }
        #endregion

        #region Message Methods

        void Awake()
        {
            // Starts with 64 KB of capacity. UpdateTrackedObjects flushes once the stream passes
            // 1000 bytes, so the buffer normally stays far smaller.
            _serializeStream = new MemoryStream(65536);

            _serializeWriter = new BinaryWriter(_serializeStream);
            _allBuffer = new RpcSendBuffer(SendOptions.All);

            _rpcObjects = new List<RpcInfo>();
            _msgObjects = new List<MessageInfo>();

            _pendingMessages = new List<MessageInfo>(100);

            // Each pool is pre-filled with 100 objects. When a pool runs dry, the Get methods
            // allocate new ones, and those join the pool once returned.
            for (int i = 0; i < 100; i++)
            {
                _rpcObjects.Add(new RpcInfo());
                _msgObjects.Add(new MessageInfo());
            }

            // Discard buffer for skipped payloads; an entry's size must fit in its 1200 bytes.
            _trashArray = new byte[1200];
        }

        /// <summary>
        /// The order matters. The session update comes first and may dispatch incoming handlers.
        /// Then tracked objects serialize, any partly filled state buffer is flushed, and last the
        /// queued messages are sent.
        /// </summary>
        void Update()
        {
            if (_activeSession != null && _activeSession.Initialized)
            {
                _activeSession.UpdateSession();

                // During a level load the session is still updated, but no state is serialized and
                // queued messages wait until loading ends.
                if (InLevelLoad)
                {
                    return;
                }

                // SendSerializationData is passed as the flush callback, so a state pass can ship
                // several messages when the stream fills mid-pass.
                _tracker.UpdateTrackedObjects(Time.deltaTime, _serializeWriter, _serializeStream,
                    SendSerializationData);

                if (_serializeStream.Position > 0)
                {
                    SendSerializationData();
                }

                if (_pendingMessages.Count > 0)
                {
                    SendPendingMessages(_allBuffer);
                }
            }
        }

        /// <summary>
        /// Pops from the end of the pool to avoid shifting the list; an empty pool yields a new
        /// object.
        /// </summary>
        public RpcInfo GetRpcObject()
        {
            if (_rpcObjects.Count > 0)
            {
                RpcInfo obj = _rpcObjects[_rpcObjects.Count - 1];
                _rpcObjects.RemoveAt(_rpcObjects.Count - 1);

                return obj;
            }

            return new RpcInfo();
        }

        public MessageInfo GetMessageInfoObject()
        {
            if (_msgObjects.Count > 0)
            {
                var obj = _msgObjects[_msgObjects.Count - 1];
                _msgObjects.RemoveAt(_msgObjects.Count - 1);

                return obj;
            }

            return new MessageInfo();
        }

        /// <summary>
        /// Queues a prepared RPC. After the batch is built, SendPendingMessages resets it and puts
        /// it back in the pool.
        /// </summary>
        public void FinalizeRpcCall(RpcInfo rpc)
        {
            _pendingMessages.Add(rpc);
        }

        /// <summary>
        /// Walks the queue in order. Runs of RPCs with the same send type, and for single-player
        /// sends the same recipient, are packed into one RpcBatch of at most 1100 payload bytes.
        /// Every batch is sent reliably.
        /// </summary>
        void SendPendingMessages(RpcSendBuffer buffer)
        {
            RpcBatch current = null;
            int batchBytes = 0;

            SendOptions currentOptions = SendOptions.Invalid;
            ulong currentPlayerId = 0;

            for (int i = 0; i < _pendingMessages.Count; i++)
            {
                MessageInfo msgInfo = _pendingMessages[i];
                RpcInfo rpc = msgInfo as RpcInfo;

                // A non-RPC entry first flushes the open batch, so it reaches peers in queue order
                // relative to the RPCs around it.
                if (rpc == null)
                {
                    //send current buffer
                    if (current != null)
                    {
                        SendRpcBatch(current, buffer, currentOptions, currentPlayerId, MessageReliability.Reliable);
                        current = null;

                        batchBytes = 0;
                        buffer.Reset();

                        currentOptions = SendOptions.Invalid;
                        currentPlayerId = 0;
                    }

                    // Spawn and destroy messages travel reliably to the other players on the "rpc"
                    // channel. Their wrapper then goes back to the pool.
                    _activeSession.SendMessage("rpc", msgInfo.FullMessage,
                        SendOptions.Others, MessageReliability.Reliable);

                    _msgObjects.Add(msgInfo);

                    continue;
                }

                // A new batch starts when the send type changes, the size limit would be passed,
                // or a single-player send targets someone else. For example, 1000 bytes already
                // packed plus a 150-byte RPC makes 1150, so the open batch is sent first. The
                // first RPC always starts a batch, because Invalid matches no real send type.
                if (currentOptions != rpc.SendType || batchBytes + rpc.GetSize() > 1100 ||
                    (rpc.SendType == SendOptions.SpecificPlayer && rpc.SpecificRecipient != currentPlayerId))
                {
                    if (current != null)
                    {
                        SendRpcBatch(current, buffer, currentOptions, currentPlayerId, MessageReliability.Reliable);
                    }

                    current = MessageSystem.GetMessageObject<RpcBatch>();
                    batchBytes = 0;
                    buffer.Reset();

                    currentOptions = rpc.SendType;
                    if (rpc.SendType == SendOptions.SpecificPlayer)
                    {
                        currentPlayerId = rpc.SpecificRecipient;
                    }
                    else
                    {
                        currentPlayerId = 0;
                    }
                }

                // The RPC's bytes are copied into the batch buffer. The RpcInfo is then cleared
                // and returned to the pool for reuse.
                batchBytes += rpc.GetSize();
                rpc.CopyIntoWriter(buffer.Writer);
                rpc.Reset();

                _rpcObjects.Add(rpc);
            }

            //send current buffer
            if (batchBytes > 0)
            {
                SendRpcBatch(current, buffer, currentOptions, currentPlayerId, MessageReliability.Reliable);
            }

            // Every entry has now been sent or packed, so the queue is emptied.
            _pendingMessages.Clear();
            buffer.Reset();
        }

        void SendRpcBatch(RpcBatch msg, RpcSendBuffer buffer, SendOptions recipients, ulong specificPlayer, MessageReliability reliability)
        {
            // Does nothing for a missing batch or an Invalid target.
            if (msg == null || recipients == SendOptions.Invalid)
                return;

            // The whole buffer length becomes the payload size. SetDataSize prepares Data to
            // receive that many bytes.
            msg.TotalBytes = (short)buffer.Stream.Length;
            msg.SetDataSize(msg.TotalBytes);

            // The stream is rewound because writing left its position at the end.
            buffer.Stream.Position = 0;
            buffer.Stream.Read(msg.Data, 0, msg.TotalBytes);

            if (recipients == SendOptions.SpecificPlayer)
            {
                _activeSession.SendMessageToPlayer("rpc",
                    msg, specificPlayer, reliability);
            }
            else
            {
                _activeSession.SendMessage("rpc",
                msg, recipients, reliability);
            }
        }

        /// <summary>
        /// Wraps the accumulated object-state bytes in one message stamped with the current
        /// ServerTime, and sends it unreliably to the other players.
        /// </summary>
        void SendSerializationData()
        {
            SendObjectState objectData = MessageSystem.GetMessageObject<SendObjectState>();
            objectData.Timestamp = ServerTime;
            objectData.TotalBytes = (short)(_serializeStream.Length);
            objectData.SetDataSize((short)_serializeStream.Length);

            _serializeStream.Position = 0;
            _serializeStream.Read(objectData.Data, 0, (int)_serializeStream.Length);

            _activeSession.SendMessage("serialization", objectData, 
                SendOptions.Others, MessageReliability.Unreliable);

            // Emptying the stream lets the next writes start at zero and keeps Update's Position
            // check from sending an empty message.
            _serializeStream.Position = 0;
            _serializeStream.SetLength(0);
        }

        private void RegisterMessageHandlers(Session session)
        {
            // Each incoming message type is routed by its runtime type to one handler below. Every
            // handler returns true and gives the message back to the pool.
            session.AddHandler(typeof(LoadLevel), ProcessLoadLevel);
            session.AddHandler(typeof(SendObjectState), ProcessObjectData);
            session.AddHandler(typeof(RpcBatch), ProcessRpcs);
            session.AddHandler(typeof(SpawnObject), ProcessSpawn);
            session.AddHandler(typeof(DestroyObject), ProcessDestroy);
        }

        bool ProcessLoadLevel(string channel, Message msgObj)
        {
            // The level name is copied out before the message returns to the pool, since the
            // pooled object may be reused.
            LoadLevel message = (LoadLevel)msgObj;
            string levelNameToLoad = message.LevelToLoad;

            MessageSystem.ReturnMessageObject(msgObj);
            StartCoroutine(StartLoadLevel(levelNameToLoad));

            return true;
        }

        /// <summary>
        /// Coroutine that holds incoming message processing while the scene changes. It waits two
        /// frames, because LoadScene finishes on a later frame. It then registers the new scene's
        /// networked objects, notifies every GameObject, waits one more frame, resumes processing
        /// and clears the load flag.
        /// </summary>
        IEnumerator StartLoadLevel(string level)
        {
            InLevelLoad = true;

            if (IsNetworkedGame)
            {
                _activeSession.PauseMessageProcessing();
            }

            SceneManager.LoadScene(level);

            yield return null;
            yield return null;

            RegisterSceneNetworkObjects();
            NotifyOnLevelLoad();

            yield return null;

            if (IsNetworkedGame)
            {
                _activeSession.ResumeMessageProcessing();
            }

            InLevelLoad = false;
        }

        /// <summary>
        /// Scene objects that are not yet registered get an ID with prefix 0 and are owned by the
        /// lobby owner, or by 0 when offline.
        /// </summary>
        void RegisterSceneNetworkObjects()
        {
            NetworkedObject[] networkedObjects = GameObject.FindObjectsOfType<NetworkedObject>();
            foreach (var networkedObject in networkedObjects)
            {
                if (!networkedObject.IsRegistered)
                {
                    networkedObject.ObjectId = _tracker.GetNextId();
                    networkedObject.OwnerId = GetOwnerId();

                    networkedObject.RegisterWithManager(this);
                }
            }
        }
        
        /// <summary>
        /// Data holds a sequence of entries: a 4-byte object ID, a 2-byte size, then that many
        /// payload bytes. Entries for unknown IDs are skipped by their size. A known object must
        /// read exactly its own payload, because the position is not corrected afterwards.
        /// </summary>
        bool ProcessObjectData(string channel, Message messageObj)
        {
            var objectData = (SendObjectState)messageObj;
            MemoryStream stream = new MemoryStream(objectData.Data);
            BinaryReader reader = new BinaryReader(stream);

            short totalBytes = objectData.TotalBytes;

            // The loop is bounded by TotalBytes, the count of bytes actually written, not by the
            // length of Data.
            while (stream.Position < totalBytes)
            {
                uint objectId = reader.ReadUInt32();
                ushort size = reader.ReadUInt16();

                NetworkedObject networkedObject = _tracker.FindObject(objectId);
                if (networkedObject == null)
                {
                    reader.Read(_trashArray, 0, size);
                    continue;
                }

                networkedObject.ProcessNetSerializationData(reader, objectData.Timestamp);
            }

            MessageSystem.ReturnMessageObject(messageObj);
            return true;
        }

        /// <summary>
        /// Uses the same entry layout as object state. Each RPC is handed to its target object
        /// along with the sending player.
        /// </summary>
        bool ProcessRpcs(string channel, Message msgObj)
        {
            RpcBatch message = (RpcBatch)msgObj;
            MemoryStream stream = new MemoryStream(message.Data);
            BinaryReader reader = new BinaryReader(stream);

            short totalBytes = message.TotalBytes;

            while (stream.Position < totalBytes)
            {
                uint objectId = reader.ReadUInt32();
                ushort size = reader.ReadUInt16();

                NetworkedObject networkedObject = _tracker.FindObject(objectId);

                if (networkedObject == null)
                {
                    reader.Read(_trashArray, 0, size);
                    continue;
                }

                // An rpc refused or not found leaves the rest of its bytes: the next one starts after them.
                long next = stream.Position + size;
                networkedObject.ProcessRpc(reader, message.Sender);
                stream.Position = next;
            }

            MessageSystem.ReturnMessageObject(msgObj);
            return true;
        }

        /// <summary>
        /// Recreates a peer's spawn from the prefab hash and applies only the transform parts that
        /// were sent. The IDs and owner come from the message, so every peer tracks the object
        /// under the same IDs.
        /// </summary>
        bool ProcessSpawn(string channel, Message msgObj)
        {
            SpawnObject spawnObject = (SpawnObject)msgObj;
            GameObject spawned = _prefabs.Spawn(spawnObject.PrefabHash);

            if (spawnObject.HasPosition())
            {
                spawned.transform.position = spawnObject.Position;
            }

            if (spawnObject.HasRotation())
            {
                spawned.transform.rotation = spawnObject.Rotation;
            }

            if (spawnObject.HasScale())
            {
                spawned.transform.localScale = spawnObject.Scale;
            }

            NetworkedObject networkData = spawned.GetComponent<NetworkedObject>();
            if (networkData != null)
            {
                networkData.OwnerId = spawnObject.OwnerId;
                networkData.ObjectId = spawnObject.ObjectId;

                networkData.RegisterWithManager(this);

                if (spawnObject.HasChildIds())
                {
                    List<NetworkedObject> children = networkData.ChildNetworkedObjects;

                    // Children are matched to ChildObjectIds by index, using the local prefab's
                    // child count.
                    for (int i = 0; i < children.Count; i++)
                    {
                        NetworkedObject child = children[i];

                        child.OwnerId = networkData.OwnerId;
                        child.ObjectId = spawnObject.ChildObjectIds[i];

                        // Each child gets the parent's owner and registers under the ID it was
                        // given on the spawning peer.
                        child.RegisterWithManager(Instance);
                    }
                }
            }

            MessageSystem.ReturnMessageObject(msgObj);
            return true;
        }

        /// <summary>
        /// Destroy requests for IDs that are not tracked are ignored. The message is returned to
        /// the pool either way.
        /// </summary>
        bool ProcessDestroy(string channel, Message msgObj)
        {
            DestroyObject destroyObject = (DestroyObject)msgObj;
            uint objectId = destroyObject.ObjectId;

            NetworkedObject networkObject = _tracker.FindObject(objectId);
            if (networkObject != null)
            {
                _tracker.RemoveObject(objectId);
                Object.Destroy(networkObject.gameObject);
            }

            MessageSystem.ReturnMessageObject(msgObj);
            return true;
        }

        /// <summary>
        /// Sends OnNetworkLoadedLevel to every active GameObject. DontRequireReceiver lets objects
        /// without that method pass silently.
        /// </summary>
        static void NotifyOnLevelLoad()
        {
            var sceneObjects = GameObject.FindObjectsOfType<GameObject>();

            for (int i = 0; i < sceneObjects.Length; i++)
            {
                sceneObjects[i].SendMessage("OnNetworkLoadedLevel", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// When the manager is destroyed, the local player leaves the lobby.
        /// </summary>
        void OnDestroy()
        {
            LeaveActiveSession();
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Destroys all network objects tracked by the given network ID.
        /// 
        /// Typically will be used by the server when a player disconnects.
        /// </summary>
        /// <param name="id"></param>
        public static void DestroyObjectsOwnedByPlayer(ulong id)
        {
            // IDs are collected before anything is destroyed, so the tracker is not changed while
            // it is being searched. Each object goes through the static Destroy, so it is removed
            // only where the local player owns it or is the server.
            var tracker = Instance._tracker;
            var foundObjects = tracker.FindAllObjectsForOwner(id);

            foreach (var obj in foundObjects)
            {
                Destroy(obj);
            }
        }

        #endregion
    }
}
