/*
 * Pairs a registered prefab with the active state it had when added.
 */
using UnityEngine;

namespace Alsatix.Networking
{
    public class PrefabInfo
    {
        public GameObject Prefab = null;
        public bool InitialActiveState = false;
    }
}
