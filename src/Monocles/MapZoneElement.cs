/*
 * Groups the sprites that make up one zone's entry on the map.
 */
using UnityEngine;

namespace Alsatix.Monocles
{
    public class MapZoneElement : MonoBehaviour
    {
        public UISprite HiddenVersion;
        public UISprite Nameplate;
        public UISprite RevealedVersion;
    }
}
