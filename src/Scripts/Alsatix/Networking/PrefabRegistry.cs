/*
 * Keeps registered prefabs in two dictionaries, one keyed by a hash of the name and one by name,
 * both pointing to the same PrefabInfo. It clones them on request. Spawn instantiates the stored
 * prefab, clears the hide flags on the copy, and restores the active state recorded when the
 * prefab was added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Networking
{
    public class PrefabRegistry
    {
        public Dictionary<int, PrefabInfo> PrefabsByHash;
        public Dictionary<string, PrefabInfo> PrefabsByName;

        public PrefabRegistry()
        {
            PrefabsByHash = new Dictionary<int, PrefabInfo>(500);
            PrefabsByName = new Dictionary<string, PrefabInfo>(500);
        }

        public void AddPrefab(GameObject toAdd, bool isDynamicPrefab)
        {
            // Make it completely hidden, unless in editor
            if (!Application.isEditor) toAdd.hideFlags = HideFlags.NotEditable | HideFlags.HideAndDontSave;

            // Duplicates by name or hash are ignored, so the first prefab added under a name wins.
            if (PrefabsByName.ContainsKey(toAdd.name)) return;
            int hash = GetObjectHash(toAdd);
            if (PrefabsByHash.ContainsKey(hash)) return;
            PrefabInfo prefabInfo = new PrefabInfo();
            prefabInfo.Prefab = toAdd;
            prefabInfo.InitialActiveState = toAdd.activeSelf;
            // The active state is recorded before dynamic prefabs are deactivated. The template
            // stays inactive, so Instantiate makes inactive clones and Spawn then applies the
            // recorded state.
            if (isDynamicPrefab) toAdd.SetActive(false);
            PrefabsByHash[hash] = prefabInfo;
            PrefabsByName[toAdd.name] = prefabInfo;
        }

        public void RemovePrefab(PrefabInfo toRemove, bool shouldDestroy)
        {
            // The hash is recomputed from the prefab's current name.
            int hash = GetObjectHash(toRemove.Prefab);
            if (PrefabsByHash.ContainsKey(hash)) PrefabsByHash.Remove(hash);
            if (PrefabsByName.ContainsKey(toRemove.Prefab.name)) PrefabsByName.Remove(toRemove.Prefab.name);

            if (shouldDestroy)
            {
                MonoBehaviour.Destroy(toRemove.Prefab);
            }
        }

        public void RemovePrefab(int hash, bool shouldDestroy)
        {
            if (PrefabsByHash.ContainsKey(hash))
            {
                PrefabInfo prefab = PrefabsByHash[hash];
                RemovePrefab(prefab, shouldDestroy);
            }
        }

        public void RemovePrefab(string name, bool shouldDestroy)
        {
            if (PrefabsByName.ContainsKey(name))
            {
                PrefabInfo prefab = PrefabsByName[name];
                RemovePrefab(prefab, shouldDestroy);
            }
        }

        public void ClearRegistry(bool shouldDestroy)
        {
            if (shouldDestroy)
            {
                // Destroys the stored prefab objects themselves, not spawned clones.
                foreach (int hash in PrefabsByHash.Keys)
                {
                    PrefabInfo info = PrefabsByHash[hash];
                    GameObject.Destroy(info.Prefab);
                }
            }

            PrefabsByHash.Clear();
            PrefabsByName.Clear();
        }

        public GameObject Spawn(int hash)
        {
            if (PrefabsByHash.ContainsKey(hash))
            {
                PrefabInfo prefab = PrefabsByHash[hash];
                GameObject newObject = CreateNewObject(prefab.Prefab);
                newObject.SetActive(prefab.InitialActiveState);
                return newObject;
            }
            return null;
        }

        public GameObject GetPrefabByName(string name)
        {
            if (PrefabsByName.ContainsKey(name))
            {
                return PrefabsByName[name].Prefab;
            }
            return null;
        }

        public GameObject Spawn(string name)
        {
            if (PrefabsByName.ContainsKey(name))
            {
                PrefabInfo prefab = PrefabsByName[name];
                GameObject newObject = CreateNewObject(prefab.Prefab);
                newObject.SetActive(prefab.InitialActiveState);
                return newObject;
            }
            return null;
        }

        /// <summary>
        /// Resolves by name hash, so any object named like a registered prefab spawns that prefab.
        /// </summary>
        public GameObject Spawn(GameObject toSpawn)
        {
            int hash = GetObjectHash(toSpawn);
            return Spawn(hash);
        }

        public bool ContainsObject(GameObject toCheck)
        {
            int hash = GetObjectHash(toCheck);
            return PrefabsByHash.ContainsKey(hash);
        }

        /// <summary>
        /// Takes the first four bytes of an MD5 digest of the UTF-8 name. It depends only on the
        /// name, so every peer computes the same value; null yields -1.
        /// </summary>
        public int GetObjectHash(GameObject toCheck)
        {
            if (toCheck != null)
            {
                return System.BitConverter.ToInt32(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(toCheck.name)), 0);
            }
            return -1;
        }

        GameObject CreateNewObject(GameObject toClone)
        {
            GameObject newObject = GameObject.Instantiate(toClone);
            // Clears the hide flags copied from the template so the clone behaves as a normal
            // scene object.
            newObject.hideFlags = HideFlags.None;
            return newObject;
        }
    }
}
