using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Alsatix;

namespace Alsatix.Monocles
{
    /// <summary>
    /// This will show a 'dialog' when triggered - it expects to only ever be in multiplayer.
    /// It is expected to place this trigger somewhere so that players naturally walk over it,
    /// such as while getting coins, walking to the next level, etc. It is tailored towards
    /// informing players about mechanics of the game without being too intrusive.
    /// </summary>
    public class PassiveDialogTrigger: MonoBehaviour
    {
        public GameObject DialogRoot;
        /// <summary>
        /// Colliders of locally owned players that are currently inside the trigger. The dialog
        /// stays up while this list is non-empty.
        /// </summary>
        private List<Collider> _activeColliders = new List<Collider>(4);

        private void OnTriggerEnter(Collider c)
        {
            // Because both local and remote players will enter the trigger,
            // we want to filter out players that aren't ours via network ID
            if (_activeColliders.Contains(c))
            {
                return;
            }

            // Non-player colliders and players this client isn't responsible for are never
            // tracked, so only local players can show the dialog.
            Player p = c.GetComponent<Player>();
            if (p != null && Networking.NetworkManager.ResponsibleForObject(p.GetNetworkedObject()))
            {
                _activeColliders.Add(c);
            }
        }

        private void OnTriggerExit(Collider c)
        {
            if (_activeColliders.Contains(c))
            {
                _activeColliders.Remove(c);
            }
        }

        private void Update()
        {
            // A collider destroyed or disabled inside the trigger never exits it
            _activeColliders.RemoveAll(c => c == null || !c.enabled || !c.gameObject.activeInHierarchy);
            // The dialog shows while at least one tracked collider remains. SetActive is only
            // called when the state actually changes.
            bool shouldShow = _activeColliders.Count > 0;
            if (this.DialogRoot.activeSelf != shouldShow)
            {
                this.DialogRoot.SetActive(shouldShow);
            }
        }
    }
}
