/*
 * Stores networked objects in 1024 buckets chosen by ObjectId modulo 1024, for fast lookup by ID.
 * The manager uses it to resolve incoming messages, hand out IDs that are not in use, find objects
 * by owner, and drive each frame's state-serialization pass. Buckets are created lazily on first
 * insert, and a name is recorded for every ID tracked.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace Alsatix.Networking
{
    /// <summary>
    /// Class that manages tracking all { MonoBehaviour } network-enabled objects for serialization purposes.
    /// </summary>
    public class NetworkObjectTracker
    {
        #region Private Variables
        /// <summary>
        /// The bucket count, and the modulus in GetHashForId. For example, IDs 1 and 1025 both land
        /// in bucket 1.
        /// </summary>
        private const int HashCount = 1024;

        /// <summary>
        /// One list per bucket; a null slot means no object has ever been tracked in it.
        /// </summary>
        private readonly List<NetworkedObject>[] _objects;
        private readonly NetworkIdGenerator _generator;
        #endregion

        #region Public Variables
        /// <summary>
        /// Maps IDs to object names. RemoveObject leaves these entries in place.
        /// </summary>
        public Dictionary<uint, string> KnownObjects;
        #endregion

        public NetworkObjectTracker()
        {
            KnownObjects = new Dictionary<uint, string>(5000);
            _generator = new NetworkIdGenerator();

            _objects = new List<NetworkedObject>[HashCount];
        }

        /// <summary>
        /// Finds all objects with the specified owner ID.
        /// </summary>
        /// <param name="id">The ID of the player to search for.</param>
        /// <returns>Returns a list of game objects with the specified owner ID.</returns>
        public List<GameObject> FindAllObjectsForOwner(ulong id)
        {
            // Every bucket is scanned. Null entries are skipped, and the matching objects'
            // GameObjects are returned.
            List<GameObject> returnList = new List<GameObject>();

            for (int i = 0; i < HashCount; i++)
            {
                List<NetworkedObject> current = _objects[i];
                if (current == null)
                {
                    continue;
                }

                for (int j = 0; j < current.Count; j++)
                {
                    NetworkedObject curNetObj = current[j];
                    if (curNetObj == null)
                    {
                        continue;
                    }

                    if (curNetObj.OwnerId == id)
                    {
                        returnList.Add(curNetObj.gameObject);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Returns an unused { NetworkID }.
        /// </summary>
        /// <param name="prefix">The desired prefix of the network ID.</param>
        /// <returns>Returns an unused { NetworkID }.</returns>
        public uint GetNextId(byte prefix = 0)
        {
            // Keeps drawing from the generator until it gets an ID that no tracked object already
            // has.
            uint next = _generator.GetNextId(prefix);

            while (FindObject(next) != null)
            {
                next = _generator.GetNextId(prefix);
            }

            return next;
        }

        /// <summary>
        /// Visits every tracked object once per call, in bucket order. Each object writes state
        /// only when it says it is due.
        /// </summary>
        public void UpdateTrackedObjects(float delta, BinaryWriter writer, MemoryStream stream, Action onFullAction)
        {
            for (int i = 0; i < HashCount; i++)
            {
                List<NetworkedObject> current = _objects[i];
                if (current == null)
                {
                    continue;
                }

                for (int j = 0; j < current.Count; j++)
                {
                    if (current[j].ShouldPerformTracking())
                    {
                        current[j].TrackingUpdate(delta, writer, stream);
                    }

                    // After each object, a stream longer than 1000 bytes triggers the callback,
                    // which must empty the stream. For example, at 980 bytes an object that writes
                    // 40 more brings it to 1020 and causes a flush.
                    if (stream.Position > 1000)
                    {
                        onFullAction.Invoke();
                    }
                }
            }
        }

        public void TrackObject(NetworkedObject toAdd)
        {
            if (toAdd == null)
            {
                return;
            }

            // The bucket comes from the object's current ID, so the ID must be set before
            // tracking. Tracking the same object twice adds a second entry.
            var hashCode = GetHashForId(toAdd.ObjectId);
            List<NetworkedObject> list;

            if (_objects[hashCode] != null)
            {
                list = _objects[hashCode];
            }
            else
            {
                list = new List<NetworkedObject>(100);
                _objects[hashCode] = list;
            }

            list.Add(toAdd);

            KnownObjects[toAdd.ObjectId] = toAdd.name;
        }

        public void UpdateObjectId(uint oldId, uint newId)
        {
            NetworkedObject netObj = FindObject(oldId);
            if (netObj == null)
            {
                return;
            }

            // The object is removed and re-added because its bucket depends on its ID.
            RemoveObject(netObj);

            netObj.ObjectId = newId;

            TrackObject(netObj);

            KnownObjects[newId] = netObj.name;
        }

        public NetworkedObject FindObject(uint id)
        {
            // Only the one bucket for this ID is searched; the first match wins.
            uint hashCode = GetHashForId(id);

            var objectList = _objects[hashCode];
            if (objectList == null)
            {
                return null;
            }

            for (int i = 0; i < objectList.Count; i++)
            {
                if (objectList[i].ObjectId == id)
                {
                    return objectList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the specified networked object from the tracker.
        /// </summary>
        /// <param name="toRemove">The object to stop tracking.</param>
        public void RemoveObject(NetworkedObject toRemove)
        {
            if (toRemove != null)
            {
                RemoveObject(toRemove.ObjectId);
            }
        }

        /// <summary>
        /// Removes the networked object with the specified ID from the tracker.
        /// </summary>
        /// <param name="id">The { ObjectId } of the object to stop tracking.</param>
        public void RemoveObject(uint id)
        {
            // Removes at most one entry with this ID, scanning the bucket from its end. A missing
            // bucket or ID is ignored.
            uint hashCode = GetHashForId(id);

            List<NetworkedObject> list = _objects[hashCode];
            if (list == null)
            {
                return;
            }

            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].ObjectId == id)
                {
                    list.RemoveAt(i);
                    return;
                }
            }
        }

        public uint GetHashForId(uint id)
        {
            return (id % HashCount);
        }
    }
}
