/*
 * Describes one object a Bullet spawns on death: its angle mode, parent, owner notification and
 * network gating.
 */
using System;
using Alsatix.Networking;
using UnityEngine;

namespace Alsatix.Monocles
{
    [Serializable]
    public class BulletSpawnInfo
    {
        public GameObject ToSpawn;
        public bool SetParent;
        public String SpawnParent;
        public SpawnAngleType AngleType;
        public float FixedAngle;
        public bool NotifyOwner;
        public bool ServerOnly;

        /// <summary>
        /// ServerOnly entries spawn only on the server in networked games, and always offline.
        /// </summary>
        public bool ShouldSpawn()
        {
            if (ServerOnly && NetworkManager.IsNetworkedGame)
            {
                return NetworkManager.IsServer;
            }
            return true;
        }
    }
}
