/*
 * On wake, registers each listed prefab with the NetworkManager as non-dynamic, keeping its active
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alsatix.Networking
{
    public class RegisterPrefabsComponent : MonoBehaviour
    {
        public List<GameObject> RegistryList;

        void Awake()
        {
            for (int i = 0; i < RegistryList.Count; i++)
            {
                NetworkManager.RegisterPrefab(RegistryList[i], false);
            }
        }

    }
}
