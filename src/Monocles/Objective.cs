/*
 * Base class for level objectives, plus a string-keyed bag that carries data from map generation
 * to spawning. ApplyToMap runs during generation and returns ObjectiveCreationData, which
 * SpawnRequiredObjects consumes. SetAsReady then enables Update. From then on, the instance
 * responsible for the network object calls UpdateObjectiveState and CheckForCompletion each frame
 * until _complete is set. Text and completion change through Call* wrappers: these send an RPC to
 * everyone when networked and this instance is responsible, and set the value locally otherwise.
 * The spawn helpers create prefabs either way and assign them a layer and a parent.
 */
using System;
using System.Collections.Generic;
using Mapgen;
using Mapgen.Common;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class ObjectiveCreationData
    {
        /// <summary>
        /// The keys and value types are agreed between ApplyToMap and SpawnRequiredObjects of the
        /// same subclass, and values are stored boxed as object.
        /// </summary>
        public Dictionary<string, object> Data = new Dictionary<string, object>();
    }

    public abstract class Objective : MonocleBehavior
    {
        protected bool _complete;
        protected bool _initialized;
        protected string _objectiveText;

        /// <summary>
        /// The default returns empty data for objectives that change nothing in the map.
        /// </summary>
        public virtual ObjectiveCreationData ApplyToMap(Map m, System.Random rand, ZoneInfo info,
            Vizier.Autotiler tiler)
        {
            return new ObjectiveCreationData();
        }

        public abstract void SpawnRequiredObjects(Map m, System.Random rand, ZoneInfo info, Vizier.Autotiler tiler,
            ObjectiveCreationData data);

        public abstract bool CheckForCompletion();

        public virtual void UpdateObjectiveState()
        {
        }

        public void SetAsReady()
        {
            _initialized = true;
        }

        protected override void Start()
        {
            base.Start();
        }

        public string GetObjectiveText()
        {
            return _objectiveText;
        }

        public bool IsObjectiveCompleted()
        {
            return _complete;
        }

        /// <summary>
        /// In a networked game a non-responsible instance sends nothing, and its text changes only
        /// when the RPC arrives.
        /// </summary>
        protected void CallSetObjectiveText(string val)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                {
                    Rpc("SetObjectiveText", SendOptions.All, val);
                }
            }
            else
            {
                SetObjectiveText(val);
            }
        }

        [ServerRpc]
        protected void SetObjectiveText(string val)
        {
            _objectiveText = val;
        }

        protected void CallSetObjectiveComplete(bool val)
        {
            if (NetworkManager.IsNetworkedGame)
            {
                if (NetworkManager.ResponsibleForObject(NetworkObj))
                {
                    Rpc("SetObjectiveComplete", SendOptions.All, val);
                }
            }
            else
            {
                SetObjectiveComplete(val);
            }
        }

        [ServerRpc]
        protected void SetObjectiveComplete(bool val)
        {
            _complete = val;
        }


        /// <summary>
        /// Does nothing before SetAsReady or after completion. Subclasses put per-frame work in
        /// UpdateObjectiveState.
        /// </summary>
        private void Update()
        {
            if (_complete || !_initialized)
            {
                return;
            }

            if (NetworkManager.ResponsibleForObject(NetworkObj))
            {
                UpdateObjectiveState();
                CheckForCompletion();
            }
        }

        protected int GetPlayerCount()
        {
            return PersistentGameInfo.Instance.GetActivePlayerCount();
        }

        /// <summary>
        /// Adds (0.5, 0.5) to pos, unlike SpawnEnemy. The sort order, however, is computed from the
        /// unshifted pos.y. Every MonocleBehavior in the hierarchy gets the layer and is parented
        /// under the layer's "_props" tag.
        /// </summary>
        protected GameObject SpawnGeneric(GameObject prefab, Vector3 pos, Map map, int layer)
        {
            GameObject spawned = null;
            if (NetworkManager.IsNetworkedGame)
            {
                spawned = NetworkManager.Instantiate(prefab, pos + new Vector3(0.5f, 0.5f), Quaternion.identity,
                    Vector3.one);
            }
            else
            {
                spawned = UnityEngine.Object.Instantiate(prefab, pos + new Vector3(0.5f, 0.5f),
                    Quaternion.identity);
            }

            var sprs = spawned.GetComponentsInChildren<Renderer>();
            foreach (var s in sprs)
            {
                s.sortingOrder += Actor.CalculateSortOrder(map, pos.y);
            }

            var mbs = spawned.GetComponentsInChildren<MonocleBehavior>();
            foreach (var m in mbs)
            {
                m.CallSetLayerRecursively(layer);
                m.CallSetParent(Zone.ToTag(layer) + "_props");
            }

            return spawned;
        }

        /// <summary>
        /// Uses pos exactly as given, so callers pass tile-centered points. Difficulty is adjusted
        /// by the loop count, and the enemy goes under the layer's "_enemies" tag.
        /// </summary>
        protected GameObject SpawnEnemy(int layer, int playerCount, Vector3 pos, GameObject toSpawn)
        {
            GameObject spawned = null;
            if (NetworkManager.IsNetworkedGame)
            {
                spawned = NetworkManager.Instantiate(toSpawn, pos, Quaternion.identity, Vector3.one);
            }
            else
            {
                spawned = UnityEngine.Object.Instantiate(toSpawn, pos, Quaternion.identity);
            }

            var e = spawned.GetComponent<Enemy>();
            e.CallSetLayerRecursively(layer);
            e.CallSetParent(Zone.ToTag(layer) + "_enemies");
            e.SetInitialDelay();
            e.CallModifyDifficulty(PersistentGameInfo.Instance.LoopCount);
            return spawned;
        }

        /// <summary>
        /// Unlike the other helpers, this one instantiates by prefab name through NetworkManager
        /// without checking IsNetworkedGame. It sets layer and parent only on Prop components.
        /// </summary>
        protected GameObject SpawnProp(string prefab, Point pos, Map map, int layer)
        {
            var spawned = NetworkManager.Instantiate(prefab, new Vector3(pos.X + 0.5f, pos.Y + 0.5f), Quaternion.identity);
            var sprs = spawned.GetComponentsInChildren<Renderer>();
            foreach (var s in sprs)
            {
                s.sortingOrder += Actor.CalculateSortOrder(map, pos.Y);
            }

            var mbs = spawned.GetComponentsInChildren<Prop>();
            foreach (var m in mbs)
            {
                m.CallSetLayerRecursively(layer);
                m.CallSetParent(Zone.ToTag(layer) + "_props");
            }

            return spawned;
        }
    }
}
